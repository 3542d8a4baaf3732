/*
 * Views notified of activation and deactivation, each call receiving ICWindowEventArgs.
 */
#pragma warning disable 1591


namespace GarroVik
{
    public interface IBusinessItemView
    {
        void Active(ICWindowEventArgs e);

        void Deactivate(ICWindowEventArgs e);
    }
}

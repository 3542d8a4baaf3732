using Foundation;

namespace GarroVik
{
    partial class tbTabPanel
    {
        void ReleaseDesignerOutlets()
        {
        }
    }
}

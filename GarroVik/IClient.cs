/*
 * Client that can be started and stopped and reports progress through TaskUpdate.
 */
namespace GarroVik
{
    public interface IClient
    {
        event TaskActionDelegate TaskUpdate;

        void Start();

        void Stop();
    }
}

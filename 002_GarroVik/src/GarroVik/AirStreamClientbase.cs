/*
 * Base NSObject for stream clients; the constructor ignores its device argument.
 */
using Foundation;

namespace GarroVik
{
    public class AirStreamClientBase : NSObject
    {
        public AirStreamClientBase(AirDevice dev)
        {

        }
    }
}

/*
 * Callback signature that receives a Newtonsoft JToken, which can hold any JSON argument shape.
 */
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    public delegate void DialogActionDelegate(JToken args);
}

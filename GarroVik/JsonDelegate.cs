/*
 * JToken callback with the same signature as DialogActionDelegate, but the two are distinct types
 * and cannot be assigned to each other.
 */
using Newtonsoft.Json.Linq;

namespace GarroVik
{
    public delegate void JsonDelegate(JToken args);
}

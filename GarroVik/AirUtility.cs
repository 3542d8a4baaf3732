using AppKit;
using Serilog;
using Newtonsoft.Json;

namespace GarroVik
{
}

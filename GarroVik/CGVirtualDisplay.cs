using System.Runtime.InteropServices;

namespace GarroVik
{
    /// <summary>
    /// Managed view of the virtual display object that the VirtualDisplay library's createVirtualDisplay
    /// returns; no field of it is read.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class CGVirtualDisplay
    {
    }
}

/*
 * Mirrors a Core Foundation range as two pointer-sized fields in sequential layout; int values are
 * widened to IntPtr when stored.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldeVia
{

    // CFRange
    [StructLayout(LayoutKind.Sequential)]
    public struct CFRange
    {

        // Constructors
        public CFRange(int loc, int len)
        {
            m_location = new IntPtr(loc);
            m_length = new IntPtr(len);
        }

        // Properties
        public int location
        {
            get
            {
                // On 64-bit, ToInt32 throws OverflowException if the stored value is outside the
                // int range.
                return m_location.ToInt32();
            }
        }
        public int length
        {
            get
            {
                return m_length.ToInt32();
            }
        }



        // Fields
        public IntPtr m_location;
        public IntPtr m_length;
    }
}

/*
 * Lists the edit kinds a Diff tuple records.
 */
using Foundation;
using CoreGraphics;

namespace GarroVik
{
    public enum Operation
    {
        DELETE, INSERT, EQUAL
    }
}

/*
 * Internal three-state result: Unknow = -1, None = 0 (the default) and Ok = 1.
 */
#pragma warning disable 1591

namespace GarroVik
{
    internal enum ExecuteResultEnum
    {
        Unknow=-1,

        None=0,

        Ok=1
    }
}

/*
 * Playout outcomes with sparse values (-5, 0, 1, 2, 4); 3 names no member.
 */
#pragma warning disable 1591

namespace GarroVik
{
    public enum AudioPlayoutputStatusEnum
    {
        RemoteAccessDenied = -5,

        Failure=0,

        Success=1,

        PermissionDenied=2,

        Permissioned=4,
    }
}

/*
 * Instant-message service codes with explicit values 0 to 11, so reordering lines keeps each
 * number.
 */
#pragma warning disable 1591


namespace GarroVik
{
    public enum IMType
    {
        AIM = 0,
        GoogleTalk = 1,
        Yahoo = 2,
        MSN = 3,
        ICQ = 4,
        Jabber = 5,
        Skype = 6,
        QQ = 7,
        Facebook = 8,
        GaduGadu = 9,
        NetMeeting = 10,
        Custom = 11
    }
}

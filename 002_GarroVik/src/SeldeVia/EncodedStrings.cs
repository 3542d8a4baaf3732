namespace SeldeVia
{
    /// <summary>
    /// The encoded string table that AirPhoneInterface reads its request paths from. The table
    /// itself is not in the source, so nothing is decoded: every entry reads as an empty string.
    /// </summary>
    public static class EncodedStrings
    {
        public static class StringTable
        {
            public static string Get(int index)
            {
                return string.Empty;
            }
        }
    }
}

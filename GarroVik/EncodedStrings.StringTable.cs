namespace EncodedStrings
{
    /// <summary>
    /// Hidden-string helper of the obfuscated build: maps a key to a string of its string table.
    /// The table is not in the sources, so no string is decoded; every key gives an empty string.
    /// </summary>
    public static class StringTable
    {
        public static string Get(int key)
        {
            return string.Empty;
        }
    }
}

namespace uxtTpcnOoJBD6ty78jx
{
    /// <summary>
    /// Hidden-string helper of the obfuscated build: maps a key to a string of its string table.
    /// The table is not in the sources, so no string is decoded; every key gives an empty string.
    /// </summary>
    public static class G0jgJpnNIO66g3PNpFP
    {
        public static string TiQNarfireE(int key)
        {
            return string.Empty;
        }
    }
}

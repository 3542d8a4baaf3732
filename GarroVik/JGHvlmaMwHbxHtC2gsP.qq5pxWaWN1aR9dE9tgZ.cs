namespace JGHvlmaMwHbxHtC2gsP
{
    /// <summary>
    /// Start-up call the obfuscator put into constructors; it prepares nothing the program uses.
    /// </summary>
    public static class qq5pxWaWN1aR9dE9tgZ
    {
        public static void GBSTP54ziiW6i()
        {
        }
    }
}

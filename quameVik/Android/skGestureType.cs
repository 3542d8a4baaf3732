namespace quameVik.Android
{
    /// <summary>
    /// Kind of a gesture in skGestureArgs; no value is named by the code that carries it.
    /// </summary>
    public enum skGestureType
    {
    }
}

namespace quameVik.Android
{
    /// <summary>
    /// Kind of a PeerTalk frame; no value is named by the code that carries it.
    /// </summary>
    public enum ptFrameType
    {
    }

    /// <summary>
    /// Error of a PeerTalk device link; no value is named by the code that carries it.
    /// </summary>
    public enum ptErrorCode
    {
    }
}

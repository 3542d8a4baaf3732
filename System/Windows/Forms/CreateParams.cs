namespace System.Windows.Forms
{
    /// <summary>
    /// Window creation parameters of a form; nothing is read from them here.
    /// </summary>
    public class CreateParams
    {
    }

    /// <summary>
    /// A window message handed to Form.WndProc.
    /// </summary>
    public struct Message
    {
    }
}

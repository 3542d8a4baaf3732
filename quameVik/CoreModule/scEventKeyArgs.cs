using System;

namespace quameVik.CoreModule
{
    /// <summary>
    /// The key event an ActionArgs carries; none of its members is read.
    /// </summary>
    public class scEventKeyArgs : EventArgs
    {
    }
}

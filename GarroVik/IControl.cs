using AppKit;

namespace GarroVik
{
    /// <summary>
    /// An interface for the Control
    /// </summary>
    public interface IControl
    {
        /// <summary>
        /// Is the Control selected?
        /// </summary>
        bool IsSelected { get; set; }

        /// <summary>
        /// The image that the Control displays when it is selected
        /// </summary>
        NSImage SelectedImage { get; set; }

        /// <summary>
        /// The image that the Control displays in it's normal state
        /// </summary>
        NSImage NormalImage { get; set; }

        /// <summary>
        /// The color that the text will be rendered with when selected
        /// </summary>
        NSColor SelectedTextColor { get; set; }

        /// <summary>
        /// The color that the text will be rendered with normally
        /// </summary>
        NSColor NormalTextColor { get; set; }

        /// <summary>
        /// The type identfy of the Control that uniquely identifies the Control
        /// </summary>
        string ControlType { get; }
    }
}

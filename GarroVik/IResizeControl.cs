/*
 * Layout settings for a resizable control; the side controls are typed as object, and TitleSize is
 * read-only.
 */
using CoreGraphics;

namespace GarroVik
{
    public interface IResizeControl
    {
        CGSize MinimumSize { get; set; }

        object RightSideControl { get; set; }

        object LeftSideControl { get; set; }

        CGRect DockMargin { get; set; }

        CGSize TitleSize { get; }

        bool AutoSize { get; set; }
    }
}

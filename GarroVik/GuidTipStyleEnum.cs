/*
 * Style bits from 1 << 0 to 1 << 6 (1 to 64). Each is a single bit, so they combine with OR; for
 * example, Text | ShowCloseButton = 8 | 64 = 72.
 */
using System;

namespace GarroVik
{
    public enum GuidTipStyleEnum
    {
        TitleImageDescription = 1 << 0,
        ImageTitleDescription = 1 << 1,
        Progress = 1 << 2,
        Text = 1 << 3,
        Close=1 << 4,
        LeftWhiteStyle = 1 << 5,
        ShowCloseButton = 1 << 6
    }
}

/*
 * Hex colour strings for the bar, tab child background, separators and normal operation items.
 */
using System;

namespace TelmeVia.Utilities.Enum
{
    /// <summary>
    /// 颜色
    /// </summary>
    public static class ColorEnum
    {
        public const string BarBackgroundColor = "#0099FF";
        public const string TabChildBackColor = "#F2F2F2";
        public const string SeparatorColor = "#d8d8d8";
        public const string NormalOpColor = "#5BB3F2";
    }
}

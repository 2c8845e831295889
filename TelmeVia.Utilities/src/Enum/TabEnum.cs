/*
 * Chinese labels for four tabs: customer, contact, statistics and mine.
 */
using System;

namespace TelmeVia.Utilities.Enum
{
    public static class TabEnum
    {
        public const string Customer = "客户";
        public const string SpeedDial = "联系";
        public const string Statistics = "统计";
        public const string Mine = "我的";
    }
}

/*
 * Dial-task kinds, given as Chinese labels and as matching integers, 2 dialed and 1 undialed.
 */
using System;

namespace TelmeVia.Utilities.Enum
{
    public static class DialTaskType
    {
        public const string DialedTask = "已拨资源";
        public const string UnDialTask = "未拨资源";
    }

    public static class DialTaskTypeV
    {
        public const int DialedTask = 2;
        public const int UnDialTask = 1;
    }
}

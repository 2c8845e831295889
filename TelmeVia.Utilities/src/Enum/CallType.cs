namespace TelmeVia.Utilities.Enum
{
    /// <summary>
    /// 通话类型
    /// </summary>
    public static class CallType
    {
        /// <summary>
        /// 客户池-资源
        /// </summary>
        public const string CustomrResource = "1";
        /// <summary>
        /// 客户
        /// </summary>
        public const string Customer = "2";
        /// <summary>
        /// 直拨
        /// </summary>
        public const string Direct = "3";
    }
}

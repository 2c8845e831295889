/*
 * Data dictionary type codes, kept as strings, for customer source, category, relation level,
 * industry, customer type, follow-up type and sales phase.
 */
namespace TelmeVia.Utilities.Enum
{
    /// <summary>
    /// 数据字典
    /// </summary>
    public static class DataTypeEnum
    {
        /// <summary>
        /// These codes are strings, so they compare as text rather than as numbers.
        /// </summary>
        public const string CustomerInforSource = "1000";
        public const string CustomerCategory = "1001";
        public const string RelationLevel = "1002";
        /// <summary>
        /// 行业类型
        /// </summary>
        public const string IndustryType = "1005";
        public const string CustomerType = "1006";
        public const string FollowupType = "3001";
        /// <summary>
        /// 销售阶段
        /// </summary>
        public const string Phase = "2003";
    }
}

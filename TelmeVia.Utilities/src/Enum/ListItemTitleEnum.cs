using System;

namespace TelmeVia.Utilities.Enum
{
    /// <summary>
    /// 我的模块-对应的标题
    /// </summary>
    public static class ListItemTitleEnum
    {
        /// <summary>
        /// 手机通讯录
        /// </summary>
        public const string MobilePhoneBook = "手机通讯录";
        /// <summary>
        /// CRM通讯录
        /// </summary>
        public const string CRMPhoneBook = "CRM通讯录";
        /// <summary>
        /// 个人资料
        /// </summary>
        public const string PersonalData = "个人资料";
        /// <summary>
        /// 修改密码
        /// </summary>
        public const string ChangePassword = "修改密码";
        /// <summary>
        /// 我的客户
        /// </summary>
        public const string MineCustomer = "我的客户";
        /// <summary>
        /// 我的任务
        /// </summary>
        public const string MineActionTask = "我的任务";
        /// <summary>
        /// 通话记录
        /// </summary>
        public const string CallRecord = "通话记录";
        /// <summary>
        /// 通话设置
        /// </summary>
        public const string CallSetting = "通话设置";
        /// <summary>
        /// 在线客服
        /// </summary>
        public const string OnlineSupportStaff = "在线客服";
        /// <summary>
        /// 账号设置
        /// </summary>
        public const string AccountSetting = "账号设置";
        /// <summary>
        /// 企业通讯录
        /// </summary>
        public const string BusinessPhoneBook = "企业通讯录";
        /// <summary>
        /// 下属客户
        /// </summary>
        public const string SubordinateCustomer = "下属客户";
        /// <summary>
        /// 关于
        /// </summary>
        public const string About = "关于我们";
        /// <summary>
        /// 版本更新
        /// </summary>
        public const string VersionUpdate = "版本更新";

    }
}

using System;

namespace TelmeVia.Utilities.Enum
{
    /// <summary>
    /// 图标
    /// </summary>
    public static class IconfontEnum
    {
        /// <summary>
        /// 客户
        /// </summary>
        public const string Customer = "\ue6c0";
        /// <summary>
        /// 电话
        /// </summary>
        public const string Phone = "\ue69a";
        /// <summary>
        /// 统计
        /// </summary>
        public const string Statistics = "\ue68e";
        /// <summary>
        /// 我的
        /// </summary>
        public const string Mine = "\ue603";
        /// <summary>
        /// 电话本
        /// </summary>
        public const string PhoneBook = "\ue6a3";
        /// <summary>
        /// 拨号
        /// </summary>
        public const string Dial = "\ue6a0";
        /// <summary>
        /// 取消
        /// </summary>
        public const string Cancel = "\ue600";
        /// <summary>
        /// 密码
        /// </summary>
        public const string Password = "\ue628";
        /// <summary>
        /// 我的客户
        /// </summary>
        public const string MineCustomer = "\ue707";
        /// <summary>
        /// 我的客户资源
        /// </summary>
        public const string MineCustomerResource = "\ue64c";
        /// <summary>
        /// 添加
        /// </summary>
        public const string Add = "\ue643";
        /// <summary>
        /// 编辑
        /// </summary>
        public const string Edit = "\ue66f";
        /// <summary>
        /// 保存
        /// </summary>
        public const string Save = "\ue613";
        /// <summary>
        /// 后退
        /// </summary>
        public const string Back = "\ue629";
        /// <summary>
        /// 向前
        /// </summary>
        public const string Forward = "\ue708";
        /// <summary>
        /// 搜索
        /// </summary>
        public const string Search = "\ue60c";
        /// <summary>
        /// 播放音频
        /// </summary>
        public const string AudioStart = "\ue61c";
        /// <summary>
        /// 暂停音频
        /// </summary>
        public const string AudioPause = "\ue677";
        /// <summary>
        /// 单选
        /// </summary>
        public const string Radio = "\ue69d";
        /// <summary>
        /// 已选单选
        /// </summary>
        public const string Radio_Checked = "\ue607";
        /// <summary>
        /// 转换
        /// </summary>
        public const string Convert = "\ue614";
        /// <summary>
        /// 通话记录
        /// </summary>
        public const string CallRecord = "\ue60f";
        /// <summary>
        /// 无效
        /// </summary>
        public const string Invalid = "\ue61d";
        /// <summary>
        /// 行动项
        /// </summary>
        public const string Track_Mission = "\ue60b";
        /// <summary>
        /// 解决方案
        /// </summary>
        public const string Track_Solution = "\ue602";
        /// <summary>
        /// 到款计划
        /// </summary>
        public const string Track_Receipt = "\ue604";
        /// <summary>
        /// 竞争对手
        /// </summary>
        public const string Track_Compete = "\ue62f";
        /// <summary>
        /// 商机
        /// </summary>
        public const string Track_Chance = "\ue70b";
        /// <summary>
        /// 合同
        /// </summary>
        public const string Track_Contract = "\ue60a";
        /// <summary>
        /// 费用
        /// </summary>
        public const string Track_Fee = "\ue62a";
        /// <summary>
        /// 月度订单
        /// </summary>
        public const string Track_Order = "\ue601";
        /// <summary>
        /// 工单
        /// </summary>
        public const string Track_Ticket = "\ue60e";
        /// <summary>
        /// 通话设置
        /// </summary>
        public const string CallSetting = "\ue605";
        /// <summary>
        /// 在线客服
        /// </summary>
        public const string OnlineSupportStaff = "\ue60d";
        /// <summary>
        /// 拨号盘
        /// </summary>
        public const string DialPad = "\ue6d5";
        /// <summary>
        /// 菜单-拨号
        /// </summary>
        public const string Op_Dial = "\ue610";
        /// <summary>
        /// 菜单_转换
        /// </summary>
        public const string Op_Convert = "\ue62b";
        /// <summary>
        /// 菜单_无效
        /// </summary>
        public const string Op_Invalid = "\ue615";
        /// <summary>
        /// 菜单_播放
        /// </summary>
        public const string Op_Play = "\ue662";
        /// <summary>
        /// 正常拨打
        /// </summary>
        public const string Op1_Phone = "\ue608";
        /// <summary>
        /// 转换
        /// </summary>
        public const string Op1_Convert = "\ue61a";
        /// <summary>
        /// 无效
        /// </summary>
        public const string Op1_Invalid = "\ue633";
        /// <summary>
        /// 播放
        /// </summary>
        public const string Op1_Play = "\ue889";
        /// <summary>
        /// 确认
        /// </summary>
        public const string Op1_Determin = "\ue64b";
        /// <summary>
        /// This is a separate glyph for the bar search, distinct from Search.
        /// </summary>
        public const string BarSearch = "\ue631";
        /// <summary>
        /// 关于
        /// </summary>
        public const string About = "\ue609";
        /// <summary>
        /// new
        /// </summary>
        public const string New = "\ue654";
        /// <summary>
        /// 更新
        /// </summary>
        public const string UpdateVersion = "\ue65b";
        /// <summary>
        /// 账户设置
        /// </summary>
        public const string setting = "\ue611";
    }
}

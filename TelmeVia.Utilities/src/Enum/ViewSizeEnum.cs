using System;

namespace TelmeVia.Utilities.Enum
{
    /// <summary>
    /// 视图尺寸
    /// </summary>
    public static class ViewSizeEnum
    {
        /// <summary>
        /// 登录Entry高度
        /// </summary>
        public const double LoginEntryHeightRequest = 50;
        /// <summary>
        /// 默认entry高度
        /// </summary>
        public const double EntryHeightRequest = 40;


        /// <summary>
        /// 搜索框分割线高度
        /// </summary>
        public const double SearchDataSepHeightRequest = 13;

        /// <summary>
        /// 默认边距
        /// </summary>
        public const double DefaultMarginSize = 10;

        /// <summary>
        /// 菜单图标尺寸
        /// </summary>
        public const double MenuIconSize = 35;
        /// <summary>
        /// barTitle字体大小
        /// </summary>
        public const double BarTitleFontSize = 20;

        /// <summary>
        /// subMenu图标尺寸
        /// </summary>
        public const double SubMenuIconSize = 50;

        /// <summary>
        /// 子菜单高度
        /// </summary>
        public const double SubMenuHeight = 50;

        /// <summary>
        /// forward图标尺寸
        /// </summary>
        public const double SubMenuforwardSize = 25;

        /// <summary>
        /// 默认字体大小
        /// </summary>
        public const double DefaultFontSize = 14;

        /// <summary>
        /// grid 最小高度单元
        /// </summary>
        public const double GridMinimumHeightRequestUnit = 20;

        /// <summary>
        /// 数据分割线高度
        /// </summary>
        public const double DataSeperatorHeightRequest = 1;
    }
}

/*
 * Extension methods that move a date back to the Monday of its week or to the first day of its
 * month, keeping the time of day.
 */
using System;

namespace TelmeVia.Utilities
{
    /// <summary>
    /// 时间拓展类
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>   
        /// 取得某日期所在周的开始日期(星期一为一周开始)   
        /// </summary>   
        public static DateTime StartOfWeek(this DateTime dt)
        {
            //星期一为第一天   
            int weeknow = Convert.ToInt32(dt.DayOfWeek.ToString("d"));
            // DayOfWeek gives Sunday as 0, so it becomes 7 to keep Monday as day one; for a
            // Sunday, 1 - 7 = -6 days back.
            if (weeknow == 0)
            {
                weeknow = 7;
            }
            int daydiff = (-1) * weeknow + 1;//因为是以星期一为第一天，所以要-1
            return dt.AddDays(daydiff);
        }

        /// <summary>
        /// 取得某日期所在月的开始日期
        /// </summary>
        public static DateTime StartOfMonth(this DateTime dt)
        {
            var dayindex = dt.Day;//当月日期序号
            // Day 15 gives -14, which lands on day 1.
            var daydiff = (-1) * dayindex + 1;
            return dt.AddDays(daydiff);
        }


    }
}

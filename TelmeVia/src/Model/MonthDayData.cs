/*
 * Groups one date, its weekday label and the action tasks scheduled on it.
 */
using System;
using System.Collections.Generic;

namespace TelmeVia.Model
{
    public class MonthDayData
    {
        public DateTime Date { get; set; }
        //周几
        public string WeekDay { get; set; }

        public List<DayActionTask> customerList { get; set;}
    }
}

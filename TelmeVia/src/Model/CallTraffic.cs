/*
 * Holds one user's call statistics for a single day, split into overall, outgoing and incoming
 * figures.
 */
using System;
namespace TelmeVia.Model
{
    public class CallTraffic
    {
        public long UserId { get; set; }
        public string NickName { get; set; }
        public string UserName { get; set; }
        public string DepartmentName { get; set; }
        public long CompanyId { get; set; }
        public DateTime DateTimeDay { get; set; }
        public decimal CallSuccessRate { get; set; }
        public int CallAvgBillsec { get; set; }
        public decimal CallOutSuccessRate { get; set; }
        public int CallOutAvgBillsec { get; set; }
        public decimal CallInSuccessRate { get; set; }
        public int CallInAvgBillsec { get; set; }
        /// <summary>
        /// Counts come in triples of total, outgoing and incoming. Nothing here derives one from
        /// the others, so they are only as consistent as the data that fills them.
        /// </summary>
        public int TotalCount { get; set; }
        public int CallOutTotalCount { get; set; }
        public int CallInTotalCount { get; set; }
        public int TotalBillsec { get; set; }
        public int CallOutTotalBillsec { get; set; }
        public int CallInTotalBillsec { get; set; }
        public int SuccessCount { get; set; }
        public int CallOutSuccessCount { get; set; }
        public int CallInSuccessCount { get; set; }
        public int MinuteCount { get; set; }
        public int CallOutMinuteCount { get; set; }
        public int CallInMinuteCount { get; set; }
       
    }
}

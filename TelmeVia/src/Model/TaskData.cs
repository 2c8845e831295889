/*
 * Summarises one task: id, name, type and status codes, owner and creation time, plus four counts.
 */
using System;
namespace TelmeVia.Model
{
    public class TaskData
    {
        /// <summary>
        /// Every field is nullable, so an instance can be filled only partly.
        /// </summary>
        public long? Id { get; set; }
        public string TaskName { get; set; }
        public int? TaskType { get; set; }
        public int? TaskStatus { get; set; }
        public long? UserId { get; set; }
        public DateTime? CreateTime { get; set; }
        //剩余数量
        public int? NoMarkCount { get; set; }
        //有效数量
        public int? ValidCount { get; set; }
        //无效数量
        public int? InValidCount { get; set; }
        //待定
        public int? DetermineCount { get; set; }
    }
}

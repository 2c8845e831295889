/*
 * Holds one configurable lookup value: its type, display name, visibility flag and sort position,
 * scoped by customer and company ids.
 */
using System;

namespace TelmeVia.Model
{
    public class DataDictionary
    {
		public long Id { get; set; }
		public int DataType { get; set; }
		public string DataName { get; set; }
		public bool IsShow { get; set; }
		public long CustomerId { get; set; }
		public int SortId { get; set; }
		public long CompanyId { get; set; }
		public DateTime CreateTime { get; set; }
    }
}

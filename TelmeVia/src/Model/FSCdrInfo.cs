/*
 * Holds one call detail record: caller and destination numbers, start time, billed seconds,
 * recording link, and the related user, company and customer.
 */
using System;
namespace TelmeVia.Model
{
    public class FSCdrInfo
    {
        public long Id { get; set; }
        public string Caller_Id_Number { get; set; }
        public string Destination_Number { get; set; }
        public string Context { get; set; }
        public DateTime Start_Stamp { get; set; }
        public int Billsec { get; set; }
        public string RecordUrl { get; set; }
        public string CallSid { get; set; }
        public string NickName { get; set; }
        public string CompanyName { get; set; }
        public string CustomerName { get; set; }
        public string FromSourceType { get; set; }
        public long? CustomerID { get; set; }
        /// <summary>
        /// Stored next to Destination_Number; the class keeps both values and does not choose
        /// between them.
        /// </summary>
        public string PseudoDestination_Number { get; set; }
      
    }
}

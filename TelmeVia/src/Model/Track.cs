/*
 * Records one tracked event for a customer: subject name, type code and remark, creation time, and
 * the customer, company and user names attached to it.
 */
using System;

namespace TelmeVia.Model
{
    public class Track
    {
        public long Id { get; set; }
        public long CustomerId { get; set; }
        public string SubjectName { get; set; }
        public int SubjectType { get; set; }
        public DateTime CreateTime { get; set; }
        public string SubjectRemark { get; set; }
        public string CustomerName { get; set; }
        public string CompanyName { get; set; }
        public string NickName { get; set; }

        public string SubjectDescriptName { get; set; }

        public string CustomerCompanyName { get; set; }
    }
}

/*
 * Describes one scheduled action for a customer contact on a given date, together with its related
 * names and file location.
 */
using System;
namespace TelmeVia.Model
{
    public class DayActionTask
    {
        public long Id { get; set; }
        public string ActionDescription { get; set; }
        public long CustomerId { get; set; }
        public long CustomerContactsId { get; set; }
        public long ActionTaskTypeId { get; set; }
        public DateTime ExecutorDate { get; set; }
        public string CustomerCompanyName { get; set; }
        public string CustomerContactsName { get; set; }
        public string CustomerContactsPhone { get; set; }
        public string ActionTaskTypeName { get; set; }
        public string CompanyName { get; set; }
        public string CreateUserName { get; set; }
        public string UpdateUserName { get; set; }
        public string FileServer { get; set; }
        public string FileInfoPath { get; set; }
        /// <summary>
        /// Computed on every read by joining company name and contact name with two spaces; a null
        /// part becomes empty, so "A" and null give "A  ".
        /// </summary>
        public string CompanyContactName => $"{CustomerCompanyName}  {CustomerContactsName}";
    }
}

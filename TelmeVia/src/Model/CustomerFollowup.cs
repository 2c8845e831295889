/*
 * Holds one follow-up entry for a customer, with title, content, creation time and creator, plus
 * an optional type id and its name.
 */
using System;
namespace TelmeVia.Model
{

    public class CustomerFollowup
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public long CustomerId { get; set; }
        public string FollowupContent { get; set; }
        public DateTime CreateTime { get; set; }
        public string CustomerCompanyName { get; set; }
        public string CompanyName { get; set; }
        public string CreateUserName { get; set; }
        public long? FollowupType { get; set; }
        public string FollowupTypeName { get; set; }
    }
}

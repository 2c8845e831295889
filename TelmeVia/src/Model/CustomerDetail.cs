/*
 * Groups a customer's contacts, tracks and follow-ups into three lists.
 */
using System.Collections.Generic;

namespace TelmeVia.Model
{
    public class CustomerDetail
    {
        public List<LinkMan> Contacts { get; set; }

        public List<Track> Tracks { get; set; }

        public List<CustomerFollowup> Followups { get; set; }
    }
}

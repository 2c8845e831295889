/*
 * Collects customer search filters: a keyword, province and city ids, two date ranges and a tag
 * list. Each nullable field can be left null.
 */
using System;
using System.Collections.Generic;

namespace TelmeVia.Model
{
    public class SearchModel
    {
        public string SearchKey { get; set; }
        public long? ProvinceId { get; set; }
        public long? CityId { get; set; }
        public DateTime? AssignStartTime { get; set; }
        public DateTime? AssignEndTime { get; set; }
        public DateTime? LastDialedTimeStart { get; set; }
        public DateTime? LastDialedTimeEnd { get; set; }
        public List<int> AppTags { get; set; }
    }
}

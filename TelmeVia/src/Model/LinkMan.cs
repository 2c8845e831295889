/*
 * Holds one contact person of a customer, with phone, mobile, messaging and email details, plus
 * pseudo phone fields and an edit-right flag.
 */
namespace TelmeVia.Model
{
    public class LinkMan
    {
        public long? Id { get; set; }
        public string Name { get; set; }
        public string PhoneNumber { get; set; }
        public string QQ { get; set; }
        public string Mobile { get; set; }
        public string Email { get; set; }
        public long? CustomerId { get; set; }

        public string CustomerCompanyName { get; set; }

        /// <summary>
        /// Computed from Sex: true gives 先生 and false gives 女士. Sex is a plain bool, so there is no
        /// third outcome.
        /// </summary>
        public string SexName { get { if (Sex) { return "先生"; } else { return "女士"; } } }

        public bool Sex { get; set; }

        public string WxNumber { get; set; }

        public string PseudoMobile { get; set; }
        public string PseudoPhoneNumber { get; set; }
        public bool HasEditPhoneRight { get; set; }
    }
}

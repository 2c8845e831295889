/*
 * Carries one customer record: contact details, classification ids with their names, and a nested
 * LinkMan for a contact person.
 */
namespace TelmeVia.Model
{
    public class CustomerData
    {
        public long? Id { get; set; }
        public string CustomerName { get; set; }
        public string LevelName { get; set; }
        public string LinkManName { get; set; }
        public string Phone { get; set; }
        public string Address { get; set; }
        public string WebSite { get; set; }
        public string Level { get; set; }
        public string InfoSource { get; set; }
        public string HandPhone { get; set; }
        public string OfficePhone { get; set; }
        public string QQ { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// LinkMan is a separate object that stays null unless assigned. MainContactId is a
        /// separate id field and is not derived from it.
        /// </summary>
        public LinkMan LinkMan { get; set; }
        public string CustomerCompanyName { get; set; }
        public string CustomerPhone { get; set; }
        public string CustomerTel { get; set; }
        public string SimperName { get; set; }
        public string ConMobile { get; set; }
        public string ConPhoneNumber { get; set; }
        public string ConWxNumber { get; set; }
        public long? ResourceFromId { get; set; }
        public long? MainContactId { get; set; }
        public long? IndustryId { get; set; }
        public string IndustryName { get; set; }
        public int? Tags { get; set; }

        /// <summary>
        /// Each Pseudo field sits beside a real phone field of similar name, and HasEditPhoneRight
        /// is a per-record flag. This class only stores the values and chooses between none of
        /// them.
        /// </summary>
        public string PseudoConMobile { get; set; }
        public string PseudoConPhoneNumber { get; set; }
        public bool HasEditPhoneRight { get; set; }
        public string PseudoCustomerPhone { get; set; }
        public string PseudoCustomerTel { get; set; }
    }
}

/*
 * Holds a user's profile and account data: identifiers, contact details, company details, token,
 * avatar path and device id.
 */
namespace TelmeVia.Model
{
    public class PersonalData
    {
        /// <summary>
        /// All the id fields are non-nullable longs, so an id that is never set reads as 0.
        /// </summary>
        public long Id { get; set; }

        public long UserId { get; set; }

        public long SubAccountSidId { get; set; }

        public string UserName { get; set; }

        public string NickName { get; set; }

        public string MobilePhone { get; set; }

        public string TelPhone { get; set; }

        public string Email { get; set; }

        public long CompanyId { get; set; }

        public long ImsVirtualId { get; set; }

        public string CompanyName { get; set; }

        public string AppInfoId { get; set; }

        public string  ContactName { get; set; }

        public string Token { get; set; }

        public string AvatarPath { get; set; }

        public string DeviceId { get; set; }
    }
}

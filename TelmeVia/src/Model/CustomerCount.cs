/*
 * Pairs a user, identified by name, nickname, optional id and role, with an integer count.
 */
namespace TelmeVia.Model
{
    public class CustomerCount
    {
        public string UserName { get; set; }
        public string NickName { get; set; }
        public long? UserId { get; set; }
        public string RoleName { get; set; }
        public int Count { get; set; }
    }
}

/*
 * Declares async contact access: read all contacts as PhoneBook entries, or add one by name and
 * number.
 */
using TelmeVia.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TelmeVia.Services
{
    public interface IUserContactsService
    {
        Task<IEnumerable<PhoneBook>> GetAllContacts();

        Task AddContact(string name, string phoneNumber);
    }
}

/*
 * Pairs one name with one phone number as plain strings.
 */
namespace TelmeVia.Model
{
    public class PhoneBook
    {
        public string Name { get; set; }
        public string Phone { get; set; }
    }
}

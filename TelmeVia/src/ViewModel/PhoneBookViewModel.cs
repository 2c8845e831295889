/*
 * Exposes a PhoneBook collection as Entries for binding.
 */
using TelmeVia.Model;
using System.Collections.ObjectModel;

namespace TelmeVia.ViewModel
{
    public class PhoneBookViewModel : BaseViewModel
    {
        private ObservableCollection<PhoneBook> _entries;
        public ObservableCollection<PhoneBook> Entries
        {
            get { return _entries; }
            set
            {
                // Swapping the collection raises "Entries"; contact additions and removals come
                // through the collection's own change event.
                _entries = value;
                OnPropertyChanged("Entries");
            }
        }
        public PhoneBookViewModel(ObservableCollection<PhoneBook> phoneBooks)
        {
            Entries = phoneBooks;
        }
    }
}

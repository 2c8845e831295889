/*
 * Exposes a CustomerCount collection as Entries for binding.
 */
using TelmeVia.Model;
using System.Collections.ObjectModel;

namespace TelmeVia.ViewModel
{
    public class CustomerCountListViewModel : BaseViewModel
    {
        private ObservableCollection<CustomerCount> _entries;
        public ObservableCollection<CustomerCount> Entries
        {
            get { return _entries; }
            set
            {
                // Only swapping the whole collection raises "Entries"; adds and removes inside it
                // are signalled by the collection itself.
                _entries = value;
                OnPropertyChanged("Entries");
            }
        }
        public CustomerCountListViewModel(ObservableCollection<CustomerCount> customerCounts)
        {
            Entries = customerCounts;
        }
    }
}

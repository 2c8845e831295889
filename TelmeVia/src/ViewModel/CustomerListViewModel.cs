/*
 * Exposes a collection of CustomerData as Entries for list binding.
 */
using TelmeVia.Model;
using System.Collections.ObjectModel;

namespace TelmeVia.ViewModel
{
    public class CustomerListViewModel : BaseViewModel
    {
        private ObservableCollection<CustomerData> _entries;
        public ObservableCollection<CustomerData> Entries
        {
            get { return _entries; }
            set
            {
                // Assigning a new collection raises "Entries"; item-level changes are signalled by
                // the ObservableCollection itself.
                _entries = value;
                OnPropertyChanged("Entries");
            }
        }
        public CustomerListViewModel(ObservableCollection<CustomerData> customerDatas)
        {
            Entries = customerDatas;
        }
    }
}

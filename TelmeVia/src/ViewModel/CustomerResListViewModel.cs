/*
 * Exposes a CustomerResourceData collection as Entries for list binding.
 */
using TelmeVia.Model;
using System.Collections.ObjectModel;

namespace TelmeVia.ViewModel
{
    public class CustomerResListViewModel : BaseViewModel
    {
        private ObservableCollection<CustomerResourceData> _entries;
        public ObservableCollection<CustomerResourceData> Entries
        {
            get { return _entries; }
            set
            {
                // Only replacing the collection raises "Entries"; per-item edits inside a
                // CustomerResourceData are not reported from here.
                _entries = value;
                OnPropertyChanged("Entries");
            }
        }
        public CustomerResListViewModel(ObservableCollection<CustomerResourceData> customerResourceDatas)
        {
            Entries = customerResourceDatas;
        }
    }
}

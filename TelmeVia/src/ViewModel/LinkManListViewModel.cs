/*
 * Exposes a LinkMan collection as Entries for list binding.
 */
using TelmeVia.Model;
using System.Collections.ObjectModel;

namespace TelmeVia.ViewModel
{
    public class LinkManListViewModel : BaseViewModel
    {
        private ObservableCollection<LinkMan> _entries;
        public ObservableCollection<LinkMan> Entries
        {
            get { return _entries; }
            set
            {
                // Replacing the collection raises "Entries"; changes to its contents are signalled
                // by the ObservableCollection itself.
                _entries = value;
                OnPropertyChanged("Entries");
            }
        }
        public LinkManListViewModel(ObservableCollection<LinkMan> linkMen)
        {
            Entries = linkMen;
        }
    }
}

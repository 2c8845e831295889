/*
 * Exposes a collection of FSCdrInfo records as Entries for binding.
 */
using TelmeVia.Model;
using System.Collections.ObjectModel;

namespace TelmeVia.ViewModel
{
    public class FSCdrInfoListViewModel : BaseViewModel
    {
        private ObservableCollection<FSCdrInfo> _entries;
        public ObservableCollection<FSCdrInfo> Entries
        {
            get { return _entries; }
            set
            {
                // Swapping the whole collection raises "Entries"; additions and removals inside it
                // come through the collection's own change event.
                _entries = value;
                OnPropertyChanged("Entries");
            }
        }
        public FSCdrInfoListViewModel(ObservableCollection<FSCdrInfo> fSCdrInfos)
        {
            Entries = fSCdrInfos;
        }
    }
}

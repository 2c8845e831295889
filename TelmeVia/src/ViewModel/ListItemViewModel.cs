/*
 * Exposes a ListItem collection as Entries for binding.
 */
using TelmeVia.Model;
using System.Collections.ObjectModel;

namespace TelmeVia.ViewModel
{
    public class ListItemViewModel : BaseViewModel
    {
        private ObservableCollection<ListItem> _entries;
        public ObservableCollection<ListItem> Entries
        {
            get { return _entries; }
            set
            {
                // Only assigning a new collection raises "Entries"; item additions and removals
                // are signalled by the collection.
                _entries = value;
                OnPropertyChanged("Entries");
            }
        }
        public ListItemViewModel(ObservableCollection<ListItem> listItems)
        {
            Entries = listItems;
        }
    }
}

/*
 * Wraps a single CustomerResourceData in Entry and raises "Entry" when it is replaced.
 */
using TelmeVia.Model;

namespace TelmeVia.ViewModel
{
    public class CustomerResViewModel : BaseViewModel
    {
        private CustomerResourceData _entry;
        public CustomerResourceData Entry
        {
            get { return _entry; }
            set
            {
                _entry = value;
                OnPropertyChanged("Entry");
            }
        }
        public CustomerResViewModel(CustomerResourceData customerResourceData)
        {
            // Assigning through the setter raises the event at construction, when nothing can have
            // subscribed yet.
            Entry = customerResourceData;
        }
    }
}

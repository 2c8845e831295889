/*
 * Wraps a single LinkMan in Entry for binding.
 */
using TelmeVia.Model;

namespace TelmeVia.ViewModel
{
    public class LinkManViewModel : BaseViewModel
    {
        private LinkMan _entry;
        public LinkMan Entry
        {
            get { return _entry; }
            set
            {
                // Every assignment raises "Entry", even when the value is unchanged.
                _entry = value;
                OnPropertyChanged("Entry");
            }
        }
        public LinkManViewModel(LinkMan linkMan)
        {
            Entry = linkMan;
        }
    }
}

/*
 * Wraps one CallTraffic in a bindable Entry property.
 */
using TelmeVia.Model;

namespace TelmeVia.ViewModel
{
    public class CallTrafficViewModel : BaseViewModel
    {
        private CallTraffic _entry;
        public CallTraffic Entry
        {
            get { return _entry; }
            set
            {
                // The change is raised every time, even when the same object is assigned again.
                _entry = value;
                OnPropertyChanged("Entry");
            }
        }
        public CallTrafficViewModel(CallTraffic callTraffic)
        {
            // The constructor goes through the setter, so the event fires before anyone can have
            // subscribed.
            Entry = callTraffic;
        }
    }
}

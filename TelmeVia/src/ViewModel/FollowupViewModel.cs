/*
 * Wraps one CustomerFollowup in Entry and reports its replacement.
 */
using TelmeVia.Model;

namespace TelmeVia.ViewModel
{
    public class FollowupViewModel : BaseViewModel
    {
        private CustomerFollowup _entry;
        public CustomerFollowup Entry
        {
            get { return _entry; }
            set
            {
                // The change is raised even if the same follow-up is assigned again.
                _entry = value;
                OnPropertyChanged("Entry");
            }
        }
        public FollowupViewModel(CustomerFollowup customerFollowup)
        {
            Entry = customerFollowup;
        }
    }
}

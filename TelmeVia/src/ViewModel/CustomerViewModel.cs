/*
 * Wraps one CustomerData in Entry for detail binding.
 */
using TelmeVia.Model;

namespace TelmeVia.ViewModel
{
    public class CustomerViewModel : BaseViewModel
    {
        private CustomerData _entry;
        public CustomerData Entry
        {
            get { return _entry; }
            set
            {
                // The event fires on every assignment, without comparing against the previous
                // value.
                _entry = value;
                OnPropertyChanged("Entry");
            }
        }
        public CustomerViewModel(CustomerData customerData)
        {
            Entry = customerData;
        }
    }
}

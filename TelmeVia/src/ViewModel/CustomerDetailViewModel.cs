/*
 * Wraps one CustomerDetail in Entry and reports each assignment to bound views.
 */
using TelmeVia.Model;

namespace TelmeVia.ViewModel
{
    public class CustomerDetailViewModel : BaseViewModel
    {
        private CustomerDetail _entry;
        public CustomerDetail Entry
        {
            get { return _entry; }
            set
            {
                _entry = value;
                OnPropertyChanged("Entry");
            }
        }
        public CustomerDetailViewModel(CustomerDetail customerDetail)
        {
            // The setter runs here too, so Entry holds the argument, null included.
            Entry = customerDetail;
        }
    }
}

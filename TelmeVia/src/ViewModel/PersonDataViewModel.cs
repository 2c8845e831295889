/*
 * Wraps one PersonalData in Entry and reports each replacement.
 */
using TelmeVia.Model;

namespace TelmeVia.ViewModel
{
    public class PersonDataViewModel : BaseViewModel
    {
        private PersonalData _entry;
        public PersonalData Entry
        {
            get { return _entry; }
            set
            {
                // The notification fires without checking whether the value actually changed.
                _entry = value;
                OnPropertyChanged("Entry");
            }
        }
        public PersonDataViewModel(PersonalData personalData)
        {
            Entry = personalData;
        }
    }
}

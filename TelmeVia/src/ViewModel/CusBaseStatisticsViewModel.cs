/*
 * Holds one CusBaseStatistics in Entry so bindings can observe its replacement.
 */
using TelmeVia.Model;

namespace TelmeVia.ViewModel
{
    public class CusBaseStatisticsViewModel : BaseViewModel
    {
        private CusBaseStatistics _entry;
        public CusBaseStatistics Entry
        {
            get { return _entry; }
            set
            {
                _entry = value;
                OnPropertyChanged("Entry");
            }
        }
        public CusBaseStatisticsViewModel(CusBaseStatistics cusBaseStatistics)
        {
            Entry = cusBaseStatistics;
        }
    }
}

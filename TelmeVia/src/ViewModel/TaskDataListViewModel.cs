/*
 * Exposes a TaskData collection as Entries for binding.
 */
using TelmeVia.Model;
using System.Collections.ObjectModel;

namespace TelmeVia.ViewModel
{
    public class TaskDataListViewModel : BaseViewModel
    {
        private ObservableCollection<TaskData> _entries;
        public ObservableCollection<TaskData> Entries
        {
            get { return _entries; }
            set
            {
                // Replacing the collection raises "Entries"; changes inside the list are signalled
                // by the ObservableCollection itself.
                _entries = value;
                OnPropertyChanged("Entries");
            }
        }
        public TaskDataListViewModel(ObservableCollection<TaskData> taskDatas)
        {
            Entries = taskDatas;
        }
    }
}

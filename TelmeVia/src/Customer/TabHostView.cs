using System.Collections.ObjectModel;
using TelmeVia.Utilities.Enum;
using Xam.Plugin.TabView;

namespace TelmeVia.Customer
{
    /// <summary>
    /// The two tabs of a task's resources: not yet dialled (index 0) and dialled (index 1); the page
    /// puts its lists in them.
    /// </summary>
    public class TabHostView
    {
        public ObservableCollection<TabItem> Prepare()
        {
            return new ObservableCollection<TabItem>
            {
                new TabItem(DialTaskType.UnDialTask, null),
                new TabItem(DialTaskType.DialedTask, null)
            };
        }
    }
}

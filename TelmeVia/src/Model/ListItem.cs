/*
 * Backs one row of a bound list. Count and IsNewVisible notify bindings when set, while Title,
 * FontImageSource and IsToggled do not notify.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace TelmeVia.Model
{
    public class ListItem : INotifyPropertyChanged
    {
        public string Title { get; set; }
        public FontImageSource FontImageSource { get; set; }
        public bool IsToggled { get; set; }
        private int count;
        /// <summary>
        /// Setting Count raises PropertyChanged on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public int Count { get => count; set { count = value; OnPropertyChanged(); } }
        private bool isNewVisible;
        public bool IsNewVisible { get => isNewVisible; set { isNewVisible = value; OnPropertyChanged(); } }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

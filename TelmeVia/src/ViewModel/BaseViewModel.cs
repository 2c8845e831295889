/*
 * Base for the view models below, giving them a PropertyChanged event raised through one protected
 * helper.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TelmeVia.ViewModel
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected BaseViewModel()
        {
        }
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers this does nothing; CallerMemberName supplies the calling
            // property's name when no name is passed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * Base for the view models: raises PropertyChanged, taking the caller's member name when none is
 * passed and doing nothing without subscribers.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DraleRen.ViewModel
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

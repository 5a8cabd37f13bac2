/*
 * Checkable named item for data binding. Setting IsChecked raises PropertyChanged every time, even
 * when the value is unchanged, while Name raises nothing.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DraleRen.Models
{
    public class RobotBrand : INotifyPropertyChanged
    {
        public string Name { get; set; }

        private bool _isChecked;
        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                _isChecked = value;
                // The name is passed explicitly here, although CallerMemberName would supply the
                // same string.
                OnPropertyChanged(nameof(IsChecked));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

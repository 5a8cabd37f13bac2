/*
 * Main installer window that sets a MainWindowViewModel as its data context and can be dragged by
 * holding the left mouse button on it.
 */
using System.Windows;
using DraleRen.ViewModel;
using System.Windows.Input;

namespace DraleRen.Views
{
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();

            DataContext = new MainWindowViewModel();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(e.ChangedButton == MouseButton.Left)
                DragMove();
        }
    }
}

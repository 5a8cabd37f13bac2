/*
 * Cancel dialog bound to a CancelInstallationViewModel. Its buttons either close only this dialog
 * or shut down the whole application, and the dialog can be dragged with the left mouse button.
 */
using System.Windows;
using System.Windows.Input;
using DraleRen.Helpers;
using DraleRen.ViewModel;

namespace DraleRen.Views
{
    /// <summary>
    /// Interaction logic for CancelInstallationView.xaml
    /// </summary>
    public partial class CancelInstallationView
    {
        public CancelInstallationView()
        {
            InitializeComponent();

            DataContext = new CancelInstallationViewModel();
        }

        private void CloseWindow_OnClick(object sender, RoutedEventArgs e) => Close();

        private void CloseApp_OnClick(object sender, RoutedEventArgs e) => Application.Current.Shutdown();
        
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, hence the check.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }
    }
}

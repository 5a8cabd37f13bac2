/*
 * Window opened when the process runs interactively as uninstaller.exe. It binds an
 * UninstallViewModel, closes when its close button is clicked, and can be dragged with the left
 * mouse button.
 */
using System.Windows;
using System.Windows.Input;
using DraleRen.ViewModel;

namespace DraleRen.Views
{
    /// <summary>
    /// Interaction logic for UninstallerWindow.xaml
    /// </summary>
    public partial class UninstallerWindow
    {
        public UninstallerWindow()
        {
            InitializeComponent();

            DataContext = new UninstallViewModel();
        }

        private void Close_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }
    }
}

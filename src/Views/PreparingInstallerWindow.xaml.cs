/*
 * Window shown first in default installation mode. It binds a PreparingInstallerViewModel and can
 * be dragged with the left mouse button.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using DraleRen.ViewModel;

namespace DraleRen.Views
{
    /// <summary>
    /// Interaction logic for PreparingInstallerWindow.xaml
    /// </summary>
    public partial class PreparingInstallerWindow
    {
        public PreparingInstallerWindow()
        {
            InitializeComponent();

            DataContext = new PreparingInstallerViewModel();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove requires the left button to be pressed.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }
    }
}

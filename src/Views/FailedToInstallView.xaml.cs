using System.Windows;
using System.Windows.Controls;

namespace DraleRen.Views
{
    /// <summary>
    /// Interaction logic for FailedToInstallView.xaml
    /// </summary>
    public partial class FailedToInstallView
    {
        /// <summary>
        /// Sets no data context of its own, unlike the windows here.
        /// </summary>
        public FailedToInstallView()
        {
            InitializeComponent();
        }
    }
}

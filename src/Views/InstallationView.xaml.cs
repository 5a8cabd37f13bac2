using System.Windows;
using System.Windows.Controls;

namespace DraleRen.Views
{
    /// <summary>
    /// Interaction logic for InstallationView.xaml
    /// </summary>
    public partial class InstallationView
    {
        /// <summary>
        /// Sets no data context of its own, unlike the windows here.
        /// </summary>
        public InstallationView()
        {
            InitializeComponent();
        }
    }
}

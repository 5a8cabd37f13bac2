using System.Windows;
using System.Windows.Controls;

namespace DraleRen.Views
{
    /// <summary>
    /// Interaction logic for FolderSelectorView.xaml
    /// </summary>
    public partial class FolderSelectorView
    {
        /// <summary>
        /// Sets no data context of its own, unlike the windows here.
        /// </summary>
        public FolderSelectorView()
        {
            InitializeComponent();
        }
    }
}

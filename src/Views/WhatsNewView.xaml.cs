using System.Windows;
using System.Windows.Controls;

namespace DraleRen.Views
{
    /// <summary>
    /// Interaction logic for WhatsNewView.xaml
    /// </summary>
    public partial class WhatsNewView
    {
        /// <summary>
        /// Sets no data context of its own, unlike the windows here.
        /// </summary>
        public WhatsNewView()
        {
            InitializeComponent();
        }
    }
}

using System.Windows;
using System.Windows.Controls;

namespace DraleRen.Views.Questionnaire
{
    /// <summary>
    /// Interaction logic for UtilizingView.xaml
    /// </summary>
    public partial class UtilizingView
    {
        /// <summary>
        /// Sets no data context of its own, unlike the windows here.
        /// </summary>
        public UtilizingView()
        {
            InitializeComponent();
        }
    }
}

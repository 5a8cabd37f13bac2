/*
 * Code-behind for the dealer notification view in the questionnaire; it only loads its XAML.
 */
using System.Windows.Controls;

namespace DraleRen.Views.Questionnaire
{
    /// <summary>
    /// Interaction logic for NotificationFromDealerView.xaml
    /// </summary>
    public partial class NotificationFromDealerView
    {
        public NotificationFromDealerView()
        {
            InitializeComponent();
        }
    }
}

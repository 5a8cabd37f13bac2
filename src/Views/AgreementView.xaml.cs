/*
 * Code-behind for the agreement view; its only logic opens hyperlinks that the user clicks.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DraleRen.Infrastructure;

namespace DraleRen.Views
{
    public partial class AgreementView
    {
        public AgreementView()
        {
            InitializeComponent();
        }

        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {
            // Handles clicks bubbling up from any hyperlink in the view and passes that link's
            // address to Process.Start.
            if (e.OriginalSource is Hyperlink link)
                System.Diagnostics.Process.Start(link.NavigateUri.ToString());
        }
    }
}

/*
 * Makes the view's radio buttons act as toggles that can also be unchecked, running their bound
 * commands by hand.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RadioButton = System.Windows.Controls.RadioButton;

namespace DraleRen.Views.Questionnaire.Robots
{
    public partial class SpecifyApplicationsView
    {
        public SpecifyApplicationsView()
        {
            InitializeComponent();
        }

        private void RadioButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var radioBtn = sender as RadioButton;

            if (radioBtn == null)
                return;

            // A null state counts as unchecked and becomes checked; marking the event handled
            // stops the default click, so the command below must be run here.
            radioBtn.IsChecked = !(radioBtn.IsChecked == true);
            e.Handled = true;

            if (radioBtn.Command != null && radioBtn.Command.CanExecute(radioBtn.CommandParameter))
                radioBtn.Command.Execute(radioBtn.CommandParameter);
        }
    }
}

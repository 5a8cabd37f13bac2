/*
 * Gives the input field keyboard focus once the view loads and, by handling the preview event,
 * keeps focus from leaving wherever that handler is attached.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DraleRen.Views.Questionnaire.Robots
{
    public partial class SpecifyBrandOfRobotView
    {
        public SpecifyBrandOfRobotView()
        {
            InitializeComponent();

            Loaded += (s, e) => Keyboard.Focus(InputField);
        }

        private void TextBox_OnPreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            e.Handled = true;
        }
    }
}

/*
 * A modal WPF replacement for MessageBox with localized button captions and a title bar that can
 * be dragged. Every Show overload ends in the three-argument Show with a MessageBoxButton. That
 * method builds a new window, stores it in the static _messageBox, hides the buttons that are not
 * needed and blocks in ShowDialog. Button_Click, an instance handler, writes the shared static
 * _result and closes _messageBox. Because of these shared statics, only one box is expected to be
 * open at a time.
 */
using System.Windows;
using System.Windows.Input;

namespace DraleRen.Infrastructure.MessageBox
{
    /// <summary>
    /// Interaction logic for CustomMessageBox.xaml
    /// </summary>
    public partial class CustomMessageBox : Window
    {
        private static CustomMessageBox _messageBox;
        /// <summary>
        /// Holds the result of the button clicked. Each Show starts it as No, which a close without a
        /// button returns.
        /// </summary>
        private static MessageBoxResult _result = MessageBoxResult.No;

        /// <summary>
        /// InitializeComponent creates the named buttons, so SetLocalizedStrings must run after it.
        /// </summary>
        public CustomMessageBox()
        {
            InitializeComponent();
            SetLocalizedStrings();
        }

        private void SetLocalizedStrings()
        {
            btnOk.Content = Properties.Resources.Ok;
            btnYes.Content = Properties.Resources.Yes;
            btnNo.Content = Properties.Resources.No;
            btnCancel.Content = Properties.Resources.CancelButtonText;
        }

        /// <summary>
        /// The type only chooses the button set: Information, Error and Warning all give a single
        /// OK button and look the same.
        /// </summary>
        public static MessageBoxResult Show(string caption, string msg, MessageBoxType type)
        {
            switch (type)
            {
                case MessageBoxType.ConfirmationWithYesNo:
                    return Show(caption, msg, MessageBoxButton.YesNo);
                case MessageBoxType.ConfirmationWithYesNoCancel:
                    return Show(caption, msg, MessageBoxButton.YesNoCancel);
                case MessageBoxType.Information:
                    return Show(caption, msg, MessageBoxButton.OK);
                case MessageBoxType.Error:
                    return Show(caption, msg, MessageBoxButton.OK);
                case MessageBoxType.Warning:
                    return Show(caption, msg, MessageBoxButton.OK);
            }

            // Reached only for a type not listed above; no window is shown and No is returned.
            return MessageBoxResult.No;
        }

        public static MessageBoxResult Show(string msg, MessageBoxType type)
        {
            return Show(string.Empty, msg, type);
        }

        public static MessageBoxResult Show(string msg)
        {
            return Show(string.Empty, msg, MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string caption, string text)
        {
            return Show(caption, text, MessageBoxButton.OK);
        }

        /// <summary>
        /// Builds a new window on each call. ShowDialog blocks until the window is closed, so
        /// _result is read only after a choice or a close.
        /// </summary>
        public static MessageBoxResult Show(string caption, string text, MessageBoxButton button)
        {
            _result = MessageBoxResult.No;
            // The object initializer fills the named text elements, which already exist because
            // the constructor ran InitializeComponent.
            _messageBox = new CustomMessageBox { txtMsg = { Text = text }, MessageTitle = { Text = caption } };
            SetVisibilityOfButtons(button);
            _messageBox.ShowDialog();
            return _result;
        }

        /// <summary>
        /// Hides the buttons outside the requested set and moves focus to the least committal
        /// button left: OK for OK, No for YesNo, and Cancel for OKCancel and YesNoCancel. Hidden,
        /// unlike Collapsed, keeps each button's layout space, so the visible buttons stay in
        /// place. Any other MessageBoxButton value leaves the buttons as they are.
        /// </summary>
        private static void SetVisibilityOfButtons(MessageBoxButton button)
        {
            switch (button)
            {

                case MessageBoxButton.OK:
                    _messageBox.btnCancel.Visibility = Visibility.Hidden;
                    _messageBox.btnNo.Visibility = Visibility.Hidden;
                    _messageBox.btnYes.Visibility = Visibility.Hidden;
                    _messageBox.btnOk.Focus();
                    break;

                case MessageBoxButton.OKCancel:
                    _messageBox.btnNo.Visibility = Visibility.Hidden;
                    _messageBox.btnYes.Visibility = Visibility.Hidden;
                    _messageBox.btnCancel.Focus();
                    break;

                case MessageBoxButton.YesNo:
                    _messageBox.btnOk.Visibility = Visibility.Hidden;
                    _messageBox.btnCancel.Visibility = Visibility.Hidden;
                    _messageBox.btnNo.Focus();
                    break;

                case MessageBoxButton.YesNoCancel:
                    _messageBox.btnOk.Visibility = Visibility.Hidden;
                    _messageBox.btnCancel.Focus();
                    break;

            }
        }

        /// <summary>
        /// Maps the clicked button to its result, with None for any other sender. It then closes
        /// _messageBox, which is this window, since Show assigns it just before ShowDialog. Closing
        /// ends ShowDialog, and Show then returns _result.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (sender == btnOk)
                _result = MessageBoxResult.OK;
            else if (sender == btnYes)
                _result = MessageBoxResult.Yes;
            else if (sender == btnNo)
                _result = MessageBoxResult.No;
            else if (sender == btnCancel)
                _result = MessageBoxResult.Cancel;
            else
                _result = MessageBoxResult.None;

            _messageBox.Close();
        }

        /// <summary>
        /// DragMove works only while the left mouse button is down, so other buttons are ignored.
        /// The check lets the user drag the window by any part that passes the mouse-down event on.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }
    }
}

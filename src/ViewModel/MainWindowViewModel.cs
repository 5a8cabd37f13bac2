/*
 * Hosts the installer window: it holds the screen currently shown, starting with
 * AgreementViewModel, and decides what the close button does based on Program.InstallationStatus.
 * After completion it exits; during module installation it asks for confirmation and flags a
 * cancel that the install loop picks up; in any other state it opens a separate cancel window.
 */
using DraleRen.Commands;
using DraleRen.Helpers;
using DraleRen.Infrastructure.MessageBox;
using DraleRen.Models;
using DraleRen.Properties;
using DraleRen.Views;
using System.Windows;

namespace DraleRen.ViewModel
{
    public class MainWindowViewModel : BaseViewModel
    {
        private BaseViewModel _currentViewModel;

        public BaseViewModel CurrentViewModel
        {
            get => _currentViewModel;
            set
            {
                // Reassigning the same screen does not raise a change notification.
                if (_currentViewModel == value)
                    return;

                _currentViewModel = value;
                OnPropertyChanged(nameof(CurrentViewModel));
            }
        }

        public RelayCommand OnCloseClickCommand { get; }

        public string ProductName { get; } = Resources.MainWindowTitle;

        public string SloganText { get; } = Program.Settings.Slogan;

        public MainWindowViewModel()
        {
            CurrentViewModel = new AgreementViewModel(this);
            OnCloseClickCommand = new RelayCommand(_ => OnCloseButtonClick());
        }

        /// <summary>
        /// Only a confirmed Yes changes anything during module installation; the install loop then
        /// stops after its current module and rolls back.
        /// </summary>
        private void OnCloseButtonClick()
        {
            switch (Program.InstallationStatus)
            {
                case InstallationStatus.InstallationComplete:
                    Application.Current.Shutdown();
                    break;

                case InstallationStatus.ModulesInstallation:
                    var messageBoxResult = CustomMessageBox.Show(
                        Resources.CancelInstallation,
                        $"{Resources.CancelInstallationQuestionText}\n{Resources.InstallationWillBeCanceled}",
                        MessageBoxButton.YesNo);

                    if (messageBoxResult != MessageBoxResult.Yes)
                        return;

                    Program.InstallationStatus = InstallationStatus.ModulesInstallationCanceled;
                    Logger.Log("Installation was cancelled", Logger.LogMessageLevel.Info);
                    break;

                default:
                    // Covers every other status, including downloading, by showing
                    // CancelInstallationView.
                    var cancelInstallationView = new CancelInstallationView();
                    cancelInstallationView.Show();
                    break;
            }
        }
    }
}

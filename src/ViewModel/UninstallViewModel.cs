/*
 * Drives the uninstall window through three states using bindable visibility flags: a confirmation
 * with its buttons, a progress bar while the uninstall runs, and a result text with an OK button.
 * The Yes command runs StartUninstall, which awaits UninstallHelper.UninstallCAM and switches the
 * question text to a success or failure message. A failure is logged and also reveals the button
 * that opens the log file. OK asks UninstallHelper to delete the uninstaller executable and then
 * shuts the application down.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using DraleRen.Commands;
using DraleRen.Helpers;
using DraleRen.Infrastructure.MessageBox;
using DraleRen.Properties;

namespace DraleRen.ViewModel
{
    public class UninstallViewModel : BaseViewModel
    {

        /// <summary>
        /// Controls visibility of all buttons.
        /// </summary>
        private bool _isButtonsVisible = true;

        public bool IsButtonsVisible
        {
            get { return _isButtonsVisible; }
            set
            {
                _isButtonsVisible = value;
                OnPropertyChanged(nameof(IsButtonsVisible));
            }
        }

        /// <summary>
        /// Controls visibility of Progress bar.
        /// </summary>
        private bool _isProgressVisible;

        public bool IsProgressVisible
        {
            get { return _isProgressVisible; }
            set
            {
                _isProgressVisible = value;
                OnPropertyChanged(nameof(IsProgressVisible));
            }
        }

        /// <summary>
        /// Controls visiblity of Ok button.
        /// </summary>
        private bool _isOkButtonVisible;

        public bool IsOkButtonVisible
        {
            get { return _isOkButtonVisible; }
            set
            {
                _isOkButtonVisible = value;
                OnPropertyChanged(nameof(IsOkButtonVisible));
            }
        }


        /// <summary>
        /// Controls visiblity of ViewLogs button.
        /// </summary>
        private bool _isViewLogsButtonVisible;

        public bool IsViewLogsButtonVisible
        {
            get { return _isViewLogsButtonVisible; }
            set
            {
                _isViewLogsButtonVisible = value;
                OnPropertyChanged(nameof(IsViewLogsButtonVisible));
            }
        }


        //REMARK: Changeable Texts

        /// <summary>
        /// Logic for Text inside TitleBar
        /// </summary>
        private string _titleText = Resources.UninstallWindowTitle;

        public string TitleText
        {
            get { return _titleText; }
            set
            {
                _titleText = value;
                OnPropertyChanged(nameof(TitleText));
            }
        }

        /// <summary>
        /// Logic for Status text - CustomProgressbar
        /// </summary>
        private string _uninstallationStatus;

        public string UninstallationStatus
        {
            get { return _uninstallationStatus; }
            set
            {
                _uninstallationStatus = value;
                OnPropertyChanged(nameof(UninstallationStatus));
            }
        }

        /// <summary>
        /// Logic for UninstallQuestion text
        /// </summary>
        private string _uninstallQuestionText = Resources.UninstallQuestionText;

        public string UninstallQuestionText
        {
            get { return _uninstallQuestionText; }
            set
            {
                _uninstallQuestionText = value;
                OnPropertyChanged(nameof(UninstallQuestionText));
            }
        }

        public RelayCommand OnYesClickCommand { get; }
        public RelayCommand OnOkClickCommand { get; }
        public RelayCommand OnViewLogsClickCommand { get; }
        public string ViewLogsButtonText { get; } = Resources.ViewLogsButtonText;
        public string CancelButtonText { get; } = Resources.CancelButtonText;
        public string YesButtonText { get; } = Resources.YesImSureButtonText;
        public string OkButtonText { get; } = Resources.Ok;

        public UninstallViewModel()
        {
            // The command does not await the async lambda, but StartUninstall catches exceptions
            // from the uninstall itself and turns them into the failure text.
            OnYesClickCommand = new RelayCommand(async _  => await StartUninstall());
            OnOkClickCommand = new RelayCommand(d => CloseApp());
            OnViewLogsClickCommand = new RelayCommand(d => OpenLogFile());
        }

        /// <summary>
        /// Method for deploying uninstaller
        /// </summary>
        private async Task StartUninstall()
        {
            // Hides the confirmation buttons for the rest of the window's life; afterwards only
            // OK, and on failure View Logs, are shown.
            IsButtonsVisible = false;
            IsProgressVisible = true;

            try
            {
                UninstallationStatus = Resources.UninstallInProgress;

                // Uninstall process
                await UninstallHelper.UninstallCAM();
                // Reached only when UninstallCAM completes without throwing.
                UninstallQuestionText = Resources.ProductIsUninstalled;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                // View Logs appears only on this failure path, next to OK.
                IsViewLogsButtonVisible = true;
                UninstallQuestionText = Resources.FailedToUninstall;
            }

            // Runs after both the success and the failure path, so the progress bar is hidden and
            // OK appears either way.
            IsProgressVisible = false;
            IsOkButtonVisible = true;
        }

        private void CloseApp()
        {
            // The uninstaller executable is deleted before shutdown is requested.
            UninstallHelper.DeleteUninstallerExe();
            Application.Current.Shutdown();
        }

        private void OpenLogFile()
        {
            // An existing log file's path is handed to Process.Start. Otherwise the message box
            // shows the file name and its folder separately.
            if (File.Exists(Logger.LogFn))
            {
                Process.Start(Logger.LogFn);
            }
            else
            {
                Logger.Log($"Log file not found, path - {Logger.LogFn}", Logger.LogMessageLevel.Info);
                CustomMessageBox.Show($"{Resources.LogFile} {Path.GetFileName(Logger.LogFn)} {Resources.NotFoundInFolder}:\n{Path.GetDirectoryName(Logger.LogFn)}");
            }

        }
    }
}

/*
 * Backs the installation-failed screen: it shows a build timestamp derived from the assembly
 * version and offers three actions. View logs opens the logger's file or, when it is missing,
 * tells the user where it was expected; close opens the cancel-installation window; try again
 * replaces the main window's screen with a new AgreementViewModel, which reruns its startup
 * checks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using DraleRen.Commands;
using DraleRen.Helpers;
using DraleRen.Infrastructure.MessageBox;
using DraleRen.Models;
using DraleRen.Properties;
using DraleRen.Views;

namespace DraleRen.ViewModel
{
    public class FailedToInstallViewModel : BaseViewModel
    {
        private string _version;

        public string FailedToInstallText { get; } = Resources.FailedToInstallText;
        public string ErrorOccuredText { get; } = Resources.ErrorOccuredText;
        public string ViewLogsButtonText { get; } = Resources.ViewLogsButtonText;
        public string TryAgainButtonText { get; } = Resources.TryAgainButtonText;
        public string CancelButtonText { get; } = Resources.CancelButtonText;

        public string Version
        {
            get => _version;
            set
            {
                _version = value;
                OnPropertyChanged(nameof(Version));
            }
        }

        public RelayCommand OnViewLogsClickCommand { get; }
        public RelayCommand OnCloseClickCommand { get; }
        public RelayCommand OnTryAgainClickCommand { get; }

        public FailedToInstallViewModel(MainWindowViewModel mainViewModel)
        {
            CheckVersion();

            OnViewLogsClickCommand = new RelayCommand(_ => OpenLogFile());
            // Only opens the confirmation window; this view model does nothing further with its
            // outcome.
            OnCloseClickCommand = new RelayCommand(_ => new CancelInstallationView().Show());
            OnTryAgainClickCommand = new RelayCommand(_ => mainViewModel.CurrentViewModel = new AgreementViewModel(mainViewModel));
        }

        private void CheckVersion()
        {
            Logger.Log("Start check build version", Logger.LogMessageLevel.Info);
            // Accepts only four dot-separated digit groups; any other version string leaves
            // Version null.
            var regex = new Regex(@"^([0-9]*)\.([0-9]*)\.([0-9]*)\.([0-9]*)$");
            var currentVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            if (regex.Matches(currentVersion).Count > 0)
            {
                var versionArray = currentVersion.Split('.');
                // Reads the build number as days and the revision as two-second units after the
                // fixed base, e.g. 1.0.7000.21600 adds 7000 days plus 21600 * 2 = 43200 seconds,
                // which is twelve hours.
                var date = new DateTime(2000, 1, 1).ToUniversalTime().AddDays(Convert.ToDouble(versionArray[2]))
                    .AddSeconds(Convert.ToDouble(versionArray[3]) * 2).ToLocalTime();
                // Formats the result as day-month-year and 24-hour time after the Version label.
                Version = string.Format("{0} {1:dd-MM-yyyy HH:mm}", Resources.Version, date);
            }
            else
            {
                Logger.Log("Failed to check build version - " + currentVersion, Logger.LogMessageLevel.Info);
            }

            Logger.Log("Build version successfully checked - " + Version, Logger.LogMessageLevel.Info);
        }

        private void OpenLogFile()
        {
            if (File.Exists(Logger.LogFn))
            {
                Process.Start(Logger.LogFn);
            }
            else
            {
                Logger.Log("Log file not found, path - " + Logger.LogFn, Logger.LogMessageLevel.Info);
                // Shows the expected file name and its folder on separate lines so the user can
                // look for it by hand.
                CustomMessageBox.Show(Resources.LogFile + " " + Path.GetFileName(Logger.LogFn) + " " + Resources.NotFoundInFolder + ":\n" +
                                           Path.GetDirectoryName(Logger.LogFn));
            }
        }
    }
}

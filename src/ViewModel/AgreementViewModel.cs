/*
 * Drives the first installer screen: it shows the license and its captions, checks in the
 * background whether the machine can reach an office-only address, and lets the user pick a custom
 * manifest or switch to building a distribution. The install and floppy-disk commands both end in
 * ChangeViewModel, which replaces the main window's current screen with a FolderSelectorViewModel
 * carrying the chosen manifest path. In offline installation mode the network check is skipped and
 * the bundled manifest is preselected. The office check writes the shared Program.IsInsideOffice
 * flag, while distribution mode writes Program.InstallerMode.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using DraleRen.Commands;
using DraleRen.Helpers;
using DraleRen.Infrastructure;
using DraleRen.Infrastructure.MessageBox;
using DraleRen.Models;
using DraleRen.Properties;
using Path = System.IO.Path;

namespace DraleRen.ViewModel
{
    public class AgreementViewModel : BaseViewModel
    {
        private readonly MainWindowViewModel _mainViewModel;
        private bool _isCustomManifestVisible;
        private bool _isFloppyDiskButtonVisible = true;
        /// <summary>
        /// Empty means no manifest was chosen; whatever this holds when ChangeViewModel runs is
        /// handed to the folder selector.
        /// </summary>
        private string _selectedCustomManifest = "";

        public string LicenseAgreementPath { get; } = App.Settings.LicenseAgreementPath;
        public string AcceptTermsCheckBoxText { get; } = Resources.AcceptTermsCheckBoxText;
        public string InstallButtonText { get; } = Resources.InstallButtonText;
        public string CustomManifestCheckBoxText { get; } = Resources.CustomManifestCheckBoxText;

        public bool IsCustomManifestVisible
        {
            get => _isCustomManifestVisible;
            set
            {
                _isCustomManifestVisible = value;
                OnPropertyChanged(nameof(IsCustomManifestVisible));
            }
        }

        public bool IsFloppyDiskButtonVisible
        {
            get => _isFloppyDiskButtonVisible;
            set
            {
                _isFloppyDiskButtonVisible = value;
                OnPropertyChanged(nameof(IsFloppyDiskButtonVisible));
            }
        }

        public RelayCommand OnInstallClickCommand { get; }
        public RelayCommand CustomManifestCheckedCommand { get; }
        public RelayCommand  OnFloppyDiskClickCommand { get; }

        public AgreementViewModel(MainWindowViewModel mainViewModel)
        {
            // OnInitialize is async void, so the constructor carries on at its first await, and
            // visibility changes from the office check arrive later through property change
            // notifications.
            OnInitialize();

            _mainViewModel = mainViewModel;

            OnInstallClickCommand = new RelayCommand(_ => ChangeViewModel());
            // The view must pass the checkbox state as a bool; the unboxing cast throws on null or
            // any other type.
            CustomManifestCheckedCommand = new RelayCommand(isChecked => ChooseCustomManifest((bool) isChecked));
            OnFloppyDiskClickCommand = new RelayCommand(_ => EnableDistributionCreationMode());
        }

        private async void OnInitialize()
        {
            if (Program.InstallerMode == InstallerMode.OfflineInstallation)
            {
                IsFloppyDiskButtonVisible = false;
                // Points at Modules/<main manifest name> beside the running executable, so the
                // bundled manifest is used without asking the user.
                _selectedCustomManifest = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule
                    ?.FileName), "Modules", Program.Settings.MainManifestName);
                return;
            }

            await CheckDeveloperMode();
        }

        private async Task CheckDeveloperMode()
        {
            Logger.Log("Check office IP", Logger.LogMessageLevel.Info);
            var httpClient = HttpClientSingleton.GetClient();

            try
            {
                // Office membership is decided by a substring check on the response body; any
                // request failure lands in the catch and leaves both flags untouched.
                var response = await httpClient.GetStringAsync(App.Settings.IsInsideOfficeUrlDecoded);

                if (response.Contains(App.Settings.IsInsideOfficeControlValue))
                {
                    Logger.Log("IP belongs to office", Logger.LogMessageLevel.Info);
                    IsCustomManifestVisible = true;
                    Program.IsInsideOffice = true;
                }
            }
            catch (Exception)
            {
                Logger.Log("IP not belongs to office", Logger.LogMessageLevel.Info);
            }
        }

        private void ChangeViewModel()
        {
            _mainViewModel.CurrentViewModel = new FolderSelectorViewModel(_mainViewModel, _selectedCustomManifest);
        }

        private void ChooseCustomManifest(bool isChecked)
        {
            // Unchecking drops the manifest picked earlier; only checking opens the dialog.
            if (!isChecked)
            {
                _selectedCustomManifest = "";
                return;
            }

            var executingPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Opens in the assembly's folder, falling back to the root of drive C when that folder
            // cannot be determined.
            var fileDialog = new Microsoft.Win32.OpenFileDialog()
            {
                Filter = "Manifest files (*.install)|*.install|All files (*.*)|*.*;",
                FilterIndex = 0,
                InitialDirectory = executingPath ?? "C:\\",
                Multiselect = false
            };

            // Cancelling leaves the previous value in place, which is empty if nothing was chosen
            // before.
            if (fileDialog.ShowDialog() != true) return;

            _selectedCustomManifest = fileDialog.FileName;
        }

        private void EnableDistributionCreationMode()
        {
            var isConfirmed = CustomMessageBox.Show(
                Resources.CreateDistribution,
                Resources.CreateDiskInstallerQuestion,
                MessageBoxButton.YesNo) == MessageBoxResult.Yes;

            if (!isConfirmed) return;
            
            // The global mode is set before switching screens so the folder selector is created
            // while distribution mode is already in effect.
            Program.InstallerMode = InstallerMode.CreatingDistribution;
            ChangeViewModel();
        }
    }
}

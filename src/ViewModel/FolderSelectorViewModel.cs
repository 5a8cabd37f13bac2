 /*
  * Runs the installer page where the user picks a target folder and optional modules. The
  * constructor starts an async initialization that clears the temp folder, gets the main manifest
  * (downloaded, or taken from the given path), loads module entries into ModuleList, then fills
  * the version and timestamp labels and enables the controls. The help and projects checkbox
  * properties flip NeedInstall on matching modules and recompute the gigabyte figure, whose
  * formula depends on Program.InstallerMode. Next writes the selection into the static
  * InstallOptions and switches the main view model to installation; an initialization failure
  * switches it to the failure view instead.
  */
 using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DraleRen.Commands;
using DraleRen.Helpers;
using DraleRen.Infrastructure.MessageBox;
using DraleRen.Models;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace DraleRen.ViewModel
{
    public class FolderSelectorViewModel: BaseViewModel
    {
        /// <summary>
        /// Default target is Program Files\CompanyName\ProductName; a null product name becomes "",
        /// which Path.Combine skips, so the path ends at the company folder.
        /// </summary>
        private string _installPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), Program.Settings.CompanyName, Program.Settings.ProductName ?? "");
        private readonly MainWindowViewModel _mainViewModel;
        /// <summary>
        /// Starts as the constructor argument; OnInitialize may replace it with a downloaded path
        /// or a temp-folder copy before module manifests are read from it.
        /// </summary>
        private string _manifestPath;

        public string InstallPath
        {
            get => _installPath;
            set
            {
                _installPath = value;
                OnPropertyChanged("InstallPath");
            }
        }

        public string RequiredSpace
        {
            get => _requiredSpace;
            set
            {
                _requiredSpace = value;
                OnPropertyChanged("RequiredSpace");
            }
        }

        public string KernelVersion
        {
            get => _kernelVersion;
            set
            {
                _kernelVersion = value;
                OnPropertyChanged("KernelVersion");
            }
        }

        public string TimeStamp
        {
            get => _timeStamp;
            set
            {
                _timeStamp = value;
                OnPropertyChanged("TimeStamp");
            }
        }

        public bool IsCheckboxPanelVisible
        {
            get => _isCheckboxPanelVisible;
            set
            {
                _isCheckboxPanelVisible = value;
                OnPropertyChanged("IsCheckboxPanelVisible");
            }
        }

        public bool IsHelpNeeded
        {
            get => _isHelpNeeded;
            set
            {
                _isHelpNeeded = value;
                OnPropertyChanged("IsHelpNeeded");
                // First throws if no module name contains "help" (case-sensitive), so this setter
                // only works once ModuleList is loaded; the checkbox stays disabled until
                // OnInitialize finishes.
                ModuleList.First(x => x.Name.Contains("help")).NeedInstall = value;
                UpdateRequiredSpace();
            }
        }

        public bool IsProjectsNeeded
        {
            get => _isProjectsNeeded;
            set
            {
                _isProjectsNeeded = value;
                OnPropertyChanged("IsProjectsNeeded");
                // Same rule as IsHelpNeeded: ModuleList must already hold a module whose name
                // contains "projects".
                ModuleList.First(x => x.Name.Contains("projects")).NeedInstall = value;
                UpdateRequiredSpace();
            }
        }

        public bool IsShortcutNeeded
        {
            get => _isShortcutNeeded;
            set
            {
                _isShortcutNeeded = value;
                OnPropertyChanged("IsShortcutNeeded");
            }
        }

        public bool IsHelpCheckboxEnabled
        {
            get => _isHelpCheckboxEnabled;
            set
            {
                _isHelpCheckboxEnabled = value;
                OnPropertyChanged("IsHelpCheckboxEnabled");
            }
        }

        public bool IsProjectsCheckboxEnabled
        {
            get => _isProjectsCheckboxEnabled;
            set
            {
                _isProjectsCheckboxEnabled = value;
                OnPropertyChanged("IsProjectsCheckboxEnabled");
            }
        }

        public bool IsNextButtonEnabled
        {
            get => _isNextButtonEnabled;
            set
            {
                _isNextButtonEnabled = value;
                OnPropertyChanged("IsNextButtonEnabled");
            }
        }

        /// <summary>
        /// Filled in place by InstallerHelper.DownloadModulesManifests during OnInitialize; it is
        /// empty until then.
        /// </summary>
        public List<Module> ModuleList { get; set; } = new List<Module>();
        
        public RelayCommand ChooseInstallDirCommand { get; }

        public RelayCommand OnNextClickCommand { get; }

        /// <summary>
        /// "..." is shown in the labels until OnInitialize replaces these values.
        /// </summary>
        private string _kernelVersion = "...";
        private string _requiredSpace = "...";
        private string _timeStamp = "...";
        private bool _isCheckboxPanelVisible = true;
        private bool _isProjectsCheckboxEnabled;
        private bool _isProjectsNeeded;
        private bool _isHelpNeeded;
        private bool _isHelpCheckboxEnabled;
        /// <summary>
        /// Next stays disabled until initialization succeeds, so ChangeViewModel never runs on an
        /// empty module list.
        /// </summary>
        private bool _isNextButtonEnabled;
        private bool _isShortcutNeeded;

        public FolderSelectorViewModel(MainWindowViewModel mainViewModel, string selectedManifestPath)
        {
            _mainViewModel = mainViewModel;
            _manifestPath = selectedManifestPath;

            // OnInitialize is async void, so the constructor continues at its first incomplete
            // await and the commands below are assigned before loading finishes.
            OnInitialize();

            ChooseInstallDirCommand = new RelayCommand(_ => ChooseInstallDirectory());
            OnNextClickCommand = new RelayCommand(_ => ChangeViewModel());
        }

        public string LocationLabelText { get; } = Properties.Resources.LocationLabelText;

        public string RequiredDiskSpaceText { get; } = Properties.Resources.RequiredDiskSpaceText;

        public string KernelVersionText { get; } = Properties.Resources.KernelVersionText;

        public string TimestampText { get; } = Properties.Resources.TimestampText;

        public string GbSizeText { get; } = Properties.Resources.GbSizeText;

        public string CreateShortcutCheckboxText { get; } = Properties.Resources.CreateShortcutCheckboxText;

        public string InstallProjectsCheckboxText { get; } = Properties.Resources.InstallProjectsCheckboxText;

        public string InstallHelpCheckboxText { get; } = Properties.Resources.InstallHelpCheckboxText;

        public string NextButtonText { get; } = Properties.Resources.NextButtonText;
        
        /// <summary>
        /// Exceptions from the temp cleanup and from manifest loading are caught here; the failure
        /// path replaces this page rather than rethrowing.
        /// </summary>
        private async void OnInitialize()
        {
            try
            {
                Logger.Log("Delete temp folder, path - " + Program.TempFolder, Logger.LogMessageLevel.Info);
                // Recursive delete of leftovers; any failure, including a missing folder, is
                // logged and ignored.
                Directory.Delete(Program.TempFolder, true);
                Logger.Log("Temp folder has been deleted", Logger.LogMessageLevel.Info);
            }
            catch (Exception e)
            {
                Logger.Log("Error during temp folder deletion", Logger.LogMessageLevel.Info);
                Logger.Error(e);
            }
            
            try
            {
                //Special offline mode configuration
                if (Program.InstallerMode == InstallerMode.CreatingDistribution)
                {
                    // Distribution mode writes to Desktop\"ProductName offline" instead of Program
                    // Files.
                    InstallPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), Program.Settings.ProductName + " offline");
                    // The panel is hidden because every module is forced into a distribution
                    // further down.
                    IsCheckboxPanelVisible = false;
                    //Pause to let's view model change
                    await Task.Delay(500);
                    //Empty folder checking
                    while (Directory.Exists(InstallPath) && !DirectoryHelper.IsDirectoryEmpty(InstallPath))
                    {
                        // The loop repeats until the folder is missing or empty: Yes wipes and
                        // recreates it, No opens the picker and the new path is checked again;
                        // cancelling the picker keeps the same path, so the question comes back.
                        if (CustomMessageBox.Show(Properties.Resources.ConfirmationOfFolderCleanup, Properties.Resources.ConfirmationOfFolderCleanupQuestion, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            Logger.Log("Installation folder is not empty, cleaning", Logger.LogMessageLevel.Info);
                            Directory.Delete(InstallPath, true);
                            Directory.CreateDirectory(InstallPath);
                            Logger.Log("Installation folder has been cleared", Logger.LogMessageLevel.Info);
                        }
                        else
                        {
                            ChooseInstallDirectory();
                        }
                    }

                    // With no preselected manifest the main manifest is downloaded.
                    if (string.IsNullOrEmpty(_manifestPath))
                    {
                        Logger.Log("Manifest path is empty", Logger.LogMessageLevel.Info);
                        _manifestPath = await InstallerHelper.DownloadMainManifest();
                    }
                    else
                    {
                        Logger.Log("Manifest path is not empty", Logger.LogMessageLevel.Info);
                        //Copying preselected manifest in temp folder
                        var manifestTempPath = Path.Combine(Program.TempFolder, Program.Settings.MainManifestName);
                        Logger.Log("Copy manifest from " + _manifestPath + " to " + manifestTempPath, Logger.LogMessageLevel.Info);
                        // Overwrites any earlier copy; later steps read the manifest from the temp
                        // location.
                        File.Copy(_manifestPath, manifestTempPath, true);
                        _manifestPath = manifestTempPath;
                    }
                }
                else
                {
                    // Other modes use the given manifest path as is, downloading only when none
                    // was passed.
                    _manifestPath = string.IsNullOrEmpty(_manifestPath) ? await InstallerHelper.DownloadMainManifest() : _manifestPath;
                    Logger.Log("Main manifest path - " + _manifestPath, Logger.LogMessageLevel.Info);
                }

                //Downloading and parsing modules manifests
                await InstallerHelper.DownloadModulesManifests(_manifestPath, ModuleList);
            }
            catch (Exception e)
            {
                // Any error while getting or parsing manifests ends here and the user is sent to
                // the failure page.
                Logger.Error(e);
                //UX pause
                await Task.Delay(200);
                _mainViewModel.CurrentViewModel = new FailedToInstallViewModel(_mainViewModel);
                return;
            }
            
            //Selecting all modules for distribution
            if (Program.InstallerMode == InstallerMode.CreatingDistribution)
            {
                // Every module is marked, including those with no checkbox, since the panel is
                // hidden.
                ModuleList.ForEach(x => x.NeedInstall = true);
            }
            
            //Selecting modules for offline installation
            if (Program.InstallerMode == InstallerMode.OfflineInstallation)
            {
                // Set through the properties so their setters also mark the help and projects
                // modules and recompute the size.
                IsHelpNeeded = true;
                IsProjectsNeeded = true;
            }
            
            // Recomputed once for the final selection; in other modes it reflects whatever
            // NeedInstall values the modules already carry.
            UpdateRequiredSpace();
            // Requires a module named exactly "kernel"; First throws otherwise.
            KernelVersion = ModuleList.First(x => x.Name == "kernel").Version;
            TimeStamp = ModuleList.First(x => x.Name == "kernel").TimestampStr;

            // Enabled only now, after ModuleList is filled, so the checkbox setters and Next can
            // rely on it.
            IsHelpCheckboxEnabled = true;
            IsProjectsCheckboxEnabled = true;
            IsNextButtonEnabled = true;
        }

        /// <summary>
        /// Sums the sizes of modules with NeedInstall set. Example for a module with Size 1 GiB and
        /// ExtractedSize 2 GiB: default mode gives "3", distribution gives "1", offline
        /// installation gives "2".
        /// </summary>
        private void UpdateRequiredSpace()
        {
            Logger.Log("Get required space", Logger.LogMessageLevel.Info);
            //Calculation of required space in bytes
            //Packed and extracted sizes are counted by default
            long requiredSpace = ModuleList.Where(x => x.NeedInstall)
                .Sum(module => module.Size + module.ExtractedSize);

            // The default sum stays for any mode not listed here; the two cases overwrite it.
            switch (Program.InstallerMode)
            {
                case InstallerMode.CreatingDistribution:
                    //Only packed size needed for the distribution
                    requiredSpace = ModuleList.Where(x => x.NeedInstall)
                        .Sum(module => module.Size);
                    break;
                case InstallerMode.OfflineInstallation:
                    //Only extracted size needed for installation
                    requiredSpace = ModuleList.Where(x => x.NeedInstall)
                        .Sum(module => module.ExtractedSize);
                    break;
            }
            
            //Conversion to gigabytes, rounding and string conversion
            double gigabytes = requiredSpace / 1073741824d;
            // 1073741824 is 2^30 bytes, so 1610612736 bytes gives "1.5"; Math.Round uses
            // round-half-to-even, and the invariant culture keeps "." as the decimal mark.
            RequiredSpace = Math.Round(gigabytes,2).ToString(CultureInfo.InvariantCulture);
            
            Logger.Log("Required space - " + RequiredSpace + " gb", Logger.LogMessageLevel.Info);
        }

        /// <summary>
        /// Opens the picker at the deepest existing ancestor of InstallPath, so a not-yet-created
        /// target still starts the dialog near it.
        /// </summary>
        private void ChooseInstallDirectory()
        {
            Logger.Log("Selecting installation directory", Logger.LogMessageLevel.Info);
            //Default directory for file dialogue is "Program files" folder
            var fileDialogInitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            
            //Split current install path by "\"
            var installPathArray = InstallPath.Split('\\');
            
            //Cutting separated path and getting the first existing step
            for (int i = installPathArray.Length; i > 1 ; i--)
            {
                // Example: for "C:\Program Files\Co\Prod" where only "C:\Program Files" exists,
                // i=4 and i=3 fail and i=2 matches; the loop stops before i=1, so a lone first
                // part such as "C:" is never tried and Program Files is used instead.
                var formattedPath = string.Join("\\", installPathArray.Take(i));
                if (Directory.Exists(formattedPath))
                {
                    fileDialogInitialDirectory = formattedPath;
                    break;
                }
            }

            var folderPicker = new CommonOpenFileDialog
            {
                //Enable folder selection
                IsFolderPicker = true,
                InitialDirectory = fileDialogInitialDirectory
            };
            // On cancel InstallPath is left unchanged.
            if (folderPicker.ShowDialog() == CommonFileDialogResult.Ok)
            {
                InstallPath = folderPicker.FileName;
            }

            Logger.Log("Installation directory - " + InstallPath, Logger.LogMessageLevel.Info);
        }

        private void ChangeViewModel()
        {
            //Create directory if it doesn't exist
            if (!Directory.Exists(InstallPath))
            {
                // The chosen folder may not exist yet, for example a default path or a new one
                // typed in the picker.
                Directory.CreateDirectory(InstallPath);
            }

            // Only selected modules are passed, reordered by ModulesOrderHelper for installation.
            InstallOptions.ModulesToInstall = ModulesOrderHelper.ChangeOrderForInstallation(ModuleList.Where(x => x.NeedInstall).ToList());
            InstallOptions.IsShortcutNeeded = IsShortcutNeeded;
            InstallOptions.InstallPath = InstallPath;

            // InstallOptions is filled before the installation view model is created, so its
            // values are already set when that page is built.
            _mainViewModel.CurrentViewModel = new InstallationViewModel(_mainViewModel);
        }
    }
}

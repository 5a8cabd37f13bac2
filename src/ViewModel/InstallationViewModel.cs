/*
 * Runs the installer's progress screen from download to finish, starting as soon as the view model
 * is constructed. Unless the installer is offline, it downloads each selected module, tracks
 * progress by bytes and checks each file's MD5 hash, re-downloading if the hash does not match. It
 * then either builds a distribution folder, or uninstalls old modules, installs the new ones and
 * runs the post-install steps. Bindable texts and visibility flags are set at each phase so the
 * view follows along. Downloads are cancelled through a shared token source, while module
 * installation is cancelled through Program.InstallationStatus, which the close button sets and
 * the install loop polls.
 */
using DraleRen.Commands;
using DraleRen.Helpers;
using DraleRen.Infrastructure.MessageBox;
using DraleRen.Models;
using DraleRen.Properties;
using DraleRen.Utils;
using DraleRen.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Task = System.Threading.Tasks.Task;

namespace DraleRen.ViewModel
{
    public class InstallationViewModel : BaseViewModel
    {
        /// <summary>
        /// Used only to replace the window's screen with FailedToInstallViewModel when a step
        /// fails.
        /// </summary>
        private readonly MainWindowViewModel _mainViewModel;

        /// <summary>
        /// Shared by every module download; CancelDownload cancels and disposes it, so it serves
        /// one cancellation for the lifetime of this view model.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        #region Constructors

        public InstallationViewModel(MainWindowViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
            // Starts the whole sequence without awaiting it; whatever runs before its first
            // yielding await executes inside this constructor, before the navigation store and
            // commands below are assigned.
            OnInitialize();

            _navigationStore = new NavigationStore();
            // The embedded area starts on WhatsNewViewModel, which gets the same store so it can
            // switch views itself.
            _navigationStore.CurrentViewModel = new WhatsNewViewModel(_navigationStore);
            _navigationStore.CurrentViewModelChanged += OnCurrentViewModelChanged;

            // This button only affects downloads; during module installation the window's close
            // button is the way to cancel.
            OnCancelClickCommand = new RelayCommand(_ => CancelDownload());
            OnOpenButtonClickCommand = new RelayCommand(_ => OpenDistributionFolder());
        }

        #endregion

        #region ViewModelProperties

        private string _installationStatus;

        public string InstallationStatus
        {
            get => _installationStatus;
            set
            {
                _installationStatus = value;
                OnPropertyChanged(nameof(InstallationStatus));
            }
        }

        private double _currentProgress;

        public double CurrentProgress
        {
            get => _currentProgress;
            set
            {
                _currentProgress = value;
                OnPropertyChanged(nameof(CurrentProgress));
            }
        }

        /// <summary>
        /// Starts visible and is hidden once downloads end, on abort, or in offline mode.
        /// </summary>
        private bool _isCancelButtonVisible = true;

        public bool IsCancelButtonVisible
        {
            get => _isCancelButtonVisible;
            set
            {
                _isCancelButtonVisible = value;
                OnPropertyChanged(nameof(IsCancelButtonVisible));
            }
        }

        /// <summary>
        /// Disabled after all downloads finish, because the token no longer affects anything after
        /// that point.
        /// </summary>
        private bool _isCancelButtonEnable = true;

        public bool IsCancelButtonEnable
        {
            get => _isCancelButtonEnable;
            set
            {
                _isCancelButtonEnable = value;
                OnPropertyChanged(nameof(IsCancelButtonEnable));
            }
        }

        private bool _isOpenButtonVisible;

        public bool IsOpenButtonVisible
        {
            get => _isOpenButtonVisible;
            set
            {
                _isOpenButtonVisible = value;
                OnPropertyChanged(nameof(IsOpenButtonVisible));
            }
        }

        private bool _isProgressVisible = true;

        public bool IsProgressVisible
        {
            get => _isProgressVisible;
            set
            {
                _isProgressVisible = value;
                OnPropertyChanged(nameof(IsProgressVisible));
            }
        }

        /// <summary>
        /// Only set, to true, when module installation starts and the bar begins moving in slow
        /// steps.
        /// </summary>
        private bool _isProgressBarSmooth;

        public bool IsProgressBarSmooth
        {
            get => _isProgressBarSmooth;
            set
            {
                _isProgressBarSmooth = value;
                OnPropertyChanged(nameof(IsProgressBarSmooth));
            }
        }

        private bool _isIndeterminateProgressVisible;

        public bool IsIndeterminateProgressVisible
        {
            get => _isIndeterminateProgressVisible;
            set
            {
                _isIndeterminateProgressVisible = value;
                OnPropertyChanged(nameof(IsIndeterminateProgressVisible));
            }
        }

        private bool _isModulesInstallationProgressTextVisible;

        public bool IsModulesInstallationProgressTextVisible
        {
            get => _isModulesInstallationProgressTextVisible;
            set
            {
                _isModulesInstallationProgressTextVisible = value;
                OnPropertyChanged(nameof(IsModulesInstallationProgressTextVisible));
            }
        }

        private bool _isPercentageVisible = true;

        public bool IsPercentageVisible
        {
            get => _isPercentageVisible;
            set
            {
                _isPercentageVisible = value;
                OnPropertyChanged(nameof(IsPercentageVisible));
            }
        }

        /// <summary>
        /// Right of the bar while work is running, moved to Left for the final status text.
        /// </summary>
        private Dock _installationStatusPosition = Dock.Right;

        public Dock InstallationStatusPosition
        {
            get => _installationStatusPosition;
            set
            {
                _installationStatusPosition = value;
                OnPropertyChanged(nameof(InstallationStatusPosition));
            }
        }

        private string _modulesInstallationProgressText;

        public string ModulesInstallationProgressText
        {
            get => _modulesInstallationProgressText;
            set
            {
                _modulesInstallationProgressText = value;
                OnPropertyChanged(nameof(ModulesInstallationProgressText));
            }
        }

        private string _openButtonText;

        public string OpenButtonText
        {
            get => _openButtonText;
            set
            {
                _openButtonText = value;
                OnPropertyChanged(nameof(OpenButtonText));
            }
        }

        /// <summary>
        /// Fixed at construction, unlike the open button's text, which changes with the installer
        /// mode.
        /// </summary>
        public string CancelButtonText { get; } = Resources.CancelButtonText;

        #endregion

        #region CommandsProperty

        public RelayCommand OnCancelClickCommand { get; }

        public RelayCommand OnOpenButtonClickCommand { get; }

        #endregion

        #region OnInitialize

        /// <summary>
        /// Drives the phases in order: download, then either build a distribution or install, then
        /// set the final UI. Any exception from the steps in the try block sends the window to the
        /// failure view.
        /// </summary>
        private async void OnInitialize()
        {
            // False means the downloads were aborted, failed (the failure view is already shown),
            // or the user declined to continue after hash mismatches; in every case only the
            // progress visuals are hidden.
            if (await DownloadModules())
            {
                try
                {
                    if (Program.InstallerMode == InstallerMode.CreatingDistribution)
                    {
                        // In this mode the modules were already downloaded into
                        // InstallPath\Modules\<name>. The temp folder contents are copied into the
                        // same Modules folder, and the running exe is copied next to it.
                        var modulesDirectory = Path.Combine(InstallOptions.InstallPath, "Modules");

                        Logger.Log($"Copy files from {Program.TempFolder} to {modulesDirectory}",
                            Logger.LogMessageLevel.Info);
                        DirectoryHelper.CopyFiles(Program.TempFolder, modulesDirectory);

                        var setupExeName = Path.GetFileName(Process.GetCurrentProcess().MainModule?.FileName);
                        InstallerHelper.CopyCurrentExe(InstallOptions.InstallPath, setupExeName);
                        // Lets every user read and run the produced folder; the rule is inherited
                        // by everything below it.
                        GrantReadAndExecuteToEveryone(InstallOptions.InstallPath);

                        IsCancelButtonVisible = false;
                        IsIndeterminateProgressVisible = false;
                        InstallationStatusPosition = Dock.Left;
                        InstallationStatus = Resources.DistributionCreatedText;
                        OpenButtonText = Resources.OpenFolder;
                        IsOpenButtonVisible = true;
                        Program.InstallationStatus = Models.InstallationStatus.InstallationComplete;
                        // Returning here skips the shared completion block below, so the button
                        // reads OpenFolder instead of RunProduct.
                        return;
                    }
                    else
                    {
                        // Old modules and orphans are removed before the registry info is written
                        // and the new modules are installed.
                        InstallationStatus = Resources.UninstallModulesText;
                        await UninstallHelper.UninstallExistingModulesAsync();

                        await MsiRepairHelper.DeleteOrphanModulesAsync();
                        LaunchProtocolRegistryHelper.DeleteLauncherProtocols();

                        WriteMainInfoToRegistry();
                        // If the user cancels during this call it rolls back itself and returns
                        // normally. The steps below still run, and the cancel state is only read
                        // afterwards to pick the final text.
                        await InstallModulesAsync();
                        await CopyQuestionnaireResults();
                        await CopyLicenses();
                        await SendInfoForStatistics();

                        if (InstallOptions.IsShortcutNeeded)
                        {
                            // Run on the thread pool so the UI thread stays free while the
                            // shortcut is created.
                            await Task.Run(InstallerHelper.CreateShortcut);
                        }

                        LaunchProtocolRegistryHelper.CreateOrUpdateLauncherProtocols();
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                    // Returning skips the completion block, so the status never shows complete
                    // after a failure.
                    _mainViewModel.CurrentViewModel = new FailedToInstallViewModel(_mainViewModel);
                    return;
                }

                IsCancelButtonVisible = false;
                InstallationStatusPosition = Dock.Left;
                OpenButtonText = Resources.RunProduct;

                // At this point the status is either ModulesInstallation, or
                // ModulesInstallationCanceled if the close button was confirmed. Only the first
                // case offers the Run button.
                if (Program.InstallationStatus != Models.InstallationStatus.ModulesInstallationCanceled)
                {
                    IsOpenButtonVisible = true;
                    InstallationStatus = Resources.InstallationCompleteText;
                }
                else
                {
                    InstallationStatus = Resources.InstallationCanceledText;
                }

                // Set even after a cancellation, so a later click on the window's close button
                // shuts the app down at once.
                Program.InstallationStatus = Models.InstallationStatus.InstallationComplete;
                Logger.Log("Installation complete", Logger.LogMessageLevel.Info);
            }
            else
            {
                IsProgressVisible = false;
                IsPercentageVisible = false;
            }
        }

        /// <summary>
        /// AddAccessRule merges an Allow ReadAndExecute entry for the world SID into the existing
        /// ACL; ContainerInherit plus ObjectInherit with no propagation flags makes both subfolders
        /// and files inherit it.
        /// </summary>
        private static void GrantReadAndExecuteToEveryone(string path)
        {
            var directoryInfo = new DirectoryInfo(path);
            var security = directoryInfo.GetAccessControl();
            var everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            security.AddAccessRule(new FileSystemAccessRule(everyone, FileSystemRights.ReadAndExecute,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None,
                AccessControlType.Allow));
            directoryInfo.SetAccessControl(security);
        }

        #endregion

        #region DownloadModules

        /// <summary>
        /// Returns true when every module was downloaded and verified, or was accepted by the user,
        /// and also in offline mode. Progress is measured in bytes across all modules, not per
        /// module.
        /// </summary>
        private async Task<bool> DownloadModules()
        {
            // Offline mode has nothing to fetch, so the cancel button is hidden and only the
            // indeterminate bar is shown.
            if (Program.InstallerMode == InstallerMode.OfflineInstallation)
            {
                IsPercentageVisible = false;
                IsProgressVisible = false;
                IsCancelButtonVisible = false;
                IsIndeterminateProgressVisible = true;
                return true;
            }

            Logger.Log("Start downloading modules", Logger.LogMessageLevel.Info);

            // Default target for all modules; in distribution mode it is replaced per module by a
            // subfolder of the install path.
            var modulesFolder = InstallerHelper.GetModulesFolderPath();

            var totalDownloadSize = InstallOptions.ModulesToInstall.Sum(x => x.Size);
            long totalDownloaded = 0;

            InstallationStatus = Resources.DownloadingText;

            foreach (var module in InstallOptions.ModulesToInstall)
            {
                // Bytes completed by earlier modules. With sizes 100 and 300 (total 400), reaching
                // 150 bytes of the second module gives totalDownloaded = 100 + 150 = 250 and
                // CurrentProgress = 62.5.
                var delta = totalDownloaded;

                DownloadHelper.ProgressChangedHandler onProgressChanged = totalBytesDownloaded =>
                {
                    totalDownloaded = delta + totalBytesDownloaded;
                    CurrentProgress = Math.Round(totalDownloaded / (double)totalDownloadSize * 100, 2);
                };
                // The event is static, so a fresh handler is attached per module and detached in
                // finally, leaving only one attached at a time.
                DownloadHelper.ProgressChanged += onProgressChanged;

                if (Program.InstallerMode == InstallerMode.CreatingDistribution)
                {
                    modulesFolder = Path.Combine(InstallOptions.InstallPath, "Modules", module.Name);
                    Directory.CreateDirectory(modulesFolder);
                }

                try
                {
                    await InstallerHelper.DownloadModuleAsync(module, modulesFolder, _cts.Token);

                    // The hash of the file at module.FullPath is compared case-insensitively with
                    // the expected value.
                    string computedHash = MD5Checker.GetHash(module.FullPath);
                    if (!computedHash.Equals(module.Hash, StringComparison.InvariantCultureIgnoreCase))
                    {
                        Logger.Log(
                            $"Hashes for module {module.Name} don't match, computed - {computedHash}, expected - {module.Hash}",
                            Logger.LogMessageLevel.Error);

                        // Up to five more downloads. Before each, the progress falls back to this
                        // module's starting point so the bar restarts the module instead of
                        // overshooting.
                        int totalAttempts = 5;
                        for (int currentAttempt = 1; currentAttempt <= totalAttempts; currentAttempt++)
                        {
                            Logger.Log($"Download module {module.Name} again, current attempt - {currentAttempt}",
                                Logger.LogMessageLevel.Info);

                            totalDownloaded = delta;
                            CurrentProgress = Math.Round(totalDownloaded / (double)totalDownloadSize * 100, 2);

                            await InstallerHelper.DownloadModuleAsync(module, modulesFolder, _cts.Token);

                            string newComputedHash = MD5Checker.GetHash(module.FullPath);
                            Logger.Log($"Hashes for module {module.Name}, computed - {newComputedHash}, expected - {module.Hash}",
                                Logger.LogMessageLevel.Info);

                            if (newComputedHash.Equals(module.Hash, StringComparison.InvariantCultureIgnoreCase))
                            {
                                Logger.Log($"Computed and expected hashes for module {module.Name} are equals, download next module",
                                    Logger.LogMessageLevel.Info);
                                break;
                            }

                            Logger.Log("Hashes not equals", Logger.LogMessageLevel.Info);

                            // After the fifth mismatch, the office build asks the user: Yes keeps
                            // the mismatched file and goes on to the next module, No shuts the app
                            // down. Any other build throws, which lands in the general catch
                            // below.
                            if (currentAttempt == totalAttempts)
                            {
                                if (Program.IsInsideOffice)
                                {
                                    var answer = CustomMessageBox.Show("Сonfirmation of continued installation",
                                        $"Hashes for module {module.Name} do not equal, continue installation?",
                                        MessageBoxButton.YesNo);
                                    if (answer == MessageBoxResult.Yes)
                                    {
                                        break;
                                    }

                                    // Shutdown is marshalled to the UI thread through the
                                    // dispatcher.
                                    Application.Current.Dispatcher.Invoke(
                                        () => Application.Current.Shutdown());
                                    // The finally block still detaches the progress handler on
                                    // this return.
                                    return false;
                                }

                                throw new Exception($"Hashes for module {module.Name} don't match after {totalAttempts} attempts");
                            }
                        }
                    }
                }
                catch (Exception e) when (e is TaskCanceledException || _cts.IsCancellationRequested)
                {
                    Logger.Log($"Failed to download module {module.Name}", Logger.LogMessageLevel.Info);
                    Logger.Error(e);
                    CurrentProgress = 0;
                    InstallationStatus = Resources.DownloadAbortedText;
                    IsProgressVisible = false;
                    IsPercentageVisible = false;
                    IsCancelButtonVisible = false;
                    return false;
                }
                catch (Exception e)
                {
                    Logger.Log($"Failed to download module {module.Name}", Logger.LogMessageLevel.Info);
                    Logger.Error(e);
                    _mainViewModel.CurrentViewModel = new FailedToInstallViewModel(_mainViewModel);
                    return false;
                }
                finally
                {
                    DownloadHelper.ProgressChanged -= onProgressChanged;
                }
            }

            // From here on work cannot be cancelled with the token, so the cancel button is
            // disabled and the bar becomes indeterminate.
            IsPercentageVisible = false;
            IsProgressVisible = false;
            IsIndeterminateProgressVisible = true;
            IsCancelButtonEnable = false;

            Logger.Log("Modules have been downloaded", Logger.LogMessageLevel.Info);

            return true;
        }

        #endregion

        #region WriteMainInfoToRegistry

        /// <summary>
        /// Logs and rethrows, so a registry failure reaches OnInitialize's catch and shows the
        /// failure view.
        /// </summary>
        private void WriteMainInfoToRegistry()
        {
            Logger.Log("Write main install info to registry", Logger.LogMessageLevel.Info);

            try
            {
                RegistryHelper.WriteInstallInfo(InstallOptions.InstallPath);
            }
            catch (Exception)
            {
                Logger.Log("Failed to write main info to registry", Logger.LogMessageLevel.Info);
                throw;
            }

            Logger.Log("Successfully added main install info to registry", Logger.LogMessageLevel.Info);
        }

        #endregion

        #region InstallModules

        /// <summary>
        /// Installs modules one by one on a pool thread. The bar moves in slow ticks while each
        /// blocking install runs, then jumps to that module's share. A cancel seen between modules
        /// triggers a full rollback.
        /// </summary>
        private async Task InstallModulesAsync()
        {
            Logger.Log("Start install modules", Logger.LogMessageLevel.Info);

            IsProgressBarSmooth = true;
            IsIndeterminateProgressVisible = false;
            IsProgressVisible = true;
            IsPercentageVisible = false;
            IsModulesInstallationProgressTextVisible = true;
            CurrentProgress = 0;
            InstallationStatus = Resources.InstallingText;
            // With this status, the window's close button asks whether to cancel, and a Yes
            // switches the status to ModulesInstallationCanceled.
            Program.InstallationStatus = Models.InstallationStatus.ModulesInstallation;

            try
            {
                await Task.Run(() =>
                {
                    // Each module owns an equal share; with 4 modules the targets are 25, 50, 75
                    // and 100.
                    var singleStep = 100.0 / InstallOptions.ModulesToInstall.Count;
                    var currentModuleIndex = 1;
                    double totalProgress = 0;
                    foreach (var module in InstallOptions.ModulesToInstall)
                    {
                        // Cancellation is only checked between modules, so a module that is
                        // already installing always finishes first.
                        if (Program.InstallationStatus == Models.InstallationStatus.ModulesInstallationCanceled)
                        {
                            break;
                        }

                        // A token source per module exists only to stop that module's ticker.
                        using (var source = new CancellationTokenSource())
                        {
                            totalProgress += singleStep;

                            ModulesInstallationProgressText = $"{currentModuleIndex} {Resources.Of} {InstallOptions.ModulesToInstall.Count}";

                            // The ticker is not awaited. It adds 1 to the progress every 2000–3499
                            // ms (plus 2 s more for the module named "kernel") until it reaches
                            // the target, so the bar keeps moving while InstallModule blocks.
                            Task.Run(() =>
                            {
                                while (CurrentProgress < totalProgress)
                                {
                                    if (source.IsCancellationRequested)
                                        return;
                                    CurrentProgress++;
                                    if (module.Name == "kernel")
                                        Thread.Sleep(2000);
                                    Thread.Sleep(new Random().Next(2000, 3500));
                                }
                            }, source.Token);

                            // Blocks this pool thread until the module is installed; an exception
                            // leaves the Task.Run and is rethrown from the catch below.
                            InstallerHelper.InstallModule(module, InstallOptions.InstallPath);

                            // Stops the ticker at its next check, then sets the bar to the exact
                            // target so the next module starts from there.
                            source.Cancel();
                            CurrentProgress = totalProgress;
                            currentModuleIndex++;
                        }
                    }

                    // Rollback removes installed and orphaned modules, the install folders and the
                    // main registry entry. The async helpers are waited on synchronously because
                    // this code already runs on a pool thread.
                    if (Program.InstallationStatus == Models.InstallationStatus.ModulesInstallationCanceled)
                    {
                        InstallationStatus = Resources.RollbackText;
                        IsPercentageVisible = false;
                        IsIndeterminateProgressVisible = true;
                        IsModulesInstallationProgressTextVisible = false;
                        UninstallHelper.UninstallExistingModulesAsync().GetAwaiter().GetResult();
                        MsiRepairHelper.DeleteOrphanModulesAsync().GetAwaiter().GetResult();
                        DirectoryHelper.CleanFolders(InstallOptions.InstallPath);
                        RegistryHelper.DeleteMainRegistry();
                        IsIndeterminateProgressVisible = false;
                    }
                    else
                    {
                        // Only runs after a full install; permissions are changed and the
                        // uninstaller is created.
                        InstallerHelper.ChangeFoldersPermissions();
                        InstallerHelper.CreateUninstaller(InstallOptions.InstallPath);
                    }
                });
            }
            catch (Exception)
            {
                Logger.Log("Failed to install modules", Logger.LogMessageLevel.Info);
                throw;
            }

            IsModulesInstallationProgressTextVisible = false;
            IsProgressVisible = false;
        }

        #endregion

        #region CopyResults

        /// <summary>
        /// If the temp folder holds customer-meta.json, its "installer-quiz" value is copied into
        /// the same-named file beside the product exe. A missing temp file yields a completed task,
        /// and errors are logged but never passed to the caller.
        /// </summary>
        private Task CopyQuestionnaireResults()
        {
            Logger.Log("Check for questionnaire results", Logger.LogMessageLevel.Info);
            var jsonName = "customer-meta.json";

            var tempJsonPath = Path.Combine(Program.TempFolder, jsonName);
            if (!File.Exists(tempJsonPath))
            {
                Logger.Log($"Questionnaire results not found, path - {tempJsonPath}", Logger.LogMessageLevel.Info);
                return Task.FromResult(0);
            }

            return Task.Run(() =>
            {
                try
                {
                    var camWorkspaceJsonPath = Path.Combine(Path.GetDirectoryName(RegistryHelper.GetCAMExePath()),
                        jsonName);
                    Logger.Log(
                        $"Start copying questionnaire results from {tempJsonPath} to {camWorkspaceJsonPath}",
                        Logger.LogMessageLevel.Info);

                    var jsonDataFromExe = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(tempJsonPath));
                    // With no existing file, the whole temp JSON is written and every user gets
                    // full control of it.
                    if (!File.Exists(camWorkspaceJsonPath))
                    {
                        File.WriteAllText(camWorkspaceJsonPath,
                            JsonConvert.SerializeObject(jsonDataFromExe, Formatting.Indented));
                        FileSystemPermissionsModifier.SetFullControlPermissionsToEveryone(camWorkspaceJsonPath);
                    }
                    else
                    {
                        var jsonDataFromCam = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(camWorkspaceJsonPath));
                        // With an existing file, only "installer-quiz" is replaced and its other
                        // keys are kept. It is removed first because JObject.Add throws if the
                        // property name already exists.
                        if (jsonDataFromCam.ContainsKey("installer-quiz"))
                        {
                            jsonDataFromCam.Remove("installer-quiz");
                        }

                        jsonDataFromCam.Add(new JProperty("installer-quiz", jsonDataFromExe["installer-quiz"]));
                        File.WriteAllText(camWorkspaceJsonPath, JsonConvert.SerializeObject(jsonDataFromCam, Formatting.Indented));
                    }

                    Logger.Log("Values have been successfully copied", Logger.LogMessageLevel.Info);
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            });
        }

        #endregion

        #region OpenDistributionFolder

        /// <summary>
        /// Bound to the final button. Distribution mode opens the folder in the shell; otherwise
        /// the product exe is passed to explorer.exe with its own folder as the working directory.
        /// Both paths then shut the installer down.
        /// </summary>
        private void OpenDistributionFolder()
        {
            if (Program.InstallerMode == InstallerMode.CreatingDistribution)
            {
                Process.Start(InstallOptions.InstallPath);
            }
            else
            {
                var camExePath = RegistryHelper.GetCAMExePath();
                Logger.Log($"Start {camExePath}", Logger.LogMessageLevel.Info);

                var processStartInfo = new ProcessStartInfo
                {
                    FileName = "explorer.exe",
                    Arguments = $"{camExePath}",
                    UseShellExecute = true,
                    WorkingDirectory = Path.GetDirectoryName(camExePath)
                };
                Process.Start(processStartInfo);
            }

            Application.Current.Shutdown();
        }

        #endregion

        #region CancelDownload

        private void CancelDownload()
        {
            // A repeated click does nothing because the source is already cancelled. Pending
            // downloads see the cancelled token, and DownloadModules' filtered catch turns that
            // into the aborted state.
            if (_cts.IsCancellationRequested)
                return;

            _cts.Cancel();
            _cts.Dispose();
        }

        #endregion

        #region CopyLicenses

        /// <summary>
        /// Copies top-level files matching "*.stj*" from Program.LicenseDirectory into
        /// CommonApplicationData\&lt;CompanyName&gt;\Licence &lt;ProductName&gt;, overwriting any
        /// with the same name. It runs only if that folder already exists, since the folder is
        /// never created. Errors are logged and swallowed.
        /// </summary>
        private Task CopyLicenses()
        {
            // With no license directory configured, a completed task is returned and nothing is
            // searched.
            if (string.IsNullOrEmpty(Program.LicenseDirectory))
                return Task.FromResult(0);

            return Task.Run(() =>
            {
                try
                {
                    Logger.Log("Checking for licenses next to the installer", Logger.LogMessageLevel.Info);

                    var licenses = Directory.EnumerateFiles(Program.LicenseDirectory, "*.stj*",
                        SearchOption.TopDirectoryOnly);

                    Logger.Log($"Found .stj* files: {licenses.Count()}", Logger.LogMessageLevel.Info);

                    var licenseFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Program.Settings.CompanyName, "Licence " + Program.Settings.ProductName);

                    if (Directory.Exists(licenseFolder))
                    {
                        Logger.Log($"License folder found, path - {licenseFolder}", Logger.LogMessageLevel.Info);

                        foreach (var file in licenses)
                        {
                            var licenseFilePath = Path.Combine(licenseFolder, Path.GetFileName(file));

                            Logger.Log($"Copy license file from {file} to {licenseFilePath}", Logger.LogMessageLevel.Info);
                            File.Copy(file, licenseFilePath, true);
                            Logger.Log("Successful", Logger.LogMessageLevel.Info);
                        }
                    }
                    else
                    {
                        Logger.Log($"License folder not found, path - {licenseFolder}", Logger.LogMessageLevel.Info);
                    }
                }
                catch (Exception e)
                {
                    Logger.Log("Error during license copying", Logger.LogMessageLevel.Info);
                    Logger.Error(e);
                }
            });
        }

        #endregion

        #region SendingStatistics

        /// <summary>
        /// Skipped in the office build. No exception is caught here, so any thrown by the send
        /// reaches OnInitialize's catch and shows the failure view.
        /// </summary>
        private static async Task SendInfoForStatistics()
        {
            if (Program.IsInsideOffice)
                return;

            await DownloadHelper
                .SendInfoForStatistics(Program.Settings.ApiPublicUrl, PrepareMessage());
        }

        /// <summary>
        /// Builds an AddEventLogMessage command. Its nested value holds an author string carrying
        /// the version, two messages built from product name, build, version, dealer ID and "x64",
        /// and the API key from settings.
        /// </summary>
        private static string PrepareMessage()
        {
            var startMessage = "Установка " + Program.Settings.ProductName + " " + Program.Settings.Build + " " + Program.Settings.Version + " " + Program.Settings.DealerID + " x64";
            var successMessage = "Установлен " + Program.Settings.ProductName + " " + Program.Settings.Build + " " + Program.Settings.Version + " " + Program.Settings.DealerID + " x64";

            var json = new JObject
                       {
                           {"cmd", "AddEventLogMessage"},
                           {
                               "value",new JObject
                                       {
                                           {"author", $"MeldaVel v{Program.Settings.Version}"},
                                           {"method", startMessage},
                                           {"returnMessage", successMessage},
                                           {
                                               "apikey", Program.Settings.AddEventApiKey
                                           }
                                       }
                           }
                       };
            return json.ToString();
        }

        #endregion

        /// <summary>
        /// The embedded sub-screen; it changes only through the navigation store.
        /// </summary>
        public BaseViewModel CurrentViewModel => _navigationStore.CurrentViewModel;

        private readonly NavigationStore _navigationStore;

        /// <summary>
        /// Raised by the store so bindings to CurrentViewModel refresh when the sub-screen changes.
        /// </summary>
        private void OnCurrentViewModelChanged()
        {
            OnPropertyChanged(nameof(CurrentViewModel));
        }
    }
}

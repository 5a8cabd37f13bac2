/*
 * Runs at startup to fetch and launch a newer installer before the main window appears. The
 * constructor starts OnInitialize, which awaits DownloadLatestInstaller. A true result means an
 * installer process was started, so this application shuts down. A false result hides this window
 * and opens MainWindow with a fresh MainWindowViewModel. Download and launch failures are logged
 * inside DownloadLatestInstaller and only turn into false, so OnInitialize never sees them as
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using DraleRen.Commands;
using DraleRen.Helpers;
using DraleRen.Infrastructure.MessageBox;
using DraleRen.Models;
using DraleRen.Properties;
using DraleRen.ViewModel.Questionnaire;
using Newtonsoft.Json;

namespace DraleRen.ViewModel
{
    public class PreparingInstallerViewModel : BaseViewModel
    {
        /// <summary>
        /// Text for Installatation Window.
        /// </summary>
        public string SloganText { get; } = Program.Settings.Slogan;

        /// <summary>
        /// Starts true so the window shows while the download runs; OnInitialize sets it false only
        /// on the no-update path.
        /// </summary>
        private bool _isWindowVisible = true;

        public bool IsWindowVisible
        {
            get { return _isWindowVisible; }
            set
            {
                _isWindowVisible = value;
                OnPropertyChanged(nameof(IsWindowVisible));
            }
        }

        public RelayCommand OnCloseClickCommand { get; }

        public PreparingInstallerViewModel()
        {
            // OnInitialize is async void and gives control back to the constructor at its first
            // incomplete await, so the command below can be assigned while the download is still
            // running.
            OnInitialize();
            OnCloseClickCommand = new RelayCommand(obj => CloseApp());
        }
        private async void OnInitialize()
        {
            var isNewUpdate = await DownloadLatestInstaller();

            if (isNewUpdate)
            {
                Logger.Log("Shutdown current exe", Logger.LogMessageLevel.Info);
                Application.Current.Shutdown();
            }
            else
            {
                IsWindowVisible = false;
                var window = new Views.MainWindow();
                var viewModel = new MainWindowViewModel();
                window.DataContext = viewModel;
                window.Show();
            }
        }

        /// <summary>
        /// Returns true only when the installer file exists in the temp folder after the download
        /// and Process.Start has been called on it. Any exception, including one from the download,
        /// is logged and yields false.
        /// </summary>
        public async Task<bool> DownloadLatestInstaller()
        {
            try
            {
                // Spaces in the product name become underscores: a ProductName of "My Tool" and
                // Version "3.2" give "My_Tool_3.2_Installer.exe" in the system temp folder.
                var installerName = Program.Settings.ProductName.Replace(" ", "_") + "_" + Program.Settings.Version + "_Installer.exe";
                var installerPath = Path.Combine(Path.GetTempPath(), installerName);
                Logger.Log($"Start downloading latest installer, installerName - {installerName}, installerPath - {installerPath}", Logger.LogMessageLevel.Info);
                await DownloadHelper.DownloadFileAsync(Program.Settings.UpdateUrl, installerPath,
                    default(CancellationToken));

                if (File.Exists(installerPath))
                {
                    Logger.Log("Latest installer has been downloaded", Logger.LogMessageLevel.Info);
                    // NoUpdate is passed to every installer started here, and /verbose is appended
                    // only when Program.ExtendedLogs is set.
                    var args = Program.ExtendedLogs ? "NoUpdate /verbose" : "NoUpdate";

                    var processDirectory = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    if (processDirectory != null)
                    {
                        // Only the executable's own folder is searched, without subfolders; a
                        // single match is enough to add /ld with that folder path in quotes.
                        IEnumerable<string> stjFilesCollection = Directory.EnumerateFiles(processDirectory, "*.stj*", SearchOption.TopDirectoryOnly);
                        if (stjFilesCollection.Any()) args += $" /ld=\"{processDirectory}\"";
                    }

                    ProcessStartInfo info =
                        new ProcessStartInfo
                        {
                            FileName = installerPath,
                            Arguments = args,
                            UseShellExecute = false
                        };
                    Logger.Log($"Start process - {installerPath}, args - {args}", Logger.LogMessageLevel.Info);
                    // The installer process is not waited on; returning true lets OnInitialize
                    // shut this application down while the installer keeps running.
                    Process.Start(info);
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Log("Failed to update installer", Logger.LogMessageLevel.Info);
                Logger.Error(e);
            }
            return false;
        }

        private void CloseApp()
        {
            Application.Current.Shutdown();
        }
    }
}

/*
 * Entry point of the installer. It stops unless the process runs as administrator, loads the
 * settings, reads command-line switches into static state, and then checks for an offline manifest
 * beside the executable. That state decides whether SilentInstaller runs the install or uninstall
 * directly or the WPF App is started, where App.OnStartup reads InstallerMode to choose its
 * window. Settings must load first because the offline check and App both read them, and the
 * offline check runs after the arguments so its values win.
 */
using DraleRen.Helpers;
using DraleRen.Models;
using DraleRen.Models.Settings;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.IO;
using Application = System.Windows.Application;
using Settings = DraleRen.Models.Settings.Settings;

namespace DraleRen
{
    public class Program
    {
        public static Settings Settings { get; set; }
        public static string LicenseDirectory { get; private set; }
        public static bool ExtendedLogs { get; set; }
        public static string TempFolder
        {
            get
            {
                var temp = Path.Combine(Path.GetTempPath(), Settings.ProductName);
                Directory.CreateDirectory(temp);

                return temp;
            }
        }
        public static bool IsInsideOffice { get; set; }
        
        private static string _customManifestPath = "";
        private static string _installationPath = "";
        private static bool _isSilentInstall;

        /// <summary>
        /// Starts as the default; CheckArgs can switch it to AutoUpdateDisabled, and
        /// CheckOfflineInstallation later to OfflineInstallation.
        /// </summary>
        public static InstallerMode InstallerMode = InstallerMode.DefaultInstallation;
        public static InstallationStatus InstallationStatus = InstallationStatus.NotStarted;

        [STAThread]
        public static int Main(string[] args)
        {
            var processName = Path.GetFileName(Process.GetCurrentProcess().MainModule?.FileName);
            Logger.Log($"Process name - {processName}", Logger.LogMessageLevel.Info);

            if (!IsAdministrator())
            {
                Logger.Log($"The application is not run as an administrator", Logger.LogMessageLevel.Info);
                // Exit code 1 ends the run before any settings are read or any window is shown.
                return 1;
            }
            
            Logger.Log($"App starts as admin", Logger.LogMessageLevel.Info);

            ReadSettingsFromJson();

            if (args.Length != 0)
                CheckArgs(args);
            
            CheckOfflineInstallation();

            if (_isSilentInstall)
            {
                var installer = new SilentInstaller();

                // The same executable serves as the uninstaller; its file name, not a switch,
                // picks uninstall over install.
                if (processName == "uninstaller.exe")
                    installer.StartUninstall();
                else
                    installer.StartInstall(_customManifestPath, _installationPath);
            }
            else
            {
                var application = new App();
                application.Run();
            }
            
            // The exit code of App.Run is not passed on; 0 is returned once the silent run or the
            // window loop returns.
            return 0;
        }

        /// <summary>
        /// Matches each argument by substring, and the first test that fits wins, so an argument
        /// holding both /manifest= and /D= is treated only as a manifest. Quotes are stripped
        /// first: "/D=C:\Apps" becomes /D=C:\Apps and sets the installation path to C:\Apps.
        /// </summary>
        private static void CheckArgs(string[] args)
        {
            Logger.Log($"Check args: {string.Join(", ", args)}", Logger.LogMessageLevel.Info);

            foreach (var param in args)
            {
                var argument = param.Replace("\"", "").Trim();

                if (argument.Contains("/manifest="))
                {
                    var path = argument.Replace("/manifest=", "");
                    
                    // A manifest path is kept only if the file exists and ends in .install in any
                    // letter case; otherwise it is dropped without a log line.
                    if (File.Exists(path) && Path.GetExtension(path).ToLower().Equals(".install"))
                    {
                        _customManifestPath = path;
                        Logger.Log($"Found custom manifest: {_customManifestPath}", Logger.LogMessageLevel.Info);
                    }
                        
                } else if (argument.ToLower().Equals("/s"))
                {
                    _isSilentInstall = true;
                    Logger.Log($"Check silent install: {_isSilentInstall}", Logger.LogMessageLevel.Info);
                }
                else if (argument.Contains("/D="))
                {
                    _installationPath = argument.Replace("/D=", "");
                    Logger.Log($"Installation Folder: {_installationPath}", Logger.LogMessageLevel.Info);
                }
                else if (argument.Contains("NoUpdate"))
                {
                    // Any argument containing NoUpdate anywhere, matched case-sensitively,
                    // disables auto update.
                    InstallerMode = InstallerMode.AutoUpdateDisabled;
                    Logger.Log($"Auto update is disabled", Logger.LogMessageLevel.Info);
                }
                else if (argument.Contains("/verbose"))
                {
                    ExtendedLogs = true;
                    Logger.Log($"ExtendedLogs: true", Logger.LogMessageLevel.Info);
                }
                else if (argument.Contains("/ld="))
                {
                    LicenseDirectory = argument.Replace("/ld=", "");
                    Logger.Log($"Directory with *.stj: {LicenseDirectory}", Logger.LogMessageLevel.Info);
                }
                else
                    Logger.Log($"Arg {param} is not recognized", Logger.LogMessageLevel.Info);
            }
            
            Logger.Log($"Args are checked", Logger.LogMessageLevel.Info);
        }

        /// <summary>
        /// If the settings' main manifest sits in a Modules folder next to the executable, switches
        /// to offline mode and uses that manifest, replacing any /manifest= value. License files
        /// found beside the assembly then replace any /ld= directory.
        /// </summary>
        private static void CheckOfflineInstallation()
        {
            Logger.Log("Check for offline installation", Logger.LogMessageLevel.Info);

            var offlineManifestPath = Path.Combine(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule?.FileName), "Modules", Settings.MainManifestName);

            if (File.Exists(offlineManifestPath))
            {
                InstallerMode = InstallerMode.OfflineInstallation;
                _customManifestPath = offlineManifestPath;
                
                Logger.Log($"Installation is offline, manifest path - {_customManifestPath}", Logger.LogMessageLevel.Info);

                var currentFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // The pattern *.stj* also matches names with text after the extension, such as one
                // ending in .stj.bak.
                var licenseFiles = Directory.EnumerateFiles(currentFolder, "*.stj*", SearchOption.TopDirectoryOnly);

                if (licenseFiles.Any())
                {
                    LicenseDirectory = currentFolder;
                    
                    Logger.Log($"License files were found next to the installer, license directory set to - {LicenseDirectory}", Logger.LogMessageLevel.Info);
                }
            }
            
            Logger.Log("End of offline installation check", Logger.LogMessageLevel.Info);
        }

        /// <summary>
        /// On any error the process exits with code 1, so code after this call can rely on Settings
        /// being set.
        /// </summary>
        private static void ReadSettingsFromJson()
        {
            Logger.Log("Read json settings", Logger.LogMessageLevel.Info);

            try
            {
                Settings = JsonHelper.ReadFromResource("Resources\\Files\\Settings\\Settings.json");
                
                Logger.Log($"Settings read:\nProductName - {Settings.ProductName}\nDealerID - {Settings.DealerID}\nCompanyName - {Settings.CompanyName}\n", Logger.LogMessageLevel.Info);
            }
            catch (Exception e)
            {
                Logger.Log("Failed to read settings from json", Logger.LogMessageLevel.Info);
                Logger.Error(e);
                
                Environment.Exit(1);
            }
        }

        private static bool IsAdministrator()
        {
            // The identity is disposed after the role check, which tests membership in the
            // built-in Administrators role.
            using (var currentUser = WindowsIdentity.GetCurrent())
            {
                var principal = new WindowsPrincipal(currentUser);
                return principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
    }
}

/*
 * Registers and removes custom URL protocols under HKEY_CLASSES_ROOT, where each key name is a URL
 * scheme that Windows hands to a desktop program. CreateOrUpdateLauncherProtocols asks
 * RegistryHelper for the CAM executable and, only if it exists, registers it together with two
 * programs taken to sit in the same folder. MachineMaker is registered on its own, when its
 * executable is found under common application data. DeleteLauncherProtocols removes all four
 * names without looking at any executable. The private helpers log and swallow exceptions, so one
 * failed key does not stop the others.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace DraleRen.Helpers
{

    public class LaunchProtocolRegistryHelper
    {
        //https://support.microsoft.com/en-us/help/256986/information-about-invoking-a-net-framework-application-from-a-web-page
        //https://msdn.microsoft.com/en-us/library/windows/desktop/aa767914(v=vs.85).aspx

        private static readonly string _launcherNameEnd =
            App.Settings.DealerID.Replace("_", "") + (App.Settings.Build == "night" ? "nb" : "rl") + App.Settings.Version + "Launcher";
        /// <summary>
        /// Each name is one of these prefixes plus _launcherNameEnd: the DealerID without
        /// underscores, then "nb" for the night build or "rl" otherwise, then the version, then
        /// "Launcher". For example, DealerID "AB_C", Build "night" and Version "23.1" give
        /// "GALRERELABCnb23.1Launcher". App.Settings must be set before this class is first
        /// touched.
        /// </summary>
        private static readonly string _protocolNameCAM = "GALREREL";
        private static readonly string _protocolNameMachineMaker = "MachineMaker";
        private static readonly string _protocolNameLicenseManager = "LicenseManager";
        /// <summary>
        /// Unlike the other three prefixes, this one is never joined to _launcherNameEnd; the
        /// collaboration name is built inline where it is used.
        /// </summary>
        private static readonly string _protocolNameCollaboration = "clouds";

        public static void CreateOrUpdateLauncherProtocols()
        {
            const string methodName = "CreateOrUpdateLauncherProtocols";
            Logger.Log("Start " + methodName, Logger.LogMessageLevel.Info);

            // An empty or missing CAM path skips the three CAM-folder protocols but not
            // MachineMaker, whose check below is independent.
            var appExePath = RegistryHelper.GetCAMExePath();
            Logger.Log("CAM exe path: " + appExePath, Logger.LogMessageLevel.Info);
            if (!string.IsNullOrEmpty(appExePath) && File.Exists(appExePath))
            {
                var appProtocolNameCamLx = _protocolNameCAM + _launcherNameEnd;
                CreateOrUpdateProtocol(appProtocolNameCamLx, appExePath);

                var appProtocolNameLicenseManager = _protocolNameLicenseManager + _launcherNameEnd;
                // Only the CAM executable's existence is checked; the license manager and cloud
                // runner paths are registered as built, whether or not those files exist.
                var appExeLicenseManager = Path.Combine(Path.GetDirectoryName(appExePath), "LicenseManagerGUI.exe");
                CreateOrUpdateProtocol(appProtocolNameLicenseManager, appExeLicenseManager);

                // This name leaves out the DealerID part. For example, Build "release" and Version
                // "23.1" give "cloudsrl23.1Launcher".
                var appProtocolNameCollaboration = _protocolNameCollaboration + (App.Settings.Build == "night" ? "nb" : "rl") + App.Settings.Version + "Launcher";
                var appExeCollaboration = Path.Combine(Path.GetDirectoryName(appExePath), "Cloud.Runner.exe");
                CreateOrUpdateProtocol(appProtocolNameCollaboration, appExeCollaboration);
            }
            else
            {
                Logger.Log(appExePath + " not exist, skip create browser Launchers", Logger.LogMessageLevel.Info);
            }

            var appProtocolNameMachineMaker = _protocolNameMachineMaker + _launcherNameEnd;
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // With Version "23.1", the path ends in a "Version 23.1" folder, then
            // MachineMaker\MachineMaker.exe, below CompanyName\ProductName in common application
            // data.
            var appExeMachineMaker = Path.Combine(appData, App.Settings.CompanyName, App.Settings.ProductName, $"Version {App.Settings.Version}", "MachineMaker", "MachineMaker.exe");
            if (File.Exists(appExeMachineMaker))
            {
                CreateOrUpdateProtocol(appProtocolNameMachineMaker, appExeMachineMaker);
            }
            else
            {
                Logger.Log(appExeMachineMaker + $" not exist, skip create {_protocolNameMachineMaker} Launcher", Logger.LogMessageLevel.Info);
            }

            Logger.Log("End " + methodName, Logger.LogMessageLevel.Info);
        }

        /// <summary>
        /// Names are rebuilt from the same settings as in CreateOrUpdateLauncherProtocols. Any name
        /// not currently present is skipped by DeleteProtocol, so running this twice is harmless.
        /// </summary>
        public static void DeleteLauncherProtocols()
        {
            const string methodName = "DeleteLauncherProtocols";
            Logger.Log("Start " + methodName, Logger.LogMessageLevel.Info);

            // 1 Protocol for CAM app.
            var appProtocolNameCamLx = _protocolNameCAM + _launcherNameEnd;
            DeleteProtocol(appProtocolNameCamLx);

            var appProtocolNameMachineMaker = _protocolNameMachineMaker + _launcherNameEnd;
            DeleteProtocol(appProtocolNameMachineMaker);

            var appProtocolNameLicenseManager = _protocolNameLicenseManager + _launcherNameEnd;
            DeleteProtocol(appProtocolNameLicenseManager);

            var appProtocolNameCollaboration = _protocolNameCollaboration + (App.Settings.Build == "night" ? "nb" : "rl") + App.Settings.Version + "Launcher";
            DeleteProtocol(appProtocolNameCollaboration);

            Logger.Log("End " + methodName, Logger.LogMessageLevel.Info);
        }

        /// <summary>
        /// Returns true only when the key can be read back after writing. Any exception, such as
        /// lacking rights to write HKEY_CLASSES_ROOT, is logged and turned into false.
        /// </summary>
        private static bool CreateOrUpdateProtocol(string appProtocolName, string appExePath)
        {
            try
            {
                Logger.Log("Create registry for ProtocolName: " + appProtocolName + ", ExecutablePath: " + appExePath, Logger.LogMessageLevel.Info);

                var isSuccess = false;

                // CreateSubKey opens the key if it already exists, so calling this again
                // overwrites the command with the current path.
                var key = Registry.ClassesRoot.CreateSubKey(appProtocolName);

                try
                {
                    key.SetValue("", "URL:myprotocol");
                    // The empty "URL Protocol" value is what marks the key as a URL scheme
                    // handler; the default value is only a display label.
                    key.SetValue("URL Protocol", "");

                    //app.exe |%1
                    var subKey = key.CreateSubKey(@"shell\open\command");

                    // Windows puts the full URL in place of %1 when it runs this command. The
                    // quotes keep paths with spaces and URLs with special characters as single
                    // arguments.
                    subKey?.SetValue("", "\"" + appExePath + "\" -- \"%1\"");

                    isSuccess = IsProtocolExist(appProtocolName);

                    subKey.Close();
                }
                finally
                {
                    key.Close();
                }

                return isSuccess;
            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.Message, Logger.LogMessageLevel.Info);
                return false;
            }
        }

        private static bool DeleteProtocol(string appProtocolName)
        {
            // Checking first means an absent key returns false quietly, without DeleteSubKeyTree
            // throwing for a missing key.
            if (!IsProtocolExist(appProtocolName))
            {
                return false;
            }

            try
            {
                Logger.Log("Delete registry tree for ProtocolName: " + appProtocolName, Logger.LogMessageLevel.Info);

                // This removes the key together with its shell\open\command subtree.
                Registry.ClassesRoot.DeleteSubKeyTree(appProtocolName);

                return true;
            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.Message, Logger.LogMessageLevel.Info);
                return false;
            }
        }

        private static bool IsProtocolExist(string appProtocolName)
        {
            try
            {
                Logger.Log("Start IsProtocolExist: " + appProtocolName, Logger.LogMessageLevel.Info);

                var isExist = false;

                // Opened read-only, so the probe needs no write rights; a null key means the
                // protocol is not registered.
                var key = Registry.ClassesRoot.OpenSubKey(appProtocolName, false);
                if (key != null)
                {
                    isExist = true;
                    key.Close();
                }

                Logger.Log($"IsProtocolExist: {appProtocolName} = {isExist}", Logger.LogMessageLevel.Info);
                return isExist;
            }
            catch (Exception ex)
            {
                Logger.Log("Exception: " + ex.Message, Logger.LogMessageLevel.Info);
                return false;
            }
        }
    }
}

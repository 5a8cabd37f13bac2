/*
 * Starts the WPF interface by merging a dark or light theme dictionary into the application
 * resources, then picking the first window from the executable's file name and the installer mode
 * that Program set up. Settings is copied from Program.Settings when App is first touched, so
 * Program must have read the settings before App is created.
 */
using System;
using System.IO;
using System.Windows;
using Application = System.Windows.Application;
using Settings = DraleRen.Models.Settings.Settings;

namespace DraleRen
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static Settings Settings { get; } = Program.Settings;

        public static string TempFolder
        {
            get
            {
                var temp = Path.Combine(Path.GetTempPath(), Settings.ProductName);
                // CreateDirectory does nothing if the folder already exists, so each read of this
                // property returns the same path and makes sure it is present.
                Directory.CreateDirectory(temp);

                return temp;
            }
        }
        
        protected override void OnStartup(StartupEventArgs e)
        {
            var fileName = Path.GetFileName(System.Diagnostics.Process.GetCurrentProcess().MainModule?.FileName);

            var customThemeFileName = Settings.IsDarkTheme ? "DarkTheme.xaml" : "LightTheme.xaml";
            var resourceDictionary = (ResourceDictionary) LoadComponent(new Uri($"Resources/Themes/{customThemeFileName}", UriKind.Relative));
            
            Current.Resources.MergedDictionaries.Add(resourceDictionary);
            
            if (fileName == "uninstaller.exe")
                StartupUri = new Uri("Views\\UninstallerWindow.xaml", UriKind.Relative);
            else if (Program.InstallerMode == Models.InstallerMode.AutoUpdateDisabled ||
                     Program.InstallerMode == Models.InstallerMode.OfflineInstallation)
                StartupUri = new Uri("Views\\MainWindow.xaml", UriKind.Relative);
            else
                StartupUri = new Uri("Views\\PreparingInstallerWindow.xaml", UriKind.Relative);
            
            base.OnStartup(e);
        }
    }
}

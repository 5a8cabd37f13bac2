/*
 * Installs a set of modules described by INI manifests. The main manifest is fetched through a
 * generated temporary link, and its "Modules_" section maps module names to manifest locations.
 * Each module manifest is fetched (skipped offline) and parsed in parallel into a Module with
 * checksum, sizes, version, installer technology and download URL. In distribution-creation mode
 * the manifests are then rewritten to relative paths under a Modules folder. Installers are
 * downloaded into a freshly emptied temp folder and run through msiexec or directly, retrying once
 * after a registry repair; the remaining helpers register the uninstaller, adjust permissions and
 * add a desktop shortcut.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DraleRen.Models;
using DraleRen.Utils;
using IniParser;
using IWshRuntimeLibrary;
using File = System.IO.File;
using Module = DraleRen.Models.Module;
using Version = System.Version;

namespace DraleRen.Helpers;

public class InstallerHelper
{
    /// <summary>
    /// Returns the local path of the main manifest, which callers pass on to
    /// DownloadModulesManifests.
    /// </summary>
    public static async Task<string> DownloadMainManifest()
    {
        var mainManifestLink = await TempLinksGenerator.GenerateLinkAsync(
            Program.Settings.ServerContainer,
            Program.Settings.MainInstallFileLocationDecoded);
        var manifestPath = Path.Combine(Program.TempFolder, Program.Settings.MainManifestName);

        Logger.Log($"Download main manifest, manifestPath - {manifestPath}");

        DownloadHelper.DownloadTextFile(mainManifestLink, manifestPath);

        return manifestPath;
    }

    /// <summary>
    /// Appends one Module per listed module to the caller's moduleList, so entries arrive in
    /// completion order rather than manifest order. In offline mode a module whose manifest file is
    /// absent is only logged and never added.
    /// </summary>
    public static async Task DownloadModulesManifests(string mainManifestFullPath, List<Module> moduleList)
    {
        Logger.Log("Download modules manifests");

        var modulesNamesAndPaths = GetModulesNamesAndPaths(mainManifestFullPath);
        var tasks = new List<Task>();
        foreach (var moduleNameAndPath in modulesNamesAndPaths)
        {
            Logger.Log($"Get module manifest path, module - {moduleNameAndPath.Key}");

            // Online installs keep each manifest at TempFolder/<name>.ini. Distribution mode uses
            // TempFolder/<name>/<name>.ini, the same path ChangeRelativeModulePathInManifests
            // reads back, so the two must stay in step. Offline mode resolves the manifest value
            // against the executable's folder.
            var moduleManifestFullPath = Path.Combine(App.TempFolder, moduleNameAndPath.Key + ".ini");
            switch (Program.InstallerMode)
            {
                case InstallerMode.CreatingDistribution:
                    Directory.CreateDirectory(Path.Combine(App.TempFolder, moduleNameAndPath.Key));
                    moduleManifestFullPath = Path.Combine(App.TempFolder, moduleNameAndPath.Key,
                        moduleNameAndPath.Key + ".ini");
                    break;
                case InstallerMode.OfflineInstallation:
                    moduleManifestFullPath = Path.Combine(
                        Path.GetDirectoryName(Process.GetCurrentProcess().MainModule?.FileName),
                        moduleNameAndPath.Value);
                    if (!File.Exists(moduleManifestFullPath))
                    {
                        Logger.Log($"{moduleNameAndPath.Key} module manifest not found, path - {moduleManifestFullPath}");
                        continue;
                    }

                    break;
            }

            Logger.Log($"{moduleNameAndPath.Key} module manifest path - {moduleManifestFullPath}");

            // Each iteration captures its own moduleManifestFullPath and pair, so the tasks do not
            // share state except moduleList, which is guarded by the lock. An exception in any
            // task surfaces from Task.WhenAll.
            tasks.Add(Task.Run(async () =>
            {
                if (Program.InstallerMode != InstallerMode.OfflineInstallation)
                    await DownloadModuleManifest(moduleManifestFullPath, moduleNameAndPath.Value);
                var loadedModule = await LoadModuleFromManifest(moduleNameAndPath.Key, moduleManifestFullPath);
                lock (moduleList)
                    moduleList.Add(loadedModule);
            }));
        }

        await Task.WhenAll(tasks);

        // Runs only after every task has finished, because it rereads each module's manifest from
        // its subfolder.
        if (Program.InstallerMode == InstallerMode.CreatingDistribution)
            await ChangeRelativeModulePathInManifests(mainManifestFullPath, moduleList);
    }

    /// <summary>
    /// Reads the section "Modules_" + Build (for example Build "release" gives "Modules_release").
    /// If that section is missing, it falls back to the first section whose name starts with
    /// "Modules_". When there is none, First throws; the exception is logged and rethrown.
    /// </summary>
    private static Dictionary<string, string> GetModulesNamesAndPaths(string mainManifestFullPath)
    {
        Logger.Log("Parse module names and paths from main manifest");

        var modulesNamesAndPaths = new Dictionary<string, string>();

        var parser = new FileIniDataParser();
        var manifestData = parser.ReadFile(mainManifestFullPath);
        var modulesSectionName = "Modules_" + App.Settings.Build;
        var section = manifestData.Sections[modulesSectionName];

        try
        {
            if (section == null)
            {
                var modulesSection =
                    manifestData.Sections.First(x => x.SectionName.StartsWith("Modules_"));
                section = manifestData.Sections[modulesSection.SectionName];
            }

            foreach (var module in section)
                modulesNamesAndPaths.Add(module.KeyName, module.Value);
        }
        catch (Exception e)
        {
            Logger.Error(e);
            throw;
        }

        Logger.Log("Module names and paths are parsed");

        return modulesNamesAndPaths;
    }

    /// <summary>
    /// A location containing "http" anywhere, in any case, is used as the URL unchanged. Otherwise
    /// it is appended to the modules folder location with "/" (for example "core/core.ini" becomes
    /// "&lt;ModulesFolderLocationDecoded&gt;/core/core.ini"), and a temporary link is generated for
    /// it.
    /// </summary>
    private static async Task DownloadModuleManifest(string moduleManifestFullPath, string moduleLocation)
    {
        var fullPath = App.Settings.ModulesFolderLocationDecoded + "/" + moduleLocation;
        var url = moduleLocation.ToLower().Contains("http")
            ? moduleLocation
            : await TempLinksGenerator.GenerateLinkAsync(App.Settings.ServerContainer, fullPath);

        Logger.Log($"Start downloading manifest {Path.GetFileName(moduleManifestFullPath)}");

        DownloadHelper.DownloadTextFile(url, moduleManifestFullPath);

        Logger.Log($"Manifest is downloaded, path - {moduleManifestFullPath}");
    }

    /// <summary>
    /// Only the bin64, common, build and Installer sections are read; any other section is ignored.
    /// Names containing "projects" or "help" (case-sensitive substring) get NeedInstall set to
    /// false. Any failure is logged with the module name and rethrown, which faults the WhenAll in
    /// DownloadModulesManifests.
    /// </summary>
    private static async Task<Module> LoadModuleFromManifest(string moduleName, string moduleManifestFullPath)
    {
        try
        {
            Logger.Log($"Start loading of module from manifest - {moduleName}");

            var module = new Module
            {
                Name = moduleName
            };

            var parser = new FileIniDataParser();
            var manifestData = parser.ReadFile(moduleManifestFullPath);
            var httpClient = HttpClientSingleton.GetClient();

            if (module.Name.Contains("projects") || module.Name.Contains("help")) module.NeedInstall = false;

            foreach (var section in manifestData.Sections)
            {
                var fileLocation = "";
                switch (section.SectionName)
                {
                    case "bin64":
                        module.Hash = section.Keys["MD5"];
                        // long.Parse throws when "size" is missing or not numeric, which reaches
                        // the catch below.
                        module.ExtractedSize = long.Parse(section.Keys["size"]);
                        fileLocation = section.Keys["file"];
                        // Inside the switch, continue moves to the next section, so a bin64
                        // section with no "file" key leaves Url, Size and FullPath unset.
                        if (fileLocation == null) continue;
                        break;
                    case "common":
                        module.Version = section.Keys["version"];
                        continue;
                    case "build":
                        module.TimestampStr = section.Keys["Timestamp"];
                        continue;
                    case "Installer":
                        module.InstallerTechnology = section.Keys["Technology"];
                        continue;
                    default:
                        continue;
                }

                // Offline, the installer file sits next to the executable, so no URL or remote
                // size is resolved.
                if (Program.InstallerMode == InstallerMode.OfflineInstallation)
                {
                    var exeFolder = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule?.FileName);
                    module.FullPath = Path.Combine(exeFolder, fileLocation);
                    continue;
                }

                var fullPath = App.Settings.ModulesFolderLocationDecoded + "/" + fileLocation;
                module.Url = fileLocation.ToLower().Contains("http")
                    ? fileLocation
                    : await TempLinksGenerator.GenerateLinkAsync(App.Settings.ServerContainer, fullPath);
                // A HEAD request reads the download size without fetching the body. A non-success
                // status throws, and a missing Content-Length yields Size 0.
                var response = await httpClient.SendAsync(new HttpRequestMessage(HttpMethod.Head, module.Url));
                module.Size = response.EnsureSuccessStatusCode().Content.Headers.ContentLength ?? 0;
            }

            Logger.Log($"Module {moduleName} is loaded");

            return module;
        }
        catch (Exception)
        {
            Logger.Log($"Failed to load module from manifest, module name - {moduleName}", Logger.LogMessageLevel.Error);
            throw;
        }
    }

    /// <summary>
    /// For every loaded module, the main manifest's entries in the three listed Modules_ sections
    /// and the module's bin64 "file" key are rewritten. For example, module "core" with Technology
    /// "msi" gets Modules\core\core.ini and Modules\core\core.msi on Windows; any other technology
    /// gets a .exe file. The main manifest is written once, after all modules.
    /// </summary>
    private static async Task ChangeRelativeModulePathInManifests(string mainManifestFullPath, List<Module> moduleList)
    {
        await Task.Run(() =>
        {
            Logger.Log("Start changing relative module paths in manifests");

            var parser = new FileIniDataParser();
            var mainManifestData = parser.ReadFile(mainManifestFullPath);
            foreach (var module in moduleList)
            {
                var moduleInstallerExtension = module.InstallerTechnology == "msi" ? module.InstallerTechnology : "exe";
                var manifestRelativePath = Path.Combine("Modules", module.Name, module.Name + ".ini");
                var binRelativePath = Path.Combine("Modules", module.Name, module.Name + "." + moduleInstallerExtension);
                var manifestFullPath = Path.Combine(App.TempFolder, module.Name, module.Name + ".ini");
                var manifestData = parser.ReadFile(manifestFullPath);

                mainManifestData["Modules_night"][module.Name] = manifestRelativePath;
                mainManifestData["Modules_release"][module.Name] = manifestRelativePath;
                mainManifestData["Modules_release_candidat"][module.Name] = manifestRelativePath;
                manifestData["bin64"]["file"] = binRelativePath;

                parser.WriteFile(manifestFullPath, manifestData);

                Logger.Log($"Path in {manifestFullPath} has been changed to {manifestRelativePath}");
            }

            parser.WriteFile(mainManifestFullPath, mainManifestData);

            Logger.Log($"Module paths have been changed in {mainManifestFullPath}");
        });
    }

    /// <summary>
    /// Any existing Modules folder is deleted recursively first, so earlier downloads do not
    /// remain. In offline mode the folder is not recreated, because installers are run from the
    /// executable's folder.
    /// </summary>
    public static string GetModulesFolderPath()
    {
        Logger.Log("Get modules folder path");

        var modulesFolder = Path.Combine(Program.TempFolder, "Modules");
        if (Directory.Exists(modulesFolder))
            Directory.Delete(modulesFolder, true);
        if (Program.InstallerMode != InstallerMode.OfflineInstallation)
            Directory.CreateDirectory(modulesFolder);

        Logger.Log($"Modules folder - {modulesFolder}");

        return modulesFolder;
    }

    /// <summary>
    /// The extension rule matches the one used in the manifests: "msi" gives .msi, anything else
    /// .exe. FullPath is set before downloading so that StartProcess can run the file.
    /// </summary>
    public static async Task DownloadModuleAsync(Module module, string modulesFolder,
        CancellationToken cancellationToken = default)
    {
        Logger.Log($"Downloading module {module.Name}");

        var url = module.Url;
        var fileName = module.InstallerTechnology == "msi" ? module.Name + ".msi" : module.Name + ".exe";
        module.FullPath = Path.Combine(modulesFolder, fileName);
        await DownloadHelper.DownloadFileAsync(url, module.FullPath, cancellationToken);
    }

    /// <summary>
    /// The MSI log goes to the system temp folder as msi_log_&lt;name&gt;.txt; both runs share it.
    /// </summary>
    public static void InstallModule(Module module, string installPath)
    {
        var msiLogFullPath = Path.GetTempPath() + "msi_log_" + module.Name + ".txt";
        var exitCode = StartProcess(module, installPath, msiLogFullPath);

        // Retries only when the exit code is the install-failure code and the log shows a registry
        // open-key error. The registry is fixed, this module's orphan registration is deleted
        // (waited on synchronously), and the installer runs one more time.
        if (exitCode == MsiRepairHelper.ERROR_INSTALL_FAILURE_EXIT_CODE && MsiRepairHelper.IsRegistryOpenKeyError(msiLogFullPath))
        {
            MsiRepairHelper.FixRegistry(msiLogFullPath);
            var orphanModuleList = new List<string>
            {
                module.Name
            };
            MsiRepairHelper.DeleteOrphanModulesAsync(orphanModuleList).GetAwaiter().GetResult();
            exitCode = StartProcess(module, installPath, msiLogFullPath);
        }

        // The log is merged into the application log and then removed, whichever run produced it.
        if (File.Exists(msiLogFullPath))
        {
            Logger.IncludeLogFile(msiLogFullPath, Program.ExtendedLogs);
            File.Delete(msiLogFullPath);
        }

        // 3010: installed, with the restart that /norestart put off.
        if (exitCode is not (null or 0 or 3010))
            throw new Exception($"Failed to install module {module.Name}, exit code - {exitCode}");

        RegistryHelper.WriteComponentInfo(module, installPath, msiLogFullPath);
    }

    /// <summary>
    /// MSI modules run msiexec with /i "&lt;FullPath&gt;" prepended to the arguments from
    /// GetCommandLine; for example C:\Temp\Modules\core.msi gives arguments starting with /i
    /// "C:\Temp\Modules\core.msi". Other modules run their file directly. The call blocks until
    /// exit and returns null when Process.Start returns no process.
    /// </summary>
    private static int? StartProcess(Module module, string installPath, string msiLogFullPath)
    {
        var exitCode = 0;

        var processInfo = new ProcessStartInfo
        {
            FileName = module.InstallerTechnology == "msi" ? "msiexec" : module.FullPath,
            Arguments = RegistryHelper.GetCommandLine(installPath, module.InstallerTechnology, msiLogFullPath),
            UseShellExecute = module.InstallerTechnology == "msi",
            CreateNoWindow = true
        };
        if (module.InstallerTechnology == "msi")
            processInfo.Arguments = processInfo.Arguments.Insert(0, "/i \"" + module.FullPath + "\" ");

        Logger.Log($"Install module {module.Name} with params:\n" +
                   $"FileName - {processInfo.FileName}\n" +
                   $"Arguments - {processInfo.Arguments}\n" +
                   $"UseShellExecute - {processInfo.UseShellExecute}\n" +
                   $"CreateNoWindow - {processInfo.CreateNoWindow}");

        using (var process = Process.Start(processInfo))
        {
            if (process == null)
            {
                Logger.Log("Process is null");
                return null;
            }

            try
            {
                process.WaitForExit();
                exitCode = process.ExitCode;
            }
            catch (Exception e)
            {
                Logger.Log($"Failed to install module {module.Name}");
                Logger.Error(e);
                throw;
            }
        }

        Logger.Log($"Module {module.Name} is installed, exit code - {exitCode}");
        return exitCode;
    }

    /// <summary>
    /// Wraps the permission change with logging; failures are rethrown so the caller sees them.
    /// </summary>
    public static void ChangeFoldersPermissions()
    {
        Logger.Log("Start change folders permissions");

        try
        {
            FileSystemPermissionsModifier.ChangeFoldersPermissions();
        }
        catch (Exception e)
        {
            Logger.Log($"Failed to change folders permissions");
            Logger.Error(e);
            throw;
        }

        Logger.Log("Folders permissions are successfully changed");
    }

    /// <summary>
    /// Registers uninstall information, then copies the running executable into the install folder
    /// as uninstaller.exe. A failure in either step is logged and rethrown.
    /// </summary>
    public static void CreateUninstaller(string installPath)
    {
        Logger.Log("Start create uninstaller");

        try
        {
            Logger.Log("Start write uninstall info to registry");
            RegistryHelper.WriteUninstallInfo(installPath);
            Logger.Log("Uninstall info is succesfully written to registry");

            CopyCurrentExe(installPath, "uninstaller.exe");
        }
        catch (Exception e)
        {
            Logger.Log($"Failed to create uninstaller");
            Logger.Error(e);
            throw;
        }
    }

    /// <summary>
    /// Overwrites any existing file of the same name. A null MainModule path makes File.Copy throw,
    /// and that exception is logged and rethrown.
    /// </summary>
    public static void CopyCurrentExe(string installPath, string fileName)
    {
        Logger.Log($"Start copy current exe as {fileName} to {installPath}");

        var currentPath = Process.GetCurrentProcess().MainModule?.FileName;

        try
        {
            File.Copy(currentPath, Path.Combine(installPath, fileName), true);
        }
        catch (Exception e)
        {
            Logger.Log($"Failed to copy current exe as {fileName}");
            Logger.Error(e);
            throw;
        }

        Logger.Log($"Current exe is successfully copied to {installPath}");
    }

    /// <summary>
    /// Puts &lt;ProductName&gt;.lnk on the desktop, pointing at the executable path read from the
    /// registry. It returns quietly when that file is absent. Unlike the other steps, exceptions
    /// here are logged and swallowed, so a shortcut failure does not stop the caller.
    /// </summary>
    public static void CreateShortcut()
    {
        try
        {
            var productName = Program.Settings.ProductName;
            var camExePath = RegistryHelper.GetCAMExePath();
            Logger.Log($"Start adding shortcut {productName} to {camExePath}");

            if (!File.Exists(camExePath))
            {
                Logger.Log($"{camExePath} not exists");
                return;
            }

            var shell = new WshShell();
            var shortcutPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                productName + ".lnk");
            Logger.Log($"Shortcut path {shortcutPath}");

            var shortcut = (IWshShortcut)shell.CreateShortcut(shortcutPath);
            shortcut.Description = productName;
            shortcut.WorkingDirectory = Path.GetDirectoryName(camExePath);
            shortcut.TargetPath = camExePath;

            shortcut.Save();

            Logger.Log("Shortcut was successfully added");
        }
        catch (Exception e)
        {
            Logger.Log($"Failed to create shortcut");
            Logger.Error(e);
        }
    }
}

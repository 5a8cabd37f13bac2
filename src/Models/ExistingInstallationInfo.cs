/*
 * Plain property bags for an existing installation and the modules installed in it.
 * InstalledModules starts as an empty list, so entries can be added without a null check unless
 * the list is replaced with null.
 */
using System.Collections.Generic;

namespace DraleRen.Models
{
    public class ExistingInstallationInfo
    {
        public string Language { get; set; }
        public string DealerId { get; set; }
        public string Build { get; set; }

        public string InstallPath { get; set; }
        public List<InstalledModule> InstalledModules { get; set; } = new List<InstalledModule>();
    }

    public class InstalledModule
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string UninstallerName { get; set; }
        public string CmdInstall { get; set; }
        public string CmdUninstall { get; set; }
        public string Timestamp { get; set; }

        public string ProductCode { get; set; }
        public string InstallerTechnology { get; set; }
    }
}

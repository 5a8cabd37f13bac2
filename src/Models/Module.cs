/*
 * Mutable description of one installable module. By default the sizes are zero, the URL, hash and
 * timestamp text are empty, the installer technology is "msi" and NeedInstall is true.
 */
namespace DraleRen.Models
{
    public class Module
    {
        public string Name { get; set; }
        public string Version { get; set; }
        public string Url { get; set; } = "";
        public long Size { get; set; } = 0;
        public long ExtractedSize { get; set; } = 0;
        public string FullPath { get; set; }
        public string Hash { get; set; } = "";
        public string TimestampStr { get; set; } = "";
        public string InstallerTechnology { get; set; } = "msi";
        public bool NeedInstall { get; set; } = true;
    }
}

/*
 * Process-wide static holder for the chosen modules, the shortcut flag and the install path, so
 * every reader shares one set of values.
 */
using System.Collections.Generic;

namespace DraleRen.Models
{
    public class InstallOptions
    {
        public static IReadOnlyCollection<Module> ModulesToInstall { get; set; }
        public static bool IsShortcutNeeded { get; set; }
        public static string InstallPath { get; set; }
    }
}

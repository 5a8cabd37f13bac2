/*
 * Grants the built-in Everyone group full control over the application folders named in settings.
 * ChangeFoldersPermissions walks Program.Settings.OpenAccessForDirectories and maps each name to a
 * path through GetPath. It then hands each path to SetFullControlPermissionsToEveryone, which
 * edits that folder's access rules. Path building and DirectoryInfo access go through a static
 * IFileSystem that SetFileSystem can replace before these calls.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using System.Security.AccessControl;
using System.Security.Principal;
using DraleRen.Helpers;

namespace DraleRen.Utils
{
    public class FileSystemPermissionsModifier
    {
        /// <summary>
        /// Shared by every call, so replacing it through SetFileSystem affects all later calls. The
        /// existence check in SetFullControlPermissionsToEveryone uses System.IO.Directory rather
        /// than this field.
        /// </summary>
        private static IFileSystem _fileSystem = new FileSystem();

        public static void ChangeFoldersPermissions()
        {
            foreach (string folderName in Program.Settings.OpenAccessForDirectories)
            {
                // An unrecognised name makes GetPath throw, and nothing here catches it, so the
                // folders after it in the list are left unchanged.
                string path = GetPath(folderName);
                SetFullControlPermissionsToEveryone(path);
            }
        }

        private static string GetPath(string folderName)
        {
            string path;

            // Only the two names below are recognised, and they are compared case-sensitively. For
            // example, "ProgramData" becomes the common application data folder combined with the
            // company name.
            switch (folderName)
            {
                case "ProgramData":
                    path = _fileSystem.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Program.Settings.CompanyName);
                    break;
                case "Documents":
                    path = _fileSystem.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), Program.Settings.ProductName);
                    break;
                default:
                    throw new ArgumentException("Special folderName not found", nameof(folderName));
            }

            return path;
        }

        public static void SetFullControlPermissionsToEveryone(string path)
        {
            Logger.Log($"Set full control permissions to path - {path}", Logger.LogMessageLevel.Info);

            // A missing folder is not created; it is logged and skipped.
            if (!Directory.Exists(path))
            {
                Logger.Log($"Path {path} not exists, return", Logger.LogMessageLevel.Info);
                return;
            }

            try
            {
                var everyoneSecurityIdentifier = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

                // This rule covers the folder itself only. Set first removes any existing Allow
                // rules for Everyone, so it must run before the inherit-only rule below is added,
                // or that rule would be wiped.
                var rule = new FileSystemAccessRule(
                    everyoneSecurityIdentifier,
                    FileSystemRights.FullControl,
                    InheritanceFlags.None,
                    PropagationFlags.NoPropagateInherit,
                    AccessControlType.Allow);

                var directoryInfo = _fileSystem.DirectoryInfo.FromDirectoryName(path);
                var directorySecurity = directoryInfo.GetAccessControl(AccessControlSections.Access);

                directorySecurity.ModifyAccessRule(AccessControlModification.Set, rule, out bool bModified);

                if (bModified == false)
                {
                    Logger.Log("Failed to give full-control permission to all users for path " + path, Logger.LogMessageLevel.Info);
                }

                // This rule is inherit-only: it does not apply to the folder itself but is passed
                // down to subfolders and files.
                var inheritRule = new FileSystemAccessRule(
                    everyoneSecurityIdentifier,
                    FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.InheritOnly,
                    AccessControlType.Allow);

                directorySecurity.ModifyAccessRule(AccessControlModification.Add, inheritRule, out bool isInheritRuleAdded);

                if (isInheritRuleAdded == false)
                {
                    Logger.Log("Failed to give full-control permission inheritance to all users for " + path, Logger.LogMessageLevel.Info);
                }

                // None of the edits reach the disk until the modified security object is written
                // back here.
                directoryInfo.SetAccessControl(directorySecurity);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the success message below is logged even
                // when no rule was written.
                Logger.Error(ex);
            }

            Logger.Log("Permissions are set", Logger.LogMessageLevel.Info);
        }

        public static void SetFileSystem(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
        }
    }
}

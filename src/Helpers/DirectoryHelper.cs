/*
 * Removes a product's leftover files and empty folders, and mirrors directory trees. CleanFolders
 * builds the product's folders from settings under ProgramData, roaming AppData and the common
 * Start Menu. It deletes known files and extension groups in those folders, in the install path
 * and on the desktop. It then removes each of those folders, bottom-up, wherever it has become
 * empty. File access goes through one static IFileSystem that SetFileSystem can replace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;

namespace DraleRen.Helpers
{
	public class DirectoryHelper
	{
		private static IFileSystem _fileSystem = new FileSystem();

		/// <summary>
		/// Affects every later call in the process, for example when swapping in an in-memory file
		/// system.
		/// </summary>
		public static void SetFileSystem(IFileSystem fileSystem)
		{
			_fileSystem = fileSystem;
		}

		public static void CleanFolders(string installPath)
		{
			Logger.Log("Clean programData, appData, startMenu, desktop, installPath folders", Logger.LogMessageLevel.Info);
			string commonAppData = _fileSystem.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Program.Settings.CompanyName, Program.Settings.ProductName);
			string appData = _fileSystem.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Program.Settings.CompanyName, Program.Settings.ProductName);
			string startMenu = _fileSystem.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), "Programs", Program.Settings.ProductName ?? "");
			string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			List<string> dirsForClean = new List<string>
			{
				installPath,
				commonAppData,
				appData,
				startMenu
			};
			List<string> filesForDelete = new List<string>
			{
				installPath + "\\Uninstallers\\Remote\\*.exe",
				commonAppData + "\\stNLC.ini",
				commonAppData + "\\Languages\\*.lng",
				appData + "\\Log\\*.log",
				appData + "\\" + Program.Settings.ProductName + ".dsk",
				startMenu + "\\*.lnk",
				Path.Combine(desktop, Program.Settings.ProductName + ".lnk")
			};
			// An entry with '*' means one directory plus an extension, and the other entries are
			// deleted by exact path. Each failure is logged and skipped, so one locked file does
			// not stop the rest.
			foreach (string file in filesForDelete)
			{
				if (file.Contains('*'))
				{
					string directoryName = _fileSystem.Path.GetDirectoryName(file);
					if (!_fileSystem.Directory.Exists(directoryName))
					{
						continue;
					}
					// This is a substring test on the full path. For "*.log", any file in that
					// folder whose path contains ".log" matches, such as "a.log.old". Subfolders
					// are not searched.
					IEnumerable<string> matchingFiles = from x in _fileSystem.Directory.GetFiles(directoryName)
						where x.Contains(_fileSystem.Path.GetExtension(file))
						select x;
					foreach (string matchingFile in matchingFiles)
					{
						try
						{
							_fileSystem.File.Delete(matchingFile);
						}
						catch (Exception ex)
						{
							Logger.Log("Failed to delete file - " + matchingFile, Logger.LogMessageLevel.Info);
							Logger.Error(ex);
						}
					}
					continue;
				}
				try
				{
					_fileSystem.File.Delete(file);
				}
				catch (Exception ex)
				{
					Logger.Log("Failed to delete file - " + file, Logger.LogMessageLevel.Info);
					Logger.Error(ex);
				}
			}
			// Runs after file deletion because CleanFolder removes only directories that are
			// already empty.
			foreach (string dir in dirsForClean)
			{
				try
				{
					if (!_fileSystem.Directory.Exists(dir))
					{
						continue;
					}
					CleanFolder(dir);
				}
				catch (Exception ex)
				{
					Logger.Log("Failed to clean or delete folder - " + dir, Logger.LogMessageLevel.Info);
					Logger.Error(ex);
				}
			}
			Logger.Log("Folders were successfully cleaned", Logger.LogMessageLevel.Info);
		}

		private static void CleanFolder(string folder)
		{
			// The caller lists every descendant before recursing, so a subfolder removed by an
			// earlier recursive call may already be gone when its own turn comes.
			if (!_fileSystem.Directory.Exists(folder))
			{
				return;
			}
			string[] directories = _fileSystem.Directory.GetDirectories(folder, "*", SearchOption.AllDirectories);
			foreach (string subfolder in directories)
			{
				CleanFolder(subfolder);
			}
			// Checked after the children, so a parent emptied by their removal is deleted as well.
			if (IsDirectoryEmpty(folder))
			{
				_fileSystem.Directory.Delete(folder);
			}
		}

		public static bool IsDirectoryEmpty(string path)
		{
			IEnumerable<string> entries = _fileSystem.Directory.EnumerateFileSystemEntries(path);
			using (IEnumerator<string> enumerator = entries.GetEnumerator())
			{
				return !enumerator.MoveNext();
			}
		}

		/// <summary>
		/// Maps paths by text replacement: with source "C:\A" and target "D:\B", "C:\A\x\f.txt"
		/// becomes "D:\B\x\f.txt", and every occurrence of source in a path is replaced. Folders
		/// are created first so each copy has a destination, and existing files are overwritten.
		/// </summary>
		public static void CopyFiles(string source, string target)
		{
			string[] directories = _fileSystem.Directory.GetDirectories(source, "*", SearchOption.AllDirectories);
			foreach (string path in directories)
			{
				string targetPath = path.Replace(source, target);
				_fileSystem.Directory.CreateDirectory(targetPath);
			}
			string[] files = _fileSystem.Directory.GetFiles(source, "*.*", SearchOption.AllDirectories);
			foreach (string file in files)
			{
				_fileSystem.File.Copy(file, file.Replace(source, target), overwrite: true);
			}
		}
	}
}

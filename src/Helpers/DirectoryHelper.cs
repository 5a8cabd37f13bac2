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

		public static void SetFileSystem(IFileSystem fileSystem)
		{
			_fileSystem = fileSystem;
		}

		/// <summary>
		/// First deletes known files, then removes folders bottom-up only where they end up empty,
		/// so folders holding other files survive. Each failure is logged and skipped.
		/// </summary>
		public static void CleanFolders(string installPath)
		{
			Logger.Log("Clean programData, appData, startMenu, desktop, installPath folders", Logger.LogMessageLevel.Info);
			string commonAppData = _fileSystem.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Program.Settings.CompanyName, Program.Settings.ProductName);
			string appData = _fileSystem.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Program.Settings.CompanyName, Program.Settings.ProductName);
			string text = _fileSystem.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), "Programs", Program.Settings.ProductName ?? "");
			string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			List<string> dirsForClean = new List<string>
			{
				installPath,
				commonAppData,
				appData,
				text
			};
			List<string> list = new List<string>
			{
				installPath + "\\Uninstallers\\Remote\\*.exe",
				commonAppData + "\\stNLC.ini",
				commonAppData + "\\Languages\\*.lng",
				appData + "\\Log\\*.log",
				appData + "\\" + Program.Settings.ProductName + ".dsk",
				text + "\\*.lnk",
				Path.Combine(folderPath, Program.Settings.ProductName + ".lnk")
			};
			foreach (string item in list)
			{
				// Wildcard entries match by substring of the extension, so "*.log" also matches
				// "a.log.bak".
				if (item.Contains('*'))
				{
					string directoryName = _fileSystem.Path.GetDirectoryName(item);
					if (!_fileSystem.Directory.Exists(directoryName))
					{
						continue;
					}
					IEnumerable<string> enumerable = from x in _fileSystem.Directory.GetFiles(directoryName)
						where x.Contains(_fileSystem.Path.GetExtension(item))
						select x;
					{
						foreach (string item2 in enumerable)
						{
							try
							{
								_fileSystem.File.Delete(item2);
							}
							catch (Exception ex)
							{
								Logger.Log("Failed to delete file - " + item2, Logger.LogMessageLevel.Info);
								Logger.Error(ex);
							}
						}
						// Wildcard entries never fall through to the exact-path delete.
						continue;
					}
				}
				try
				{
					// A missing file is not an error, but a missing parent directory throws and is
					// logged.
					_fileSystem.File.Delete(item);
				}
				catch (Exception ex2)
				{
					Logger.Log("Failed to delete file - " + item, Logger.LogMessageLevel.Info);
					Logger.Error(ex2);
				}
			}
			foreach (string item3 in dirsForClean)
			{
				try
				{
					if (!_fileSystem.Directory.Exists(item3))
					{
						continue;
					}
					CleanFolder(item3);
				}
				catch (Exception ex3)
				{
					Logger.Log("Failed to clean or delete folder - " + item3, Logger.LogMessageLevel.Info);
					Logger.Error(ex3);
				}
			}
			Logger.Log("Folders were successfully cleaned", Logger.LogMessageLevel.Info);
		}

		/// <summary>
		/// The Exists check is needed because AllDirectories combined with recursion revisits
		/// nested folders that an earlier call may already have deleted.
		/// </summary>
		private static void CleanFolder(string folder)
		{
			if (!_fileSystem.Directory.Exists(folder))
			{
				return;
			}
			string[] directories = _fileSystem.Directory.GetDirectories(folder, "*", SearchOption.AllDirectories);
			foreach (string folder2 in directories)
			{
				CleanFolder(folder2);
			}
			if (IsDirectoryEmpty(folder))
			{
				_fileSystem.Directory.Delete(folder);
			}
		}

		public static bool IsDirectoryEmpty(string path)
		{
			IEnumerable<string> enumerable = _fileSystem.Directory.EnumerateFileSystemEntries(path);
			using (IEnumerator<string> enumerator = enumerable.GetEnumerator())
			{
				// Stops at the first entry, so the cost does not grow with folder size.
				return !enumerator.MoveNext();
			}
		}

		/// <summary>
		/// Mirrors the source tree into target, empty folders included, and overwrites existing
		/// files. Example: source "C:\a", target "D:\b" maps "C:\a\x\f.txt" to "D:\b\x\f.txt".
		/// Replace rewrites every occurrence of source within a path.
		/// </summary>
		public static void CopyFiles(string source, string target)
		{
			string[] directories = _fileSystem.Directory.GetDirectories(source, "*", SearchOption.AllDirectories);
			foreach (string path in directories)
			{
				string path2 = path.Replace(source, target);
				_fileSystem.Directory.CreateDirectory(path2);
			}
			string[] files = _fileSystem.Directory.GetFiles(source, "*.*", SearchOption.AllDirectories);
			foreach (string files2 in files)
			{
				_fileSystem.File.Copy(files2, files2.Replace(source, target), overwrite: true);
			}
		}
	}
}

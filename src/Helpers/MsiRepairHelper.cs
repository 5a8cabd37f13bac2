/*
 * Repairs failed Windows Installer setups with two tools embedded as application resources. The
 * orphan-module path reads a product list from an embedded Products.json and can narrow it to
 * requested module names. It then copies MsiZap.exe to the temp folder and runs it once per module
 * product code. The registry path reads an MSI log and, when the log contains error 1402, extracts
 * the key path. It then copies SetACL to the temp folder and runs it to make Administrators the
 * key's owner and write new access entries.
 */
using DraleRen.Models.Json;
using DraleRen.Models.Json.Product;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace DraleRen.Helpers
{
	public class MsiRepairHelper
	{
		/// <summary>
		/// 1603 is the Windows Installer exit code for a fatal error during installation.
		/// </summary>
		public const int ERROR_INSTALL_FAILURE_EXIT_CODE = 1603;

		/// <summary>
		/// Runs on the thread pool so the caller is not blocked by the synchronous tool runs. A
		/// module is kept only when its Name is in inputModuleNames, compared without regard to
		/// case. With an empty list no module is kept, yet MsiZap is still copied and deleted with
		/// nothing run.
		/// </summary>
		public async static Task DeleteOrphanModulesAsync(List<string> inputModuleNames)
		{
			await Task.Run(delegate
			{
				Logger.Log("Delete possible orphan modules", Logger.LogMessageLevel.Info);
				ProductModel productModel = ReadProductFromJson();
				// Guards against a null result and against a missing or empty module list.
				if (productModel != null && productModel.Modules != null && productModel.Modules.Count > 0)
				{
					List<ModuleModel> modules = FilterProductModules(inputModuleNames, productModel);
					productModel.Modules = modules;
					DeleteOrphanModules(productModel);
				}
			});
		}

		private static List<ModuleModel> FilterProductModules(List<string> inputModuleNames, ProductModel product)
		{
			Logger.Log("Input source product modules count = " + product.Modules.Count, Logger.LogMessageLevel.Info);
			List<ModuleModel> filteredModules = new List<ModuleModel>();
			foreach (ModuleModel module in product.Modules)
			{
				string moduleName = module.Name.ToLower();
				if (inputModuleNames.Contains(moduleName, StringComparer.OrdinalIgnoreCase))
				{
					filteredModules.Add(module);
				}
			}
			Logger.Log("Output source product (filtered by input modules) count = " + filteredModules.Count, Logger.LogMessageLevel.Info);
			return filteredModules;
		}

		/// <summary>
		/// Same flow as the overload above, but every module in the product list is processed.
		/// </summary>
		public async static Task DeleteOrphanModulesAsync()
		{
			await Task.Run(delegate
			{
				Logger.Log("Delete possible orphan modules", Logger.LogMessageLevel.Info);
				ProductModel productModel = ReadProductFromJson();
				if (productModel != null && productModel.Modules != null && productModel.Modules.Count > 0)
				{
					DeleteOrphanModules(productModel);
				}
			});
		}

		/// <summary>
		/// When reading fails, this returns a new ProductModel rather than null.
		/// </summary>
		private static ProductModel ReadProductFromJson()
		{
			ProductModel result = new ProductModel();
			Logger.Log("Read products json settings", Logger.LogMessageLevel.Info);
			try
			{
				result = JsonHelper.ReadProductsFromResource("Resources\\Files\\MsiRepair\\Products.json");
				Logger.Log("Products read", Logger.LogMessageLevel.Info);
				return result;
			}
			catch (Exception ex)
			{
				Logger.Log("Failed to read products from json", Logger.LogMessageLevel.Info);
				Logger.Error(ex);
				return result;
			}
		}

		private static void DeleteOrphanModules(ProductModel product)
		{
			string msiZapFileName = "MsiZap.exe";
			string resourceName = "Resources\\Files\\MsiRepair\\" + msiZapFileName;
			string msiZapPath = Path.Combine(Path.GetTempPath(), msiZapFileName);
			// If the tool cannot be extracted, nothing is run.
			if (!ResourceHelper.CopyResource(resourceName, msiZapPath))
			{
				Logger.Log("Can't copy resource " + resourceName, Logger.LogMessageLevel.Info);
				return;
			}
			foreach (ModuleModel module in product.Modules)
			{
				Logger.Log("Delete possible orphan " + module.Name, Logger.LogMessageLevel.Info);
				// Modules without a product code are skipped because MsiZap would have no product
				// to act on.
				if (string.IsNullOrEmpty(module.ProductCode))
				{
					Logger.Log("Module product code is null or empty - " + module.ProductCode, Logger.LogMessageLevel.Info);
					continue;
				}
				ProcessStartInfo processStartForDeleteOrphanModule = GetProcessStartForDeleteOrphanModule(module, msiZapPath);
				int exitCode = 0;
				if (string.IsNullOrEmpty(processStartForDeleteOrphanModule.FileName))
				{
					Logger.Log("Process name is empty, args:\nFilename - " + processStartForDeleteOrphanModule.FileName + "\nArguments - " + processStartForDeleteOrphanModule.Arguments + "\n" + $"UseShellExecute - {processStartForDeleteOrphanModule.UseShellExecute}", Logger.LogMessageLevel.Info);
					continue;
				}
				try
				{
					// Each run is awaited before the next starts, so modules are handled one at a
					// time. Exit codes are only logged, not checked. A launch failure is logged
					// and rethrown, which ends the loop before the temp copy is deleted.
					using (Process process = Process.Start(processStartForDeleteOrphanModule))
					{
						process?.WaitForExit();
						exitCode = process.ExitCode;
					}
				}
				catch (Exception)
				{
					Logger.Log($"Failed to delete possible orphan {module.Name}, exit code - {exitCode}, args:\n" + "Filename - " + processStartForDeleteOrphanModule.FileName + "\nArguments - " + processStartForDeleteOrphanModule.Arguments + "\n" + $"UseShellExecute - {processStartForDeleteOrphanModule.UseShellExecute}", Logger.LogMessageLevel.Info);
					throw;
				}
				Logger.Log($"Process is finished, exit code - {exitCode}", Logger.LogMessageLevel.Info);
			}
			try
			{
				// A failed deletion is only logged, and the copy stays in the temp folder.
				File.Delete(msiZapPath);
			}
			catch (Exception)
			{
				Logger.Log("Can't delete - " + msiZapPath, Logger.LogMessageLevel.Info);
			}
		}

		private static ProcessStartInfo GetProcessStartForDeleteOrphanModule(ModuleModel module, string fileName)
		{
			// The product code follows fixed MsiZap switches. Shell execution with a hidden window
			// keeps the tool's console out of sight.
			return new ProcessStartInfo
			{
				FileName = fileName,
				Arguments = "TW! " + module.ProductCode,
				UseShellExecute = true,
				WindowStyle = ProcessWindowStyle.Hidden
			};
		}

		/// <summary>
		/// Returns true only when the log can be read and contains the 1402 marker. A read failure
		/// is turned into a message with a fixed prefix, and the next check detects that prefix and
		/// returns false.
		/// </summary>
		public static bool IsRegistryOpenKeyError(string msiLogFullPath)
		{
			bool result = false;
			string msiLog;
			try
			{
				msiLog = File.ReadAllText(msiLogFullPath);
			}
			catch (Exception ex)
			{
				msiLog = "FAILED TO READ " + msiLogFullPath + ": " + ex.Message;
			}
			if (msiLog.StartsWith("FAILED TO READ "))
			{
				Logger.Log("Msi log file not readable, path - " + msiLogFullPath, Logger.LogMessageLevel.Info);
				return result;
			}
			string errorMarker = "-- Error 1402. Could not open key:";
			if (msiLog.Contains(errorMarker))
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Does nothing unless the log is readable and contains the 1402 marker. Otherwise it
		/// extracts the key path, copies SetACL out, and runs two rounds of setting the owner and
		/// then adding access entries on that key.
		/// </summary>
		public static void FixRegistry(string msiLogFullPath)
		{
			string msiLog;
			try
			{
				msiLog = File.ReadAllText(msiLogFullPath);
			}
			catch (Exception)
			{
				msiLog = "";
			}
			string errorMarker = "-- Error 1402. Could not open key:";
			if (string.IsNullOrEmpty(msiLog) || !msiLog.Contains(errorMarker))
			{
				return;
			}
			Logger.Log("Try fix registry 'Could not open key, error 1402',  msiLogFullPath - " + msiLogFullPath, Logger.LogMessageLevel.Info);
			// Example: "-- Error 1402. Could not open key: UNKNOWN\Components\ABC.  System error
			// 5." yields "Components\ABC" after the prefix removal and trim below. Without ".  System
			// error" after the marker there is no path, and the check below returns.
			int pathStart = msiLog.LastIndexOf(errorMarker) + errorMarker.Length;
			// Searching from pathStart ties the end marker to the chosen error rather than to an
			// earlier line.
			int pathEnd = msiLog.IndexOf(".  System error", pathStart);
			string registryComponentPath = pathEnd < 0 ? "" : msiLog.Substring(pathStart, pathEnd - pathStart);
			// The result is the key path relative to the installer's S-1-5-18 key that the
			// argument builders below prepend.
			registryComponentPath = registryComponentPath.Replace("UNKNOWN\\", "").Trim();
			if (string.IsNullOrEmpty(registryComponentPath))
			{
				Logger.Log("Can't find registry component path in msi log", Logger.LogMessageLevel.Info);
				return;
			}
			string setAclFileName = "SetACL.exe";
			string resourceName = "Resources\\Files\\MsiRepair\\" + setAclFileName;
			string setAclPath = Path.Combine(Path.GetTempPath(), "SetACL.exe" + setAclFileName);
			if (!ResourceHelper.CopyResource(resourceName, setAclPath))
			{
				Logger.Log("Can't copy resource " + resourceName, Logger.LogMessageLevel.Info);
				return;
			}
			Logger.Log("Start: Fix 'Could not open key, error 1402'", Logger.LogMessageLevel.Info);
			// Ownership is set first, because the owner can rewrite a key's access list. In this
			// first round a failure at either step returns at once, before the temp SetACL copy is
			// deleted.
			int firstAttemptExitCode = SetSectionAdminRights(registryComponentPath, setAclPath);
			if (firstAttemptExitCode != 0)
			{
				Logger.Log($"Attempt 1: Can't set admin rights, exit code - {firstAttemptExitCode}", Logger.LogMessageLevel.Info);
				return;
			}
			firstAttemptExitCode = FixRegistrySection(registryComponentPath, setAclPath);
			if (firstAttemptExitCode != 0)
			{
				Logger.Log($"Attempt 1: Can't fix registry section, exit code - {firstAttemptExitCode}", Logger.LogMessageLevel.Info);
				return;
			}
			// The second round repeats both steps. Its failures are only logged, and the flow
			// still reaches the success message and the deletion.
			int secondAttemptExitCode = SetSectionAdminRights(registryComponentPath, setAclPath);
			if (secondAttemptExitCode != 0)
			{
				Logger.Log($"Attempt 2: Can't set admin rights, exit code - {secondAttemptExitCode}", Logger.LogMessageLevel.Info);
			}
			secondAttemptExitCode = FixRegistrySection(registryComponentPath, setAclPath);
			if (secondAttemptExitCode != 0)
			{
				Logger.Log($"Attempt 2: Can't fix registry section, exit code - {secondAttemptExitCode}", Logger.LogMessageLevel.Info);
			}
			Logger.Log("Success! Fixed 'Could not open key, error 1402',  msiLogFullPath - " + msiLogFullPath, Logger.LogMessageLevel.Info);
			try
			{
				File.Delete(setAclPath);
			}
			catch (Exception)
			{
				Logger.Log("Can't delete - " + setAclPath, Logger.LogMessageLevel.Info);
			}
		}

		/// <summary>
		/// Runs SetACL synchronously and returns its exit code, which FixRegistry treats as success
		/// only when it is 0. A launch failure is logged and rethrown.
		/// </summary>
		private static int SetSectionAdminRights(string registryComponentPath, string setAclExePath)
		{
			int result = 0;
			ProcessStartInfo processStartSetAdminRights = GetProcessStartSetAdminRights(registryComponentPath, setAclExePath);
			try
			{
				using (Process process = Process.Start(processStartSetAdminRights))
				{
					process?.WaitForExit();
					result = process.ExitCode;
				}
				return result;
			}
			catch (Exception)
			{
				Logger.Log($"Failed to set admin rights in registry, exit code - {result}, args:\n" + "Filename - " + processStartSetAdminRights.FileName + "\nArguments - " + processStartSetAdminRights.Arguments + "\n" + $"UseShellExecute - {processStartSetAdminRights.UseShellExecute}", Logger.LogMessageLevel.Info);
				throw;
			}
		}

		/// <summary>
		/// Follows the same pattern as SetSectionAdminRights, but with the access-entry arguments.
		/// </summary>
		private static int FixRegistrySection(string registryComponentPath, string setAclExePath)
		{
			int result = 0;
			ProcessStartInfo processStartFixRegistrySection = GetProcessStartFixRegistrySection(registryComponentPath, setAclExePath);
			try
			{
				using (Process process = Process.Start(processStartFixRegistrySection))
				{
					process?.WaitForExit();
					result = process.ExitCode;
				}
				return result;
			}
			catch (Exception)
			{
				Logger.Log($"Failed to set admin rights in registry, exit code - {result}, args:\n" + "Filename - " + processStartFixRegistrySection.FileName + "\nArguments - " + processStartFixRegistrySection.Arguments + "\n" + $"UseShellExecute - {processStartFixRegistrySection.UseShellExecute}", Logger.LogMessageLevel.Info);
				throw;
			}
		}

		/// <summary>
		/// With registryComponentPath "Components\ABC", the target key is
		/// HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Components\ABC.
		/// Its owner becomes the Administrators group, S-1-5-32-544.
		/// </summary>
		private static ProcessStartInfo GetProcessStartSetAdminRights(string registryComponentPath, string fileName)
		{
			return new ProcessStartInfo
			{
				FileName = fileName,
				Arguments = "-on \"HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData\\S-1-5-18\\" + registryComponentPath + "\" -ot reg -actn setowner -ownr \"n:S-1-5-32-544\"",
				UseShellExecute = false
			};
		}

		/// <summary>
		/// Grants Administrators, SYSTEM and CREATOR OWNER full control, and app packages and
		/// Authenticated Users read access, in a single SetACL call on the same key.
		/// </summary>
		private static ProcessStartInfo GetProcessStartFixRegistrySection(string registryComponentPath, string fileName)
		{
			return new ProcessStartInfo
			{
				FileName = fileName,
				Arguments = "-on \"HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData\\S-1-5-18\\" + registryComponentPath + "\" -ot reg -actn ace -ace \"n:S-1-5-32-544;p:full\" -ace \"n:S-1-5-18;p:full\" -ace \"n:S-1-15-2-1;p:read\" -ace \"n:S-1-3-0;p:full\" -ace \"n:S-1-5-11;p:read\"",
				UseShellExecute = false
			};
		}
	}
}

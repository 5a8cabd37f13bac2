/*
 * Moves one named module to the end of a module list before installation or uninstallation. Each
 * method copies the list, finds the first case-insensitive name match, moves it to the end and
 * logs both orders. When no module matches, or when an exception is caught, the caller's own list
 * is returned unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DraleRen.Models;

namespace DraleRen.Helpers {
	public class ModulesOrderHelper {
		#region Internal helper methods
		public static List<Module> ChangeOrderForInstallation(List<Module> modulesList) {
			// This log call sits outside the try, so a null list throws here and reaches the
			// caller.
			Logger.Log("Change modules order for installation, modules list - " + string.Join(", ", modulesList.Select(x => x.Name)), Logger.LogMessageLevel.Info);
			try {
				var tmpData = new List<Module>(modulesList);
				// Only the first match moves; for example [Kernel, A, B] becomes [A, B, Kernel].
				var kernelIndex = tmpData.FindIndex(x => x.Name.Equals("kernel", StringComparison.OrdinalIgnoreCase));
				if (kernelIndex >= 0) {
					var kernelModule = tmpData[kernelIndex];
					// Removing before adding keeps the module from appearing twice.
					tmpData.RemoveAt(kernelIndex);
					tmpData.Add(kernelModule);
					Logger.Log("The order of the modules has been successfully changed, new order - " + string.Join(", ", tmpData.Select(x => x.Name)), Logger.LogMessageLevel.Info);
					return tmpData;
				}

				Logger.Log("Index of Kernel module < 0, return source modules list", Logger.LogMessageLevel.Error);
				// This is the caller's original instance, not the copy.
				return modulesList;
			} catch (Exception ex) {
				Logger.Log("Failed to change modules order for installation", Logger.LogMessageLevel.Error);
				Logger.Error(ex);
			}

			return modulesList;
		}

		public static List<InstalledModule> ChangeOrderForUninstallation(List<InstalledModule> modulesList) {
			Logger.Log("Change modules order for uninstallation, modules list - " + string.Join(", ", modulesList.Select(x => x.Name)), Logger.LogMessageLevel.Info);
			try {
				var tmpData = new List<InstalledModule>(modulesList);
				// Only "kerneldeps" matches here, so a module named "kernel" keeps its place.
				var kernelIndex = tmpData.FindIndex(x => x.Name.Equals("kerneldeps", StringComparison.OrdinalIgnoreCase));
				if (kernelIndex >= 0) {
					var kernelModule = tmpData[kernelIndex];
					tmpData.RemoveAt(kernelIndex);
					tmpData.Add(kernelModule);
					Logger.Log("The order of the modules has been successfully changed, new order - " + string.Join(", ", tmpData.Select(x => x.Name)), Logger.LogMessageLevel.Info);
					return tmpData;
				}

				Logger.Log("Index of KernelDeps module < 0, return source modules list", Logger.LogMessageLevel.Error);
				return modulesList;
			} catch (Exception ex) {
				Logger.Log("Failed to change modules order for installation", Logger.LogMessageLevel.Error);
				Logger.Error(ex);
			}

			return modulesList;
		}
		#endregion
	}
}

/*
 * Copies a WPF application resource, found by relative URI, to a file on disk. It returns false
 * when the resource is missing and true after a copy, while errors during the copy are logged and
 * rethrown.
 */
using System;
using System.IO;
using System.Windows;

namespace DraleRen.Helpers
{
	public class ResourceHelper
	{
		public static bool CopyResource(string resourceName, string file)
		{
			bool result = false;
			Stream resource;
			try
			{
				resource = Application.GetResourceStream(new Uri(resourceName, UriKind.Relative))?.Stream;
			}
			catch (IOException)
			{
				// WPF throws "Cannot locate resource" for a resource that is not there.
				return false;
			}
			try
			{
				using (Stream stream = resource)
				{
					if (stream != null)
					{
						// OpenWrite opens or creates the file without truncating it.
						using (Stream fileStream = File.OpenWrite(file))
						{
							stream.CopyTo(fileStream);
							result = true;
						}
					}
				}
				return result;
			}
			catch (Exception)
			{
				Logger.Log("Failed to copy resource", Logger.LogMessageLevel.Info);
				throw;
			}
		}
	}
}

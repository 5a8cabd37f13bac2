/*
 * Downloads files over HTTP through one shared HttpClient and reports progress through a static
 * event. DownloadFileAsync streams a response body to disk in 8 KB chunks with up to three
 * attempts, raising ProgressChanged as it goes. It also logs the TLS version in use by reading
 * private members of the response content through reflection. DownloadTextFile is a blocking text
 * variant and SendInfoForStatistics posts JSON. SetUpForTests swaps the file system and the HTTP
 * client these methods share.
 */
using System;
using System.Net.Http;
using System.Reflection;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.IO.Abstractions;

namespace DraleRen.Helpers
{
	public class DownloadHelper
	{
		public delegate void ProgressChangedHandler(long totalBytesDownloaded);

		private static IFileSystem _fileSystem = new FileSystem();
		private static HttpClient _httpClient = HttpClientSingleton.GetClient();

		/// <summary>
		/// Static, so every subscriber sees the totals of every download in the process. Each value
		/// is the cumulative byte count of the current attempt and restarts from zero on a retry.
		/// </summary>
		public static event ProgressChangedHandler ProgressChanged;

		public static void DownloadTextFile(string url, string filePath)
		{
			try
			{
				// .Result blocks the caller, and failures arrive wrapped in an AggregateException,
				// which is logged and rethrown.
				HttpResponseMessage response = _httpClient.GetAsync(url).Result;
				string content = response.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result;
				_fileSystem.File.WriteAllText(filePath, content);
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
				throw;
			}
		}

		public static async Task DownloadFileAsync(string url, string filePath, CancellationToken cancellationToken = default(CancellationToken))
		{
			// Allows up to three attempts with 500 ms between them, and the third failure
			// rethrows. A cancelled token also ends the loop, because Task.Delay with that token
			// throws from inside the catch.
			int retries = 0;
			bool isDownload = false;
			while (retries < 3 && !isDownload)
			{
				try
				{
					// ResponseHeadersRead completes once the headers arrive, so the body is
					// streamed rather than buffered in memory.
					using (HttpResponseMessage response = await _httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
					{
						response.EnsureSuccessStatusCode();
						Logger.Log($"httpclient security protocol - {System.Net.ServicePointManager.SecurityProtocol}", Logger.LogMessageLevel.Info);
						if (response.Content is StreamContent)
						{
							try
							{
								// Each helper returns null when a member along the chain is not
								// found, which produces the "null" log line. A value of the wrong
								// type fails at the cast and is caught below. This block only
								// affects logging.
								object responseStream = GetPrivateField(response.Content, "content");
								object innerStream = GetBasePrivateField(responseStream, "innerStream");
								object connection = GetPrivateProperty(innerStream, "Connection");
								object networkStream = GetPrivateProperty(connection, "NetworkStream");
								object worker = GetPrivateField(networkStream, "m_Worker");
								SslProtocols? sslProtocols = (SslProtocols?)GetPrivateProperty(worker, "SslProtocol");
								Logger.Log((!sslProtocols.HasValue) ? "httpresponse security protocol - null" : $"httpresponse security protocol - {sslProtocols}", Logger.LogMessageLevel.Info);
							}
							catch (Exception)
							{
								Logger.Log("httpresponse security protocol - failed to recognize protocol version", Logger.LogMessageLevel.Info);
							}
						}
						using (Stream contentStream = await response.Content.ReadAsStreamAsync())
						{
							long totalBytesRead = 0L;
							long readCount = 0L;
							byte[] buffer = new byte[8192];
							bool isMoreToRead = true;
							// FileMode.Create truncates, so a retry rewrites the file from the
							// start instead of appending.
							using (Stream fileStream = _fileSystem.FileStream.Create(filePath, FileMode.Create, FileAccess.Write, FileShare.None, 8192, useAsync: true))
							{
								do
								{
									int bytesRead = await contentStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
									if (bytesRead == 0)
									{
										isMoreToRead = false;
									}
									else
									{
										await fileStream.WriteAsync(buffer, 0, bytesRead, cancellationToken);
										totalBytesRead += bytesRead;
										readCount++;
										// Progress is raised every tenth chunk, at most every
										// 81,920 bytes with the 8,192-byte buffer. It is raised
										// once more after the copy finishes so that the final
										// total is reported.
										if (readCount % 10 == 0L)
										{
											TriggerProgressChanged(totalBytesRead);
										}
									}
								}
								while (isMoreToRead);
							}
							TriggerProgressChanged(totalBytesRead);
						}
					}
					isDownload = true;
				}
				catch (Exception)
				{
					retries++;
					if (retries == 3)
					{
						throw;
					}
					await Task.Delay(500, cancellationToken);
				}
			}
		}

		private static object GetPrivateProperty(object obj, string property)
		{
			return obj?.GetType().GetProperty(property, BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(obj);
		}

		private static object GetPrivateField(object obj, string field)
		{
			return obj?.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(obj);
		}

		private static object GetBasePrivateField(object obj, string field)
		{
			// Looks only one level up the inheritance chain.
			return obj?.GetType().BaseType?.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(obj);
		}

		private static void TriggerProgressChanged(long totalBytesRead)
		{
			ProgressChanged?.Invoke(totalBytesRead);
		}

		/// <summary>
		/// Any failure is logged rather than thrown, and the returned string stays empty when the
		/// request or the status check fails.
		/// </summary>
		public async static Task<string> SendInfoForStatistics(string apiPublicUrl, string content)
		{
			Logger.Log("Send info for statistics", Logger.LogMessageLevel.Info);
			string responseString = string.Empty;
			try
			{
				StringContent stringContent = new StringContent(content, Encoding.UTF8, "application/json");
				HttpResponseMessage response = await _httpClient.PostAsync(apiPublicUrl, stringContent);
				responseString = await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
				Logger.Log("Info for statistics has been sended", Logger.LogMessageLevel.Info);
			}
			catch (Exception ex)
			{
				Logger.Log("Failed to send info for statistics, response string - " + responseString, Logger.LogMessageLevel.Info);
				Logger.Error(ex);
			}
			return responseString;
		}

		public static void SetUpForTests(IFileSystem fileSystem, HttpMessageHandler httpMessageHandler)
		{
			_fileSystem = fileSystem;
			// A null handler falls back to the shared singleton client.
			_httpClient = httpMessageHandler == null ? HttpClientSingleton.GetClient() : new HttpClient(httpMessageHandler);
		}
	}
}

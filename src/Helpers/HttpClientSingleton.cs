/*
 * Lazily creates one shared HttpClient that follows redirects and takes its timeout in seconds
 * from settings, then returns that same instance on every later call.
 */
using System;
using System.Net.Http;

namespace DraleRen.Helpers
{
	public class HttpClientSingleton
	{
		private static HttpClient _instance;

		public static HttpClient GetClient()
		{
			HttpClientHandler handler = new HttpClientHandler
			{
				AllowAutoRedirect = true
			};
			if (_instance == null)
			{
				_instance = new HttpClient(handler)
				{
					Timeout = TimeSpan.FromSeconds(App.Settings.HttpTimeout)
				};
			}
			return _instance;
		}
	}
}

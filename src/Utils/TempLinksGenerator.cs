/*
 * Asks a remote API for a link to a path inside a storage container. GenerateLinkAsync posts a
 * JSON handler request, including the configured key, to Program.Settings.ApiPublicUrl through a
 * shared static HttpClient. It reads the link from the "value" field of the JSON reply, and
 * SetHttpClient swaps the client that is used.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using DraleRen.Helpers;
using Newtonsoft.Json;

namespace DraleRen.Utils
{
    public class TempLinksGenerator
    {
        private static HttpClient _httpClient = HttpClientSingleton.GetClient();

        public static async Task<string> GenerateLinkAsync(string container, string path)
        {
            Logger.Log("Get simple link", Logger.LogMessageLevel.Info);

            string responseString = "";

            var request = new
            {
                handlerName = "GetSimpleLink",
                parameters = new
                {
                    secret = Program.Settings.LinkGeneratorKey,
                    container,
                    path
                }
            };

            string link;

            try
            {
                var stringContent = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
                
                var response = await _httpClient.PostAsync(Program.Settings.ApiPublicUrl, stringContent);
                
                // A non-success status throws before the body is read, so the error message below
                // then shows an empty response.
                responseString = await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();

                // The reply must be a flat JSON object of string values; a missing "value" key
                // throws KeyNotFoundException.
                link = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseString)["value"];
            }
            catch (Exception e)
            {
                // Every failure is rethrown as a plain Exception that carries only the response
                // text and the original message.
                throw new Exception($"Error during link generation, response - {responseString}, exceptionMessage - {e.Message}");
            }

            Logger.Log($"Simple link has been gotten", Logger.LogMessageLevel.Info);

            return link;
        }

        public static void SetHttpClient(HttpMessageHandler httpMessageHandler)
        {
            // Passing null restores the shared client; any other handler gets a new client built
            // on it.
            _httpClient = httpMessageHandler == null ? HttpClientSingleton.GetClient() : new HttpClient(httpMessageHandler);
        }
    }
}

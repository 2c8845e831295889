using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TelmeVia.Services;

namespace TelmeVia.Helpers
{
    /// <summary>
    /// Requests to the backend over the one shared HttpClient; answers are read as JSON. A failed
    /// transfer or an empty answer throws, and the callers catch it.
    /// </summary>
    public static class HttpHelper
    {
        public static async Task<T> HttpPostAsync<T>(string path, string json)
        {
            var content = json == null ? null : new StringContent(json, Encoding.UTF8, "application/json");
            var response = await HttpClientService.Instance.HttpClient.PostAsync(path, content);
            return await ReadAsync<T>(response);
        }

        public static async Task<T> HttpGetAsync<T>(string path)
        {
            var response = await HttpClientService.Instance.HttpClient.GetAsync(path);
            return await ReadAsync<T>(response);
        }

        static async Task<T> ReadAsync<T>(HttpResponseMessage response)
        {
            response.EnsureSuccessStatusCode();
            var result = JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
            if (result == null)
            {
                throw new HttpRequestException("Empty answer from " + response.RequestMessage.RequestUri);
            }
            return result;
        }
    }
}

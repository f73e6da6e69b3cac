/*
 * Adds a generic PostAsync overload that sends any value as a UTF-8 JSON body, serialized by
 * Newtonsoft.Json.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace TelemetrySdk.Helpers
{
    internal static class Extensions
    {
        public static Task<HttpResponseMessage> PostAsync<T>(this HttpClient client, string requestUri, T value)
        {
            var content = new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json");
            // The task is returned unawaited.
            return client.PostAsync(requestUri, content);
        }
    }
}

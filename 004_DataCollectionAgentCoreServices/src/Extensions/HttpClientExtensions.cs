using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace DataCollection.Agent.Core.Services.Extensions
{
    public static class HttpClientExtensions
    {
        public static async Task<HttpResponseMessage> PatchAsync(this HttpClient httpClient, Uri requestUri, HttpContent httpContent)
        {
            var method = new HttpMethod("PATCH");
            // This empty response is returned when the request is canceled or times out, so
            // callers see a default status rather than an exception.
            HttpResponseMessage response = new HttpResponseMessage();

            var request = new HttpRequestMessage(method, requestUri)
            {
                Content = httpContent
            };

            try
            {
                response = await httpClient.SendAsync(request);
            }
            catch (TaskCanceledException)
            {
            }
            return response;
        }
    }
}

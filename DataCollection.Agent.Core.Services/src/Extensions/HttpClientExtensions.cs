using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace DataCollection.Agent.Core.Services.Extensions
{
    public static class HttpClientExtensions
    {
        public static async Task<HttpResponseMessage> PatchAsync(this HttpClient httpClient, Uri requestUri, HttpContent httpContent)
        {
            var method = new HttpMethod("PATCH");
            // This response is returned with 408 Request Timeout when the request is canceled or
            // times out, so callers see a failure status rather than an exception.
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
                response.StatusCode = HttpStatusCode.RequestTimeout;
            }
            return response;
        }
    }
}

/*
 * Provides one process-wide HttpClient for blob requests, built on first use of Instance from app
 * settings that can route it through a configured web proxy. PutByteArrayContent and Get wrap PUT
 * and GET on that client and return the raw response, leaving status checks to callers.
 */
using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace DataCollection.Agent.Core.Services
{
    class BlobStorageHelper
    {
        /// <summary>
        /// Lazy creates the helper, and with it m_Client, on first access to Instance, and every
        /// later caller shares that single client.
        /// </summary>
        private static readonly Lazy<BlobStorageHelper> m_Instance =
            new Lazy<BlobStorageHelper>(() => new BlobStorageHelper());

        private static HttpClient m_Client;

        private BlobStorageHelper()
        {
            bool UseProxy = false;
            String MyUseProxyString = ConfigurationManager.AppSettings["PresentationServiceUseProxy"];
            String MyAddress = ConfigurationManager.AppSettings["PresentationServiceProxyAddress"];
            // The proxy is used only when both settings are present and the flag parses as true.
            // An unparsable value leaves the proxy off.
            if (!String.IsNullOrEmpty(MyUseProxyString) && !String.IsNullOrEmpty(MyAddress))
            {
                Boolean.TryParse(MyUseProxyString, out UseProxy);
            }

            if (UseProxy)
            {
                bool UseCustomCredentials = false;
                String MyUseCustomCredentialsString = ConfigurationManager.AppSettings["PresentationServiceProxyUseCustomCredentials"];
                if (!String.IsNullOrEmpty(MyUseCustomCredentialsString))
                {
                    Boolean.TryParse(MyUseCustomCredentialsString, out UseCustomCredentials);
                }

                // The second argument, false, sends local addresses through the proxy too.
                WebProxy MyProxy = new WebProxy(MyAddress, false);
                // Credentials are set only when this flag parses as true. Missing user name or
                // password settings are passed on as null.
                if (UseCustomCredentials)
                {
                    String MyUsername = ConfigurationManager.AppSettings["PresentationServiceProxyUsername"];
                    String MyPassowrd = ConfigurationManager.AppSettings["PresentationServiceProxyPassword"];

                    MyProxy.Credentials = new NetworkCredential(MyUsername, MyPassowrd);
                }

                m_Client = new HttpClient(new HttpClientHandler
                {
                    Proxy = MyProxy,
                    UseProxy = true
                });
            }
            else
            {
                m_Client = new HttpClient();
            }

            // Allows one hour per request instead of the HttpClient default of 100 seconds. This
            // covers each 4 MB block PUT and each whole download.
            m_Client.Timeout = new TimeSpan(1, 0, 0);
        }

        public static BlobStorageHelper Instance
        {
            get
            {
                return m_Instance.Value;
            }
        }

        public async Task<HttpResponseMessage> PutByteArrayContent(String url, ByteArrayContent byteArrayContent)
        {
            // new Uri throws UriFormatException on a malformed URL before any request is made.
            Uri MyUri = new Uri(url);

            // Network failures surface as exceptions from PutAsync, not as a status.
            HttpResponseMessage MyHttpResponseMessage = await m_Client.PutAsync(MyUri, byteArrayContent);

            return MyHttpResponseMessage;
        }

        public async Task<HttpResponseMessage> Get(String url)
        {
            Uri MyUri = new Uri(url);

            HttpResponseMessage MyHttpResponseMessage = await m_Client.GetAsync(MyUri);

            return MyHttpResponseMessage;
        }
    }
}

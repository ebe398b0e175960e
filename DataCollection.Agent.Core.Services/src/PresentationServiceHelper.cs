/*
 * Holds one process-wide HTTP client for the presentation backend and wraps GET, POST, PUT and
 * PATCH calls against it. The client, the base address and the initialized flag are static, and
 * they are reached through a lazily built singleton whose constructor makes the first connection
 * attempt. InitializeConnection reads the proxy, endpoint, API key and tenant settings from the
 * app config and builds the client. Each request method calls IsConnectionInitialized first, so a
 * failed setup is retried on the next request. Requests take a path relative to the configured
 * endpoint and return the response body as a string, or an empty string when no connection could
 * be set up.
 */
using DataCollection.Agent.Core.Common.Instrumentation;
using DataCollection.Agent.Core.Contracts;
using DataCollection.Agent.Core.Services.Extensions;
using System;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DataCollection.Agent.Core.Services
{
    public class PresentationServiceHelper
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode runs the factory once, even under
        /// concurrent reads. If the constructor throws, for example on a missing endpoint setting,
        /// that exception is cached and every later Instance read rethrows it.
        /// </summary>
        private static readonly Lazy<PresentationServiceHelper> m_Instance = new Lazy<PresentationServiceHelper>(() => { return new PresentationServiceHelper(); });
        /// <summary>
        /// This field is static and shared by the constructor and IsConnectionInitialized. Once it
        /// is true, InitializeConnection returns without rebuilding the client.
        /// </summary>
        private static bool m_IsConnectionInitialized = false;
        private static HttpClient m_Client;
        private static Uri m_BaseUri;

        private PresentationServiceHelper()
        {
            m_IsConnectionInitialized = InitializeConnection();
        }

        public static PresentationServiceHelper Instance
        {
            get
            {
                return m_Instance.Value;
            }
        }

        /// <summary>
        /// Returns false only when the proxy object cannot be built. A missing or malformed
        /// endpoint setting makes new Uri throw out of this method instead.
        /// </summary>
        public bool InitializeConnection()
        {
            if (m_IsConnectionInitialized)
            {
                return true;
            }

            if (m_Client != null)
            {
                m_BaseUri = null;
                m_Client = new HttpClient();
            }

            bool proxyUsed = false;
            string proxyUsedAppSetting = ConfigurationManager.AppSettings["PresentationServiceUseProxy"];
            string proxyAdress = ConfigurationManager.AppSettings["PresentationServiceProxyAddress"];
            // The proxy is used only when both settings are non-empty and the flag parses as true.
            // A value such as "yes" fails TryParse and leaves proxyUsed false, so the client
            // connects directly.
            if (!string.IsNullOrEmpty(proxyUsedAppSetting) && !string.IsNullOrEmpty(proxyAdress))
            {
                bool.TryParse(proxyUsedAppSetting, out proxyUsed);
            }

            if (proxyUsed)
            {
                bool proxyUsesCustomCredentials = false;
                string proxyUsesCustomCredentialsAppSetting = ConfigurationManager.AppSettings["PresentationServiceProxyUseCustomCredentials"];
                if (!string.IsNullOrEmpty(proxyUsesCustomCredentialsAppSetting))
                {
                    bool.TryParse(proxyUsesCustomCredentialsAppSetting, out proxyUsesCustomCredentials);
                }

                WebProxy proxy = null;
                try
                {
                    // The second argument is BypassOnLocal set to false, so requests to local
                    // addresses also go through the proxy.
                    proxy = new WebProxy(proxyAdress, false);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Unable to Create a WebProxy. {0}", ex.Message);
                    // Returning false leaves the initialized flag false, so the next request runs
                    // the whole setup again.
                    return false;
                }
                
                if (proxyUsesCustomCredentials)
                {
                    string userName = ConfigurationManager.AppSettings["PresentationServiceProxyUsername"];
                    string password = ConfigurationManager.AppSettings["PresentationServiceProxyPassword"];
                    proxy.Credentials = new NetworkCredential(userName, password);
                }
                
                m_Client = new HttpClient(new HttpClientHandler { Proxy = proxy, UseProxy = true });
            }
            else
            {
                m_Client = new HttpClient();
            }

            // This sets a process-wide ServicePointManager value, so it affects every HTTP
            // connection the process opens, not only this client.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // Relative paths are resolved against this base by standard URI rules. With a base
            // ending in "/api/", the path "DatasourceExport" becomes ".../api/DatasourceExport".
            // With "/api" and no trailing slash, the last segment is replaced instead, giving
            // ".../DatasourceExport".
            m_BaseUri = new Uri(ConfigurationManager.AppSettings["PresentationServiceEndPointAddress"]);

            // These default headers go on every request this client sends. They are added to a
            // freshly built client, so they are never duplicated.
            m_Client.DefaultRequestHeaders.Add("ApiKey", ConfigurationManager.AppSettings["DataCollection.Tenant.APIKey"]);
            m_Client.DefaultRequestHeaders.Add("tenant", ConfigurationManager.AppSettings["DataCollection.Tenant"]);
            
            return true;
        }

        /// <summary>
        /// Failures while sending become a ServiceResultError serialized as JSON and returned as
        /// the body, so callers that deserialize a ServiceResult get an error result instead of an
        /// exception. A non-success status code, however, is logged and thrown.
        /// </summary>
        public async Task<string> Get(string urlPart)
        {
            string MyResult = string.Empty;
            if (IsConnectionInitialized())
            {
                Uri MyPresentationServiceUrl = new Uri(m_BaseUri, urlPart);

                CancellationTokenSource MyCancellationTokenSource = new CancellationTokenSource();
                // Cancels the request after 30000 ms, that is 30 seconds.
                MyCancellationTokenSource.CancelAfter(30000);

                HttpResponseMessage MyHttpResponseMessage = null;
                try
                {
                    MyHttpResponseMessage = await m_Client.GetAsync(MyPresentationServiceUrl, MyCancellationTokenSource.Token);
                }
                catch (WebException ex)
                {
                    MyResult = new ServiceResultError(ex.Message).AsJson();
                    DataCollectionAgentEventSource.Log.Failure(ex.Message);
                }
                catch (TaskCanceledException ex)
                {
                    string MyMessage = string.Empty;
                    // A match means this method's own 30-second token fired, and the exception's
                    // message is used. Any other cancellation is reported as a generic connection
                    // problem that names the URL.
                    if (ex.CancellationToken == MyCancellationTokenSource.Token)
                    {
                        MyMessage = ex.Message;
                    }
                    else
                    {
                        MyMessage = string.Format("There is a problem connecting to {0}", MyPresentationServiceUrl);
                    }
                    
                    MyResult = new ServiceResultError(MyMessage).AsJson();
                    DataCollectionAgentEventSource.Log.Failure(MyResult);
                }
                catch (Exception ex)
                {
                    string MyMessage = string.Empty;
                    if(ex.InnerException != null)
                    {
                        // When an inner exception exists, its text is appended together with a
                        // hint about proxy settings. Otherwise only the outer message is used.
                        MyMessage = string.Format("There is a problem connecting to our backend. {0} ({1}). When using a proxy server please check the specified information", ex.Message, ex.InnerException.ToString());
                    }
                    else
                    {
                        MyMessage = ex.Message;
                    }

                    MyResult = new ServiceResultError(MyMessage).AsJson();
                    DataCollectionAgentEventSource.Log.Failure(MyResult);
                }

                // Disposing the token source before reading the body works because GetAsync by
                // default buffers the whole response body before it completes.
                MyCancellationTokenSource.Dispose();
                if (MyHttpResponseMessage != null)
                {
                    if (MyHttpResponseMessage.IsSuccessStatusCode)
                    {
                        MyResult = await MyHttpResponseMessage.Content.ReadAsStringAsync();
                    }
                    else
                    {
                        DataCollectionAgentEventSource.Log.Failure(string.Format("{0}: {1}", MyHttpResponseMessage.StatusCode, MyHttpResponseMessage.ReasonPhrase));
                        MyHttpResponseMessage.Dispose();
                        // Unlike transport errors, an error status is not converted to JSON. The
                        // exception carries only the reason phrase and reaches the caller.
                        throw new Exception(MyHttpResponseMessage.ReasonPhrase);
                    }
                }
            }
            else
            {
                // Returns the empty string in this case. Callers that pass it to
                // JsonConvert.DeserializeObject get null.
                DataCollectionAgentEventSource.Log.Failure("No connection possible, check connection settings");
            }

            return MyResult;
                
        }

        /// <summary>
        /// Unlike Get, this has no timeout token and no exception handling, so transport errors
        /// propagate.
        /// </summary>
        public async Task<string> Post(string urlPart, string body)
        {
            string MyResult = string.Empty;
            if (IsConnectionInitialized())
            {
                Uri MyPresentationServiceUrl = new Uri(m_BaseUri, urlPart);

                // An empty or null body still sends a request, with empty text/plain content
                // instead of JSON.
                StringContent content = new StringContent(string.Empty);
                if (!string.IsNullOrEmpty(body))
                {
                    content = new StringContent(body, Encoding.UTF8, "application/json");
                }

                HttpResponseMessage response = await m_Client.PostAsync(MyPresentationServiceUrl, content);
                // On a non-success status, the code and reason are logged and an Exception
                // carrying only the reason phrase is thrown, so callers cannot read the status
                // code from it.
                if (response.IsSuccessStatusCode)
                {
                    MyResult = await response.Content.ReadAsStringAsync();
                }
                else
                {
                    DataCollectionAgentEventSource.Log.Failure(string.Format("{0}: {1}", response.StatusCode, response.ReasonPhrase));
                    response.Dispose();
                    throw new Exception(response.ReasonPhrase);
                }
            }
            else
            {
                DataCollectionAgentEventSource.Log.Failure("No connection possible, check connection settings");
            }

            return MyResult;

        }

        /// <summary>
        /// Follows the same flow as Post but sends PUT. An empty body becomes empty plain content,
        /// a non-success status is logged and thrown, and transport errors are not caught.
        /// </summary>
        public async Task<string> Put(string urlPart, string body)
        {
            string MyResult = string.Empty;
            if (IsConnectionInitialized())
            {
                Uri MyPresentationServiceUrl = new Uri(m_BaseUri, urlPart);

                StringContent content = new StringContent(string.Empty);
                if (!string.IsNullOrEmpty(body))
                {
                    content = new StringContent(body, Encoding.UTF8, "application/json");
                }

                HttpResponseMessage response = await m_Client.PutAsync(MyPresentationServiceUrl, content);
                if (response.IsSuccessStatusCode)
                {
                    MyResult = await response.Content.ReadAsStringAsync();
                }
                else
                {
                    DataCollectionAgentEventSource.Log.Failure(string.Format("{0}: {1}", response.StatusCode, response.ReasonPhrase));
                    response.Dispose();
                    throw new Exception(response.ReasonPhrase);
                }
            }
            else
            {
                DataCollectionAgentEventSource.Log.Failure("No connection possible, check connection settings");
            }

            return MyResult;

        }

        /// <summary>
        /// Follows the same flow as Post and Put but sends PATCH, and returns the empty string when
        /// no connection could be set up.
        /// </summary>
        public async Task<string> Patch(string urlPart, string body)
        {
            string MyResult = string.Empty;
            if (IsConnectionInitialized())
            {
                Uri MyPresentationServiceUrl = new Uri(m_BaseUri, urlPart);

                StringContent content = new StringContent(string.Empty);
                if (!string.IsNullOrEmpty(body))
                {
                    content = new StringContent(body, Encoding.UTF8, "application/json");
                }

                HttpResponseMessage response = await m_Client.PatchAsync(MyPresentationServiceUrl, content);
                if (response.IsSuccessStatusCode)
                {
                    MyResult = await response.Content.ReadAsStringAsync();
                }
                else
                {
                    DataCollectionAgentEventSource.Log.Failure(string.Format("{0}: {1}", response.StatusCode, response.ReasonPhrase));
                    response.Dispose();
                    throw new Exception(response.ReasonPhrase);
                }
            }
            else
            {
                DataCollectionAgentEventSource.Log.Failure("No connection possible, check connection settings");
            }

            return MyResult;

        }

        /// <summary>
        /// Called at the start of every request, so a failed setup is retried on each request until
        /// InitializeConnection succeeds. Once it has succeeded, it is not run again.
        /// </summary>
        private bool IsConnectionInitialized()
        {
            if (!m_IsConnectionInitialized)
            {
                m_IsConnectionInitialized = InitializeConnection();
            }

            return m_IsConnectionInitialized;
        }

    }
}

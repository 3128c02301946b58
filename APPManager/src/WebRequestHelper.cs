/*
 * Sends the app store's servlet requests asynchronously and reports failures through an event. The
 * constructor fixes the base URL. Each Servlet call builds a new HttpWebRequest for one command
 * and either writes a POST body synchronously or puts the data in the query for GET. It then
 * starts BeginGetResponse with a WebRequestState carrying the request. The Action overload ends
 * the request itself and hands the response to the caller, while the AsyncCallback overload leaves
 * ending it to the caller; the instance keeps only the latest request for AbortDownloading.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace APPManager
{
    // The app store's servlet requests (app list, app info, icons, binaries): an HttpWebRequest to
    // <server>/<servletPath>/<servletName>?cmd=<command>, through the proxy set in WebModules.WebProxy.
    public class WebRequestHelper
    {
        public delegate void RequestFailedDelegate(object sender, EventArgs e);
        public event RequestFailedDelegate OnRequestFailedEvent;

        public string appid = "";
        private readonly string url;
        private HttpWebRequest request;

        public WebRequestHelper(string serverUrl, string servletPath, string servletName)
        {
            url = serverUrl.TrimEnd('/') + "/" + servletPath + "/" + servletName;
        }

        /// <summary>
        /// Changes ServicePointManager for the whole process, so it applies to connections made
        /// afterwards: up to 100 per host, and POST bodies sent without waiting for a 100-Continue
        /// reply.
        /// </summary>
        public static void InitWebRequestHelper()
        {
            ServicePointManager.DefaultConnectionLimit = 100;
            ServicePointManager.Expect100Continue = false;
        }

        public void Servlet(string data, string command, Action<HttpWebResponse> onResponse, bool enyp, string method = "POST", int timeout = -1)
        {
            Servlet(data, command, result =>
            {
                try
                {
                    // The response is disposed as soon as onResponse returns, so onResponse must
                    // read everything it needs before returning. Errors from ending the request or
                    // from onResponse go to OnRequestFailedEvent with the exception and
                    // isTerminating false.
                    using (HttpWebResponse response = (HttpWebResponse)((WebRequestState)result.AsyncState).request.EndGetResponse(result))
                        onResponse(response);
                }
                catch (Exception ex)
                {
                    OnRequestFailedEvent?.Invoke(this, new UnhandledExceptionEventArgs(ex, false));
                }
            }, enyp, method, timeout);
        }

        // enyp (the servlet's encrypted form) is not applied: the data goes as given.
        public void Servlet(string data, string command, AsyncCallback callback, bool enyp, string method = "POST", int timeout = -1)
        {
            try
            {
                bool isGet = string.Equals(method, "GET", StringComparison.OrdinalIgnoreCase);
                // Example: GET with command "list" and data "a b" requests
                // url?cmd=list&data=a%20b, while a POST puts only cmd in the query. Null data is
                // sent as empty.
                string target = url + "?cmd=" + Uri.EscapeDataString(command) + (isGet ? "&data=" + Uri.EscapeDataString(data ?? "") : "");
                // Each call replaces the shared request field, so AbortDownloading affects only
                // the most recent call.
                request = (HttpWebRequest)WebRequest.Create(target);
                request.Method = isGet ? "GET" : "POST";
                request.AutomaticDecompression = DecompressionMethods.None;
                if (timeout > 0)
                    request.Timeout = timeout;
                // The proxy is used only when it is enabled and has a server. The port and
                // credentials are added only when they are non-empty, giving for example
                // "host:8080".
                if (WebModules.WebProxy.m_proxyEnabled && WebModules.WebProxy.m_proxyServer != "")
                {
                    var proxy = new System.Net.WebProxy(WebModules.WebProxy.m_proxyServer + (WebModules.WebProxy.m_proxyPort != "" ? ":" + WebModules.WebProxy.m_proxyPort : ""));
                    if (WebModules.WebProxy.m_proxyUserName != "")
                        proxy.Credentials = new NetworkCredential(WebModules.WebProxy.m_proxyUserName, WebModules.WebProxy.m_proxyPassword);
                    request.Proxy = proxy;
                }
                if (!isGet)
                {
                    byte[] body = Encoding.UTF8.GetBytes(data ?? "");
                    request.ContentType = "application/json; charset=utf-8";
                    request.ContentLength = body.Length;
                    // The body is written before BeginGetResponse, which blocks the caller while
                    // the request stream opens.
                    using (Stream s = request.GetRequestStream())
                        s.Write(body, 0, body.Length);
                }
                var state = new WebRequestState { request = request, transferStart = DateTime.Now };
                request.BeginGetResponse(callback, state);
            }
            catch (Exception ex)
            {
                OnRequestFailedEvent?.Invoke(this, new UnhandledExceptionEventArgs(ex, false));
            }
        }

        public void AbortDownloading()
        {
            request?.Abort();
        }
    }

    // What a servlet callback reads back from IAsyncResult.AsyncState.
    public class WebRequestState
    {
        public WebRequest request;
        public HttpWebResponse response;
        public Stream streamResponse;
        public long totalBytes;
        public long bytesRead;
        public DateTime transferStart;
        /// <summary>
        /// The callbacks default to no-ops so code can invoke them without a null check.
        /// </summary>
        public Action<string, string> respInfoCB = (info, size) => { };
        public Action<long, double, double> progCB = (read, percent, kbps) => { };
    }
}

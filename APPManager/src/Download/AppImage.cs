/*
 * Fetches one app's icon from the store servlet and keeps it in memory re-encoded as PNG. Download
 * builds a JSON body with the app id and review flag, subscribes to request failure, and passes
 * AppImageFinishWebRequest to Servlet as the asynchronous completion callback. On an OK response
 * the callback decodes the body as an image, saves it as PNG into ImageMemStream and raises
 * OnCompletedEvent. A non-OK status, any exception or a request failure raises OnFailedEvent
 * instead, so callers must subscribe to both events before calling Download.
 */
using I4Framework;
using System;
using System.IO;
using System.Net;

namespace APPManager.Download
{
    class AppImage
    {
        /// <summary>
        /// Set on each Download call, so it always holds the id of the most recent request.
        /// </summary>
        private string AppId = "";
        /// <summary>
        /// Replaced by a new stream on every successful download and left untouched on failure;
        /// Image.Save leaves the position at the end, so a reader must seek to 0 before reading.
        /// </summary>
        public MemoryStream ImageMemStream;

        /// <summary>
        /// Both events are raised with a direct invocation, so with no handler attached the raise
        /// throws NullReferenceException.
        /// </summary>
        public event DownloadCompletedDelegate OnCompletedEvent;  // event for app download completed
        public delegate void DownloadCompletedDelegate(object sender, System.EventArgs e);
        public event DownloadFailedDelegate OnFailedEvent;  // event for app download failed
        public delegate void DownloadFailedDelegate(object sender, System.EventArgs e);
        public WebRequestHelper webReq;

        /// <summary>
        /// time_out is forwarded unchanged as the servlet timeout, including the default -1.
        /// </summary>
        public void Download(string AppId, bool isReview, int time_out = -1)
        {
            this.AppId = AppId;
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[Download] AppId=" + AppId + " isReview=" + isReview);
                this.webReq = new WebRequestHelper(MainContent.ServerURL, "servlet", "00servlet");
                this.webReq.appid = AppId;

                var jsonDict = new System.Collections.Generic.Dictionary<String, Object>{
                    {"ID", AppId},
                    {"RV", isReview}
                };
                var jsonReq = Newtonsoft.Json.JsonConvert.SerializeObject(jsonDict);
                this.webReq.OnRequestFailedEvent += webReq_OnRequestFailedEvent;
                // The callback receives an IAsyncResult whose AsyncState is the WebRequestState
                // that AppImageFinishWebRequest casts to reach the request.
                this.webReq.Servlet(jsonReq, "AppIcon", AppImageFinishWebRequest, enyp: false, method: Common.AppStoreServletMethod, timeout: time_out);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                // Synchronous failures while building or sending the request pass the exception
                // object itself in I4EventArgs.
                OnFailedEvent(this, new I4EventArgs(Define.Status.ERROR, ex));
            }
        }

        private void webReq_OnRequestFailedEvent(object sender, EventArgs e)
        {
            try
            {
                // Request failures pass only the text of the incoming EventArgs, not the original
                // arguments.
                OnFailedEvent(this, new I4EventArgs(Define.Status.ERROR, e.ToString()));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void AppImageFinishWebRequest(IAsyncResult result)
        {
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)(((WebRequestState)result.AsyncState).request.EndGetResponse(result)))
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (System.IO.Stream responseStream = response.GetResponseStream())
                        {
                            // Image.FromStream accepts whatever image format the server sent, and
                            // saving as PNG normalises it; a body that cannot be decoded throws
                            // and ends in the catch below, which raises OnFailedEvent.
                            System.Drawing.Image img = System.Drawing.Image.FromStream(responseStream);
                            ImageMemStream = new MemoryStream();
                            img.Save(ImageMemStream, System.Drawing.Imaging.ImageFormat.Png);
                            OnCompletedEvent(this, null);

                            responseStream.Close();
                            response.Close();
                        }
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, response.ToString());
                        OnFailedEvent(this, new I4EventArgs(Define.Status.ERROR, response.ToString()));
                        response.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                OnFailedEvent(this, new I4EventArgs(Define.Status.ERROR, ex));
            }
        }
    }
}

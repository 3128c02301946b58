/*
 * Runs one app download and install through AppBinary inside a small WPF window that shows the
 * app's name and version. The constructor copies the request into public fields. The window's
 * Loaded event, or a direct StartDownload call when the window is never shown, creates a single
 * AppBinary and passes those fields to its Download. The three AppBinary events are raised again
 * with this window as sender, and a failure or a finished install also queues a close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace APPManager.Download
{
    /// <summary>The window that downloads and installs one app (AppBinary) and shows its progress;
    /// it starts when shown, or by StartDownload when it is not shown.</summary>
    public class DownloadingApp : Window
    {
        public delegate void DownloadCompletedDelegate(object sender, EventArgs e);
        public event DownloadCompletedDelegate OnDownloadCompletedEvent;
        public delegate void DownloadFailedDelegate(object sender, EventArgs e);
        public event DownloadFailedDelegate OnFailedEvent;
        public delegate void InstalledCompletedDelegate(object sender, EventArgs e);
        public event InstalledCompletedDelegate OnInstalledCompletedEvent;

        /// <summary>Set by the user's cancel; AppBinary stops reading and skips the install while it is set.</summary>
        public static bool cancelDownload = false;

        public string appId, appName, appVersion, currentVersion, timeStamp, act, category;
        public bool isReview, allUpdate, silent;
        public TextBlock text_status = new TextBlock { Margin = new Thickness(12) };
        private AppBinary appBinary;

        public DownloadingApp(string appId, string appName, string appVersion, string currentVersion, string timeStamp, string act, string category = "", bool isReview = false, bool allUpdate = false, bool silent = false)
        {
            this.appId = appId;
            this.appName = appName;
            this.appVersion = appVersion;
            this.currentVersion = currentVersion;
            this.timeStamp = timeStamp;
            this.act = act;
            this.category = category;
            this.isReview = isReview;
            this.allUpdate = allUpdate;
            this.silent = silent;
            Title = appName;
            Width = 360;
            SizeToContent = SizeToContent.Height;
            Content = text_status;
            text_status.Text = appName + " " + appVersion;
            // Showing the window is enough to start the download, so no separate call is needed on
            // that path.
            Loaded += (s, e) => StartDownload();
        }

        public void StartDownload()
        {
            // A second call, such as Loaded firing after a manual start, returns here, so one
            // window only ever drives one AppBinary.
            if (appBinary != null)
                return;
            appBinary = new AppBinary();
            // Download completion only forwards the event, and the window stays open until install
            // completion or failure closes it.
            appBinary.OnDownloadCompletedEvent += (s, e) => OnDownloadCompletedEvent?.Invoke(this, e);
            appBinary.OnFailedEvent += (s, e) => { OnFailedEvent?.Invoke(this, e); CloseOnDispatcher(); };
            appBinary.OnInstalledCompletedEvent += (s, e) => { OnInstalledCompletedEvent?.Invoke(this, e); CloseOnDispatcher(); };
            // A null currentVersion is sent as an empty string, and the login is read from
            // MainContent at the moment of the call.
            appBinary.Download(appId, appName, appVersion, currentVersion ?? "", timeStamp, null, act, MainContent.login_id, "", isReview);
        }

        private void CloseOnDispatcher()
        {
            // The close is queued on the window's dispatcher, and the IsLoaded test leaves a
            // window that was never shown, or is already closed, alone.
            Dispatcher.BeginInvoke(new Action(() => { if (IsLoaded) Close(); }));
        }
    }
}

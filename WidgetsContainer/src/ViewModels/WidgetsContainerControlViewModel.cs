using Prism.Mvvm;
using System;
using System.Windows;
using System.Windows.Media;

namespace WidgetsContainer.ViewModels
{
    /// <summary>What the workspace's menu bar shows: the clock, the replay date and time, the connection light and the notices.</summary>
    public class WidgetsContainerControlViewModel : BindableBase
    {
        private string menuDate = "";
        private string menuTime = "";
        private Brush lightColor = Brushes.Gray;
        private string connectionStatus = "";
        private string webSiteTitle = "";
        private Visibility systemUpdateVisibility = Visibility.Collapsed;
        private Visibility errorReportListUpdateVisibility = Visibility.Collapsed;

        public string MenuDate { get { return menuDate; } set { SetProperty(ref menuDate, value); } }
        public string MenuTime { get { return menuTime; } set { SetProperty(ref menuTime, value); } }
        public Brush LightColor { get { return lightColor; } set { SetProperty(ref lightColor, value); } }
        public string ConnectionStatus { get { return connectionStatus; } set { SetProperty(ref connectionStatus, value); } }
        public string WebSiteTitle { get { return webSiteTitle; } set { SetProperty(ref webSiteTitle, value); } }
        public Visibility SystemUpdateVisibility { get { return systemUpdateVisibility; } set { SetProperty(ref systemUpdateVisibility, value); } }
        public Visibility ErrorReportListUpdateVisibility { get { return errorReportListUpdateVisibility; } set { SetProperty(ref errorReportListUpdateVisibility, value); } }

        /// <summary>The replay date the core sends (App_OnReplayDate).</summary>
        public void UpdateMenuDate(string replayDate)
        {
            MenuDate = replayDate;
        }

        /// <summary>The live clock: this machine's time moved by the server's time difference in seconds (App_OnServerTimeDiff).</summary>
        public void UpdateMenuTime(int timeDiff)
        {
            MenuTime = DateTime.Now.AddSeconds(timeDiff).ToString("HH:mm:ss");
        }

        /// <summary>The replay clock, already formatted by the workspace.</summary>
        public void UpdateReplayMenuTime(string replayTime)
        {
            MenuTime = replayTime;
        }

        /// <summary>The connection light (App_ConnectionStatus): green while the code says connected (1), else red.</summary>
        public void SetLightColor(string status, int code)
        {
            ConnectionStatus = status;
            LightColor = code == 1 ? Brushes.LimeGreen : Brushes.Red;
        }
    }
}

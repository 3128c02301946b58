// The setting pages of the app manager that MainContent creates once and shows in its setting windows, in the
// plainest layout, with only the members their callers use.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace APPManager
{
    /// <summary>The adjusted-price setting page (created when its flag is on, MainContent.PagesAndButtons).</summary>
    public class AdjustedPriceSetting : UserControl
    {
    }

    /// <summary>The market-code conversion page: per account ("ALL" for the default), symbol -> "orderType,entries" (MarketSettingData reads it).</summary>
    public class MarketConvertSetting : UserControl
    {
        public static MarketConvertSetting self;
        public static Dictionary<string, Dictionary<string, string>> dict_acc_setting_default = new Dictionary<string, Dictionary<string, string>>();

        public MarketConvertSetting()
        {
            self = this;
        }

        public void Reload()
        {
        }

        /// <summary>Sends the settings to the trading core again after it reconnects.</summary>
        public void RestoreMarketConvertSetting()
        {
        }
    }

    /// <summary>The sliced-order setting page (type 1: the one MainContent keeps).</summary>
    public class SlicedSetting : UserControl
    {
        public static SlicedSetting self;
        public int type;

        public SlicedSetting(int type)
        {
            this.type = type;
            self = this;
        }

        public void Reload()
        {
        }

        /// <summary>Sends the settings to the trading core again after it reconnects.</summary>
        public void RestoreSlicedSetting()
        {
        }
    }

    /// <summary>The invest-group setting page.</summary>
    public class InvestGroupSetting : UserControl
    {
        public void Reload()
        {
        }
    }

    /// <summary>The language page.</summary>
    public class Language : UserControl
    {
    }

    /// <summary>The layout page: a layout is the list of the apps that were running
    /// (AppLayout_&lt;name&gt;.txt in the app root, one app id a line); loading one starts them again.</summary>
    public class LayoutSetting : UserControl
    {
        public static LayoutSetting self;

        public LayoutSetting()
        {
            self = this;
        }

        public static string LayoutFile(string layoutName)
        {
            return File.Exists(layoutName) ? layoutName : Prop.AppRootPath + "AppLayout_" + layoutName + ".txt";
        }

        /// <summary>Writes the app ids of the apps now running from AppFiles\&lt;appid&gt;\ into the layout's file, one a line:
        /// the "appid,..." lines the layout's readers take (GetDeaultLayoutAppList, LoadDefaultAppLayout).</summary>
        public void SaveLayout(string layoutName = "Default", bool showMessage = true)
        {
            var lines = new List<string>();
            string appFiles = Prop.AppRootPath + "AppFiles\\";
            foreach (Process proc in Process.GetProcesses())
            {
                try
                {
                    if (proc.MainModule.FileName.StartsWith(appFiles, StringComparison.OrdinalIgnoreCase))
                        lines.Add(proc.MainModule.FileName.Substring(appFiles.Length).Split('\\')[0]);
                }
                catch (Exception)
                {
                }
            }
            File.WriteAllLines(LayoutFile(layoutName), lines);
            if (showMessage)
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[SaveLayout] " + layoutName + " " + lines.Count);
        }

        public void LoadLayout(string layoutName, string appid = null)
        {
            RunLayout(layoutName, appid);
        }

        /// <summary>Starts the app of each line of a saved layout (only appid's line when one is given) from its AppInfo.xml,
        /// as a shortcut's app starts (ExecRunAsApp, ExecuteApp with its ServiceKey check).</summary>
        public static void RunLayout(string layoutName, string appid)
        {
            string file = LayoutFile(layoutName);
            if (!File.Exists(file))
                return;
            foreach (string line in File.ReadAllLines(file))
            {
                string id = line.Split(',')[0].Trim();
                if (id == "" || (!string.IsNullOrEmpty(appid) && id != appid))
                    continue;
                MainContent.self.ExecRunAsApp(id, layout_name: layoutName);
            }
        }
    }

    /// <summary>A status-bar light for one quote server (StatusBar.AddQuoteStatus).</summary>
    public class QuoteStatusLight : UserControl
    {
        public QuoteServerData data = new QuoteServerData();

        public QuoteStatusLight(string serverName, string serverAddress)
        {
            data.ServerName = serverName;
            data.ServerAddress = serverAddress;
            DataContext = data;
            var text = new TextBlock();
            text.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("ServerName"));
            Content = text;
        }
    }

    public class QuoteServerData : NotifyData
    {
        private string serverName, serverAddress;
        private int pingPongTime, dnLimit, upLimit;
        public string ServerName { get => serverName; set => Set(ref serverName, value); }
        public string ServerAddress { get => serverAddress; set => Set(ref serverAddress, value); }
        public int PingPongTime { get => pingPongTime; set => Set(ref pingPongTime, value); }
        public int DnLimit { get => dnLimit; set => Set(ref dnLimit, value); }
        public int UpLimit { get => upLimit; set => Set(ref upLimit, value); }
    }}

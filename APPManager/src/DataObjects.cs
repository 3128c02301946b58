// Data objects of the app manager that its code fills and reads (launch parameters, login screen data,
// server time, status lights, member-API queue entries) and the workers that drain those queues.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using I4Framework;
using TCoreAPI;

namespace APPManager
{
    /// <summary>Base of the bound data objects: raises PropertyChanged when a value changes.</summary>
    public class NotifyData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>The arguments of one ExecuteApp call, kept per started process (dict_processID_execParam).</summary>
    public struct struct_ExecuteApp
    {
        public string _exeFileName;
        public string _appId;
        public string _appCate;
        public string _timeStamp;
        public string _appName;
        public bool _restoreOpenApp;
        public string _force_update;
        public bool _askUpdate;
        public MainContent.layout_appid _app;
        public DialogWindow _loadingWin;
        public string _uid;
        public string _exec_param;
        public bool _setOwner;
        public bool _registerTCore;
        public string _layout_name;
        public bool _doNotShowLoading;
    }

    /// <summary>One OnSetTopic event of the member API, queued for the topic worker.</summary>
    public struct MemberAPIOnSetTopicStruct
    {
        public string strTopic;
        public int lParam;
        public string strParam;
        public string pvparam;
    }

    /// <summary>One OnCommandMsg event of the member API, queued for the command worker.</summary>
    public struct MemberAPICommandMsgStruct
    {
        public int MsgType;
        public int MsgCode;
        public string MsgString;
    }

    /// <summary>A background thread that runs its job each time it is resumed, so queued events are handled in order off the COM thread.</summary>
    public class QueueWorker
    {
        private readonly AutoResetEvent wake = new AutoResetEvent(false);
        private readonly Action job;

        public QueueWorker(Action job)
        {
            this.job = job;
        }

        public void Start()
        {
            new Thread(() =>
            {
                while (true)
                {
                    try { job(); }
                    catch (Exception ex) { Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }
                    wake.WaitOne();
                }
            }) { IsBackground = true }.Start();
        }

        public void Resume()
        {
            wake.Set();
        }
    }

    /// <summary>Drains MainContent's topic queue through HandleMemberAPIOnSetTopic.</summary>
    public class TopicWorker : QueueWorker
    {
        public TopicWorker() : base(() => MainContent.self.HandleMemberAPIOnSetTopic()) { }
    }

    /// <summary>Drains MainContent's command-message queue. No handler for these messages exists, so each is logged.</summary>
    public class CommandMsgWorker : QueueWorker
    {
        public CommandMsgWorker() : base(MainContent.DrainCommandMsgQueue) { }
    }

    public partial class MainContent
    {
        internal static void DrainCommandMsgQueue()
        {
            MemberAPICommandMsgStruct d;
            while (CommandMsgQueue.TryDequeue(out d))
                Func.SystemLogger(Define.LogStatus.DEBUG, "MainContent", "[CommandMsgQueue] MsgType=" + d.MsgType + " MsgCode=" + d.MsgCode + " MsgString=" + d.MsgString);
        }
    }

    /// <summary>Server, local and replay time shown by the status bar.</summary>
    public class ServerTimeData : NotifyData
    {
        private string serverTime = "", localTime = "", replayDate = "", replayTime = "", replaySpeed = "";
        private Visibility serverTimeVisibility = Visibility.Visible, localTimeVisibility = Visibility.Visible, replayTimeVisibility = Visibility.Collapsed;
        public string ServerTime { get => serverTime; set => Set(ref serverTime, value); }
        public string LocalTime { get => localTime; set => Set(ref localTime, value); }
        public string ReplayDate { get => replayDate; set => Set(ref replayDate, value); }
        public string ReplayTime { get => replayTime; set => Set(ref replayTime, value); }
        public string ReplaySpeed { get => replaySpeed; set => Set(ref replaySpeed, value); }
        public Visibility ServerTimeVisibility { get => serverTimeVisibility; set => Set(ref serverTimeVisibility, value); }
        public Visibility LocalTimeVisibility { get => localTimeVisibility; set => Set(ref localTimeVisibility, value); }
        public Visibility ReplayTimeVisibility { get => replayTimeVisibility; set => Set(ref replayTimeVisibility, value); }
    }

    /// <summary>Trade, quote and message light states of the status bar.</summary>
    public class StatusLightData : NotifyData
    {
        private int statusTrade, statusQuote, statusMessage;
        public int StatusTrade { get => statusTrade; set => Set(ref statusTrade, value); }
        public int StatusQuote { get => statusQuote; set => Set(ref statusQuote, value); }
        public int StatusMessage { get => statusMessage; set => Set(ref statusMessage, value); }
    }

    public partial class StatusBar
    {
        /// <summary>The trade light's state (the shared status light data that the bar and its tooltip bind).</summary>
        public static int TradeStatus
        {
            get => statusLightData.StatusTrade;
            set => statusLightData.StatusTrade = value;
        }
    }

    /// <summary>What the login window shows: id, error text, and which buttons are enabled.</summary>
    public class LoginData : NotifyData
    {
        private string id = "", id_Show = "", errMsg = "";
        private int mobileSection;
        private bool showErrMsg, loginEnable = true, registerEnable = true, forceLogin;
        private Visibility pwdWatermarkVisibility = Visibility.Visible;
        public string Id { get => id; set => Set(ref id, value); }
        public string Id_Show { get => id_Show; set => Set(ref id_Show, value); }
        public string ErrMsg { get => errMsg; set => Set(ref errMsg, value); }
        public int MobileSection { get => mobileSection; set => Set(ref mobileSection, value); }
        public bool ShowErrMsg { get => showErrMsg; set => Set(ref showErrMsg, value); }
        public bool LoginEnable { get => loginEnable; set => Set(ref loginEnable, value); }
        public bool RegisterEnable { get => registerEnable; set => Set(ref registerEnable, value); }
        public bool ForceLogin { get => forceLogin; set => Set(ref forceLogin, value); }
        public Visibility PwdWatermarkVisibility { get => pwdWatermarkVisibility; set => Set(ref pwdWatermarkVisibility, value); }
    }
}

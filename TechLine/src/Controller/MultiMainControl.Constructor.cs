/*
 * Sets up the multi-symbol chart control. The constructor creates every bar list, lookup table and
 * queue, four UI timers and the child controls, and only then creates the quote API and attaches
 * its four event handlers. Requests to the quote API travel as QuoteAPIJob values through
 * m_qQuoteAPIJob and are run by DoQuoteAPIJob; RecoverGreeksData is one producer of such jobs.
 * SymbolOrder carries one queued symbol change.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Controls;
using TCQuoteWrapperAPILib;
using TechLine.Components;
using TechLine.Components.Base;

namespace TechLine.Controller
{
    // MultiMainControl's constructor
    // (MultiMainControl2 passes the global-binding name), the quote API it listens to, greeks recovery,
    // the TPO hooks and the release of the quote API on close.
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        /// <summary>
        /// All collections are created before CreatControl runs and before any quote API handler is
        /// attached, so every list already exists when a quote event can first arrive.
        /// </summary>
        public MultiMainControl(string GlogbalBindingName)
        {
            InitializeComponent();
            KDataList = new List<KData>();
            XDataList = new List<KData>();
            XDataList2 = new List<KData>();
            OriDataList = new List<KData>();
            OriDataList2 = new List<KData>();
            todayDataList = new List<KData>();
            todayDataList2 = new List<KData>();
            todayData_db = new DataTable("TODAY");
            techList = new List<BaseControl>();
            RTList = new List<RealTimeInterface>();
            quoteSubTopicList = new List<string>();
            timeScaleMonthList = new List<int>();
            mouseMoveCollection = new BlockingCollection<int>();
            keyRLCollection = new BlockingCollection<int>();
            mapLine = new Dictionary<int, string>();
            m_iOpenTime = new List<int>();
            m_iCloseTime = new List<int>();
            m_iOpenTimeSpe = new List<int>();
            m_iCloseTimeSpe = new List<int>();
            m_iOpenTimeSpe2 = new List<int>();
            m_iCloseTimeSpe2 = new List<int>();
            mapSpecificOCT = new Dictionary<string, string[]>();
            lineList = new List<Path>();
            mylineList = new List<LinePath>();
            drawList = new List<BaseControl>();
            mapDrawLine = new Dictionary<BaseControl, List<int>>();
            ordlineList = new List<LinePath>();
            mapScaleMaxList = new Dictionary<int, double>();
            mapScaleMinList = new Dictionary<int, double>();
            mapScaleList = new Dictionary<int, BaseScale>();
            mapTechContainers = new Dictionary<int, TechLineContainer>();
            mapMainKBar = new Dictionary<int, BaseControl>();
            m_chgLimitList = new List<int>();
            m_chgSymbolList = new ConcurrentQueue<SymbolOrder>();
            m_chgSymbolList2 = new ConcurrentQueue<SymbolOrder>();
            m_qQuoteAPIJob = new Queue<QuoteAPIJob>();
            m_qQuoteAPIJobUnsub = new Queue<QuoteAPIJob>();
            dictNeedAddToday = new Dictionary<string, int>();
            m_queueUpdateMultiData = new Queue<KData>();
            remotepathlist = new List<Path>();
            m_stopWatch = new Stopwatch();
            m_stopQuoteData = new Stopwatch();
            ttH = new TranslateTransform();
            // The timers are only created here; a DispatcherTimer does not tick until it is
            // started, and its Tick handlers run on the dispatcher thread.
            m_timerDrawTechs = NewTimer(TimerDrawTechs);
            m_timerRecoverData = NewTimer(TimerDoQuoteAPIJob);
            m_timerChangeSymbol = NewTimer(TimerChangeSymbol);
            m_timerUpdateMultiData = NewTimer(TimerUpdateMultiData);
            CreatControl(GlogbalBindingName);

            // The quote API is created last, so its events can only reach a control whose lists,
            // timers and child controls are already built.
            QuoteAPI = new TCQuoteAPIEx();
            QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
            QuoteAPI.OnQuoteDataSyn += QuoteAPI_OnQuoteDataSyn;
            QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
            QuoteAPI.OnSetTopic += QuoteAPI_OnSetTopic;
        }

        private DispatcherTimer NewTimer(EventHandler tick)
        {
            // All four timers share this 100 ms interval, so changing it changes the pace of
            // drawing, job running, symbol changing and multi-data updates together.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            timer.Tick += tick;
            return timer;
        }

        /// <summary>Asks for the greeks bars (9 minute, 19 day) of the symbol over the same window as its bars.</summary>
        private void RecoverGreeksData()
        {
            var dp = new DataParameters();
            dp.Symbol = m_symbol;
            dp.GreeksType = TC_GreeksType;
            // A null or empty start or end time becomes 0; any other text must parse as an int,
            // otherwise int.Parse throws, so m_startTime and m_endTime must hold digits only.
            dp.StartTime = string.IsNullOrEmpty(m_startTime) ? 0 : int.Parse(m_startTime);
            dp.EndTime = string.IsNullOrEmpty(m_endTime) ? 0 : int.Parse(m_endTime);
            var job = new QuoteAPIJob();
            job.JobType = QuoteAPIJobType.SubQuote;
            // m_type 4 selects data type 9; every other value selects 19.
            job.DataType = m_type == 4 ? 9 : 19;
            job.DataParameters = dp;
            // The job joins the back of m_qQuoteAPIJob, so requests already queued are run before
            // it, and DoQuoteAPIJob is called right away.
            m_qQuoteAPIJob.Enqueue(job);
            DoQuoteAPIJob(false);
        }

        private void SetTpoData() { }

        private void DrawTpo() { }

        private void ReleaseQuoteAPI()
        {
            QuoteAPI = null;
        }
    }

    /// <summary>A symbol change queued for loading (OrderData, TimerOrderData).</summary>
    public class SymbolOrder
    {
        public string symbol;
        public string start_time;
        public string end_time;
        public string start_date_k;
        public int type;
    }

    public enum QuoteAPIJobType { SubQuote, UnsubQuote, RequestGreeks }

    /// <summary>One request to the quote API, run in turn by DoQuoteAPIJob.</summary>
    public struct QuoteAPIJob
    {
        public QuoteAPIJobType JobType;
        public int DataType;
        /// <summary>
        /// Typed as object so each job kind can carry its own parameter class; copying the struct
        /// copies only the reference, so copies share one parameters object.
        /// </summary>
        public object DataParameters;
    }

    /// <summary>Shared helpers of the engine.</summary>
    public static class Common
    {
        /// <summary>
        /// Returns a new item on every call, so no two callers ever share one instance.
        /// </summary>
        public static TechanicalAnalysisItem GetTechanicalAnalysisItem()
        {
            return new TechanicalAnalysisItem();
        }
    }
}

namespace TechLine.Controller
{
    /// <summary>The host (m_parent) that runs the quote jobs and hands on a one-time day count for a period.</summary>
    public interface RecoverInterface
    {
        int m_user_type { get; set; }
        int m_user_mins { get; set; }
        int m_user_days { get; set; }
    }
}

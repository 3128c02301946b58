/*
 * Shows one row per total-level monitor value, covering Greeks, time value and P&L figures. The
 * constructor labels and tags each row and then fills the rows from a stored TotalMonitor.
 * RestoreSetting does the filling, and it runs again whenever the framework delivers the
 * PositionTracker_ChangeTotalMonitor message, so values changed elsewhere can be pushed back into
 * the rows. Each row receives four values from the monitor object, and the six P&L rows are filled
 * only when the global BDMode setting is 1.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static I4Framework.Define;
using I4Framework;
using PositionTracker.ViewModels;
using System.Diagnostics;

namespace PositionTracker
{
    /// <summary>
    /// MonitorTotal.xaml 的交互逻辑
    /// </summary>
    public partial class MonitorTotal : UserControl
    {
        /// <summary>
        /// Source of every value RestoreSetting copies; it is assigned in the constructor from
        /// PositionTrackerViewModel.TMonitor.
        /// </summary>
        public TotalMonitor Monitor;
        public MonitorTotal()
        {
            InitializeComponent();
            // Each row gets a label read from the resources by key, plus a Claaifi value that
            // identifies which total it represents.
            DDelta.ParaContent = I4Framework.Func.GetResource("PositionMonitor.k11", "$Delta").ToString();
            DDelta.Claaifi = TotalMonitorClassification.DDelta;
            DGamma.ParaContent = I4Framework.Func.GetResource("PositionMonitor.k12", "1%$Gamma").ToString();
            DGamma.Claaifi = TotalMonitorClassification.DGamma;
            DTheta.ParaContent = I4Framework.Func.GetResource("PositionMonitor.k13", "$Theta").ToString();
            DTheta.Claaifi = TotalMonitorClassification.DTheta;
            DVega.ParaContent = I4Framework.Func.GetResource("PositionMonitor.k14", "$Theta").ToString();
            DVega.Claaifi = TotalMonitorClassification.DVega;
            DRho.ParaContent = I4Framework.Func.GetResource("PositionMonitor.k15", "$Delta").ToString();
            DRho.Claaifi = TotalMonitorClassification.DRho;
            OpenPL.ParaContent = I4Framework.Func.GetResource("PositionReport.k15", "$Delta").ToString();
            OpenPL.Claaifi = TotalMonitorClassification.OpenPL;
            TimeValue.ParaContent = I4Framework.Func.GetResource("PositionTracker.TGrid08", "$Delta").ToString();
            TimeValue.Claaifi = TotalMonitorClassification.TimeValue;
            LongTimeValue.ParaContent = I4Framework.Func.GetResource("PositionTracker.TGrid12", "$Delta").ToString();
            LongTimeValue.Claaifi = TotalMonitorClassification.LongTimeValue;
            ShortTimeValue.ParaContent = I4Framework.Func.GetResource("PositionTracker.TGrid13", "$Delta").ToString();
            ShortTimeValue.Claaifi = TotalMonitorClassification.ShortTimeValue;

            FloatProfitByDate.ParaContent = I4Framework.Func.GetResource("PositionReport.k41", "FloatProfitByDate").ToString();
            FloatProfitByDate.Claaifi = TotalMonitorClassification.FloatProfitByDate;
            TodayProfit.ParaContent = I4Framework.Func.GetResource("PositionTracker.TGrid16", "TodayProfit").ToString();
            TodayProfit.Claaifi = TotalMonitorClassification.TodayProfit;
            CloseProfitByTrade.ParaContent = I4Framework.Func.GetResource("PositionTracker.TGrid06", "CloseProfitByTrade").ToString();
            CloseProfitByTrade.Claaifi = TotalMonitorClassification.CloseProfitByTrade;
            TdBSPnL.ParaContent = I4Framework.Func.GetResource("PositionTracker.TGrid17", "TdBSPnL").ToString();
            TdBSPnL.Claaifi = TotalMonitorClassification.TdBSPnL;
            TheoyPNL.ParaContent = I4Framework.Func.GetResource("PositionReport.k108", "TheoyPNL").ToString();
            TheoyPNL.Claaifi = TotalMonitorClassification.TheoyPNL;
            YdOrgPnL.ParaContent = I4Framework.Func.GetResource("PositionTracker.YdOrgPnL", "YdOrgPnL").ToString();
            YdOrgPnL.Claaifi = TotalMonitorClassification.YdOrgPnL;
            // Monitor must be set before RestoreSetting, which dereferences it for every row.
            // Registering afterwards means the message handler is not yet attached during the
            // first fill.
            Monitor = PositionTrackerViewModel.TMonitor;
            RestoreSetting();
            I4Framework.Func.RegisterMessage(this, "PositionTracker_ChangeTotalMonitor", false);
        }
        private void RestoreSetting()
        {
            // RTIsinit is set for the duration of the copy and cleared at the end, which marks
            // these assignments as a restore. If any line throws, it stays set, and when this runs
            // from OnFrameworkMessageEx the exception is only logged.
            PositionTrackerViewModel.RTIsinit = true;
            // Each row follows one pattern, shown here for DDelta: TC comes from CDDelta, TPrice
            // from DDelta, SelectColor from the Color of DDeltaC, and SC from SDDelta. A null
            // DDeltaC would throw at the SelectColor line.
            DDelta.TC = Monitor.CDDelta;
            DDelta.TPrice = Monitor.DDelta;
            DDelta.SelectColor = Monitor.DDeltaC.Color;
            DDelta.SC =Monitor.SDDelta;

            DGamma.TC = Monitor.CDGamma;
            DGamma.TPrice = Monitor.DGamma;
            DGamma.SelectColor = Monitor.DGammaC.Color;
            DGamma.SC = Monitor.SDGamma;

            DTheta.TC = Monitor.CDTheta;
            DTheta.TPrice = Monitor.DTheta;
            DTheta.SelectColor = Monitor.DThetaC.Color;
            DTheta.SC = Monitor.SDTheta;

            DVega.TC = Monitor.CDVega;
            DVega.TPrice = Monitor.DVega;
            DVega.SelectColor = Monitor.DVegaC.Color;
            DVega.SC = Monitor.SDVega;

            DRho.TC = Monitor.CDRho;
            DRho.TPrice = Monitor.DRho;
            DRho.SelectColor = Monitor.DRhoC.Color;
            DRho.SC = Monitor.SDRho;

            OpenPL.TC = Monitor.COpenPL;
            OpenPL.TPrice = Monitor.OpenPL;
            OpenPL.SelectColor = Monitor.OpenPLC.Color;
            OpenPL.SC = Monitor.SOpenPL;

            TimeValue.TC = Monitor.CTimeValue;
            TimeValue.TPrice = Monitor.TimeValue;
            TimeValue.SelectColor = Monitor.TimeValueC.Color;
            TimeValue.SC = Monitor.STimeValue;

            LongTimeValue.TC = Monitor.CLongTimeValue;
            LongTimeValue.TPrice = Monitor.LongTimeValue;
            LongTimeValue.SelectColor = Monitor.LongTimeValueC.Color;
            LongTimeValue.SC = Monitor.SLongTimeValue;

            ShortTimeValue.TC = Monitor.CShortTimeValue;
            ShortTimeValue.TPrice = Monitor.ShortTimeValue;
            ShortTimeValue.SelectColor = Monitor.ShortTimeValueC.Color;
            ShortTimeValue.SC = Monitor.SShortTimeValue;

            // When BDMode is anything other than 1, these six rows keep whatever values they
            // already hold, although the constructor still set their labels.
            if (PositionTrackerModule.GobalSetting.BDMode == 1)
            {
                FloatProfitByDate.TC = Monitor.CFloatProfitByDate;
                FloatProfitByDate.TPrice = Monitor.FloatProfitByDate;
                FloatProfitByDate.SelectColor = Monitor.FloatProfitByDateC.Color;
                FloatProfitByDate.SC = Monitor.SFloatProfitByDate;

                TodayProfit.TC = Monitor.CTodayProfit;
                TodayProfit.TPrice = Monitor.TodayProfit;
                TodayProfit.SelectColor = Monitor.TodayProfitC.Color;
                TodayProfit.SC = Monitor.STodayProfit;

                CloseProfitByTrade.TC = Monitor.CCloseProfitByTrade;
                CloseProfitByTrade.TPrice = Monitor.CloseProfitByTrade;
                CloseProfitByTrade.SelectColor = Monitor.CloseProfitByTradeC.Color;
                CloseProfitByTrade.SC = Monitor.SCloseProfitByTrade;

                TdBSPnL.TC = Monitor.CTdBSPnL;
                TdBSPnL.TPrice = Monitor.TdBSPnL;
                TdBSPnL.SelectColor = Monitor.TdBSPnLC.Color;
                TdBSPnL.SC = Monitor.STdBSPnL;

                TheoyPNL.TC = Monitor.CTheoyPNL;
                TheoyPNL.TPrice = Monitor.TheoyPNL;
                TheoyPNL.SelectColor = Monitor.TheoyPNLC.Color;
                TheoyPNL.SC = Monitor.STheoyPNL;

                YdOrgPnL.TC = Monitor.CYdOrgPnL;
                YdOrgPnL.TPrice = Monitor.YdOrgPnL;
                YdOrgPnL.SelectColor = Monitor.YdOrgPnLC.Color;
                YdOrgPnL.SC = Monitor.SYdOrgPnL;

            }

            PositionTrackerViewModel.RTIsinit = false;
        }

        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, Object MsgData, Object Group)
        {
            try
            {
                // Group is compared as a string, so a non-string group or a different name leads
                // to no action and other messages routed here are ignored.
                if ((Group as string) == "PositionTracker_ChangeTotalMonitor")
                {
                    RestoreSetting();
                }
            }
            catch (Exception ex)
            {
                // Frame 0 of the exception's trace is the innermost frame, where it was thrown.
                // GetFileLineNumber returns 0 when no debug symbols are available, so the logged
                // number can be 0.
                StackTrace st = new StackTrace(ex, true);
                StackFrame sf = st.GetFrame(0);
                int currentLineNumber = sf.GetFileLineNumber();
                I4Framework.Func.SystemLogger(LogStatus.Error,this, ex.Message + "  " + currentLineNumber + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}

/*
 * Shows the stored per-classification alert settings (Greeks, time value and profit-and-loss
 * figures) in a set of MonitorControl children and keeps them tied to the position tracker view
 * model. The constructor labels each child, sets its classification and sets MonitorType 1, then
 * subscribes to the "PositionTracker_ChangeClassifiMonitor" message group. When that message
 * arrives, OnFrameworkMessageEx wires the view model into every child once through ParamsInit,
 * then RestoreSetting copies values from a TotalMonitor into the children. Because the children
 * forward their own property changes back to the view model, each copied value also flows back out
 * as a setting-change call.
 */
using I4Framework;
using static I4Framework.Define;
using PositionTracker.ViewModels;
using Prism.Ioc;
using System;
using System.Diagnostics;
using System.Windows.Controls;


namespace PositionTracker
{
    /// <summary>
    /// Interaction logic for MonitorClassificationTotal.xaml
    /// </summary>
    public partial class MonitorClassificationTotal : UserControl
    {
        /// <summary>
        /// Assigned from outside this class; ParamsInit hands it to every child and RestoreSetting
        /// falls back to its CTMonitor when Monitor is still null.
        /// </summary>
        public PositionTrackerViewModel viewModel;
        /// <summary>
        /// Source of the values RestoreSetting copies; once resolved from the view model it is kept
        /// and not looked up again.
        /// </summary>
        public PositionTracker.TotalMonitor Monitor;

        /// <summary>
        /// Set by ParamsInit so the children are wired to the view model only on the first change
        /// message, not on every one.
        /// </summary>
        private bool _isInit;

        public MonitorClassificationTotal()
        {
            InitializeComponent();

            // Each of the fifteen children gets the same three settings: label text from
            // Func.GetResource, its TotalMonitorClassification and MonitorType 1, which makes its
            // setters call ChangeClassifiMonitorSetting and lets DPrice and DownColor changes be
            // forwarded too.
            this.DDelta.ParaContent = Func.GetResource("PositionMonitor.k11", "$Delta")
               .ToString();
            this.DDelta.Claaifi = TotalMonitorClassification.DDelta;
            this.DDelta.MonitorType = 1;
            this.DGamma.ParaContent = Func.GetResource("PositionMonitor.k12", "1%$Gamma")
               .ToString();
            this.DGamma.Claaifi = TotalMonitorClassification.DGamma;
            this.DGamma.MonitorType = 1;
            this.DTheta.ParaContent = Func.GetResource("PositionMonitor.k13", "$Theta")
               .ToString();
            this.DTheta.Claaifi = TotalMonitorClassification.DTheta;
            this.DTheta.MonitorType = 1;
            this.DVega.ParaContent = Func.GetResource("PositionMonitor.k14", "$Vega")
               .ToString();
            this.DVega.Claaifi = TotalMonitorClassification.DVega;
            this.DVega.viewModel = this.viewModel;

            this.DVega.MonitorType = 1;
            this.DRho.ParaContent = Func.GetResource("PositionMonitor.k15", "$Rho")
               .ToString();
            this.DRho.Claaifi = TotalMonitorClassification.DRho;
            this.DRho.MonitorType = 1;
            this.OpenPL.ParaContent = Func.GetResource("PositionReport.k15", "OpenPL")
               .ToString();
            this.OpenPL.Claaifi = TotalMonitorClassification.OpenPL;
            this.OpenPL.MonitorType = 1;
            this.TimeValue.ParaContent = Func.GetResource("PositionTracker.TGrid08", "TimeValue")
               .ToString();
            this.TimeValue.Claaifi = TotalMonitorClassification.TimeValue;
            this.TimeValue.MonitorType = 1;
            this.LongTimeValue.ParaContent = Func.GetResource("PositionTracker.TGrid12", "LongTimeValue")
              .ToString();
            this.LongTimeValue.Claaifi = TotalMonitorClassification.LongTimeValue;
            this.LongTimeValue.MonitorType = 1;
            this.ShortTimeValue.ParaContent = Func.GetResource("PositionTracker.TGrid13", "ShortTimeValue")
              .ToString();
            this.ShortTimeValue.Claaifi = TotalMonitorClassification.ShortTimeValue;
            this.ShortTimeValue.MonitorType = 1;
            this.FloatProfitByDate.ParaContent = Func.GetResource("PositionReport.k41", "FloatProfitByDate")
               .ToString();
            this.FloatProfitByDate.Claaifi = TotalMonitorClassification.FloatProfitByDate;
            this.FloatProfitByDate.MonitorType = 1;
            this.TodayProfit.ParaContent = Func.GetResource("PositionTracker.TGrid16", "TodayProfit")
               .ToString();
            this.TodayProfit.Claaifi = TotalMonitorClassification.TodayProfit;
            this.TodayProfit.MonitorType = 1;
            this.CloseProfitByTrade.ParaContent = Func.GetResource("PositionTracker.TGrid06", "CloseProfitByTrade")
               .ToString();
            this.CloseProfitByTrade.Claaifi = TotalMonitorClassification.CloseProfitByTrade;
            this.CloseProfitByTrade.MonitorType = 1;
            this.TdBSPnL.ParaContent = Func.GetResource("PositionTracker.TGrid17", "TdBSPnL")
               .ToString();
            this.TdBSPnL.Claaifi = TotalMonitorClassification.TdBSPnL;
            this.TdBSPnL.MonitorType = 1;
            this.TheoyPNL.ParaContent = Func.GetResource("PositionReport.k108", "TheoyPNL")
               .ToString();
            this.TheoyPNL.Claaifi = TotalMonitorClassification.TheoyPNL;
            this.TheoyPNL.MonitorType = 1;
            this.YdOrgPnL.ParaContent = Func.GetResource("PositionTracker.YdOrgPnL", "YdOrgPnL")
               .ToString();
            this.YdOrgPnL.Claaifi = TotalMonitorClassification.YdOrgPnL;
            this.YdOrgPnL.MonitorType = 1;
            // Subscribes this control to the message group that OnFrameworkMessageEx filters on;
            // nothing is read from the view model until such a message arrives.
            Func.RegisterMessage(this, "PositionTracker_ChangeClassifiMonitor", false);
            // The six profit-and-loss rows below are made visible only when BDMode is 1; otherwise
            // their visibility stays as the markup sets it, and RestoreSetting also skips loading
            // them.
            if (PositionTrackerModule.GobalSetting.BDMode == 1)
            {
                FloatProfitByDate.Visibility = System.Windows.Visibility.Visible;
                TodayProfit.Visibility = System.Windows.Visibility.Visible;
                CloseProfitByTrade.Visibility = System.Windows.Visibility.Visible;
                TdBSPnL.Visibility = System.Windows.Visibility.Visible;
                TheoyPNL.Visibility = System.Windows.Visibility.Visible;
                YdOrgPnL.Visibility = System.Windows.Visibility.Visible;
            }
        }
        /// <summary>
        /// Copies six values per row from Monitor using a fixed naming pattern: the C-prefixed
        /// member goes to TC, the bare member to TPrice, the C-suffixed brush's Color to
        /// SelectColor, the S-prefixed member to SC, the L-prefixed member to DPrice and the
        /// L-prefixed, C-suffixed brush's Color to DownColor. For DDelta that is CDDelta, DDelta,
        /// DDeltaC, SDDelta, LDDelta and LDDeltaC.
        /// </summary>
        private void RestoreSetting()
        {
            // Resolves Monitor lazily; if neither it nor the view model's CTMonitor is available,
            // the method returns without touching any row or the flag.
            if (this.viewModel != null && Monitor == null)
            {
                this.Monitor = this.viewModel.CTMonitor;
            }
            if (Monitor == null)
            {
                return;
            }
            // The static CTIsinit flag stays raised for the whole copy, so the view model can tell
            // that the setting-change calls fired by the assignments below come from a restore.
            PositionTrackerViewModel.CTIsinit = true;
            // Each assignment goes through a MonitorControl setter; a changed value makes it call
            // ChangeClassifiMonitorSetting with all six current values of that row, so calls made
            // mid-row mix new and old values (after TC and TPrice are set, SelectColor is still
            // the previous one). An unchanged value fires no call.
            DDelta.TC = Monitor.CDDelta;
            DDelta.TPrice = Monitor.DDelta;
            DDelta.SelectColor = Monitor.DDeltaC.Color;
            DDelta.SC = Monitor.SDDelta;
            DDelta.DPrice = Monitor.LDDelta;
            DDelta.DownColor = Monitor.LDDeltaC.Color;

            DGamma.TC = Monitor.CDGamma;
            DGamma.TPrice = Monitor.DGamma;
            DGamma.SelectColor = Monitor.DGammaC.Color;
            DGamma.SC = Monitor.SDGamma;
            DGamma.DPrice = Monitor.LDGamma;
            DGamma.DownColor = Monitor.LDGammaC.Color;

            DTheta.TC = Monitor.CDTheta;
            DTheta.TPrice = Monitor.DTheta;
            DTheta.SelectColor = Monitor.DThetaC.Color;
            DTheta.SC = Monitor.SDTheta;
            DTheta.DPrice = Monitor.LDTheta;
            DTheta.DownColor = Monitor.LDThetaC.Color;

            DVega.TC = Monitor.CDVega;
            DVega.TPrice = Monitor.DVega;
            DVega.SelectColor = Monitor.DVegaC.Color;
            DVega.SC = Monitor.SDVega;
            DVega.DPrice = Monitor.LDVega;
            DVega.DownColor = Monitor.LDVegaC.Color;

            DRho.TC = Monitor.CDRho;
            DRho.TPrice = Monitor.DRho;
            DRho.SelectColor = Monitor.DRhoC.Color;
            DRho.SC = Monitor.SDRho;
            DRho.DPrice = Monitor.LDRho;
            DRho.DownColor = Monitor.LDRhoC.Color;

            OpenPL.TC = Monitor.COpenPL;
            OpenPL.TPrice = Monitor.OpenPL;
            OpenPL.SelectColor = Monitor.OpenPLC.Color;
            OpenPL.SC = Monitor.SOpenPL;
            OpenPL.DPrice = Monitor.LOpenPL;
            OpenPL.DownColor = Monitor.LOpenPLC.Color;
            
            TimeValue.TC = Monitor.CTimeValue;
            TimeValue.TPrice = Monitor.TimeValue;
            TimeValue.SelectColor = Monitor.TimeValueC.Color;
            TimeValue.SC = Monitor.STimeValue;
            TimeValue.DPrice = Monitor.LTimeValue;
            TimeValue.DownColor = Monitor.LTimeValueC.Color;

            LongTimeValue.TC = Monitor.CLongTimeValue;
            LongTimeValue.TPrice = Monitor.LongTimeValue;
            LongTimeValue.SelectColor = Monitor.LongTimeValueC.Color;
            LongTimeValue.SC = Monitor.SLongTimeValue;
            LongTimeValue.DPrice = Monitor.LLongTimeValue;
            LongTimeValue.DownColor = Monitor.LLongTimeValueC.Color;

            ShortTimeValue.TC = Monitor.CShortTimeValue;
            ShortTimeValue.TPrice = Monitor.ShortTimeValue;
            ShortTimeValue.SelectColor = Monitor.ShortTimeValueC.Color;
            ShortTimeValue.SC = Monitor.SShortTimeValue;
            ShortTimeValue.DPrice = Monitor.LShortTimeValue;
            ShortTimeValue.DownColor = Monitor.LShortTimeValueC.Color;

            // Same BDMode check as the constructor, so hidden rows keep their defaults instead of
            // being loaded.
            if (PositionTrackerModule.GobalSetting.BDMode == 1)
            {
                FloatProfitByDate.TC = Monitor.CFloatProfitByDate;
                FloatProfitByDate.TPrice = Monitor.FloatProfitByDate;
                FloatProfitByDate.SelectColor = Monitor.FloatProfitByDateC.Color;
                FloatProfitByDate.SC = Monitor.SFloatProfitByDate;
                FloatProfitByDate.DPrice = Monitor.LFloatProfitByDate;
                FloatProfitByDate.DownColor = Monitor.LFloatProfitByDateC.Color;

                TodayProfit.TC = Monitor.CTodayProfit;
                TodayProfit.TPrice = Monitor.TodayProfit;
                TodayProfit.SelectColor = Monitor.TodayProfitC.Color;
                TodayProfit.SC = Monitor.STodayProfit;
                TodayProfit.DPrice = Monitor.LTodayProfit;
                TodayProfit.DownColor = Monitor.LTodayProfitC.Color;

                CloseProfitByTrade.TC = Monitor.CCloseProfitByTrade;
                CloseProfitByTrade.TPrice = Monitor.CloseProfitByTrade;
                CloseProfitByTrade.SelectColor = Monitor.CloseProfitByTradeC.Color;
                CloseProfitByTrade.SC = Monitor.SCloseProfitByTrade;
                CloseProfitByTrade.DPrice = Monitor.LCloseProfitByTrade;
                CloseProfitByTrade.DownColor = Monitor.LCloseProfitByTradeC.Color;

                TdBSPnL.TC = Monitor.CTdBSPnL;
                TdBSPnL.TPrice = Monitor.TdBSPnL;
                TdBSPnL.SelectColor = Monitor.TdBSPnLC.Color;
                TdBSPnL.SC = Monitor.STdBSPnL;
                TdBSPnL.DPrice = Monitor.LTdBSPnL;
                TdBSPnL.DownColor = Monitor.LTdBSPnLC.Color;

                TheoyPNL.TC = Monitor.CTheoyPNL;
                TheoyPNL.TPrice = Monitor.TheoyPNL;
                TheoyPNL.SelectColor = Monitor.TheoyPNLC.Color;
                TheoyPNL.SC = Monitor.STheoyPNL;
                TheoyPNL.DPrice = Monitor.LTheoyPNL;
                TheoyPNL.DownColor = Monitor.LTheoyPNLC.Color;

                YdOrgPnL.TC = Monitor.CYdOrgPnL;
                YdOrgPnL.TPrice = Monitor.YdOrgPnL;
                YdOrgPnL.SelectColor = Monitor.YdOrgPnLC.Color;
                YdOrgPnL.SC = Monitor.SYdOrgPnL;
                YdOrgPnL.DPrice = Monitor.LYdOrgPnL;
                YdOrgPnL.DownColor = Monitor.LYdOrgPnLC.Color;
            }
            // Lowered only after every row, including the BDMode rows, has been copied.
            PositionTrackerViewModel.CTIsinit = false;
        }
        /// <summary>
        /// Gives every child the same view model so their setters can report changes; before this
        /// their setters only store the value and raise PropertyChanged.
        /// </summary>
        private void ParamsInit()
        {
            _isInit = true;
            this.DDelta.viewModel = this.viewModel;
            this.DGamma.viewModel = this.viewModel;
            this.DTheta.viewModel = this.viewModel;
            this.DVega.viewModel = this.viewModel;
            this.DRho.viewModel = this.viewModel;
            this.OpenPL.viewModel = this.viewModel;
            this.TimeValue.viewModel = this.viewModel;
            this.LongTimeValue.viewModel = this.viewModel;
            this.ShortTimeValue.viewModel = this.viewModel;
            this.FloatProfitByDate.viewModel = this.viewModel;
            this.TodayProfit.viewModel = this.viewModel;
            this.CloseProfitByTrade.viewModel = this.viewModel;
            this.TdBSPnL.viewModel = this.viewModel;
            this.TheoyPNL.viewModel = this.viewModel;
            this.YdOrgPnL.viewModel = this.viewModel;
        }
        /// <summary>
        /// Handles framework messages; only the "PositionTracker_ChangeClassifiMonitor" group is
        /// acted on and every other message is ignored.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // The as-cast yields null for a Group that is not a string, so such messages fail
                // the comparison instead of throwing.
                if (Group as string == "PositionTracker_ChangeClassifiMonitor")
                {
                    if (!_isInit)
                    {
                        ParamsInit();
                    }
                    // Runs on every matching message, so each one reloads all rows from Monitor
                    // and sends the changed values back through the children.
                    RestoreSetting();
                }
            }
            catch (Exception e)
            {
                // Takes the line number of the top stack frame; it is 0 when no symbol information
                // is available. The exception is logged with its message and stack trace and not
                // rethrown, so a failed restore leaves the rows partly updated.
                int line = new StackTrace(e, true).GetFrame(0).GetFileLineNumber();
                Func.SystemLogger(LogStatus.Error, this, e.Message + "  " + line.ToString() + Environment.NewLine + e.StackTrace);
            }
        }

    }
}

/*
 * Holds helper logic for the lottery view: dynamic property lookups handed to OptionLotteryModule,
 * a keystroke filter for tab names, a lookup of a tab's view by its header, and prefixed logging.
 * The helpers log exceptions through WriteLog instead of rethrowing them. The two worker classes
 * each run a loop on their own thread, calling one view method per pass; Start runs the first pass
 * and Resume triggers each later one.
 */
#region Using Directives
using OptionLottery.Models;
using OptionLottery.ViewModels;
using Puzzle.Predefine.Domains;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;   
using System.Windows.Markup;
using System.Windows.Threading;

#endregion

namespace OptionLottery.Views
{
    /// <summary>
    ///OptionLotteryView.xaml 的互動邏輯
    /// </summary>
    public partial class OptionLotteryView : Widget
    {
        #region DynamicObject

        private bool IsExistInDynamic(dynamic dyReport, string name, out string property)
        {
                property = null;
                return OptionLotteryModule.DoesPropertyExist(dyReport, name, out property);

        }

        private bool IsExistTitleInDynamic(dynamic dyReport, string name)
        {
                return OptionLotteryModule.DoesPropertyTitleExist(dyReport, name);

        }
        #endregion

        //TABNAME字元檢查
        private void TabNameValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            try
            {
                Regex regex = new Regex("[^A-Za-z0-9]+"); //regex that matches disallowed text
                // Setting Handled cancels the typed text, so input with any character outside
                // ASCII letters and digits, such as "_" or a space, never reaches the box.
                e.Handled = regex.IsMatch(e.Text);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }


        /// <summary>
        /// 由TabName找到目標View
        /// </summary>
        /// <param name="TabName"></param>
        public OpenLotteryView GetTargetView(string TabName)
        {
            try
            {
                //Find Target user control's control name
                OpenLotteryView View = null;
                // Locking the tab list serializes this scan with any other code that locks the
                // same list object.
                lock (ViewModel.listTabItem)
                {
                    foreach (TabItemViewModel Item in ViewModel.listTabItem)
                    {
                        // The loop does not stop at a match, so when several tabs share a header
                        // the last one wins; a match whose control is not an OpenLotteryView
                        // yields null.
                        if (Item.Header.Equals(TabName))
                        {
                            View = Item.userControl as OpenLotteryView;
                        }
                    }
                }
                return View;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
            // Reached only after an exception has been logged, so callers get null both when
            // nothing matches and when the lookup fails.
            return null;
        }



        #region 紀錄LOG檔

        /// <summary>
        /// 記錄LOG檔程序
        /// </summary>
        /// <param name="strMsg"></param>
        /// <param name="bIsException"></param>
        /// <param name="strCaller"></param>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            // CallerMemberName fills strCaller with the calling member, so a failure in
            // GetTargetView is logged with "[OptionLotteryView][GetTargetView]" in front of the
            // exception text.
            OptionLotteryModule.WriteLog($"[OptionLotteryView][{strCaller}]{strMsg}", bIsException);
        }

        #endregion

    }

    internal class Worker_Add : IDisposable
    {
        OptionLotteryView View;
        private Thread _thread;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        /// <summary>
        /// Starts signalled, so the first pass runs as soon as the thread starts; because it resets
        /// automatically, each later Set releases exactly one more pass.
        /// </summary>
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        public Worker_Add(OptionLotteryView View)
        {
            this.View = View;
        }
        public void Job()
        {
            do
            {
                // After each pass the loop checks shutdown without waiting, then blocks here until
                // Resume or Stop signals.
                _pauseEvent.WaitOne(Timeout.Infinite);

                //-----Create Combination-----              
                View.ReadTab(null);
                //-----Create Combination-----
            }
            while (!_shutdownEvent.WaitOne(0));
        }
        public void Start()
        {
            _thread = new Thread(Job);
            _thread.Start();
        }
        public void Resume()
        {
            _pauseEvent.Set();
        }
        public void Stop()
        {
            // Shutdown is set before the pause event is released, so the woken thread makes one
            // more ReadTab call, sees shutdown and exits, which lets Join return.
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Uses the same start, resume and stop protocol as Worker_Add, but each pass calls
    /// doSaveAndDelete.
    /// </summary>
    internal class Worker_SaveAndDelete : IDisposable
    {
        OptionLotteryView View;
        private Thread _thread;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        public Worker_SaveAndDelete(OptionLotteryView View)
        {
            this.View = View;
        }
        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);

                View.doSaveAndDelete(null);
            }
            while (!_shutdownEvent.WaitOne(0));
        }
        public void Start()
        {
            _thread = new Thread(Job);
            _thread.Start();
        }
        public void Resume()
        {
            _pauseEvent.Set();
        }
        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
        public void Dispose()
        {
        }
    }
}

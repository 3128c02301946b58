/*
 * Provides column sorters for four kinds of grid rows and a background worker that reruns the
 * view's profit-and-loss calculation. Each sorter reads the same named column from both rows
 * through the row's string indexer. It compares the values as numbers when either one parses as a
 * decimal and as text otherwise, then swaps the operands for descending order. The worker runs one
 * calculation on its own thread at start and one more per Resume, until Stop wakes it and waits
 * for it to finish.
 */
using Newtonsoft.Json;
using OptionLottery.Models;
using OptionLottery.ViewModels;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace OptionLottery.Views
{
    #region 排序
    /// <summary>
    /// Orders StrategyDataViewModel rows by a single named column; the three sorters below repeat
    /// this algorithm for other row types.
    /// </summary>
    public class StrategySmartSorter : IComparer
    {
        private string _colName;
        /// <summary>
        /// Set only by the constructor, so changing direction needs a new sorter instance.
        /// </summary>
        public ListSortDirection _direction { get; private set; }
        public StrategySmartSorter(ListSortDirection direction, string colName)
        {
            _direction = direction;
            _colName = colName;
        }

        public int Compare(object x, object y)
        {
            StrategyDataViewModel left = x as StrategyDataViewModel;
            StrategyDataViewModel right = y as StrategyDataViewModel;

            // A null cell on the left sorts first in both directions. Two null cells compare as
            // equal.
            if (left[_colName] == null)
                return right[_colName] == null ? 0 : -1;
            if (right[_colName] == null)
                return 1;

            string xx = left[_colName].ToString();
            string yy = right[_colName].ToString();
            // decimal.TryParse uses the current culture, so the separators in the text decide
            // whether a value counts as numeric.
            bool isDigitx = decimal.TryParse(xx, out decimal deciX);
            bool isDigity = decimal.TryParse(yy, out decimal deciY);
            if (!isDigitx && !isDigity)//如果两组值都非数字
            {
                // Both values are text here, so a culture-sensitive string comparison is used;
                // descending swaps the operands rather than negating the result.
                return _direction == ListSortDirection.Ascending ? xx.CompareTo(yy) : yy.CompareTo(xx);
            }
            // Reached when at least one side parses. The side that failed keeps the out value 0,
            // so ascending "abc" against "5" compares 0 with 5 and returns -1.
            return _direction == ListSortDirection.Ascending ? deciX.CompareTo(deciY) : deciY.CompareTo(deciX);
        }
    }

    /// <summary>
    /// Same null, numeric and text ordering as StrategySmartSorter, applied to ReportDataViewModel
    /// rows.
    /// </summary>
    public class PositionSmartSorter : IComparer
    {
        private string _colName;
        public ListSortDirection _direction { get; private set; }
        public PositionSmartSorter(ListSortDirection direction, string colName)
        {
            _direction = direction;
            _colName = colName;
        }

        public int Compare(object x, object y)
        {
            ReportDataViewModel left = x as ReportDataViewModel;
            ReportDataViewModel right = y as ReportDataViewModel;

            if (left[_colName] == null)
                return right[_colName] == null ? 0 : -1;
            if (right[_colName] == null)
                return 1;

            string xx = left[_colName].ToString();
            string yy = right[_colName].ToString();
            bool isDigitx = decimal.TryParse(xx, out decimal deciX);
            bool isDigity = decimal.TryParse(yy, out decimal deciY);
            if (!isDigitx && !isDigity)//如果两组值都非数字
            {
                return _direction == ListSortDirection.Ascending ? xx.CompareTo(yy) : yy.CompareTo(xx);
            }
            return _direction == ListSortDirection.Ascending ? deciX.CompareTo(deciY) : deciY.CompareTo(deciX);
        }
    }

    /// <summary>
    /// Same ordering rules, applied to OrderDataViewModel rows.
    /// </summary>
    public class OrderSmartSorter : IComparer
    {
        private string _colName;
        public ListSortDirection _direction { get; private set; }
        public OrderSmartSorter(ListSortDirection direction, string colName)
        {
            _direction = direction;
            _colName = colName;
        }

        public int Compare(object x, object y)
        {
            OrderDataViewModel left = x as OrderDataViewModel;
            OrderDataViewModel right = y as OrderDataViewModel;

            if (left[_colName] == null)
                return right[_colName] == null ? 0 : -1;
            if (right[_colName] == null)
                return 1;

            string xx = left[_colName].ToString();
            string yy = right[_colName].ToString();
            bool isDigitx = decimal.TryParse(xx, out decimal deciX);
            bool isDigity = decimal.TryParse(yy, out decimal deciY);
            if (!isDigitx && !isDigity)//如果两组值都非数字
            {
                return _direction == ListSortDirection.Ascending ? xx.CompareTo(yy) : yy.CompareTo(xx);
            }
            return _direction == ListSortDirection.Ascending ? deciX.CompareTo(deciY) : deciY.CompareTo(deciX);
        }
    }

    /// <summary>
    /// Same ordering rules, applied to ScannerDataViewModel rows.
    /// </summary>
    public class ScannerSmartSorter : IComparer
    {
        private string _colName;
        public ListSortDirection _direction { get; private set; }
        public ScannerSmartSorter(ListSortDirection direction, string colName)
        {
            _direction = direction;
            _colName = colName;
        }

        public int Compare(object x, object y)
        {
            ScannerDataViewModel left = x as ScannerDataViewModel;
            ScannerDataViewModel right = y as ScannerDataViewModel;

            if (left[_colName] == null)
                return right[_colName] == null ? 0 : -1;
            if (right[_colName] == null)
                return 1;

            string xx = left[_colName].ToString();
            string yy = right[_colName].ToString();
            bool isDigitx = decimal.TryParse(xx, out decimal deciX);
            bool isDigity = decimal.TryParse(yy, out decimal deciY);
            if (!isDigitx && !isDigity)//如果两组值都非数字
            {
                return _direction == ListSortDirection.Ascending ? xx.CompareTo(yy) : yy.CompareTo(xx);
            }
            return _direction == ListSortDirection.Ascending ? deciX.CompareTo(deciY) : deciY.CompareTo(deciX);
        }

    }
    #endregion

    /// <summary>
    /// Runs View.doProfitAndLoss on a dedicated thread. The pause event gates each pass, and the
    /// shutdown event ends the loop.
    /// </summary>
    public class Worker_ProfitAndLoss
    {
        OpenLotteryView View;
        private Thread _thread;
        private readonly ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        /// <summary>
        /// Created signaled, so the first pass runs at once. Being auto-reset, each WaitOne
        /// consumes the signal, so the next pass waits for Resume. Several Resume calls during one
        /// pass merge into a single extra pass.
        /// </summary>
        private readonly AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public Worker_ProfitAndLoss(OpenLotteryView View)
        {
            this.View = View;
        }

        /// <summary>
        /// The shutdown flag is checked only after a pass, with a zero timeout so the check never
        /// blocks.
        /// </summary>
        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                // Passes null and runs on the worker thread, not the UI thread.
                View.doProfitAndLoss(null);
            } while (!_shutdownEvent.WaitOne(0));
        }

        public void Start()
        {
            // A new Thread is a foreground thread by default, so a worker that is never stopped
            // can keep the process alive.
            _thread = new Thread(Job);
            _thread.Start();
        }

        public void Resume()
        {
            _pauseEvent.Set();
        }
        public void Stop()
        {
            // If the thread is waiting, the Set below wakes it for one final doProfitAndLoss pass
            // before it sees this flag and exits.
            _shutdownEvent.Set();
            _pauseEvent.Set();  // 需要调用此方法, 才能关闭线程. (否则如果线程正在暂停中, 就无法关闭线程)
            // Blocks the caller until any pass in progress and that final pass have finished.
            _thread.Join();
        }
    }
}

/*
 * Subscribes and unsubscribes quote data for a symbol on a background thread per call. Each call
 * builds a COM DataParameters object from the symbol and start and end times and calls the Quote
 * API directly. It then queues a subscribe or unsubscribe job and either runs the job queue at
 * once or waits for a timer. A lock on m_listRecoveringHashCode guards the choice. The control
 * whose GetHashCode matches m_nRecoveringHashCode, or any control when that field is 0, runs
 * DoQuoteAPIJob. Others add their hash to the waiting list and make sure m_timerRecoverData is
 * running. MultiMainControl2 is a subclass with no members of its own.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using static I4Framework.Define;
using TCoreAPI;
using TechLine.Components.Base;
using TechLine.Components;
using TCQuoteWrapperAPILib;

namespace TechLine.Controller
{
    public partial class MultiMainControl : UserControl, MainControlInterface, DrawControlInterface
    {
        /// <summary>
        /// Returns at once; the work runs on a new thread, so two calls may queue their jobs in
        /// either order.
        /// </summary>
        public void RegistQuote(string symbol, string stime, string etime, int type)
        {
            new Thread(() =>
            {
                try
                {
                    SystemLogger(LogStatus.DEBUG, this, m_Name + ":RegistQuote Begin:" + symbol + ":sTime:" + stime + ":eTime:" + etime);

                    // The parameter object is created through its COM class id, not a managed
                    // constructor.
                    var dataParams = (TCQuoteWrapperAPILib.DataParameters)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("DD6AF848-6BA8-4F05-8570-059A3FDC962A")));
                    // Symbols starting with "TC.O." get security type 3 and all others 9; for
                    // example "TC.O.ABC" gives 3 and "ABC" gives 9.
                    if (symbol.StartsWith("TC.O."))
                    {
                        dataParams.SecurityType = 3;
                    }
                    else
                    {
                        dataParams.SecurityType = 9;
                    }

                    dataParams.Symbol = symbol;

                    // SubSymbol runs before the times are parsed, so a bad time string still
                    // leaves the symbol subscribed but queues no job.
                    string outErrCode = Quote.SubSymbol(QuoteAPI, 1, symbol);
                    SystemLogger(LogStatus.DEBUG, this, m_Name + ":RegistQuote SubSymbol:" + symbol + ", " + outErrCode);
                    // Greeks are subscribed only when TC_Greeks is on, using TC_GreeksType for
                    // both the parameters and the call.
                    if (TC_Greeks)
                    {
                        dataParams.GreeksType = TC_GreeksType;
                        string symbolGreeks = symbol;
                        outErrCode = Quote.SubGreeks(QuoteAPI, symbolGreeks, TC_GreeksType);
                        SystemLogger(LogStatus.DEBUG, this, m_Name + ":RegistQuote SubGreeks:" + symbol + ", " + symbolGreeks + ", " + outErrCode);
                    }
                    // An empty or null string gives 0. Otherwise Int32.Parse is used, so "930"
                    // gives 930, while non-numeric text throws and the outer catch logs it.
                    if (String.IsNullOrEmpty(stime))
                    {
                        dataParams.StartTime = 0;
                    }
                    else
                    {
                        dataParams.StartTime = Int32.Parse(stime);
                    }

                    if (String.IsNullOrEmpty(etime))
                    {
                        dataParams.EndTime = 0;
                    }
                    else
                    {
                        dataParams.EndTime = Int32.Parse(etime);
                    }

                    // type 4 queues a job with DataType 4, which the log calls MinK; every other
                    // type queues DataType 5, logged as DayK.
                    if (type == 4)
                    {
                        var tmpJob = new QuoteAPIJob();
                        tmpJob.JobType = QuoteAPIJobType.SubQuote;
                        tmpJob.DataType = 4;
                        tmpJob.DataParameters = dataParams;
                        SystemLogger(LogStatus.DEBUG, this, m_Name + ":RegistQuote MinK Enqueue Recovery:" + symbol + ":" + dataParams.StartTime.ToString() + "~" + dataParams.EndTime.ToString());
                        m_qQuoteAPIJob.Enqueue(tmpJob);
                        // Takes the lock only after enqueueing, so the job is already in the queue
                        // when DoQuoteAPIJob runs.
                        lock (m_listRecoveringHashCode)
                        {
                            // An owner of 0 or this control's own hash lets this thread take
                            // ownership. The timer is stopped, and DoQuoteAPIJob(false) is called
                            // while the lock is still held.
                            if (m_nRecoveringHashCode == 0 || m_nRecoveringHashCode == GetHashCode())//沒人在恢復
                            {
                                SystemLogger(LogStatus.DEBUG, this, m_Name + ":RegistQuote MinK Start DoQuoteAPIJob:" + symbol + ":" + dataParams.StartTime.ToString() + "~" + dataParams.EndTime.ToString());
                                m_nRecoveringHashCode = GetHashCode();
                                if (m_timerRecoverData.IsEnabled)
                                    m_timerRecoverData.Stop();
                                DoQuoteAPIJob(false);
                            }
                            else if (!m_listRecoveringHashCode.Contains(GetHashCode()))
                            {
                                SystemLogger(LogStatus.DEBUG, this, m_Name + ":RegistQuote MinK Wait DoQuoteAPIJob:" + symbol + ":" + dataParams.StartTime.ToString() + "~" + dataParams.EndTime.ToString());
                                m_listRecoveringHashCode.Add(GetHashCode());
                                if (!m_timerRecoverData.IsEnabled)
                                    m_timerRecoverData.Start();
                            }
                        }
                    }
                    else
                    {
                        var tmpJob = new QuoteAPIJob();
                        tmpJob.JobType = QuoteAPIJobType.SubQuote;
                        tmpJob.DataType = 5;
                        tmpJob.DataParameters = dataParams;
                        SystemLogger(LogStatus.DEBUG, this, m_Name + ":RegistQuote DayK Enqueue Recovery:" + symbol + ":" + dataParams.StartTime.ToString() + "~" + dataParams.EndTime.ToString());
                        m_qQuoteAPIJob.Enqueue(tmpJob);
                        lock (m_listRecoveringHashCode)
                        {
                            if (m_nRecoveringHashCode == 0 || m_nRecoveringHashCode == GetHashCode())//沒人在恢復
                            {
                                SystemLogger(LogStatus.DEBUG, this, m_Name + ":RegistQuote DayK Start DoQuoteAPIJob:" + symbol + ":" + dataParams.StartTime.ToString() + "~" + dataParams.EndTime.ToString());
                                m_nRecoveringHashCode = GetHashCode();
                                if (m_timerRecoverData.IsEnabled)
                                    m_timerRecoverData.Stop();
                                DoQuoteAPIJob(false);
                            }
                            else if (!m_listRecoveringHashCode.Contains(GetHashCode()))
                            {
                                SystemLogger(LogStatus.DEBUG, this, m_Name + ":RegistQuote DayK Wait DoQuoteAPIJob:" + symbol + ":" + dataParams.StartTime.ToString() + "~" + dataParams.EndTime.ToString());
                                m_listRecoveringHashCode.Add(GetHashCode());
                                if (!m_timerRecoverData.IsEnabled)
                                    m_timerRecoverData.Start();
                            }
                        }
                    }

                    SystemLogger(LogStatus.DEBUG, this, m_Name + ":RegistQuote End:" + symbol + ":" + stime + "~" + etime);
                    // Reached only when nothing above threw, so a failed registration leaves
                    // m_stopQuoteData running from its previous start.
                    m_stopQuoteData.Restart();
                }
                catch (Exception ex)
                {
                    SystemLogger(LogStatus.ERROR, this, ex.Message + " " + ex.StackTrace);
                }
            }).Start();
        }

        /// <summary>
        /// Like RegistQuote, this returns at once and does its work on a new thread.
        /// </summary>
        public void CancelQuote(string symbol, string stime, string etime, int type)
        {
            new Thread(() =>
            {
                try
                {
                    SystemLogger(LogStatus.DEBUG, this, m_Name + ":CancelQuote Begin:" + symbol + "-" + stime + "~" + etime + ":type=" + type.ToString());

                    var dataParams1 = (TCQuoteWrapperAPILib.DataParameters)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("DD6AF848-6BA8-4F05-8570-059A3FDC962A")));
                    if (symbol.StartsWith("TC.O."))
                    {
                        dataParams1.SecurityType = 3;
                    }
                    else
                    {
                        dataParams1.SecurityType = 9;
                    }
                    dataParams1.Symbol = symbol;

                    // Only type 0 clears both today lists and calls UnSubSymbol. It also calls
                    // UnSubGreeks whether or not TC_Greeks is set.
                    if (type == 0)
                    {
                        todayDataList.Clear();
                        todayDataList2.Clear();

                        string outErrCode = Quote.UnSubSymbol(QuoteAPI, 1, symbol);
                        SystemLogger(LogStatus.DEBUG, this, m_Name + ":CancelQuote UnSubSymbol:" + symbol + ", " + outErrCode);

                        dataParams1.GreeksType = TC_GreeksType;
                        string symbolGreeks = symbol;
                        outErrCode = Quote.UnSubGreeks(QuoteAPI, symbolGreeks, TC_GreeksType);
                        SystemLogger(LogStatus.DEBUG, this, m_Name + ":CancelQuote UnSubGreeks:" + symbol + ", " + symbolGreeks + ", " + outErrCode);
                    }

                    // A blank or null m_strGreeksMultiplier sets m_bQuoteAPIRecovering to false
                    // before the unsubscribe job is queued.
                    if (String.IsNullOrWhiteSpace(m_strGreeksMultiplier))
                    {
                        SystemLogger(LogStatus.DEBUG, this, m_Name + ":CancelQuote m_bQuoteAPIRecovering=false 1");
                        m_bQuoteAPIRecovering = false;
                    }

                    if (String.IsNullOrEmpty(stime))
                    {
                        dataParams1.StartTime = 0;
                    }
                    else
                    {
                        dataParams1.StartTime = Int32.Parse(stime);
                    }

                    if (String.IsNullOrEmpty(etime))
                    {
                        dataParams1.EndTime = 0;
                    }
                    else
                    {
                        dataParams1.EndTime = Int32.Parse(etime);
                    }

                    QuoteAPIJob tmpJobUnsub = new QuoteAPIJob();
                    tmpJobUnsub.JobType = QuoteAPIJobType.UnsubQuote;
                    tmpJobUnsub.DataParameters = dataParams1;
                    // DataType comes from the m_type field, not the type argument: 4 when m_type
                    // is 4, otherwise 5.
                    if (m_type == 4)
                        tmpJobUnsub.DataType = 4;
                    else
                        tmpJobUnsub.DataType = 5;

                    SystemLogger(LogStatus.DEBUG, this, m_Name + ":CancelQuote Enqueue UnsubQuote:" + symbol + "-" + stime + "~" + etime);
                    // Unsubscribe jobs go to their own queue, m_qQuoteAPIJobUnsub, separate from
                    // the subscribe queue.
                    m_qQuoteAPIJobUnsub.Enqueue(tmpJobUnsub);

                    lock (m_listRecoveringHashCode)
                    {
                        // Follows the same ownership rule as RegistQuote, but calls
                        // DoQuoteAPIJob(true).
                        if (m_nRecoveringHashCode == 0 || m_nRecoveringHashCode == GetHashCode())//沒人在恢復
                        {
                            SystemLogger(LogStatus.DEBUG, this, m_Name + ":CancelQuote Start DoQuoteAPIJob:" + symbol + "-" + stime + "~" + etime);
                            m_nRecoveringHashCode = GetHashCode();
                            if (m_timerRecoverData.IsEnabled)
                                m_timerRecoverData.Stop();
                            DoQuoteAPIJob(true);
                        }
                        else if (!m_listRecoveringHashCode.Contains(GetHashCode()))
                        {
                            SystemLogger(LogStatus.DEBUG, this, m_Name + ":CancelQuote Wait DoQuoteAPIJob:" + symbol + "-" + stime + "~" + etime);
                            m_listRecoveringHashCode.Add(GetHashCode());
                            if (!m_timerRecoverData.IsEnabled)
                                m_timerRecoverData.Start();
                        }
                    }
                    SystemLogger(LogStatus.DEBUG, this, m_Name + ":CancelQuote End: " + symbol + "-" + stime + "~" + etime + ":type=" + type.ToString());
                }
                catch (Exception ex)
                {
                    IsOrderDataIng = false;
                    SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
                }
            }).Start();
        }
    }

    /// <summary>
    /// Passes the binding name straight to the MultiMainControl constructor and adds no behaviour.
    /// </summary>
    public class MultiMainControl2 : MultiMainControl
    {
        public MultiMainControl2(string GlogbalBindingName) : base(GlogbalBindingName)
        {
        }
    }
}

/*
 * Handles quote unsubscription, the price-list popup and quote connection status for the OrderBox
 * control. UnSubProduct drops the order's symbol and its underlying from m_list_subSymbol. It
 * calls the Quote unsubscribe functions on worker threads that it waits for, then clears the form.
 * The three price-list buttons share one popup, floatingTip, and differ only in the
 * price_list_flag value they set. QuoteAPI_OnCommandMsg keeps the connection state in Bconn and
 * calls subsymbol on connect while issub is false.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TCoreAPI;
using System.Windows.Controls.Primitives;
using I4Framework;
using System.Threading;

namespace NewOrderBox
{
    public partial class OrderBox : UserControl
    {
        /// <summary>
        /// 1.0.19 add for UnSub
        /// </summary>
        public void UnSubProduct()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.INFO, this, "UnSubProduct");
                // When no order data is loaded, nothing is unsubscribed and ClearData is not
                // called.
                if (orderData != null)
                {
                    // The symbol is removed from the list before the request, so a repeated call
                    // finds it missing and sends no second unsubscribe.
                    if (orderData.Symbol != "" && m_list_subSymbol.Contains(orderData.Symbol))
                    {
                        m_list_subSymbol.Remove(orderData.Symbol);
                        Thread thr_tmp = new Thread(() =>
                        {
                            Func.SystemLogger(Define.LogStatus.INFO, this, "UnSubSymbol:" + orderData.Symbol);
                            Func.SystemLogger(Define.LogStatus.INFO, this, "UnSubGreeks:" + orderData.Symbol);
                            Quote.UnSubSymbol(QuoteAPI, 1, orderData.Symbol);
                            Quote.UnSubGreeks(QuoteAPI, orderData.Symbol, "");
                        });
                        thr_tmp.Start();
                        // Join blocks the calling thread until both unsubscribe calls return, so
                        // they finish before the underlying is handled and before ClearData runs.
                        thr_tmp.Join();
                    }
                    // The underlying only gets a quote unsubscribe, with no Greeks request, and is
                    // skipped when empty or not in the subscription list.
                    if (symbol_underlying != "" && m_list_subSymbol.Contains(symbol_underlying))
                    {
                        m_list_subSymbol.Remove(symbol_underlying);
                        Thread thr_tmp = new Thread(() =>
                        {
                            Func.SystemLogger(Define.LogStatus.INFO, this, "UnSubSymbol Underlying:" + symbol_underlying);
                            Quote.UnSubSymbol(QuoteAPI, 1, symbol_underlying);
                        });
                        thr_tmp.Start();
                        thr_tmp.Join();
                    }
                    // ClearData runs once order data exists, whether or not either symbol was
                    // actually subscribed.
                    ClearData();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with their stack trace and not rethrown, so the caller sees no
                // failure.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 聯賣的懸浮視窗進行滑鼠離開焦點時 聯賣關閉
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void floatingTip_MouseLeave(object sender, MouseEventArgs e)
        {
            floatingTip.IsOpen = false;
        }

        /// <summary>
        /// <para>模式選擇 : 五緣</para>
        /// 1.0.1 add
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_priceList3_Click(object sender, RoutedEventArgs e)
        {
            // Every mode anchors the popup to the first button, so it appears in the same place
            // whichever button was clicked.
            floatingTip.PlacementTarget = btn_priceList1;
            price_list_flag = 3;
            // When the popup is already open, clicking another mode only changes price_list_flag.
            if (!floatingTip.IsOpen)
            {
                floatingTip.IsOpen = true;
            }
        }

        /// <summary>
        /// <para>模式選擇 : 五買</para>
        /// 1.0.1 add
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_priceList2_Click(object sender, RoutedEventArgs e)
        {
            floatingTip.PlacementTarget = btn_priceList1;
            price_list_flag = 2;
            if (!floatingTip.IsOpen)
            {
                floatingTip.IsOpen = true;
            }
        }

        /// <summary>
        /// <para>聯賣懸浮視窗顯示</para>
        /// 1.0.1 add for Tips
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_priceList1_Click(object sender, RoutedEventArgs e)
        {
            floatingTip.PlacementTarget = btn_priceList1;
            price_list_flag = 1;
            if (!floatingTip.IsOpen)
            {
                floatingTip.IsOpen = true;
            }
        }

        /// <summary>
        /// 模擬連線狀態紀錄
        /// </summary>
        /// <param name="MsgType"></param>
        /// <param name="MsgCode"></param>
        /// <param name="MsgString"></param>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // Only message type 2 is treated as connection status; other types leave Bconn
            // unchanged.
            if (MsgType == 2)
            {
                if (MsgCode == 0)   //DisConn
                    Bconn = false;
                else if (MsgCode == 1)  //Conn
                {
                    Bconn = true;
                    // On a connect message, subsymbol is called only while issub is false.
                    if (!issub)
                    {
                        subsymbol();
                    }
                }
            }
        }
    }
}

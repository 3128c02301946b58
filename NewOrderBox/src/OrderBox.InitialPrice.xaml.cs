/*
 * Seeds the order box's price text boxes from the quote snapshot held in orderData. It picks the
 * bid, ask or last trading price according to m_side, and falls back to the reference price when
 * the chosen text is blank or a placeholder. A separate handler asks for a subscription to
 * symbol_underlying each time a stock quote event arrives, and logs the result.
 */
using System;
using System.Windows;
using System.Windows.Controls;




using TCoreAPI;
using I4Framework;
using Newtonsoft.Json;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using TCQuoteWrapperAPILib;
using System.Windows.Threading;
using NewOrderBox;
using System.Windows.Interop;
using static I4Framework.Define;

namespace NewOrderBox
{
    /// <summary>
    /// OrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class OrderBox : UserControl
    {
        /// <summary>
        /// Reads OrderType and m_side, both held elsewhere on this control, and copies strings from
        /// orderData into the text boxes as they are, with no formatting or rounding.
        /// </summary>
        private void init_price()
        {
            // Only type codes "2", "3" and "4" are handled; any other value, default included,
            // leaves every price box unchanged.
            switch (OrderType)
            {
                // Fills textBox_price alone: a BUY side takes Bid, SELL takes Ask, and any other
                // side value takes TradingPrice.
                case "2":
                    if (m_side == (int)TCData.SIDE.BUY)
                    {
                        textBox_price.Text = orderData.Bid;
                    }
                    else if (m_side == (int)TCData.SIDE.SELL)
                    {
                        textBox_price.Text = orderData.Ask;
                    }
                    else
                    {
                        decimal result = 0;
                        // TradingPrice is copied only if it parses as a decimal; otherwise
                        // textBox_price keeps its previous text, and the fallback check below then
                        // tests that older text.
                        if (decimal.TryParse(orderData.TradingPrice, out result))
                        {
                            textBox_price.Text = orderData.TradingPrice;
                        }
                    }
                    // Only these three exact strings trigger the fallback, so "0.00" or "--" stays
                    // in the box; e.g. BUY with Bid "-" ends with ReferencePrice shown.
                    if (textBox_price.Text == "0"  ||  textBox_price.Text == "-"  || textBox_price.Text == "")
                    {
                        textBox_price.Text = orderData.ReferencePrice;
                    }
                    break;
                // Same side rule, but aimed at textBox_stopPrice, and TradingPrice is copied here
                // without the decimal check.
                case "3":
                    if (m_side == (int)TCData.SIDE.BUY)
                    {
                        textBox_stopPrice.Text = orderData.Bid;
                    }
                    else if (m_side == (int)TCData.SIDE.SELL)
                    {
                        textBox_stopPrice.Text = orderData.Ask;
                    }
                    else
                    {
                        textBox_stopPrice.Text = orderData.TradingPrice;
                    }
                    if (textBox_stopPrice.Text == "0" || textBox_stopPrice.Text == "-" || textBox_stopPrice.Text == "")
                    {
                        textBox_stopPrice.Text = orderData.ReferencePrice;
                    }
                    break;
                // Stop and limit boxes both receive the same side-based string, so the two
                // fallback checks below replace both values or neither.
                case "4":
                    if (m_side == (int)TCData.SIDE.BUY)
                    {
                        textBox_stopPrice.Text = orderData.Bid;
                    }
                    else if (m_side == (int)TCData.SIDE.SELL)
                    {
                        textBox_stopPrice.Text = orderData.Ask;
                    }
                    else
                    {
                        textBox_stopPrice.Text = orderData.TradingPrice;
                    }
                    if (m_side == (int)TCData.SIDE.BUY)
                    {
                        textBox_limitPrice.Text = orderData.Bid;
                    }
                    else if (m_side == (int)TCData.SIDE.SELL)
                    {
                        textBox_limitPrice.Text = orderData.Ask;
                    }
                    else
                    {
                        textBox_limitPrice.Text = orderData.TradingPrice;
                    }
                    if (textBox_limitPrice.Text == "0" || textBox_limitPrice.Text == "-" || textBox_limitPrice.Text == "")
                    {
                        textBox_limitPrice.Text = orderData.ReferencePrice;
                    }
                    if (textBox_stopPrice.Text == "0" || textBox_stopPrice.Text == "-" || textBox_stopPrice.Text == "")
                    {
                        textBox_stopPrice.Text = orderData.ReferencePrice;
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Runs on every stock quote event and calls Quote.SubSymbol on QuoteAPI for
        /// symbol_underlying each time, logging the symbol before the call and the returned string
        /// after it.
        /// </summary>
        private void QuoteAPI_OnQuoteUpdated(object sender, QuoteDataStock quote)
        {
            Func.SystemLogger(LogStatus.Status, this, "SubSymbol underlying in Quoteupdate:"+ symbol_underlying);
            string ret = Quote.SubSymbol(QuoteAPI, 1, symbol_underlying);
            Func.SystemLogger(LogStatus.Status, this, "SubSymbol  in Quoteupdate ret=" + ret);
        }
    }

}

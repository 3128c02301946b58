/*
 * Handles mouse movement over the order-book grid and the report cells, and builds and submits
 * one-click new orders. Hovering a non-price cell highlights every row with the same price as the
 * hovered row and sets mouseInDataGrid. Hovering a report cell records its price and side from the
 * cell's tag and text colour. The four buttons call NewOrder, which does the following on each
 * call: reads the order-type/time-in-force matrices for the account and symbol, possibly switches
 * to a trailing type, picks a time in force, a synthetic flag and sliced or iceberg settings, then
 * sends the order through NewOrderStockFutureOption.
 */
using I4Framework.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using FlashOrderBox.DataModels;
using FlashOrderBox.ViewModels;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// FlashOrderBoxLite.xaml 的互動邏輯
    /// </summary>
    public partial class FlashOrderBoxLite : Puzzle.Predefine.Domains.SimpleSymbolWidget
    {
        /// <summary>
        /// Records the hovered report cell's price in strRpWinPrice and its side in nRpSide. The
        /// side comes from comparing the text's foreground brush string with two fixed ARGB values;
        /// any other colour gives the default side. The grid's first child must be a Viewbox
        /// wrapping a TextBlock, and the sender must be a Grid. Otherwise the null or cast
        /// exception is caught and logged, and the fields keep their earlier values.
        /// </summary>
        private void grid_report_buy_L_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                Grid thisGridObj = sender as Grid;

                if (thisGridObj.Tag == null)
                {
                    return;
                }

                // A grid with no Tag returned above, so both fields keep what the last tagged cell
                // set.
                strRpWinPrice = thisGridObj.Tag.ToString();

                Viewbox viewboxObj = thisGridObj.Children[0] as Viewbox;
                TextBlock thisTextBlockObj = (TextBlock)viewboxObj.Child;

                // Brush.ToString yields "#AARRGGBB" for a solid colour brush, so this is an exact
                // string match. A brush set with a different alpha or shade falls through to
                // Default.
                if (thisTextBlockObj.Foreground.ToString() == "#FFD0492D")
                {
                    nRpSide = (int)OrderBookRpSide.AskReport;
                }
                else if (thisTextBlockObj.Foreground.ToString() == "#FF68AC4E")
                {
                    nRpSide = (int)OrderBookRpSide.BidReport;
                }
                else
                {
                    nRpSide = (int)OrderBookRpSide.Default;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
 
        /// <summary>
        /// Clears the hover state and removes the highlight that myDataGrid_MouseMove applied.
        /// Every row except the last returns to normal weight and m_fontSize.
        /// </summary>
        private void myDataGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            mouseInDataGrid = false;

            try
            {
                // With ten rows, indices 0 to 8 are reset and row 9 is never touched, matching the
                // range used by the highlight loop.
                for (int i = 0; i < QuoteDataGridItemsSource.Count() - 1; i++)//不包含最後一檔
                {
                    QuoteDataGridItemsSource[i].Font_Weight = FontWeights.Normal;
                    QuoteDataGridItemsSource[i].Font_Size = m_fontSize;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Two independent steps. First it sets mouseInDataGrid from the element under the pointer.
        /// Then it highlights the rows whose price equals the hovered row's price. An exception in
        /// the first step is swallowed silently, so the second step still runs.
        /// </summary>
        private void myDataGrid_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                // Walks up the visual tree from the element actually hit until it reaches a cell
                // or a column header, or runs past the root and gets null.
                while ((dep != null) && !(dep is DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }
                if (dep != null)
                {
                    if (dep is DataGridCell)
                    {
                        DataGridCell cell = dep as DataGridCell;

                        // The header is compared with the localized "FlashOrderBox.Price"
                        // resource, falling back to the given text. Only a body cell in that
                        // column sets the flag to false. A header, another column, or no cell at
                        // all sets it to true.
                        if (cell.Column.Header.ToString() == I4Framework.Func.GetResource("FlashOrderBox.Price", "价格").ToString())
                        {
                            mouseInDataGrid = false;
                        }
                        else
                        {
                            mouseInDataGrid = true;
                        }
                    }
                    else
                    {
                        mouseInDataGrid = true;
                    }
                }
                else
                {
                    mouseInDataGrid = true;
                }
            }
            catch
            {

            }

            try
            {
                // The pointer must be over a DataGridCell. Over empty grid space or a header, the
                // method leaves the current highlight unchanged and returns.
                if (TreeHelper.TryFindFromPoint<DataGridCell>((UIElement)sender, e.GetPosition(myDataGrid)) == null)
                {
                    return;
                }

                DataGridRow row = TreeHelper.TryFindFromPoint<DataGridRow>((UIElement)sender, e.GetPosition(myDataGrid));
                if (row == null)
                {
                    return;
                }

                // The row's DataContext is expected to be a QuoteDataViewModel. A row bound to
                // anything else gives null here, and the NullReferenceException on the next line
                // is caught and logged.
                QuoteDataViewModel cellData = row.DataContext as QuoteDataViewModel;
                if (cellData.Price == null)
                {
                    return;
                }

                // Matching is by price string, so every row showing the hovered price is
                // emphasised. Each other non-empty row is reset, and the last row is excluded as
                // in the MouseLeave handler.
                for (int i = 0; i < QuoteDataGridItemsSource.Count() - 1; i++)//不包含最後一檔
                {
                    // Rows with an empty price are skipped entirely, so they keep whatever weight
                    // and size they had before.
                    if (QuoteDataGridItemsSource[i].Price == "")
                    {
                        continue;
                    }

                    if (QuoteDataGridItemsSource[i].Price == cellData.Price)
                    {
                        QuoteDataGridItemsSource[i].Font_Weight = FontWeights.Bold;
                        // FontSizeConverter turns the configured increment into device-independent
                        // pixels before it is added. For example, with m_fontSize 12 and a setting
                        // of "2" the size becomes 14. A setting of "2pt" adds 2 × 96 / 72 ≈ 2.67
                        // instead.
                        QuoteDataGridItemsSource[i].Font_Size = m_fontSize + (double)new FontSizeConverter().ConvertFrom(FastOrderBox_DataGridMouseMoveFontSize);
                    }
                    else
                    {
                        QuoteDataGridItemsSource[i].Font_Weight = FontWeights.Normal;
                        QuoteDataGridItemsSource[i].Font_Size = m_fontSize;
                    }
                }

            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }

        /// <summary>
        /// Sets both cursor properties of every row except the last to the hand cursor. An empty
        /// source simply runs no iterations.
        /// </summary>
        public void ChangeCursor()
        {
            try
            {
                for (int i = 0; i < QuoteDataGridItemsSource.Count() - 1; i++)
                {
                    QuoteDataGridItemsSource[i].Cursor_TypeR = Cursors.Hand;
                    QuoteDataGridItemsSource[i].Cursor_TypeG = Cursors.Hand;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }


        private void btn_Bid_Click(object sender, RoutedEventArgs e)
        {
            // Best bid and ask prices are held as integers scaled by 10^10, so decimal division
            // restores the displayed price. For example, 1234500000000 / 10000000000 gives 123.45,
            // which is passed on as the string "123.45". BidPrice must have at least one element,
            // or this throws before NewOrder runs.
            string orderPrice = ((decimal)BidPrice[0] / (decimal)10000000000L).ToString();
            NewOrder((int)OrderType.Limit, (int)OrderBookSide.Bid, orderPrice);
            SendStatisticsData("Button_btn_Bid");
        }

        /// <summary>
        /// Same scaling as the bid button, using the first ask price, and sent as a limit order on
        /// the ask side.
        /// </summary>
        private void btn_Offer_Click(object sender, RoutedEventArgs e)
        {
            string orderPrice = ((decimal)AskPrice[0] / (decimal)10000000000L).ToString();
            NewOrder((int)OrderType.Limit, (int)OrderBookSide.Ask, orderPrice);
            SendStatisticsData("Button_btn_Offer");
        }

        /// <summary>
        /// Market orders take the default price "0", since no price is read from the book.
        /// </summary>
        private void btn_BuyOne_Click(object sender, RoutedEventArgs e)
        {
            NewOrder((int)OrderType.Market, (int)OrderBookSide.Bid);
            SendStatisticsData("Button_btn_BuyOne");
        }

        private void btn_SellOne_Click(object sender, RoutedEventArgs e)
        {
            NewOrder((int)OrderType.Market, (int)OrderBookSide.Ask);
            SendStatisticsData("Button_btn_SellOne");
        }

        /// <summary>
        /// Builds and sends one new order. The steps are: validate the account, read the quantity,
        /// refresh both matrices, apply trailing conversion, choose a time in force and synthetic
        /// flag for the order type, then apply sliced or iceberg disclosure when ROD is allowed.
        /// Any failure along the way, such as an unselected combo box, returns or is caught and
        /// logged, and no order is sent.
        /// </summary>
        private void NewOrder(int orderType, int side, string price = "0")
        {
            try
            {
                // The order is abandoned when the display name is empty, or when both account and
                // broker id are empty (their concatenation is then ""). SelectedAccount itself
                // must not be null, or the exception is caught and logged.
                if (SelectedAccount.AccountDisplay == "" || SelectedAccount.Account + SelectedAccount.BrokerID == "")
                {
                    return;
                }

                int qty = 1;
                int TimeInForce = (int)FutureORD_TIF.ROD;
                string TimeInForceTag = "";
                int PositionEffect = (int)FutureORD_PosEffect.New;

                // Accounts in the MDD group take the total quantity box; all others take the
                // normal quantity box. Text that is not an integer ends the call with no order and
                // no message.
                if (m_tradingAccount.AccountGroupType == AccountGroupType.MDD)//大額交易群組
                {
                    if (int.TryParse(text_totalOrderQty.Text, out qty) == false)
                    {
                        return;
                    }
                }
                else//一般群組
                {
                    if (int.TryParse(textBox_qty.Text, out qty) == false)
                    {
                        return;
                    }
                }

                // -1 in DiscloseQty, SettingType and Variance means no disclosure setting was
                // read. These values are sent as they are when neither sliced nor iceberg mode
                // applies.
                int IsSynthetic = 0; 
                int SlicedType = (int)DiscloseType.Default;
                int DiscloseQty = -1;
                int SettingType = -1;
                int Variance = -1;

                // The non-synthetic matrix is cleared and rebuilt from the account service on
                // every call, so it always reflects the current broker, account and symbol.
                dict_orderTypeMatrix.Clear();
                string res = AccountAPI.GetTimeInForce(SelectedAccount.BrokerID, SelectedAccount.Account, Symbol, 0);
                commonLogs.Debug(this, "[NewOrder] GetOrderTypeMatrix brokerid=" + SelectedAccount.BrokerID + " account=" + SelectedAccount.Account + " symbol=" + Symbol + " result=" + res);
                // The result is parsed as "TYPE:TIF,TIF;TYPE:TIF". For example,
                // "LIMIT:ROD,IOC;MARKET:IOC;" gives LIMIT → [ROD, IOC] and MARKET → [IOC]. The
                // empty piece after the trailing semicolon is skipped. A piece without a colon
                // throws, and the exception is caught and logged, so no order is sent.
                foreach (string item in res.Split(';'))
                {
                    if (item != string.Empty)
                    {
                        string[] temp = item.Split(':');
                        List<string> l = temp[1].Split(',').ToList();
                        dict_orderTypeMatrix[temp[0]] = l;
                    }
                }

                // The same query with the last argument 1 fills the synthetic matrix. The type
                // branches below fall back to it when the non-synthetic matrix lacks a type.
                dict_orderTypeMatrix_synthetic.Clear();
                string res2 = AccountAPI.GetTimeInForce(SelectedAccount.BrokerID, SelectedAccount.Account, Symbol, 1);
                commonLogs.Debug(this, "[NewOrder] GetOrderTypeMatrix synthetic=1 brokerid=" + SelectedAccount.BrokerID + " account=" + SelectedAccount.Account + " symbol=" + Symbol + " result=" + res2);
                foreach (string item in res2.Split(';'))
                {
                    if (item != string.Empty)
                    {
                        string[] temp = item.Split(':');
                        List<string> l = temp[1].Split(',').ToList();
                        dict_orderTypeMatrix_synthetic[temp[0]] = l;
                    }
                }

                // With trailing enabled, Limit becomes TrailingLimit when the trailing type is
                // Limit or Both. Stop and StopLimit become their trailing forms when it is
                // StopPrice or Both. Market orders are never converted.
                if (OrderSetting.EnableTrailing == true)
                {
                    if (orderType == (int)OrderType.Limit)
                    {
                        if (OrderSetting.TrailingType == (int)TrailingType.Limit || OrderSetting.TrailingType == (int)TrailingType.Both)
                        {
                            orderType = (int)OrderType.TrailingLimit;
                        }
                    }
                    else if (orderType == (int)OrderType.Stop)
                    {
                        if (OrderSetting.TrailingType == (int)TrailingType.StopPrice || OrderSetting.TrailingType == (int)TrailingType.Both)
                        {
                            orderType = (int)OrderType.TrailingStop;
                        }
                    }
                    else if (orderType == (int)OrderType.StopLimit)
                    {
                        if (OrderSetting.TrailingType == (int)TrailingType.StopPrice || OrderSetting.TrailingType == (int)TrailingType.Both)
                        {
                            orderType = (int)OrderType.TrailingStopLimit;
                        }
                    }
                }

                // Both values come from the Tag of the selected combo box item. With no selection
                // the cast yields null and the NullReferenceException is caught and logged.
                PositionEffect = int.Parse((combobox_PositionEffect.SelectedItem as ComboBoxItem).Tag.ToString());
                TimeInForceTag = (combobox_TimeInForce.SelectedItem as ComboBoxItem).Tag.ToString();

                // Holds the allowed time-in-force list for the final order type. It is taken from
                // the non-synthetic matrix when present, otherwise from the synthetic one. It
                // stays empty when neither has the type, and that disables the sliced or iceberg
                // step below.
                List<string> ttifList = new List<string>();

                if (orderType == (int)OrderType.Limit) // Limit
                {
                    if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                    {
                        ttifList = dict_orderTypeMatrix["LIMIT"];
                    }
                    else if (dict_orderTypeMatrix_synthetic.ContainsKey("LIMIT"))
                    {
                        ttifList = dict_orderTypeMatrix_synthetic["LIMIT"];
                    }

                    // The sliced and iceberg tags map to ROD here. The disclosure step below then
                    // marks them as sliced or iceberg. An unknown tag leaves the ROD default.
                    switch (TimeInForceTag)
                    {
                        case "ROD":
                        case "AutoSlicedROD":
                        case "IcebergROD":
                            TimeInForce = (int)FutureORD_TIF.ROD;
                            break;
                        case "IOC":
                            TimeInForce = (int)FutureORD_TIF.IOC;
                            break;
                        case "FOK":
                            TimeInForce = (int)FutureORD_TIF.FOK;
                            break;
                        case "GTC":
                            TimeInForce = (int)FutureORD_TIF.GTC;
                            break;
                        case "GTD":
                            TimeInForce = (int)FutureORD_TIF.GTD;
                            break;
                        case "OPG":
                            TimeInForce = (int)FutureORD_TIF.OPG;
                            break;
                        case "GIS":
                            TimeInForce = (int)FutureORD_TIF.GIS;
                            break;
                        case "TFXQ":
                            TimeInForce = (int)FutureORD_TIF.TFXQ;
                            break;
                    }
                }
                else if (orderType == (int)OrderType.Market) // Market
                {
                    // A market order ignores the time-in-force combo box. It uses the checked,
                    // visible item of the buy or sell market menu, or a fallback from the matrix.
                    if (dict_orderTypeMatrix.ContainsKey("MARKET"))
                    {
                        ttifList = dict_orderTypeMatrix["MARKET"];
                    }
                    else if (dict_orderTypeMatrix_synthetic.ContainsKey("MARKET"))
                    {
                        ttifList = dict_orderTypeMatrix_synthetic["MARKET"];
                    }

                    string TimeInForceTagMarket = "";
                    // Only the first visible, checked item is used. A side that is neither Buy nor
                    // Sell leaves the tag empty and goes to the fallback.
                    if (side == (int)OrderSide.Buy)
                    {
                        foreach (MenuItem item in menu_buy_market.Items)
                        {
                            if (item.Visibility == System.Windows.Visibility.Visible && item.IsChecked)
                            {
                                TimeInForceTagMarket = item.Tag.ToString();
                                break;
                            }
                        }
                    }
                    else if (side == (int)OrderSide.Sell)
                    {
                        foreach (MenuItem item in menu_sell_market.Items)
                        {
                            if (item.Visibility == System.Windows.Visibility.Visible && item.IsChecked)
                            {
                                TimeInForceTagMarket = item.Tag.ToString();
                                break;
                            }
                        }
                    }

                    // Fallback order from the non-synthetic list is IOC, then ROD, then FOK. For
                    // example, MARKET → [ROD, FOK] yields ROD. A list with none of the three keeps
                    // the ROD default. When no MARKET key exists at all, IOC is used.
                    if (string.IsNullOrEmpty(TimeInForceTagMarket))
                    {
                        if (dict_orderTypeMatrix.ContainsKey("MARKET"))
                        {
                            List<string> l = dict_orderTypeMatrix["MARKET"];

                            if (l.Contains("IOC"))
                            {
                                TimeInForce = (int)FutureORD_TIF.IOC;
                            }
                            else if (l.Contains("ROD"))
                            {
                                TimeInForce = (int)FutureORD_TIF.ROD;
                            }
                            else if (l.Contains("FOK"))
                            {
                                TimeInForce = (int)FutureORD_TIF.FOK;
                            }
                        }
                        else
                        {
                            TimeInForce = (int)FutureORD_TIF.IOC;
                        }
                    }
                    else
                    {
                        // Menu tags other than ROD, IOC or FOK keep the ROD default set at the
                        // top.
                        if (TimeInForceTagMarket == "ROD")
                        {
                            TimeInForce = (int)FutureORD_TIF.ROD;
                        }
                        else if (TimeInForceTagMarket == "IOC")
                        {
                            TimeInForce = (int)FutureORD_TIF.IOC;
                        }
                        else if (TimeInForceTagMarket == "FOK")
                        {
                            TimeInForce = (int)FutureORD_TIF.FOK;
                        }
                    }
                }
                else if (orderType == (int)OrderType.MarketToLimit) // Market To Limit
                {
                    // Market-to-limit is looked up under the key "JOIN" and uses the same combo
                    // box mapping as Limit.
                    if (dict_orderTypeMatrix.ContainsKey("JOIN"))
                    {
                        ttifList = dict_orderTypeMatrix["JOIN"];
                    }
                    else if (dict_orderTypeMatrix_synthetic.ContainsKey("JOIN"))
                    {
                        ttifList = dict_orderTypeMatrix_synthetic["JOIN"];
                    }

                    switch (TimeInForceTag)
                    {
                        case "ROD":
                        case "AutoSlicedROD":
                        case "IcebergROD":
                            TimeInForce = (int)FutureORD_TIF.ROD;
                            break;
                        case "IOC":
                            TimeInForce = (int)FutureORD_TIF.IOC;
                            break;
                        case "FOK":
                            TimeInForce = (int)FutureORD_TIF.FOK;
                            break;
                        case "GTC":
                            TimeInForce = (int)FutureORD_TIF.GTC;
                            break;
                        case "GTD":
                            TimeInForce = (int)FutureORD_TIF.GTD;
                            break;
                        case "OPG":
                            TimeInForce = (int)FutureORD_TIF.OPG;
                            break;
                        case "GIS":
                            TimeInForce = (int)FutureORD_TIF.GIS;
                            break;
                        case "TFXQ":
                            TimeInForce = (int)FutureORD_TIF.TFXQ;
                            break;
                    }
                }
                else if (orderType == (int)OrderType.Stop) // Stop
                {
                    if (dict_orderTypeMatrix.ContainsKey("STOP"))
                    {
                        ttifList = dict_orderTypeMatrix["STOP"];
                    }
                    else if (dict_orderTypeMatrix_synthetic.ContainsKey("STOP"))
                    {
                        ttifList = dict_orderTypeMatrix_synthetic["STOP"];
                    }

                    // A stop order is sent as synthetic when the non-synthetic matrix has no STOP
                    // entry. Its time in force is then picked from the synthetic list, preferring
                    // ROD, then IOC, then FOK. If neither matrix has STOP, the ROD default
                    // remains.
                    if (dict_orderTypeMatrix.ContainsKey("STOP") == false)
                    {
                        IsSynthetic = 1;

                        if (dict_orderTypeMatrix_synthetic.ContainsKey("STOP"))
                        {
                            List<string> l = dict_orderTypeMatrix_synthetic["STOP"];
                            if (l.Contains("ROD"))
                            {
                                TimeInForce = (int)FutureORD_TIF.ROD;
                            }
                            else if (l.Contains("IOC"))
                            {
                                TimeInForce = (int)FutureORD_TIF.IOC;
                            }
                            else if (l.Contains("FOK"))
                            {
                                TimeInForce = (int)FutureORD_TIF.FOK;
                            }
                        }
                    }
                    else if (dict_orderTypeMatrix.ContainsKey("STOP"))
                    {
                        // With native stop support the same ROD, IOC, FOK preference is applied to
                        // the non-synthetic list, and IsSynthetic stays 0.
                        List<string> l = dict_orderTypeMatrix["STOP"];
                        if (l.Contains("ROD"))
                        {
                            TimeInForce = (int)FutureORD_TIF.ROD;
                        }
                        else if (l.Contains("IOC"))
                        {
                            TimeInForce = (int)FutureORD_TIF.IOC;
                        }
                        else if (l.Contains("FOK"))
                        {
                            TimeInForce = (int)FutureORD_TIF.FOK;
                        }
                    }
                }
                else if (orderType == (int)OrderType.StopLimit) // Stop Limit
                {
                    if (dict_orderTypeMatrix.ContainsKey("STPLMT"))
                    {
                        ttifList = dict_orderTypeMatrix["STPLMT"];
                    }
                    else if (dict_orderTypeMatrix_synthetic.ContainsKey("STPLMT"))
                    {
                        ttifList = dict_orderTypeMatrix_synthetic["STPLMT"];
                    }

                    // Stop-limit is synthetic only when the non-synthetic matrix lacks STPLMT. Its
                    // time in force still comes from the combo box, unlike plain Stop.
                    if (dict_orderTypeMatrix.ContainsKey("STPLMT") == false)
                    {
                        IsSynthetic = 1;
                    }

                    switch (TimeInForceTag)
                    {
                        case "ROD":
                        case "AutoSlicedROD":
                        case "IcebergROD":
                            TimeInForce = (int)FutureORD_TIF.ROD;
                            break;
                        case "IOC":
                            TimeInForce = (int)FutureORD_TIF.IOC;
                            break;
                        case "FOK":
                            TimeInForce = (int)FutureORD_TIF.FOK;
                            break;
                        case "GTC":
                            TimeInForce = (int)FutureORD_TIF.GTC;
                            break;
                        case "GTD":
                            TimeInForce = (int)FutureORD_TIF.GTD;
                            break;
                        case "OPG":
                            TimeInForce = (int)FutureORD_TIF.OPG;
                            break;
                        case "GIS":
                            TimeInForce = (int)FutureORD_TIF.GIS;
                            break;
                        case "TFXQ":
                            TimeInForce = (int)FutureORD_TIF.TFXQ;
                            break;
                    }
                }
                else if (orderType == (int)OrderType.TrailingStop) // Trailing Stop
                {
                    if (dict_orderTypeMatrix.ContainsKey("TSTOP"))
                    {
                        ttifList = dict_orderTypeMatrix["TSTOP"];
                    }
                    else if (dict_orderTypeMatrix_synthetic.ContainsKey("TSTOP"))
                    {
                        ttifList = dict_orderTypeMatrix_synthetic["TSTOP"];
                    }

                    // Trailing stops are always sent as synthetic, whatever the non-synthetic
                    // matrix says.
                    IsSynthetic = 1;

                    // When the synthetic matrix has TSTOP, its list replaces any non-synthetic
                    // list chosen above. This affects the disclosure check below, and ROD is
                    // preferred, then IOC, then FOK.
                    if (dict_orderTypeMatrix_synthetic.ContainsKey("TSTOP"))
                    {
                        ttifList = dict_orderTypeMatrix_synthetic["TSTOP"];
                        if (ttifList.Contains("ROD"))
                        {
                            TimeInForce = (int)FutureORD_TIF.ROD;
                        }
                        else if (ttifList.Contains("IOC"))
                        {
                            TimeInForce = (int)FutureORD_TIF.IOC;
                        }
                        else if (ttifList.Contains("FOK"))
                        {
                            TimeInForce = (int)FutureORD_TIF.FOK;
                        }
                    }
                }
                else if (orderType == (int)OrderType.TrailingStopLimit) // Trailing Stop Limit
                {
                    if (dict_orderTypeMatrix.ContainsKey("TSTPLMT"))
                    {
                        ttifList = dict_orderTypeMatrix["TSTPLMT"];
                    }
                    else if (dict_orderTypeMatrix_synthetic.ContainsKey("TSTPLMT"))
                    {
                        ttifList = dict_orderTypeMatrix_synthetic["TSTPLMT"];
                    }

                    // Trailing stop-limit follows the trailing stop rules under the key TSTPLMT:
                    // always synthetic, with the synthetic list taking precedence when present.
                    IsSynthetic = 1;

                    if (dict_orderTypeMatrix_synthetic.ContainsKey("TSTPLMT"))
                    {
                        ttifList = dict_orderTypeMatrix_synthetic["TSTPLMT"];
                        if (ttifList.Contains("ROD"))
                        {
                            TimeInForce = (int)FutureORD_TIF.ROD;
                        }
                        else if (ttifList.Contains("IOC"))
                        {
                            TimeInForce = (int)FutureORD_TIF.IOC;
                        }
                        else if (ttifList.Contains("FOK"))
                        {
                            TimeInForce = (int)FutureORD_TIF.FOK;
                        }
                    }
                }
                else if (orderType == (int)OrderType.TrailingLimit) // Trailing Limit
                {
                    if (dict_orderTypeMatrix.ContainsKey("TLMT"))
                    {
                        ttifList = dict_orderTypeMatrix["TLMT"];
                    }
                    else if (dict_orderTypeMatrix_synthetic.ContainsKey("TLMT"))
                    {
                        ttifList = dict_orderTypeMatrix_synthetic["TLMT"];
                    }

                    // Trailing limit is always synthetic but keeps the combo box time in force,
                    // like Limit.
                    IsSynthetic = 1;

                    switch (TimeInForceTag)
                    {
                        case "ROD":
                        case "AutoSlicedROD":
                        case "IcebergROD":
                            TimeInForce = (int)FutureORD_TIF.ROD;
                            break;
                        case "IOC":
                            TimeInForce = (int)FutureORD_TIF.IOC;
                            break;
                        case "FOK":
                            TimeInForce = (int)FutureORD_TIF.FOK;
                            break;
                        case "GTC":
                            TimeInForce = (int)FutureORD_TIF.GTC;
                            break;
                        case "GTD":
                            TimeInForce = (int)FutureORD_TIF.GTD;
                            break;
                        case "OPG":
                            TimeInForce = (int)FutureORD_TIF.OPG;
                            break;
                        case "GIS":
                            TimeInForce = (int)FutureORD_TIF.GIS;
                            break;
                        case "TFXQ":
                            TimeInForce = (int)FutureORD_TIF.TFXQ;
                            break;
                    }
                }

                // Sliced or iceberg disclosure is applied only when the chosen type's allowed list
                // includes ROD. Otherwise SlicedType stays Default and the disclosure values stay
                // -1, even if the combo box shows a sliced or iceberg tag.
                if (ttifList.Contains("ROD")) // 建議做新單時建議做個保護，傳來的ORDER TYPE是ROD才加密
                {
                    if (TimeInForceTag == "AutoSlicedROD")
                    {
                        SlicedType = (int)DiscloseType.Sliced;

                        // The enclosing check already requires ROD in the list, so this sets
                        // TimeInForce to ROD.
                        if (ttifList.Contains("ROD"))
                        {
                            TimeInForce = (int)FutureORD_TIF.ROD;
                        }
                        else if (ttifList[0] == "IOC")
                        {
                            TimeInForce = (int)FutureORD_TIF.IOC;
                        }
                        else if (ttifList[0] == "FOK")
                        {
                            TimeInForce = (int)FutureORD_TIF.FOK;
                        }

                        // The sliced setting is a comma list such as "TYPE:n,QTY:m". Unparseable
                        // numbers leave the value from TryParse, which is 0. An empty or null
                        // setting keeps SettingType and DiscloseQty at -1.
                        string SlicedSetting = TCoreAPI.Util.GetSlicedSetting(SelectedAccount.BrokerGroup, SelectedAccount.Account, Symbol);
                        if (string.IsNullOrEmpty(SlicedSetting) == false)
                        {
                            foreach (string item in SlicedSetting.Split(','))
                            {
                                string[] temp = item.Split(':');
                                if (temp[0] == "TYPE")
                                {
                                    int.TryParse(temp[1], out SettingType);
                                }
                                else if (temp[0] == "QTY")
                                {
                                    int.TryParse(temp[1], out DiscloseQty);
                                }
                            }

                            // A random setting is sent as a negative quantity. For example, QTY:5
                            // with the random type gives DiscloseQty -5. Other types send it
                            // positive.
                            if (SettingType == (int)DiscloseType.Random)
                            {
                                DiscloseQty = -DiscloseQty;
                            }
                        }

                    }
                    else if (TimeInForceTag == "IcebergROD")
                    {
                        // The iceberg path mirrors the sliced one, but with its own setting source
                        // and an extra RATIO entry.
                        SlicedType = (int)DiscloseType.Iceberg;

                        if (ttifList.Contains("ROD"))
                        {
                            TimeInForce = (int)FutureORD_TIF.ROD;
                        }
                        else if (ttifList[0] == "IOC")
                        {
                            TimeInForce = (int)FutureORD_TIF.IOC;
                        }
                        else if (ttifList[0] == "FOK")
                        {
                            TimeInForce = (int)FutureORD_TIF.FOK;
                        }

                        string IcebergSetting = TCoreAPI.Util.GetIcebergSetting(SelectedAccount.BrokerGroup, SelectedAccount.Account, Symbol);
                        if (string.IsNullOrEmpty(IcebergSetting) == false)
                        {
                            foreach (string item in IcebergSetting.Split(','))
                            {
                                string[] temp = item.Split(':');
                                if (temp[0] == "TYPE")
                                {
                                    int.TryParse(temp[1], out SettingType);
                                }
                                else if (temp[0] == "QTY")
                                {
                                    int.TryParse(temp[1], out DiscloseQty);
                                }
                                else if (temp[0] == "RATIO")
                                {
                                    // RATIO fills Variance. Without it Variance stays -1, and a
                                    // non-integer ratio gives 0.
                                    int.TryParse(temp[1], out Variance);
                                }
                            }

                            if (SettingType == (int)DiscloseType.Random)
                            {
                                DiscloseQty = -DiscloseQty;
                            }
                        }
                    }
                }

                // A quantity of zero or below parsed from the text box ends the call without
                // sending or logging the order.
                if (qty > 0)
                {
                    commonLogs.Debug(this, "NewOrder Symbol=" + Symbol + " qty=" + qty.ToString() + " OrderType=" + orderType.ToString() + " side=" + side.ToString() + " price=" + price + " TimeInForce=" + TimeInForce.ToString() + " PositionEffect=" + PositionEffect.ToString() + " synthetic=" + IsSynthetic.ToString() + " SlicedType=" + SlicedType.ToString() + " DiscloseQty=" + DiscloseQty.ToString() + " Variance=" + Variance.ToString());

                    // All derived values are passed positionally, so their order must match the
                    // parameter order of NewOrderStockFutureOption. The raw price string is passed
                    // as it was received.
                    NewOrderStockFutureOption(qty, side, PositionEffect, orderType, TimeInForce, price, IsSynthetic, SlicedType, DiscloseQty, Variance);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from parsing, the service calls or the UI lookups end up here. The
                // order is not sent and the user sees nothing beyond the log entry.
                commonLogs.Error(this, ex);
            }
        }
    }
}

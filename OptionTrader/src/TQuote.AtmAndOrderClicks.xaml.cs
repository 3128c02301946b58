/*
 * Marks the at-the-money strike in the option quote grid and handles clicks in that grid. SetATM
 * reads reference prices from the shared Common state and picks the ATM strike, or the pair of
 * strikes around the reference price. It colours the PriceData rows, averages the call and put IV
 * at that strike, broadcasts a changed ATM IV, and may seed PLCommon.hv_w26 and
 * Common.target_price_future. Clicks on ask and bid cells or buttons open an order box for the
 * row's symbol with direction 1 or 2, and image clicks open a day-trend chart. SubQuote,
 * UnSubQuote and df subscribe or unsubscribe quotes and greeks through the static QuoteAPI, and
 * two helpers queue work behind one-shot timers.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using TCoreAPI;

namespace OptionTrader
{
    /// <summary>
    /// Interaction logic for TQuote.xaml
    /// </summary>
    public partial class TQuote : UserControl
    {
        /// <summary>
        /// Static members are shared by every TQuote instance; self is static, so it holds at most
        /// one TQuote reference for the whole process.
        /// </summary>
        public static TQuote self = null;
        /// <summary>
        /// Shared quote API handle passed to every TCoreAPI.Quote subscribe and unsubscribe call in
        /// this file.
        /// </summary>
        public static TCQuoteWrapperAPILib.TCQuoteAPIEx QuoteAPI = null;
        public static ListCollectionView view1 = null;
        public static ListCollectionView view2 = null;
        public static ListCollectionView view3 = null;
        public static int fontsize = 14;
        public static int rowhight = 30;
        public static string enddate = "";
        public static ColumnSettingWindow setting_win = null;
        /// <summary>
        /// Picks a reference price and passes it to Common.SetPrices. It then finds the ATM strike
        /// in Common.list_price, which it treats as ascending, and writes atm_price,
        /// atm_price_close, atm_price_prime1, atm_price_prime2 and atm_iv. Any exception, such as a
        /// strike that is missing from dict_priceDatas or from the call or put dictionaries, is
        /// logged by the outer catch, and the remaining steps are skipped.
        /// </summary>
        public void SetATM()
        {
            try
            {
                // Stays 0 when no source below supplies a price, which selects the price_S
                // fallback further down.
                decimal target_price = 0;
                // For symbols containing "TC.S.", ATMPriceType chooses the source. A value of 0
                // uses the underlying price. Any other value tries target_price, then
                // target_price_future, and leaves 0 if both are 0. All other symbols use the
                // underlying price.
                if (Common.target_symbol_underlying.Contains("TC.S."))
                {
                    if (Common.ATMPriceType == 0)//category
                    {
                        target_price = Common.target_price_underlying;
                    }
                    else //loaded symbol
                    {
                        if (Common.target_price != 0)
                        {
                            target_price = Common.target_price;
                        }
                        else
                        {
                            if (Common.target_price_future != 0)
                            {
                                target_price = Common.target_price_future;
                            }
                        }
                    }
                }
                else
                {
                    target_price = Common.target_price_underlying;
                }

                // SetPrices is called with the chosen price even when it is 0, before any ATM
                // lookup.
                Common.SetPrices(target_price);

                // With no positive reference price, the ATM falls back to Common.price_S when that
                // strike has a row. The row is coloured Orange, not the DarkOrange used below. The
                // method returns before the colouring loop, so other rows keep the colours they
                // already had.
                if (target_price <= 0 && Common.dict_priceDatas.ContainsKey(Common.price_S))
                {
                    PriceData priceData = Common.dict_priceDatas[Common.price_S];
                    priceData.PriceBG = Brushes.Orange;

                    Common.atm_price = Common.price_S;
                    Common.atm_price_close = Common.price_S;
                    // The primes are the strikes on either side of price_S. If price_S is the
                    // first or last entry, or is absent (IndexOf gives -1), the index is out of
                    // range and the outer catch logs it.
                    int index = Common.list_price.IndexOf(Common.price_S);
                    Common.atm_price_prime1 = Common.list_price[index - 1];
                    Common.atm_price_prime2 = Common.list_price[index + 1];

                    OptionData optionData_Call = Common.dict_optionDatas_call[priceData.Price];
                    OptionData optionData_Put = Common.dict_optionDatas_put[priceData.Price];

                    // ATM IV is the mean of the call and put IV strings with % removed, converted
                    // from percent to a fraction: "20.5%" and "19.5%" give (20.5 + 19.5) / 2 / 100
                    // = 0.20. An unparseable string counts as 0, and if either IV is null the
                    // result stays 0.
                    double iv = 0;
                    if (optionData_Call.IV != null && optionData_Put.IV != null)
                    {
                        double iv1 = 0;
                        double iv2 = 0;
                        Double.TryParse(optionData_Call.IV.Replace("%", "").Trim(), out iv1);
                        Double.TryParse(optionData_Put.IV.Replace("%", "").Trim(), out iv2);
                        iv = (iv1 + iv2) / 2 / 100;
                    }

                    // The result is floored at Common.defalut_iv, so a missing or zero IV never
                    // sets atm_iv below that default.
                    if (iv < Common.defalut_iv)
                    {
                        iv = Common.defalut_iv;
                    }

                    // The ChangeATMIV message is sent only when the value differs from the stored
                    // atm_iv, so repeated calls with an unchanged IV send nothing. The payload is
                    // the fraction, not the percent.
                    if (Common.atm_iv != iv)
                    {
                        Common.atm_iv = iv;
                        Func.SendMessage(this, MessageType.ByOthers, Common.atm_iv, "OptionTrader_ChangeATMIV");
                    }

                    // In this fallback JumpToATM runs on every call, without the isScrollIntoView
                    // check used by the other branches.
                    JumpToATM();
                    // With futureMonthShift set, and only while target_price_future is still 0,
                    // the future target price is derived from the single ATM call and put. After
                    // that, the P&L price list message is posted at ContextIdle priority.
                    if (Common.futureMonthShift)
                    {
                        List<OptionData> list_OptionData = new List<OptionData>();
                        list_OptionData.Add(optionData_Call);

                        List<OptionData> list_OptionData2 = new List<OptionData>();
                        list_OptionData2.Add(optionData_Put);

                        if (Common.target_price_future == 0)
                        {
                            Common.target_price_future = FindTargetPrice(list_OptionData, list_OptionData2);

                            Func.SendMessage(this, MessageType.ByOthers, Common.atm_iv, System.Windows.Threading.DispatcherPriority.ContextIdle, "OptionTrader_SetPLPriceList");
                        }
                    }
                    return;
                }

                // These lists collect the ATM call and put rows that FindTargetPrice receives at
                // the end of the method. They reach that point filled only through the loop below,
                // because both out-of-range branches return first.
                List<OptionData> list_OptionData_call = new List<OptionData>();
                List<OptionData> list_OptionData_put = new List<OptionData>();

                if (Common.list_price.Count > 0)
                {
                    // Reference below the lowest strike: the lowest strike becomes the ATM, and
                    // prime1 and prime2 are the first two strikes. For example, strikes 100, 105,
                    // 110 and a reference of 97 give atm_price 100, prime1 100 and prime2 105. A
                    // one-strike list makes list_price[1] out of range, which the outer catch
                    // logs.
                    if (Common.list_price.First() > target_price)
                    {
                        decimal price = Common.list_price.First();
                        PriceData priceData = Common.dict_priceDatas[price];
                        // DarkOrange with white text marks a single ATM strike; the bracketing
                        // case below uses two other colours.
                        priceData.PriceBG = Brushes.DarkOrange;
                        priceData.PriceFG = Brushes.White;

                        Common.atm_price = price;
                        Common.atm_price_close = price;
                        int index = 0;
                        Common.atm_price_prime1 = Common.list_price[index];
                        Common.atm_price_prime2 = Common.list_price[index + 1];

                        OptionData optionData_Call = Common.dict_optionDatas_call[priceData.Price];
                        OptionData optionData_Put = Common.dict_optionDatas_put[priceData.Price];

                        double iv = 0;
                        if (optionData_Call.IV != null && optionData_Put.IV != null)
                        {
                            double iv1 = 0;
                            double iv2 = 0;
                            Double.TryParse(optionData_Call.IV.Replace("%", "").Trim(), out iv1);
                            Double.TryParse(optionData_Put.IV.Replace("%", "").Trim(), out iv2);
                            iv = (iv1 + iv2) / 2 / 100;
                        }

                        if (iv < Common.defalut_iv)
                        {
                            iv = Common.defalut_iv;
                        }

                        if (Common.atm_iv != iv)
                        {
                            Common.atm_iv = iv;
                            Func.SendMessage(this, MessageType.ByOthers, Common.atm_iv, "OptionTrader_ChangeATMIV");
                        }


                        // Only a call that finds the flag false scrolls, and it sets the flag to
                        // true. Later calls that find it true recolour rows without moving the
                        // view.
                        if (!Common.isScrollIntoView)
                        {
                            Common.isScrollIntoView = true;
                            JumpToATM();
                        }

                        list_OptionData_call.Add(optionData_Call);
                        list_OptionData_put.Add(optionData_Put);


                        // Returning here skips the row-reset loop, the hv_w26 seeding and the
                        // target_price_future step.
                        return;
                    }

                    // Reference above the highest strike is the mirror case. For example, strikes
                    // 100, 105, 110 and a reference of 113 give atm_price 110, prime1 105 and
                    // prime2 110.
                    if (Common.list_price.Last() < target_price)
                    {
                        decimal price = Common.list_price.Last();
                        PriceData priceData = Common.dict_priceDatas[price];
                        priceData.PriceBG = Brushes.DarkOrange;
                        priceData.PriceFG = Brushes.White;

                        Common.atm_price = price;
                        Common.atm_price_close = price;
                        int index = Common.list_price.Count - 1;
                        Common.atm_price_prime1 = Common.list_price[index - 1];
                        Common.atm_price_prime2 = Common.list_price[index];

                        OptionData optionData_Call = Common.dict_optionDatas_call[priceData.Price];
                        OptionData optionData_Put = Common.dict_optionDatas_put[priceData.Price];

                        double iv = 0;
                        if (optionData_Call.IV != null && optionData_Put.IV != null)
                        {
                            double iv1 = 0;
                            double iv2 = 0;
                            Double.TryParse(optionData_Call.IV.Replace("%", "").Trim(), out iv1);
                            Double.TryParse(optionData_Put.IV.Replace("%", "").Trim(), out iv2);
                            iv = (iv1 + iv2) / 2 / 100;
                        }

                        if (iv < Common.defalut_iv)
                        {
                            iv = Common.defalut_iv;
                        }

                        if (Common.atm_iv != iv)
                        {
                            Common.atm_iv = iv;
                            Func.SendMessage(this, MessageType.ByOthers, Common.atm_iv, "OptionTrader_ChangeATMIV");
                        }

                        if (!Common.isScrollIntoView)
                        {
                            Common.isScrollIntoView = true;
                            JumpToATM();
                        }

                        list_OptionData_call.Add(optionData_Call);
                        list_OptionData_put.Add(optionData_Put);

                        return;
                    }
                }

                // Pairs each strike with the next one. At the last index price2 equals price1, so
                // only the exact-match test can succeed there. Any strike that is neither the ATM
                // nor its bracketing partner gets the theme colours back, which clears highlights
                // left by an earlier call. With an empty list_price the loop does nothing and both
                // lists stay empty.
                for (int i = 0; i < Common.list_price.Count; i++)
                {
                    decimal price1 = 0;
                    decimal price2 = 0;

                    if (i < Common.list_price.Count - 1)
                    {
                        price1 = Common.list_price[i];
                        price2 = Common.list_price[i + 1];
                    }
                    else
                    {
                        price1 = Common.list_price[i];
                        price2 = Common.list_price[i];
                    }

                    // Exact hit: this strike is both atm_price and atm_price_close.
                    if (price1 == target_price)
                    {
                        PriceData priceData = Common.dict_priceDatas[price1];
                        priceData.PriceBG = Brushes.DarkOrange;
                        priceData.PriceFG = Brushes.White;

                        Common.atm_price = price1;
                        Common.atm_price_close = price1;
                        // At the first or last strike one neighbour index is out of range, and the
                        // exception is swallowed. At index 0 neither prime changes, because the
                        // first assignment throws. At the last index prime1 is set while prime2
                        // keeps its previous value.
                        try
                        {
                            Common.atm_price_prime1 = Common.list_price[i - 1];
                            Common.atm_price_prime2 = Common.list_price[i + 1];
                        }
                        catch (Exception ex)
                        { }

                        OptionData optionData_Call = Common.dict_optionDatas_call[priceData.Price];
                        OptionData optionData_Put = Common.dict_optionDatas_put[priceData.Price];

                        double iv = 0;
                        if (optionData_Call.IV != null && optionData_Put.IV != null)
                        {
                            double iv1 = 0;
                            double iv2 = 0;
                            Double.TryParse(optionData_Call.IV.Replace("%", "").Trim(), out iv1);
                            Double.TryParse(optionData_Put.IV.Replace("%", "").Trim(), out iv2);
                            iv = (iv1 + iv2) / 2 / 100;
                        }

                        if (iv < Common.defalut_iv)
                        {
                            iv = Common.defalut_iv;
                        }

                        if (Common.atm_iv != iv)
                        {
                            Common.atm_iv = iv;
                            Func.SendMessage(this, MessageType.ByOthers, Common.atm_iv, "OptionTrader_ChangeATMIV");
                        }

                        if (!Common.isScrollIntoView)
                        {
                            Common.isScrollIntoView = true;
                            JumpToATM();
                        }

                        list_OptionData_call.Add(optionData_Call);
                        list_OptionData_put.Add(optionData_Put);
                    }
                    else if (price1 < target_price && price2 > target_price)
                    {
                        // Reference strictly between two strikes: the lower strike becomes
                        // atm_price and supplies the IV. atm_price_close is the nearer strike, and
                        // ties go to the lower one. For example, strikes 100 and 105 with a
                        // reference of 102.5 give close 100, while 103 gives close 105; prime1 and
                        // prime2 are 100 and 105.
                        PriceData priceData1 = Common.dict_priceDatas[price1];
                        PriceData priceData2 = Common.dict_priceDatas[price2];
                        // The lower and upper strikes get two different fixed background colours,
                        // so both sides of the bracket stay visible.
                        priceData1.PriceBG = new System.Windows.Media.BrushConverter().ConvertFromString("#E8A420") as System.Windows.Media.SolidColorBrush;
                        priceData2.PriceBG = new System.Windows.Media.BrushConverter().ConvertFromString("#009FE8") as System.Windows.Media.SolidColorBrush;
                        priceData1.PriceFG = Brushes.White;
                        priceData2.PriceFG = Brushes.White;

                        Common.atm_price = price1;
                        if (Math.Abs(target_price - price1) <= Math.Abs(target_price - price2))
                        {
                            Common.atm_price_close = price1;
                        }
                        else
                        {
                            Common.atm_price_close = price2;
                        }
                        Common.atm_price_prime1 = price1;
                        Common.atm_price_prime2 = price2;

                        OptionData optionData_Call = Common.dict_optionDatas_call[priceData1.Price];
                        OptionData optionData_Put = Common.dict_optionDatas_put[priceData1.Price];
                        double iv = 0;
                        if (optionData_Call.IV != null && optionData_Put.IV != null)
                        {
                            double iv1 = 0;
                            double iv2 = 0;
                            Double.TryParse(optionData_Call.IV.Replace("%", "").Trim(), out iv1);
                            Double.TryParse(optionData_Put.IV.Replace("%", "").Trim(), out iv2);
                            iv = (iv1 + iv2) / 2 / 100;
                        }

                        if (iv < Common.defalut_iv)
                        {
                            iv = Common.defalut_iv;
                        }

                        if (Common.atm_iv != iv)
                        {
                            Common.atm_iv = iv;
                            Func.SendMessage(this, MessageType.ByOthers, Common.atm_iv, "OptionTrader_ChangeATMIV");
                        }

                        if (!Common.isScrollIntoView)
                        {
                            Common.isScrollIntoView = true;
                            JumpToATM();
                        }

                        // Skipping the upper strike stops the next iteration from treating it as
                        // an ordinary strike and resetting the colour just set.
                        i++;
                        // Both strikes' call and put rows are collected, so FindTargetPrice
                        // receives two rows per list in this case.
                        OptionData optionData_Call1 = Common.dict_optionDatas_call[priceData2.Price];
                        OptionData optionData_Put1 = Common.dict_optionDatas_put[priceData2.Price];
                        list_OptionData_call.Add(optionData_Call);
                        list_OptionData_call.Add(optionData_Call1);
                        list_OptionData_put.Add(optionData_Put);
                        list_OptionData_put.Add(optionData_Put1);
                    }
                    else
                    {
                        // Only strikes that are keys of dict_priceDatas are reset, using the theme
                        // background and foreground resources.
                        if (Common.dict_priceDatas.ContainsKey(price1))
                        {
                            PriceData priceData1 = Common.dict_priceDatas[price1];
                            priceData1.PriceBG = Func.GetResource("OptionTrader.DataGrid.Price.Background", null) as System.Windows.Media.SolidColorBrush;
                            priceData1.PriceFG = Func.GetResource("OptionTrader.Foreground", null) as System.Windows.Media.SolidColorBrush;
                        }
                    }
                }
                // A zero hv_w26 is seeded from the ATM IV in percent form, e.g. an atm_iv of 0.20
                // becomes 20. If the loop found no ATM, atm_iv still holds its earlier value.
                if (PLCommon.hv_w26 == 0)
                {
                    PLCommon.hv_w26 = Common.atm_iv * 100;
                }

                // Runs only while target_price_future is 0; once FindTargetPrice returns a
                // non-zero value, later calls skip this step.
                if (Common.target_price_future == 0)
                {
                    Common.target_price_future = FindTargetPrice(list_OptionData_call, list_OptionData_put);

                    // Posted at ContextIdle priority with atm_iv as payload, so the dispatcher
                    // handles it after higher-priority work.
                    Func.SendMessage(this, MessageType.ByOthers, Common.atm_iv, System.Windows.Threading.DispatcherPriority.ContextIdle, "OptionTrader_SetPLPriceList");
                }
            }
            catch (Exception ex)
            {
                // Logs the message and stack trace; state already written before the failure stays
                // as it is.
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            

        }
        /// <summary>
        /// Subscribes each symbol's quote and greeks in list order on a new thread, so the caller
        /// returns without waiting. The list is enumerated on that thread, possibly after this
        /// method has returned.
        /// </summary>
        public void SubQuote(List<string> list_symbol)
        {
            new Thread(() =>
            {
                foreach (string symbol in list_symbol)
                {
                    TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, symbol);
                    Func.SystemLogger(LogStatus.Normal, this, "-------SubSymbol " + symbol);
                    TCoreAPI.Quote.SubGreeks(QuoteAPI, symbol, "");
                }
            }).Start();
        }
        public void UnSubQuote(List<string> list_symbol)
        {
            try
            {
                // Unsubscribes symbols concurrently in no fixed order, and Parallel.ForEach blocks
                // until every symbol is done. If any iteration throws, the errors arrive together
                // as an AggregateException. first_time_quote_coming is then left unset and the
                // catch logs the error.
                Parallel.ForEach(list_symbol, symbol =>
                {
                    TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, symbol);
                    Func.SystemLogger(LogStatus.Normal, this, "-------UnSubSymbol " + symbol);
                    TCoreAPI.Quote.UnSubGreeks(QuoteAPI, symbol, "");
                });

                // Reached only after every unsubscribe has finished without error.
                first_time_quote_coming = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Opens an order box for the OptionData in the clicked grid's Tag with direction 1, as
        /// AskButton_Click does; the bid handlers pass 2. The app property UseLastFiveOrderBox
        /// equal to "1" selects ShowOrderBox2, and any other value, including the default "0",
        /// selects ShowOrderBox.
        /// </summary>
        private void Ask_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;

                if (grid != null && grid.Tag != null)
                {
                    OptionData optionData = grid.Tag as OptionData;
                    if (optionData != null)
                    {
                        //下單框
                        if (Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() == "1") // 纍積5筆下單
                        {
                            Common.ShowOrderBox2(optionData.Symbol, 1);
                        }
                        else
                        {
                            Common.ShowOrderBox(optionData.Symbol, 1, 0, 0);//OrderBox\FastOrderBox
                        }
                    }
                    // Marked handled whenever the grid has a Tag, even one that is not OptionData.
                    e.Handled = true;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Bid counterpart of Ask_MouseLeftButtonUp: the same Tag and setting checks, with
        /// direction 2.
        /// </summary>
        private void Bid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;

                if (grid != null && grid.Tag != null)
                {
                    OptionData optionData = grid.Tag as OptionData;
                    if (optionData != null)
                    {
                        //下單框
                        if (Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() == "1") // 纍積5筆下單
                        {
                            Common.ShowOrderBox2(optionData.Symbol, 2);
                        }
                        else
                        {
                            Common.ShowOrderBox(optionData.Symbol, 2, 0, 0);//OrderBox\FastOrderBox 
                        }
                    }
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// The image Tag holds a strike price. A failed parse leaves price at 0, which is then
        /// looked up like any other strike. A chart opens only for a key of the call dictionary,
        /// pairing that call's symbol with Common.target.Name.
        /// </summary>
        private void Image_MouseLeftButtonUp1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image image = sender as Image;

                if (image != null && image.Tag != null)
                {
                    decimal price;
                    Decimal.TryParse(image.Tag.ToString(), out price);

                    if (Common.dict_optionDatas_call.ContainsKey(price))
                    {
                        TargetQuote.ShowDayTrendMultiChart(Common.dict_optionDatas_call[price].Symbol, Common.target.Name);
                    }
                    
                }
                // Marked handled for every click, including clicks on an untagged image.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Put-side version of Image_MouseLeftButtonUp1, which looks the strike up in the put
        /// dictionary.
        /// </summary>
        private void Image_MouseLeftButtonUp2(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Image image = sender as Image;

                if (image != null && image.Tag != null)
                {
                    decimal price;
                    Decimal.TryParse(image.Tag.ToString(), out price);

                    if (Common.dict_optionDatas_put.ContainsKey(price))
                    {
                        TargetQuote.ShowDayTrendMultiChart(Common.dict_optionDatas_put[price].Symbol, Common.target.Name);
                    }

                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Button version of Bid_MouseLeftButtonUp, opening the order box with direction 2 for the
        /// OptionData in the button's Tag.
        /// </summary>
        private void BidButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;

                if (button != null && button.Tag != null)
                {
                    OptionData optionData = button.Tag as OptionData;
                    if (optionData != null)
                    {
                        //下單框
                        if (Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() == "1") // 纍積5筆下單
                        {
                            Common.ShowOrderBox2(optionData.Symbol, 2);
                        }
                        else
                        {
                            Common.ShowOrderBox(optionData.Symbol, 2, 0, 0);//OrderBox\FastOrderBox 
                        }
                    }
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Button version of Ask_MouseLeftButtonUp, opening the order box with direction 1.
        /// </summary>
        private void AskButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button button = sender as Button;

                if (button != null && button.Tag != null)
                {
                    OptionData optionData = button.Tag as OptionData;
                    if (optionData != null)
                    {
                        //下單框
                        if (Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() == "1") // 纍積5筆下單
                        {
                            Common.ShowOrderBox2(optionData.Symbol, 1);
                        }
                        else
                        {
                            Common.ShowOrderBox(optionData.Symbol, 1, 0, 0);//OrderBox\FastOrderBox 
                        }
                    }
                    e.Handled = true;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Shows a modal confirmation owned by the main window, and ShowDialog blocks until it
        /// closes. Only an explicit true DialogResult switches Common to scenario type 2; a false
        /// result or closing the window changes nothing.
        /// </summary>
        private void AskChangeToCustomMode()
        {
            try
            {
                DialogWindow win = new DialogWindow(false);
                win.Owner = Application.Current.MainWindow;
                // The prompt text comes from resource OptionTrader.k1405, with an English
                // fallback.
                win.txtBlock1.Text = Func.GetResource("OptionTrader.k1405", "Change to custom mode?").ToString();
                win.ShowDialog();

                if (win.DialogResult.HasValue)
                {
                    if (win.DialogResult.GetValueOrDefault())
                    {
                        Common.ChangeScenarioType(2);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Only scenario type 1 restricts the check boxes. A disabled box offers the switch to
        /// custom mode. An enabled, checked box has the press marked handled, so the mouse cannot
        /// uncheck it, while an unchecked box can still be checked.
        /// </summary>
        private void CheckBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (Common.scenarioType == 1)//標準看盤模式
                {
                    CheckBox chk = sender as CheckBox;

                    if (!chk.IsEnabled)
                    {
                        AskChangeToCustomMode();
                    }
                    else
                    {
                        if (chk.IsChecked.GetValueOrDefault())
                        {
                            e.Handled = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// The order direction follows the held position: a Position of 3 gives 2, as the bid
        /// handlers use, while 0 or -2 gives 1, as the ask handlers use. Unlike the ask and bid
        /// grids, the event is marked handled even when the Tag is missing.
        /// </summary>
        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;

                if (grid != null && grid.Tag != null)
                {
                    OptionData optionData = grid.Tag as OptionData;

                    if (optionData != null)
                    {
                        int type = optionData.Position > 0 ? 2 : 1;

                        //下單框
                        if (Func.GetAppCommonProperty("UseLastFiveOrderBox", "0").ToString() == "1") // 纍積5筆下單
                        {
                            Common.ShowOrderBox2(optionData.Symbol, type);
                        }
                        else
                        {
                            Common.ShowOrderBox(optionData.Symbol, type, 0, 0);//OrderBox\FastOrderBox 
                        }
                    }
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Guards the buy-call cell: when the row's EnableBuyCall is false, it offers the switch to
        /// custom mode and marks the press handled. Handling the preview event also marks the
        /// bubbling MouseLeftButtonDown handled, so ordinary handlers underneath do not react.
        /// </summary>
        private void Grid_PreviewMouseLeftButtonDown1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;

                if (grid != null && grid.Tag != null)
                {
                    PriceData priceData = grid.Tag as PriceData;

                    if (priceData != null && !priceData.EnableBuyCall)
                    {
                        AskChangeToCustomMode();
                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Same guard for the sell-call cell, using EnableSellCall.
        /// </summary>
        private void Grid_PreviewMouseLeftButtonDown2(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;

                if (grid != null && grid.Tag != null)
                {
                    PriceData priceData = grid.Tag as PriceData;

                    if (priceData != null && !priceData.EnableSellCall)
                    {
                        AskChangeToCustomMode();
                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Same guard for the buy-put cell, using EnableBuyPut.
        /// </summary>
        private void Grid_PreviewMouseLeftButtonDown3(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;

                if (grid != null && grid.Tag != null)
                {
                    PriceData priceData = grid.Tag as PriceData;

                    if (priceData != null && !priceData.EnableBuyPut)
                    {
                        AskChangeToCustomMode();
                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Same guard for the sell-put cell, using EnableSellPut.
        /// </summary>
        private void Grid_PreviewMouseLeftButtonDown4(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Grid grid = sender as Grid;

                if (grid != null && grid.Tag != null)
                {
                    PriceData priceData = grid.Tag as PriceData;

                    if (priceData != null && !priceData.EnableSellPut)
                    {
                        AskChangeToCustomMode();
                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// A double click (ClickCount 2) scrolls back to the ATM row whatever isScrollIntoView
        /// holds. Single clicks are ignored and not marked handled.
        /// </summary>
        private void grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                JumpToATM();
            }
        }
        /// <summary>
        /// Queues a marker and starts UpdatePositionValue once after 500 ms. A period of 0 makes
        /// the timer one-shot, and the callback runs on a thread-pool thread. While
        /// timer_UpdatePositionValue is non-null no new timer is created, so calls in the meantime
        /// only add to the queue. Exceptions are dropped without logging.
        /// </summary>
        private void AddUpdatePositionValueQueue()
        {
            try
            {
                queue_UpdatePositionValue.Enqueue("UpdatePositionValue");

                if (timer_UpdatePositionValue == null)
                {
                    timer_UpdatePositionValue = new Timer(new TimerCallback(UpdatePositionValue), null, 500, 0);
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Same queue-and-timer pattern for UpdateWorkBuySellQty, with its own queue and timer
        /// field.
        /// </summary>
        private void AddUpdateWorkBuySellQtyQueue()
        {
            try
            {
                queue_UpdateWorkBuySellQty.Enqueue("UpdateWorkBuySellQty");

                if (timer_UpdateWorkBuySellQty == null)
                {
                    timer_UpdateWorkBuySellQty = new Timer(new TimerCallback(UpdateWorkBuySellQty), null, 500, 0);
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Unsubscribes one symbol's quote and greeks synchronously, the same steps as one
        /// UnSubQuote iteration, but first_time_quote_coming is not touched.
        /// </summary>
        private void df(string symbol)
        {
            TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, symbol);
            Func.SystemLogger(LogStatus.Normal, this, "-------UnSubSymbol " + symbol);
            TCoreAPI.Quote.UnSubGreeks(QuoteAPI, symbol, "");
        }

        /// <summary>
        /// Subscribes every symbol in Common.list_sub_symbols through SubQuote and returns before
        /// the background subscriptions finish.
        /// </summary>
        private void btn_test_Click(object sender, RoutedEventArgs e)
        {
            SubQuote(Common.list_sub_symbols);
        }
    }
}

/*
 * Drives the spread trading view's toolbar, settings menu and layout persistence. It covers
 * quantity stepping, price-ladder column sizing and compression, scroll arrows for the position
 * strip, the tick-merge popup and the buy/sell market time-in-force menus. Layout is saved and
 * restored as a serialized LayoutSave, while the spread itself is loaded from an INI-style file
 * whose section name is SpreadGuid. Static helpers wrap GetPrivateProfileString with a shared
 * buffer size that doubles on truncation. Dispose detaches the static quote and trade event
 * handlers so the view stops receiving data.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using SpreadTrade.DataModels;
using TCoreAPI;
using NumberSetterControl = FlashOrderBox.Views.NumberSetterControl;
namespace SpreadTrade.Views
{
    public partial class SpreadTradeView : SimpleSymbolWidget
    {
        /// <summary>
        /// Maps the spinner's direction to the flag SetQty expects: 0 steps up and 1 steps down.
        /// </summary>
        private void spinner_qty_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            try
            {
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    this.SetQty(0);
                }
                else
                {
                    this.SetQty(1);
                }
            }
            catch (Exception e2)
            {
                commonLogs.Error(this, e2);
            }
        }

        /// <summary>
        /// Steps the current quantity by one IncrementQty and clamps it to at least one increment.
        /// For example, with IncrementQty 5, text "12" stepped up gives 17, and text "3" stepped
        /// down gives -2, which is raised to 5. The result goes to the view model's CurrentNumber
        /// rather than straight into the text box.
        /// </summary>
        private void SetQty(int direction)
        {
            try
            {
                int qty;
                // Text that does not parse leaves qty at 0, so a step then starts from zero.
                int.TryParse(this.textBox_qty.Text, out qty);
                if (direction == 0)
                {
                    qty += this.IncrementQty;
                }
                else
                {
                    qty -= this.IncrementQty;
                }
                // Keeps the quantity from going below one increment. If IncrementQty were 0, the
                // floor would be 0.
                if (qty < this.IncrementQty)
                {
                    qty = this.IncrementQty;
                }
                this.viewModel.NumberSetterControlViewModel.CurrentNumber = qty;
                // This is an empty method, so stepping currently has no per-account effect.
                this.UpdateGroupAccountOrderQty();
            }
            catch (Exception e)
            {
                commonLogs.Error(this, e);
            }
        }

        /// <summary>
        /// Splits the grid width across its five columns in the ratio 9:9:16:9:9, so both order
        /// columns and both book columns match and the price column is widest. The weights total
        /// 52, so a 520-pixel grid gives columns of 90, 90, 160, 90 and 90. The code indexes
        /// Columns[0] to Columns[4], so the grid needs at least five columns.
        /// </summary>
        private void myDataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                double orderWeight = 9.0;
                double bookWeight = 9.0;
                double priceWeight = 16.0;
                double totalWeight = orderWeight + bookWeight + priceWeight + bookWeight + orderWeight;
                if (this.myDataGrid == null)
                {
                    return;
                }
                double actualWidth = this.myDataGrid.ActualWidth;
                this.myDataGrid.Columns[0].Width = new DataGridLength(actualWidth * orderWeight / totalWeight);
                this.myDataGrid.Columns[1].Width = new DataGridLength(actualWidth * bookWeight / totalWeight);
                this.myDataGrid.Columns[2].Width = new DataGridLength(actualWidth * priceWeight / totalWeight);
                this.myDataGrid.Columns[3].Width = new DataGridLength(actualWidth * bookWeight / totalWeight);
                this.myDataGrid.Columns[4].Width = new DataGridLength(actualWidth * orderWeight / totalWeight);
                // Layout is forced here so that ChangeSize runs against the new column widths.
                this.myDataGrid.UpdateLayout();
                this.ChangeSize();
            }
            catch (Exception e2)
            {
                commonLogs.Error(this, e2.Message + Environment.NewLine + e2.StackTrace);
            }
        }

        /// <summary>
        /// The view's Tag acts as its displayed title: it shows NoSymbolString when no symbol is
        /// set, and the spread name otherwise. The update is queued on the UI thread at Background
        /// priority and is synchronous.
        /// </summary>
        private void ChangeWindowTitle()
        {
            base.Dispatcher.Invoke(delegate()
            {
                if (string.IsNullOrEmpty(this.m_symbol))
                {
                    base.Tag = this.NoSymbolString;
                    return;
                }
                base.Tag = this.SpreadName;
            }, DispatcherPriority.Background);
        }

        /// <summary>
        /// Passing null for both section and key makes GetPrivateProfileString list every section
        /// name, separated by nulls. The Win32 call returns capacity-2 when the list is truncated,
        /// so only a smaller count counts as a complete read. Otherwise the shared capacity doubles
        /// and the read is retried: with capacity 128 and 200 characters of names, the first call
        /// returns 126, capacity becomes 256, and the second call fits. A count of 0 means no
        /// sections or no readable file, and yields null.
        /// </summary>
        public static string[] ReadSections(string filePath)
        {
            while (true)
            {
                char[] returnBuffer = new char[SpreadTradeView.capacity];
                int charCount = SpreadTradeView.GetPrivateProfileString(null, null, "", returnBuffer, SpreadTradeView.capacity, filePath);
                if (charCount == 0)
                {
                    return null;
                }
                if (charCount < SpreadTradeView.capacity - 2)
                {
                    string sectionNames = new string(returnBuffer, 0, charCount);
                    // The one-element char array holds '\0', the separator between names, and
                    // empty entries from the trailing nulls are dropped.
                    return sectionNames.Split(new char[1], StringSplitOptions.RemoveEmptyEntries);
                }
                SpreadTradeView.capacity *= 2;
            }
        }

        /// <summary>
        /// Reads a single value with a buffer of the current shared capacity. There is no retry
        /// loop, so a longer value comes back truncated. A missing key returns defaultValue.
        /// </summary>
        public static string ReadValue(string section, string key, string filePath, string defaultValue = "")
        {
            StringBuilder stringBuilder = new StringBuilder(SpreadTradeView.capacity);
            SpreadTradeView.GetPrivateProfileString(section, key, defaultValue, stringBuilder, stringBuilder.Capacity, filePath);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Uses the same grow-and-retry scheme as ReadSections, but names a section and passes a
        /// null key, so the buffer receives that section's key names. It returns null when the
        /// section has no keys or cannot be read.
        /// </summary>
        public static string[] ReadKeys(string section, string filePath)
        {
            while (true)
            {
                char[] returnBuffer = new char[SpreadTradeView.capacity];
                int charCount = SpreadTradeView.GetPrivateProfileString(section, null, "", returnBuffer, SpreadTradeView.capacity, filePath);
                if (charCount == 0)
                {
                    return null;
                }
                if (charCount < SpreadTradeView.capacity - 2)
                {
                    string keyNames = new string(returnBuffer, 0, charCount);
                    return keyNames.Split(new char[1], StringSplitOptions.RemoveEmptyEntries);
                }
                SpreadTradeView.capacity *= 2;
            }
        }

        /// <summary>
        /// Each click flips the quantity-setter popup between open and closed.
        /// </summary>
        private void Change_Click(object sender, RoutedEventArgs e)
        {
            this.PART_NumberSetterControlPopup.IsOpen = !this.PART_NumberSetterControlPopup.IsOpen;
        }

        private void PART_NumberSetterControl_Closed(NumberSetterControl numberSetter)
        {
            this.PART_NumberSetterControlPopup.IsOpen = false;
        }

        /// <summary>
        /// The isDisposed flag makes second and later calls do nothing. QuoteAPI and TradeAPI
        /// events are static, so their delegates keep this instance reachable and calling back
        /// until they are removed here. The symbol is unsubscribed before the handlers are
        /// detached, and base.Dispose runs last.
        /// </summary>
        public override void Dispose()
        {
            if (this.isDisposed)
            {
                return;
            }
            this.isDisposed = true;
            this.DoUnSubSymbol(this.SubedSymbol);
            QuoteAPI.OnQuoteData -= this.QuoteAPI_OnQuoteData;
            QuoteAPI.OnGreeksData -= this.QuoteAPI_OnGreeksData;
            TradeAPI.OnSpreadPosition -= this.TradeAPI_OnSpreadPosition;
            TradeAPI.OnQuerySpreadPosition -= this.TradeAPI_OnQuerySpreadPosition;
            TradeAPI.OnSpreadReport -= this.TradeAPI_OnSpreadReport;
            TradeAPI.OnQuerySpreadReport -= this.TradeAPI_OnQuerySpreadReport;
            this.viewModel.NumberSetterControlViewModel.PropertyChanged -= this.ViewModel_PropertyChanged;
            if (this.changeSymbolPlatform != null)
            {
                this.changeSymbolPlatform.Unsubscribe(new Action<object>(this.OnChangeSymbol));
            }
            I4Framework.Func.UnRegisterAllMessage(this);
            base.Dispose();
        }

        /// <summary>
        /// Without a SpreadGuid, the raw string last stored by SetSettingString is returned
        /// unchanged. Otherwise a fresh LayoutSave records the guid, the setter mode, the current
        /// title and SyncSymbol as "1" or "0". Tag is read through a synchronous Dispatcher.Invoke
        /// so the caller gets the value before serializing.
        /// </summary>
        public override string GetSettingString()
        {
            LayoutSave layoutSave = new LayoutSave();
            layoutSave.SpreadGuid = this.SpreadGuid;
            if (string.IsNullOrEmpty(layoutSave.SpreadGuid))
            {
                return this.m_setting;
            }
            layoutSave.NumberSetterOperatingType = this.viewModel.NumberSetterControlViewModel.NumberSetterOperatingType;
            base.Dispatcher.Invoke(delegate()
            {
                // A null Tag is saved as NoSymbolString so restoring always has a title string.
                layoutSave.Tag = ((base.Tag == null) ? this.NoSymbolString : base.Tag.ToString());
            });
            layoutSave.SyncSymbol = (this.SyncSymbol ? "1" : "0");
            return layoutSave.Serializable();
        }

        /// <summary>
        /// Sends no query until a symbol has been subscribed.
        /// </summary>
        private void QuerySpreadReport()
        {
            if (string.IsNullOrEmpty(this.SubedSymbol))
            {
                return;
            }
            TradeAPI.QuerySpreadReport(this.SubedSymbol, string.Empty);
        }

        /// <summary>
        /// The menu list is built only on the first call, while list_menuItem is empty. Later calls
        /// just hand the same items to the host window again. The auto-centre item starts checked
        /// when the stored setting is "1".
        /// </summary>
        private void SetSettingItem()
        {
            if (this.list_menuItem.Count == 0)
            {
                MenuItem menuItem = null;
                menuItem = new MenuItem();
                this.list_menuItem.Add(menuItem);
                menuItem.IsCheckable = true;
                menuItem.StaysOpenOnClick = true;
                if (this.SpreadTrade_AutoCenterPrice == "1")
                {
                    menuItem.IsChecked = true;
                }
                menuItem.Header = I4Framework.Func.GetResource("SpreadTrade.Menu9", "中间价自动至中").ToString();
                menuItem.Tag = "AutoCenterMidPrice";
                // Item_Click reads this item's Tag to tell it apart from other setting items.
                menuItem.Click += this.Item_Click;
            }
            if (this.mdiWindow != null)
            {
                this.mdiWindow.SetSettingItem(this.list_menuItem);
            }
        }

        /// <summary>
        /// Routes a setting item by its Tag, and any other tag is ignored. For AutoCenterMidPrice,
        /// checking stores "1" and re-centres at once through ToMidPrice, while unchecking stores
        /// "0"; either value is saved as an app-wide property. For PositionGreeks, showing gives
        /// columns 3 to 6 of PART_MarginGrid equal star widths only when the symbol starts with
        /// "TC.O". Hiding collapses those columns to zero for every symbol.
        /// </summary>
        private void Item_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null && menuItem.Tag != null)
            {
                string key;
                // ToString may return null, so the key is checked before the string comparisons.
                if ((key = menuItem.Tag.ToString()) != null)
                {
                    if (!(key == "PositionGreeks"))
                    {
                        if (!(key == "AutoCenterMidPrice"))
                        {
                            return;
                        }
                        if (menuItem.IsChecked)
                        {
                            this.SpreadTrade_AutoCenterPrice = "1";
                            this.ToMidPrice();
                        }
                        else
                        {
                            this.SpreadTrade_AutoCenterPrice = "0";
                        }
                        I4Framework.Func.SetAppCommonProperty("SpreadTrade_AutoCenterPrice", this.SpreadTrade_AutoCenterPrice, false, null);
                    }
                    else
                    {
                        if (menuItem.IsChecked)
                        {
                            if (!string.IsNullOrEmpty(this.SubedSymbol) && this.SubedSymbol.StartsWith("TC.O"))
                            {
                                this.PART_MarginGrid.ColumnDefinitions[3].Width = new GridLength(1.0, GridUnitType.Star);
                                this.PART_MarginGrid.ColumnDefinitions[4].Width = new GridLength(1.0, GridUnitType.Star);
                                this.PART_MarginGrid.ColumnDefinitions[5].Width = new GridLength(1.0, GridUnitType.Star);
                                this.PART_MarginGrid.ColumnDefinitions[6].Width = new GridLength(1.0, GridUnitType.Star);
                            }
                            I4Framework.Func.SetAppCommonProperty("SpreadTrade_ShowPositionGreeks", "1", false, null);
                            return;
                        }
                        this.PART_MarginGrid.ColumnDefinitions[3].Width = new GridLength(0.0);
                        this.PART_MarginGrid.ColumnDefinitions[4].Width = new GridLength(0.0);
                        this.PART_MarginGrid.ColumnDefinitions[5].Width = new GridLength(0.0);
                        this.PART_MarginGrid.ColumnDefinitions[6].Width = new GridLength(0.0);
                        I4Framework.Func.SetAppCommonProperty("SpreadTrade_ShowPositionGreeks", "0", false, null);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The raw string is kept so GetSettingString can return it unchanged when no guid ends up
        /// set. A stored guid replaces the current one only when non-empty. Any SyncSymbol value
        /// other than "1" turns syncing off.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            this.m_setting = setting;
            this.layoutSave = this.layoutSave.Deserializable<LayoutSave>(setting);
            this.viewModel.NumberSetterControlViewModel.NumberSetterOperatingType = this.layoutSave.NumberSetterOperatingType;
            if (!string.IsNullOrEmpty(this.layoutSave.SpreadGuid))
            {
                this.SpreadGuid = this.layoutSave.SpreadGuid;
            }
            base.Dispatcher.Invoke(delegate()
            {
                base.Tag = this.layoutSave.Tag;
            });
            if (this.layoutSave.SyncSymbol == "1")
            {
                this.SyncSymbol = true;
            }
            else
            {
                this.SyncSymbol = false;
            }
            // When a guid and the spread file both exist, SpreadSymbol and Name are read from the
            // guid's section. isResetData is cleared before ApplySpread runs.
            if (!string.IsNullOrEmpty(this.SpreadGuid) && File.Exists(this.file))
            {
                string spreadSymbol = Util.ReadString(this.SpreadGuid, "SpreadSymbol", "", this.file, "utf-8", 1024U);
                this.SpreadName = Util.ReadString(this.SpreadGuid, "Name", "", this.file, "utf-8", 1024U);
                this.isResetData = false;
                this.ApplySpread(spreadSymbol);
                // This update is queued after the synchronous Tag assignment above, so the spread
                // name from the file replaces the title restored from the layout.
                base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate()
                {
                    base.Tag = this.SpreadName;
                }));
            }
        }

        /// <summary>
        /// Enables only the accounts whose AccountType contains the letter matching the symbol's
        /// market prefix: "TC.S" matches S, "TC.F" matches F and "TC.O" matches O. For example,
        /// with symbol "TC.F.x", an account of type "SF" is enabled and one of type "S" is
        /// disabled. Symbols with any other prefix disable every account. Nothing changes while
        /// symbolInfo is null.
        /// </summary>
        private void UpdateGroupAccountEnableStatus()
        {
            if (this.symbolInfo != null)
            {
                foreach (AccountData accountData in this.accountDatas)
                {
                    if (this.SubedSymbol.StartsWith("TC.S") && accountData.AccountType.Contains("S"))
                    {
                        accountData.IsEnabled = true;
                        accountData.Enable = true;
                    }
                    else if (this.SubedSymbol.StartsWith("TC.F") && accountData.AccountType.Contains("F"))
                    {
                        accountData.IsEnabled = true;
                        accountData.Enable = true;
                    }
                    else if (this.SubedSymbol.StartsWith("TC.O") && accountData.AccountType.Contains("O"))
                    {
                        accountData.IsEnabled = true;
                        accountData.Enable = true;
                    }
                    else
                    {
                        accountData.IsEnabled = false;
                        accountData.Enable = false;
                    }
                }
            }
        }

        /// <summary>
        /// Has no body. SetQty calls it after every step, so anything added here runs on each
        /// quantity change.
        /// </summary>
        public void UpdateGroupAccountOrderQty()
        {
        }

        /// <summary>
        /// Takes the channel from the open arguments, and overwrites broker and account only with
        /// non-empty values. The Symbol argument is treated as the spread guid, that is, the
        /// section to look up in the spread file. ApplySpread runs only when that section yields a
        /// non-empty SpreadSymbol.
        /// </summary>
        public override void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            base.SetOpenParameter(openWidgetEventPlatformArgs);
            this.channel = openWidgetEventPlatformArgs.Guid;
            string brokerId = openWidgetEventPlatformArgs.BrokerId;
            string accountId = openWidgetEventPlatformArgs.AccountId;
            if (!string.IsNullOrEmpty(brokerId))
            {
                this.m_broker = brokerId;
            }
            if (!string.IsNullOrEmpty(accountId))
            {
                this.m_account = accountId;
            }
            this.SpreadGuid = openWidgetEventPlatformArgs.Symbol;
            if (!string.IsNullOrEmpty(this.SpreadGuid) && File.Exists(this.file))
            {
                string spreadSymbol = Util.ReadString(this.SpreadGuid, "SpreadSymbol", "", this.file, "utf-8", 1024U);
                this.SpreadName = Util.ReadString(this.SpreadGuid, "Name", "", this.file, "utf-8", 1024U);
                if (!string.IsNullOrEmpty(spreadSymbol))
                {
                    this.ApplySpread(spreadSymbol);
                }
            }
        }

        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
        }

        /// <summary>
        /// Runs the classification update on a new background thread rather than on the UI thread.
        /// </summary>
        private void btn_test_Click(object sender, RoutedEventArgs e)
        {
            new Thread(delegate()
            {
                this.OnSymbolClassificationsUpdate();
            }).Start();
        }

        /// <summary>
        /// The horizontal scroll bar shows only while the pointer is over the viewer.
        /// </summary>
        private void ScrollViewer_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as ScrollViewer).HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
        }

        private void ScrollViewer_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as ScrollViewer).HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        /// <summary>
        /// One wheel notch is normally a delta of 120, so rolling up moves the content 120 pixels
        /// to the left and rolling down moves it right.
        /// </summary>
        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            (sender as ScrollViewer).ScrollToHorizontalOffset((sender as ScrollViewer).HorizontalOffset - (double)e.Delta);
        }

        private void grid_buy_sell_button_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void grid_buy_sell_button_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// m_data follows the grid selection. A selected row that is not a QuoteDataViewModel also
        /// leaves it null.
        /// </summary>
        private void myDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.myDataGrid.SelectedItem != null)
            {
                this.m_data = (this.myDataGrid.SelectedItem as SpreadTrade.DataModels.QuoteDataViewModel);
                return;
            }
            this.m_data = null;
        }

        private void grid_report_sell_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void floatingTipReport_MouseLeave(object sender, MouseEventArgs e)
        {
            this.floatingTipReport.IsOpen = false;
        }

        /// <summary>
        /// compressLevel ranges from 0 to 3, and each click raises it by one and re-enables the
        /// decompress button. long.MinValue marks that no trading price is known yet; in that case
        /// only the level changes and the ladder is not rebuilt. Otherwise the ladder is re-centred
        /// on tradingPrice and rebuilt in order: price units, trade price, quantities, bid/ask
        /// levels, colours, then the grid. At level 3 the compress button is disabled.
        /// </summary>
        private void btn_compress_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.compressLevel < 3)
                {
                    this.compressLevel++;
                    this.btn_decompress.IsEnabled = true;
                    if (this.tradingPrice != long.MinValue)
                    {
                        if (!string.IsNullOrEmpty(this.SubedSymbol))
                        {
                            this.nCenterPrice = this.tradingPrice;
                            if (this.tradingPrice != long.MinValue)
                            {
                                this.UpdateListPriceUnit(this.tradingPrice, this.SubedSymbol);
                                this.UpdateListTradePrice();
                                this.UpdateListQty();
                                this.UpdateBidAskList(this.SubedSymbol, this.AskPriceVolume, this.BidPriceVolume);
                                this.UpdateListColor(false);
                                this.UpdateBidAskGrid();
                            }
                        }
                    }
                }
                if (this.compressLevel == 3)
                {
                    this.btn_compress.IsEnabled = false;
                }
            }
            catch (Exception e2)
            {
                commonLogs.Error(this, e2.Message + Environment.NewLine + e2.StackTrace);
            }
        }

        /// <summary>
        /// Mirrors btn_compress_Click in the other direction: it lowers the level by one,
        /// re-enables compress, rebuilds around tradingPrice when known, and disables itself once
        /// the level reaches 0.
        /// </summary>
        private void btn_decompress_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.compressLevel > 0)
                {
                    this.compressLevel--;
                    this.btn_compress.IsEnabled = true;
                    if (this.tradingPrice != long.MinValue)
                    {
                        if (!string.IsNullOrEmpty(this.SubedSymbol))
                        {
                            this.nCenterPrice = this.tradingPrice;
                            if (this.tradingPrice != long.MinValue)
                            {
                                this.UpdateListPriceUnit(this.tradingPrice, this.SubedSymbol);
                                this.UpdateListTradePrice();
                                this.UpdateListQty();
                                this.UpdateBidAskList(this.SubedSymbol, this.AskPriceVolume, this.BidPriceVolume);
                                this.UpdateListColor(false);
                                this.UpdateBidAskGrid();
                            }
                        }
                    }
                }
                if (this.compressLevel == 0)
                {
                    this.btn_decompress.IsEnabled = false;
                }
            }
            catch (Exception e2)
            {
                commonLogs.Error(this, e2.Message + Environment.NewLine + e2.StackTrace);
            }
        }

        /// <summary>
        /// Only buttons tagged "Buy" or "Sell" get a coloured hover style, and other tags keep
        /// their style. On leave, every button is reset to BlackButton.
        /// </summary>
        private void btn_MouseEnter(object sender, MouseEventArgs e)
        {
            Button button = sender as Button;
            if (button.Tag.ToString() == "Buy")
            {
                button.Style = (I4Framework.Func.GetResource("BuyButton", null) as Style);
                return;
            }
            if (button.Tag.ToString() == "Sell")
            {
                button.Style = (I4Framework.Func.GetResource("SellButton", null) as Style);
            }
        }

        private void btn_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Button).Style = (I4Framework.Func.GetResource("BlackButton", null) as Style);
        }

        /// <summary>
        /// Rejects typed input that contains any non-digit, so minus signs and decimal points
        /// cannot be typed.
        /// </summary>
        private void textBox_qty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !SpreadTradeView.IsTextAllowed_PosInt(e.Text);
        }

        /// <summary>
        /// The pattern matches any run of non-digit characters, so empty text also counts as
        /// allowed.
        /// </summary>
        private static bool IsTextAllowed_PosInt(string text)
        {
            Regex regex = new Regex("[^0-9]+");
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Shows the arrows according to four cases. If all content fits, both are hidden. At the
        /// left edge, only the right arrow shows. When offset plus viewport equals the extent
        /// exactly, only the left arrow shows. Anywhere else, both show.
        /// </summary>
        private void UpdatePositionScrollButton()
        {
            try
            {
                if (this.scrollViewer_position.ViewportWidth >= this.scrollViewer_position.ExtentWidth)
                {
                    this.btn_position_left.Visibility = Visibility.Collapsed;
                    this.btn_position_right.Visibility = Visibility.Collapsed;
                }
                else if (this.scrollViewer_position.HorizontalOffset == 0.0)
                {
                    this.btn_position_left.Visibility = Visibility.Collapsed;
                    this.btn_position_right.Visibility = Visibility.Visible;
                }
                else if (this.scrollViewer_position.HorizontalOffset + this.scrollViewer_position.ViewportWidth == this.scrollViewer_position.ExtentWidth)
                {
                    this.btn_position_left.Visibility = Visibility.Visible;
                    this.btn_position_right.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.btn_position_left.Visibility = Visibility.Visible;
                    this.btn_position_right.Visibility = Visibility.Visible;
                }
            }
            catch (Exception e)
            {
                commonLogs.Error(this, e);
            }
        }

        private void scrollViewer_position_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            this.UpdatePositionScrollButton();
        }

        private void scrollViewer_position_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdatePositionScrollButton();
        }

        /// <summary>
        /// Moves by change_offset pixels, and ScrollViewer clamps the result to the scrollable
        /// range.
        /// </summary>
        private void btn_position_left_Click(object sender, RoutedEventArgs e)
        {
            this.scrollViewer_position.ScrollToHorizontalOffset(this.scrollViewer_position.ContentHorizontalOffset - this.change_offset);
        }

        private void btn_position_right_Click(object sender, RoutedEventArgs e)
        {
            this.scrollViewer_position.ScrollToHorizontalOffset(this.scrollViewer_position.ContentHorizontalOffset + this.change_offset);
        }

        /// <summary>
        /// Copies the size of the selected account's net position into the quantity setter, so -7
        /// becomes 7. A zero position leaves the quantity unchanged.
        /// </summary>
        private void border_SumQty_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (this.SelectedAccount.SumQty != 0)
                {
                    this.viewModel.NumberSetterControlViewModel.CurrentNumber = Math.Abs(this.SelectedAccount.SumQty);
                }
            }
            catch (Exception e2)
            {
                commonLogs.Error(this, e2);
            }
        }

        /// <summary>
        /// Splits the symbol on dots, and when a fifth segment is "HOT" or "HOT2", returns the
        /// instrument's HotMonth or HotMonth2 value instead. IsHOT records which one applied (1 or
        /// 2) and is reset to 0 for any other symbol. ConvertToHOT relies on this state, so the two
        /// must run in that order on the same instance.
        /// </summary>
        private string ConvertFromHOT(string strSymbol)
        {
            string result = strSymbol;
            this.IsHOT = 0;
            string[] segments = strSymbol.Split(new char[]
            {
                '.'
            });
            if (segments.Length > 4)
            {
                if (segments[4] == "HOT")
                {
                    this.IsHOT = 1;
                    result = Util.GetInstrumentInfo(strSymbol).HotMonth;
                }
                else if (segments[4] == "HOT2")
                {
                    this.IsHOT = 2;
                    result = Util.GetInstrumentInfo(strSymbol).HotMonth2;
                }
            }
            return result;
        }

        /// <summary>
        /// Reverses ConvertFromHOT when IsHOT is 1 or 2 by putting "HOT" or "HOT2" back in place of
        /// the fifth segment. For example, "A.B.C.D.M1" with IsHOT 1 becomes "A.B.C.D.HOT".
        /// String.Replace swaps every occurrence of "." plus that segment, not just the fifth one.
        /// </summary>
        private string ConvertToHOT(string strSymbol)
        {
            string result = strSymbol;
            if (this.IsHOT > 0)
            {
                string[] segments = result.Split(new char[]
                {
                    '.'
                });
                if (segments.Length > 4)
                {
                    string month = segments[4];
                    if (this.IsHOT == 1)
                    {
                        result = result.Replace("." + month, ".HOT");
                    }
                    else if (this.IsHOT == 2)
                    {
                        result = result.Replace("." + month, ".HOT2");
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// A right click toggles the tick-merge popup, placing it below the clicked border with a
        /// 30-pixel leftward and 3-pixel downward offset. Marking the event handled keeps it from
        /// bubbling further.
        /// </summary>
        private void image_tick_merge_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!this.floatingTipMergeTick.IsOpen)
                {
                    Border border = sender as Border;
                    this.floatingTipMergeTick.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                    this.floatingTipMergeTick.PlacementTarget = border;
                    this.floatingTipMergeTick.HorizontalOffset = -30.0;
                    this.floatingTipMergeTick.VerticalOffset = 3.0;
                    this.floatingTipMergeTick.IsOpen = true;
                }
                else
                {
                    this.floatingTipMergeTick.IsOpen = false;
                }
                e.Handled = true;
            }
            catch (Exception e2)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[]
                {
                    e2.Message + Environment.NewLine + e2.StackTrace
                });
            }
        }

        /// <summary>
        /// Applies the same toggle and placement as the right-button handler, for the left button.
        /// </summary>
        private void image_tick_merge_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!this.floatingTipMergeTick.IsOpen)
                {
                    Border border = sender as Border;
                    this.floatingTipMergeTick.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                    this.floatingTipMergeTick.PlacementTarget = border;
                    this.floatingTipMergeTick.HorizontalOffset = -30.0;
                    this.floatingTipMergeTick.VerticalOffset = 3.0;
                    this.floatingTipMergeTick.IsOpen = true;
                }
                else
                {
                    this.floatingTipMergeTick.IsOpen = false;
                }
                e.Handled = true;
            }
            catch (Exception e2)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[]
                {
                    e2.Message + Environment.NewLine + e2.StackTrace
                });
            }
        }

        /// <summary>
        /// The handler is detached while the index is set so that syncing the combo box does not
        /// count as a user change. nMergeTick counts from 1, so 3 selects index 2, and 0 or less
        /// selects index 0.
        /// </summary>
        private void FloatingTipMergeTick_Opened(object sender, EventArgs e)
        {
            try
            {
                this.cmbTick.SelectionChanged -= this.cmbTick_SelectionChanged;
                if (this.nMergeTick > 0)
                {
                    this.cmbTick.SelectedIndex = this.nMergeTick - 1;
                }
                else
                {
                    this.cmbTick.SelectedIndex = 0;
                }
                this.cmbTick.SelectionChanged += this.cmbTick_SelectionChanged;
            }
            catch (Exception e2)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[]
                {
                    e2.Message + Environment.NewLine + e2.StackTrace
                });
            }
        }

        /// <summary>
        /// Acts as a one-shot delay: it closes the popup, then stops itself.
        /// </summary>
        private void Close_timer_Tick(object sender, EventArgs e)
        {
            this.floatingTipMergeTick.IsOpen = false;
            this.close_timer.Stop();
        }

        /// <summary>
        /// Stopping before starting restarts the full interval, so the popup closes one interval
        /// after the pointer leaves.
        /// </summary>
        private void floatingTipMergeTick_MouseLeave(object sender, MouseEventArgs e)
        {
            this.close_timer.Stop();
            this.close_timer.Start();
        }

        private void floatingTipMergeTick_Closed(object sender, EventArgs e)
        {
        }

        private void image_tick_merge_MouseLeave(object sender, MouseEventArgs e)
        {
            this.close_timer.Stop();
            this.close_timer.Start();
        }

        /// <summary>
        /// Moving within the popup cancels any pending close, so it stays open while in use.
        /// </summary>
        private void floatingTipMergeTick_MouseMove(object sender, MouseEventArgs e)
        {
            this.close_timer.Stop();
        }

        private void floatingTipMergeTick_LostMouseCapture(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Rebuilds the buy and sell market menus with IOC, ROD and FOK at ContextIdle priority.
        /// When the order-type matrix has a "MARKET" entry, only the time-in-force values listed
        /// there stay visible, and the first visible one in each menu is checked. For example, if
        /// "MARKET" lists IOC and FOK, ROD is hidden and IOC is checked. Without that entry, all
        /// three stay visible and none are checked.
        /// </summary>
        private void GetMarketTIF()
        {
            base.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate()
            {
                this.menu_buy_market.Items.Clear();
                MenuItem buyIocItem = new MenuItem();
                buyIocItem.FontSize = 13.0;
                buyIocItem.IsCheckable = true;
                buyIocItem.Header = I4Framework.Func.GetResource("SpreadTrade.IOC.Show", "IOC").ToString();
                buyIocItem.Tag = "IOC";
                buyIocItem.Click += this.Item_tif_Click;
                this.menu_buy_market.Items.Add(buyIocItem);
                MenuItem buyRodItem = new MenuItem();
                buyRodItem.FontSize = 13.0;
                buyRodItem.IsCheckable = true;
                buyRodItem.Header = I4Framework.Func.GetResource("SpreadTrade.ROD.Show", "ROD").ToString();
                buyRodItem.Tag = "ROD";
                buyRodItem.Click += this.Item_tif_Click;
                this.menu_buy_market.Items.Add(buyRodItem);
                MenuItem buyFokItem = new MenuItem();
                buyFokItem.FontSize = 13.0;
                buyFokItem.IsCheckable = true;
                buyFokItem.Header = I4Framework.Func.GetResource("SpreadTrade.FOK.Show", "FOK").ToString();
                buyFokItem.Tag = "FOK";
                buyFokItem.Click += this.Item_tif_Click;
                this.menu_buy_market.Items.Add(buyFokItem);
                this.menu_sell_market.Items.Clear();
                MenuItem sellIocItem = new MenuItem();
                sellIocItem.FontSize = 13.0;
                sellIocItem.IsCheckable = true;
                sellIocItem.Header = I4Framework.Func.GetResource("SpreadTrade.IOC.Show", "IOC").ToString();
                sellIocItem.Tag = "IOC";
                sellIocItem.Click += this.Item_tif_Click;
                this.menu_sell_market.Items.Add(sellIocItem);
                MenuItem sellRodItem = new MenuItem();
                sellRodItem.FontSize = 13.0;
                sellRodItem.IsCheckable = true;
                sellRodItem.Header = I4Framework.Func.GetResource("SpreadTrade.ROD.Show", "ROD").ToString();
                sellRodItem.Tag = "ROD";
                sellRodItem.Click += this.Item_tif_Click;
                this.menu_sell_market.Items.Add(sellRodItem);
                MenuItem sellFokItem = new MenuItem();
                sellFokItem.FontSize = 13.0;
                sellFokItem.IsCheckable = true;
                sellFokItem.Header = I4Framework.Func.GetResource("SpreadTrade.FOK.Show", "FOK").ToString();
                sellFokItem.Tag = "FOK";
                sellFokItem.Click += this.Item_tif_Click;
                this.menu_sell_market.Items.Add(sellFokItem);
                if (this.dict_orderTypeMatrix.ContainsKey("MARKET"))
                {
                    foreach (MenuItem tifItem in this.menu_buy_market.Items)
                    {
                        tifItem.IsChecked = false;
                        if (this.dict_orderTypeMatrix["MARKET"].Contains(tifItem.Tag.ToString()))
                        {
                            tifItem.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            tifItem.Visibility = Visibility.Collapsed;
                        }
                    }
                    foreach (MenuItem tifItem in this.menu_sell_market.Items)
                    {
                        tifItem.IsChecked = false;
                        if (this.dict_orderTypeMatrix["MARKET"].Contains(tifItem.Tag.ToString()))
                        {
                            tifItem.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            tifItem.Visibility = Visibility.Collapsed;
                        }
                    }
                    foreach (MenuItem tifItem in this.menu_buy_market.Items)
                    {
                        if (tifItem.Visibility == Visibility.Visible)
                        {
                            tifItem.IsChecked = true;
                            break;
                        }
                    }
                    foreach (MenuItem tifItem in this.menu_sell_market.Items)
                    {
                        if (tifItem.Visibility == Visibility.Visible)
                        {
                            tifItem.IsChecked = true;
                            break;
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Gives the items radio-button behaviour within their parent ContextMenu. The clicked item
        /// is forced back to checked, so clicking the current choice cannot clear it.
        /// </summary>
        private void Item_tif_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            menuItem.IsChecked = true;
            foreach (MenuItem siblingItem in (menuItem.Parent as ContextMenu).Items)
            {
                if (menuItem != siblingItem)
                {
                    siblingItem.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Saves the column's visibility as "1" or "0" under the key in the item's Tag in the user
        /// settings file, then applies it to the grid.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            string columnKey = menuItem.Tag.ToString();
            string visible = menuItem.IsChecked ? "1" : "0";
            Util.WriteString(this.user_setting_section, columnKey, visible, this.user_setting_file, "utf-8");
            this.SetColumnVisibility(columnKey, visible);
        }

        /// <summary>
        /// The shared starting buffer size, in characters, for all INI reads. ReadSections and
        /// ReadKeys double it on truncation and it never shrinks, so later ReadValue calls also use
        /// the larger size.
        /// </summary>
        private static int capacity = 128;
    }
}

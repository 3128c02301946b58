/*
 * Drives a dialog that pairs two open positions of one account into a combination order, or
 * converts a single position for strategy codes 6 and 7. Choosing an account runs FilterProduct, a
 * product runs FilterStrategy, a strategy runs FilterSymbolA, and a leg A runs FilterSymbolB. Each
 * step clears the lists below it, refills its own list from m_positionData and the allowed
 * products, reading the rules file where needed, and preselects the first entry when there is one.
 * SetQtyMax reads the signed quantities embedded in the leg names to bound the volume.
 * Button_OK_Click turns the selection into a key=value request for OrderService.GeneralQuery, and
 * closing only hides the window so the same instance is reused.
 */
namespace PositionModule.Views
{
    using DataStruct;
    using I4Framework;
    using Puzzle.Predefine.Domains;
    using ViewModels;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using TCoreAPI;
    using Xceed.Wpf.Toolkit;

    public partial class PositionAssembleSettingView : Window
    {
        /// <summary>
        /// Positions passed to the constructor, keeping only rows with a long or short sum above
        /// zero. Every filter below scans this list, so rows added to the source collection after
        /// construction are not picked up.
        /// </summary>
        private List<PositionViewData> m_positionData = new List<PositionViewData>();
        public System.Collections.Generic.List<string> m_listAccount = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Both maps are keyed by the account display name held in m_strSelectAccount. The filters
        /// join the broker ID and account ID as "broker-account" and compare that with each
        /// position's BrokerID and AccountID. A display name missing from either map makes the
        /// indexer throw, and the calling method's catch logs it.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> m_dicShowAccount_BrokerID = new System.Collections.Generic.Dictionary<string, string>();
        public System.Collections.Generic.Dictionary<string, string> m_dicShowAccount_AccountID = new System.Collections.Generic.Dictionary<string, string>();
        /// <summary>
        /// Four-segment product keys that FilterProduct found enabled in the rules file for the
        /// selected account. FilterSymbolA and FilterSymbolB admit a position only when its product
        /// key is in this list.
        /// </summary>
        public System.Collections.Generic.List<string> m_listProduct = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Display names of the strategies the rules file allows for the current product, without
        /// duplicates. FilterStrategy rebuilds it on every product change.
        /// </summary>
        private List<string> m_listStrategy = new List<string>();
        /// <summary>
        /// The list index of each display name is the strategy code used everywhere. It becomes the
        /// combo item's Tag, drives every switch in the filters, and Button_OK_Click sends it plus
        /// one as OPTCOMB_CODE. The fifteen entries cover codes 0 to 14. FilterStrategy may
        /// overwrite entries 0 and 2 with section-specific names without shifting any index.
        /// </summary>
        private List<string> m_listStrategyComboBoxItem = new List<string>() { ((String)Func.GetResource("PositionAssembleSetting.Strategy.0", "认购牛市价差")).ToString(),
            ((String)Func.GetResource("PositionAssembleSetting.Strategy.1", "认沽熊市价差")).ToString(),
            ((String)Func.GetResource("PositionAssembleSetting.Strategy.2", "认沽牛市价差")).ToString(),
            ((String)Func.GetResource("PositionAssembleSetting.Strategy.3", "认购熊市价差")).ToString(),
            ((String)Func.GetResource("PositionAssembleSetting.Strategy.4", "期权跨式")).ToString(),
            ((String)Func.GetResource("PositionAssembleSetting.Strategy.5", "期权宽跨式")).ToString(),
            ((String)Func.GetResource("PositionAssembleSetting.Strategy.6", "普通转备兑")).ToString(),
            ((String)Func.GetResource("PositionAssembleSetting.Strategy.7", "备兑转普通")).ToString(),
            ((String)Func.GetResource("PositionAssembleSetting.Strategy.8", "期货同合约对锁")).ToString(),
            ((String)Func.GetResource("PositionAssembleSetting.Strategy.9", "期货跨期套利")).ToString(),
            ((String)Func.GetResource("PositionAssembleSetting.Strategy.10", "期货跨品种")).ToString(),
            ((String)Func.GetResource("PositionAssembleSetting.Strategy.11", "卖出期货期权")).ToString(),
            ((String)Func.GetResource("PositionAssembleSetting.Strategy.12", "买入期货期权")).ToString(),
            ((String)Func.GetResource("PositionAssembleSetting.Strategy.13", "期权对锁")).ToString(),
            ((String)Func.GetResource("PositionAssembleSetting.Strategy.14", "日历价差组合")).ToString()
        };

        /// <summary>
        /// Wires the window events, applies the dark style when requested and keeps the non-empty
        /// positions. It then links itself to the view model taken from DataContext, and
        /// SetServiceEvents runs only after ViewModel.parent points back at this window. Any
        /// exception is logged and leaves the window partly set up.
        /// </summary>
        public PositionAssembleSettingView(PositionView parent, System.Collections.ObjectModel.ObservableCollection<PositionViewData> positionData)
        {
            try
            {
                InitializeComponent();
                this.parent = parent;
                this.Icon = Application.Current.MainWindow.Icon;
                this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(PositionAssembleSetting_IsVisibleChanged);
                // Handling Closing means every Close call, including the ones in
                // Button_Close_Click and Button_OK_Click, ends in the hide logic below.
                this.Closing += new System.ComponentModel.CancelEventHandler(PositionAssembleSetting_Closing);

                // The common property comes back as an object and is cast to string. Only the
                // exact value "Dark" switches to the BlackWindow style; any other value keeps the
                // default style.
                String Theme = ((String)Func.GetAppCommonProperty("AppExtendedResources", "")).ToString();
                if (Theme == "Dark")
                {
                    this.Style = Func.GetResource("BlackWindow") as Style;
                }

              
                foreach (PositionViewData item in positionData)
                {
                    // A row is kept when either sum is positive. For example, SumLongQty 0 with
                    // SumShortQty 3 is kept, while 0 with 0 is dropped.
                    if (item.SumLongQty > 0 || item.SumShortQty > 0)
                    {
                        m_positionData.Add(item);
                    }
                }
                // The view model must already be the DataContext when InitializeComponent returns.
                // If the cast yields null, the next line throws and the catch logs it.
                ViewModel = this.DataContext as PositionAssembleSettingViewModel;
                ViewModel.parent = this;
                ViewModel.SetServiceEvents();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Set once in the constructor. Every handler reads and writes the combo lists, selections
        /// and bound label properties through it.
        /// </summary>
        public PositionAssembleSettingViewModel ViewModel;

        /// <summary>
        /// Owning position view given to the constructor; the shown code only stores it.
        /// </summary>
        public PositionView parent;

        /// <summary>
        /// Hooks the custom window template. PART_Close closes the window, which only hides it, and
        /// a left press on PART_TITLEBAR drags it. Either part may be absent from the template, and
        /// that hook is then skipped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                Button close = this.GetTemplateChild("PART_Close") as Button;
                if (close != null)
                {
                    close.Click += Button_Close_Click;
                }
                Border titlebar = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (titlebar != null)
                {
                    titlebar.MouseLeftButtonDown += Border_Move_MouseLeftButtonDown;

                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        private void Border_Move_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove requires the left mouse button to be down. That holds inside this
                // MouseLeftButtonDown handler, and any exception DragMove raises is logged.
                this.DragMove();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Cancels the close and hides instead, so the window object, its view model and the
        /// service events stay alive and the dialog can be shown again.
        /// </summary>
        private void PositionAssembleSetting_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                this.Hide();
                // Without Cancel the window would be destroyed after Hide, and a closed WPF window
                // cannot be shown again.
                e.Cancel = true;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void PositionAssembleSetting_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("ColumnSetting_IsVisibleChanged:{0}", ex), true);
            }
        }

        /// <summary>
        /// Display name of the selected account and the key into both account maps. The account
        /// handler sets it before any filter reads it.
        /// </summary>
        public string m_strSelectAccount;

        /// <summary>
        /// Starts the cascade: it records the account name, then rebuilds the products, which also
        /// empties the strategy and leg lists. Nothing happens while no account item is selected.
        /// </summary>
        private void ComboBox_account_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (ViewModel.AccountComboBoxItem != null)
                {
                    m_strSelectAccount = ViewModel.AccountComboBoxItem.ComboBoxName;
                    // Holds the m_positionData lock while FilterProduct reads the list. It only
                    // serializes against other code that locks the same list object.
                    lock (m_positionData)
                    {
                        FilterProduct();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// A product change refills the strategy list for the product key in the selected item's
        /// Tag. With no product item, the strategy list is just emptied.
        /// </summary>
        private void ComboBox_product_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (ViewModel.ProductComboBoxItem == null)
                {
                    // Dispatcher.Invoke runs the clear on the UI thread and waits for it, so the
                    // bound collection is only changed from that thread and is already empty on
                    // return.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ViewModel.listStrategyComboBox.Clear();
                    }));
                    return;
                }
                if (ViewModel.ProductComboBoxIndex >= 0)
                {
                    // The Tag holds the product's first four symbol segments, the same key
                    // FilterProduct stored in m_listProduct.
                    string product = ViewModel.listProductComboBox[ViewModel.ProductComboBoxIndex].Tag;
                    FilterStrategy(product);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Reads the selected strategy code from its Tag, using -1 when none is selected, adjusts
        /// the layout, then refills leg A.
        /// </summary>
        private void ComboBox_strategy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {

                int index = ViewModel.StrategyComboBoxItem == null ? -1 : int.Parse(ViewModel.StrategyComboBoxItem.Tag);
                // Codes 6 and 7 use a single leg, so grid rows 5 and 6 are collapsed to zero
                // height. Every other code restores a fixed 10-unit row 5 and an auto-sized row 6.
                // The rows are addressed by index, so reordering the XAML grid rows changes what
                // gets hidden.
                if (index == 6 || index == 7)
                {
                    grid.RowDefinitions[5].Height = new GridLength(0);
                    grid.RowDefinitions[6].Height = new GridLength(0);
                }
                else
                {
                    grid.RowDefinitions[5].Height = new GridLength(10);
                    grid.RowDefinitions[6].Height = new GridLength(1, GridUnitType.Auto);
                }

                FilterSymbolA();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Resets every leg A label, disables the quantity control and OK, and empties leg B. If
        /// leg A has a position, it fills leg A's unit, call/put, long/short and strike labels,
        /// then sets the quantity range and refills leg B.
        /// </summary>
        private void ComboBox_symbolA_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ViewModel.SymbolInfoAText = "";
                ViewModel.PointValueAText = "";
                ViewModel.CallPutAText = "";
                ViewModel.LongShortAText = "";
                ViewModel.StrikePriceAText = "";
                ViewModel.IntegerUpDownEnabled = false;
                ViewModel.IntegerUpDownMinimum = 0;
                ViewModel.IntegerUpDownMaximum = 0;
                ViewModel.IntegerUpDownValue = 0;
                ViewModel.OKButtonEnabled = false;

                // Leg B depends on leg A, so its list is emptied before any early return. This
                // keeps a leg B from an earlier leg A out of the new pairing.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ViewModel.listSymbolBComboBox.Clear();
                }));

                // Despite the local names comboB and dataB, these hold the leg A selection. A null
                // item, or an item without PositionTag, leaves all leg A labels blank.
                ComboBoxDataViewModel comboB = ViewModel.SymbolAComboBoxItem== null? null:ViewModel.SymbolAComboBoxItem;
                if (comboB == null)
                {
                    return;
                }
                PositionViewData dataB = comboB.PositionTag;
                if (dataB == null)
                {
                    return;
                }
                // The unit text is the PointValue string from the instrument lookup on the
                // position's symbol, shown unchanged.
                string pointValue = TCoreAPI.Util.GetInstrumentInfo(dataB.Symbol).PointValue;
                ViewModel.SymbolInfoAText = ((String)Func.GetResource("PositionAssembleSettingWindow.Symbol.title", "单位:")).ToString();
                ViewModel.PointValueAText = pointValue;
                //Call or Put
                if (dataB.CallPut.Equals("C"))
                {
                    // "C" and "P" get the up and down colours. Any other value, such as the empty
                    // CallPut the filters require for futures, gets a blank label of two
                    // full-width spaces and keeps the previous colour.
                    ViewModel.CallPutAText = ((String)Func.GetResource("PositionAssembleSettingWindow.Symbol.Call", "认购")).ToString();
                    ViewModel.CallPutAForeground = PositionModule.Foreground_Up;
                }
                else if (dataB.CallPut.Equals("P"))
                {
                    ViewModel.CallPutAText = ((String)Func.GetResource("PositionAssembleSettingWindow.Symbol.Put", "认沽")).ToString();
                    ViewModel.CallPutAForeground = PositionModule.Foreground_Down;
                }
                else
                {
                    ViewModel.CallPutAText = "　　";
                }
                //Long or Short
                if (comboB.ComboBoxName.StartsWith("+"))
                {
                    // Direction is read back from the sign FilterSymbolA put at the front of the
                    // item name. "+" means long; anything else means short, including the "-" used
                    // for covered quantities.
                    ViewModel.LongShortAText = ((String)Func.GetResource("PositionAssembleSettingWindow.Symbol.Long", "多仓")).ToString();
                    ViewModel.LongShortAForeground = PositionModule.Foreground_Up;
                }
                else
                {
                    ViewModel.LongShortAText = ((String)Func.GetResource("PositionAssembleSettingWindow.Symbol.Short", "空仓")).ToString();
                    ViewModel.LongShortAForeground = PositionModule.Foreground_Down;
                }
                //StrikePrice
                switch (ViewModel.StrategyComboBoxItem == null ? -1 : int.Parse(ViewModel.StrategyComboBoxItem.Tag))
                {
                    // The strike label mirrors the relation FilterSymbolB enforces on leg B. A
                    // missing strategy gives -1, which reaches default and leaves the label empty
                    // from the reset above.
                    case 0:
                        // For code 0 on a symbol with either of the two exchange markers tested
                        // here, leg A may be a call or a put. A call is labelled the low strike
                        // and a put the high one; on other symbols leg A is always the low strike.
                        if (dataB.Symbol.Contains(".DCE") || dataB.Symbol.Contains(".GFEX"))
                        {
                            if (dataB.CallPut.Equals("C"))
                            {
                                ViewModel.StrikePriceAText = ((String)Func.GetResource("PositionAssembleSettingWindow.Symbol.Low", "低行权价")).ToString();
                            }
                            else if (dataB.CallPut.Equals("P"))
                            {
                                ViewModel.StrikePriceAText = ((String)Func.GetResource("PositionAssembleSettingWindow.Symbol.High", "高行权价")).ToString();
                            }
                        }
                        else
                        {
                            ViewModel.StrikePriceAText = ((String)Func.GetResource("PositionAssembleSettingWindow.Symbol.Low", "低行权价")).ToString();
                        }
                        break;
                    case 1:
                        // Codes 1 and 3 always show leg A as the higher strike, because
                        // FilterSymbolB requires a strictly lower strike (relation L) on leg B for
                        // both.
                        ViewModel.StrikePriceAText = ((String)Func.GetResource("PositionAssembleSettingWindow.Symbol.High", "高行权价")).ToString();
                        break;
                    case 2:
                        // Code 2 uses the same labelling as code 0. FilterSymbolB also applies the
                        // same strike relations to both codes, and only the side it lists for leg
                        // B differs.
                        if (dataB.Symbol.Contains(".DCE") || dataB.Symbol.Contains(".GFEX"))
                        {
                            if (dataB.CallPut.Equals("C"))
                            {
                                ViewModel.StrikePriceAText = ((String)Func.GetResource("PositionAssembleSettingWindow.Symbol.Low", "低行权价")).ToString();
                            }
                            else if (dataB.CallPut.Equals("P"))
                            {
                                ViewModel.StrikePriceAText = ((String)Func.GetResource("PositionAssembleSettingWindow.Symbol.High", "高行权价")).ToString();
                            }
                        }
                        else
                        {
                            ViewModel.StrikePriceAText = ((String)Func.GetResource("PositionAssembleSettingWindow.Symbol.Low", "低行权价")).ToString();
                        }
                        break;
                    case 3:
                        ViewModel.StrikePriceAText = ((String)Func.GetResource("PositionAssembleSettingWindow.Symbol.High", "高行权价")).ToString();
                        break;
                    case 4:
                        // Code 4 pairs equal strikes (relation E in FilterSymbolB), so neither leg
                        // gets a low or high label.
                        ViewModel.StrikePriceAText = "　　　　";
                        break;
                    case 5:
                        // Code 5 tests the markers with a trailing dot. With a marker, leg A is
                        // labelled low; otherwise it is labelled high. The leg B handler uses the
                        // same test with the opposite labels.
                        if (dataB.Symbol.Contains(".DCE.") || dataB.Symbol.Contains(".GFEX."))
                        {
                            ViewModel.StrikePriceAText = ((String)Func.GetResource("PositionAssembleSettingWindow.Symbol.Low", "低行权价")).ToString();
                        }
                        else
                        {
                            ViewModel.StrikePriceAText = ((String)Func.GetResource("PositionAssembleSettingWindow.Symbol.High", "高行权价")).ToString();
                        }
                        break;
                    // Codes 6 to 14 have no low/high ordering between the legs, so the label is
                    // blanked with full-width spaces.
                    case 6:
                        ViewModel.StrikePriceAText = "　　　　";
                        break;
                    case 7:
                        ViewModel.StrikePriceAText = "　　　　";
                        break;
                    case 8:
                        ViewModel.StrikePriceAText = "　　　　";
                        break;
                    case 9:
                        ViewModel.StrikePriceAText = "　　　　";
                        break;
                    case 10:
                        ViewModel.StrikePriceAText = "　　　　";
                        break;
                    case 11:
                        ViewModel.StrikePriceAText = ("　　　　");
                        break;
                    case 12:
                        ViewModel.StrikePriceAText = "　　　　";
                        break;
                    case 13:
                        ViewModel.StrikePriceAText = "　　　　";
                        break;
                    case 14:
                        ViewModel.StrikePriceAText = "　　　　";
                        break;
                    default:
                        break;
                }

                // Runs before FilterSymbolB refills leg B. For single-leg codes 6 and 7, this call
                // is what enables the quantity. For paired codes, the leg B handler runs SetQtyMax
                // again once a B item is chosen.
                SetQtyMax();
                FilterSymbolB();

            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Mirrors the leg A handler for leg B. It resets the B labels and the quantity controls,
        /// requires both legs to carry positions, fills B's labels from leg B's position, and ends
        /// with SetQtyMax, which now sees both legs.
        /// </summary>
        private void comboBox_symbolB_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ViewModel.SymbolInfoBText = "";
                ViewModel.PointValueBText = "";
                ViewModel.CallPutBText = "";
                ViewModel.LongShortBText = "";
                ViewModel.StrikePriceBText = "";
                ViewModel.IntegerUpDownEnabled = false;
                ViewModel.IntegerUpDownMinimum = 0;
                ViewModel.IntegerUpDownMaximum = 0;
                ViewModel.IntegerUpDownValue = 0;
                ViewModel.OKButtonEnabled = false;

                ComboBoxDataViewModel comboA = ViewModel.SymbolAComboBoxItem == null ? null : ViewModel.SymbolAComboBoxItem;
                ComboBoxDataViewModel comboB = ViewModel.SymbolBComboBoxItem == null ? null : ViewModel.SymbolBComboBoxItem;
                // Both selections are required, although only leg B's data is shown; leg A's data
                // is read here just for this check.
                if (comboA == null || comboB == null)
                {
                    return;
                }
                PositionViewData dataA = comboA.PositionTag;
                PositionViewData dataB0 = comboB.PositionTag;
                if (dataA == null || dataB0 == null)
                {
                    return;
                }
                string pointValue = TCoreAPI.Util.GetInstrumentInfo(dataB0.Symbol).PointValue;
                ViewModel.SymbolInfoBText = ((String)Func.GetResource("PositionAssembleSettingWindow.Symbol.title", "单位:")).ToString();
                ViewModel.PointValueBText = pointValue;
                //Call or Put
                if (dataB0.CallPut.Equals("C"))
                {
                    ViewModel.CallPutBText = ((String)Func.GetResource("PositionAssembleSettingWindow.Symbol.Call", "认购")).ToString();
                    ViewModel.CallPutBForeground = PositionModule.Foreground_Up;
                }
                else if (dataB0.CallPut.Equals("P"))
                {
                    ViewModel.CallPutBText = ((String)Func.GetResource("PositionAssembleSettingWindow.Symbol.Put", "认沽")).ToString();
                    ViewModel.CallPutBForeground = PositionModule.Foreground_Down;
                }
                else
                {
                    ViewModel.CallPutBText = "　　";
                }
                //Long or Short
                if (comboB.ComboBoxName.StartsWith("+"))
                {
                    // Leg B's direction comes from the "+" or "-" that FilterSymbolB writes at the
                    // start of the item name.
                    ViewModel.LongShortBText = ((String)Func.GetResource("PositionAssembleSettingWindow.Symbol.Long", "多仓")).ToString();
                    ViewModel.LongShortBForeground = PositionModule.Foreground_Up;
                }
                else
                {
                    ViewModel.LongShortBText = ((String)Func.GetResource("PositionAssembleSettingWindow.Symbol.Short", "空仓")).ToString();
                    ViewModel.LongShortBForeground = PositionModule.Foreground_Down;
                }
                //StrikePrice
                switch (ViewModel.StrategyComboBoxItem == null ? -1 : int.Parse(ViewModel.StrategyComboBoxItem.Tag))
                {
                    // For each code, leg B's strike label is the opposite of leg A's. For example,
                    // code 1 shows leg A high and leg B low. Codes 6 and 7 have no second leg, so
                    // every B label is cleared again. Codes 12 to 14 fall to default and keep the
                    // empty label from the reset.
                    case 0:
                        if (dataB0.Symbol.Contains(".DCE") || dataB0.Symbol.Contains(".GFEX"))
                        {
                            if (dataB0.CallPut.Equals("C"))
                            {
                                ViewModel.StrikePriceBText = ((String)Func.GetResource("PositionAssembleSettingWindow.Symbol.High", "高行权价")).ToString();
                            }
                            else if (dataB0.CallPut.Equals("P"))
                            {
                                ViewModel.StrikePriceBText = ((String)Func.GetResource("PositionAssembleSettingWindow.Symbol.Low", "低行权价")).ToString();
                            }
                        }
                        else
                        {
                            ViewModel.StrikePriceBText = ((String)Func.GetResource("PositionAssembleSettingWindow.Symbol.High", "高行权价")).ToString();
                        }
                        break;
                    case 1:
                        ViewModel.StrikePriceBText = ((String)Func.GetResource("PositionAssembleSettingWindow.Symbol.Low", "低行权价")).ToString();
                        break;
                    case 2:
                        if (dataB0.Symbol.Contains(".DCE") || dataB0.Symbol.Contains(".GFEX"))
                        {
                            if (dataB0.CallPut.Equals("C"))
                            {
                                ViewModel.StrikePriceBText = ((String)Func.GetResource("PositionAssembleSettingWindow.Symbol.High", "高行权价")).ToString();
                            }
                            else if (dataB0.CallPut.Equals("P"))
                            {
                                ViewModel.StrikePriceBText = ((String)Func.GetResource("PositionAssembleSettingWindow.Symbol.Low", "低行权价")).ToString();
                            }
                        }
                        else
                        {
                            ViewModel.StrikePriceBText = ((String)Func.GetResource("PositionAssembleSettingWindow.Symbol.High", "高行权价")).ToString();
                        }
                        break;
                    case 3:
                        ViewModel.StrikePriceBText = ((String)Func.GetResource("PositionAssembleSettingWindow.Symbol.Low", "低行权价")).ToString();
                        break;
                    case 4:
                        ViewModel.StrikePriceBText = "　　　　";
                        break;
                    case 5:
                        if (dataB0.Symbol.Contains(".DCE.") || dataB0.Symbol.Contains(".GFEX."))
                        {
                            ViewModel.StrikePriceBText = ((String)Func.GetResource("PositionAssembleSettingWindow.Symbol.High", "高行权价")).ToString();
                        }
                        else
                        {
                            ViewModel.StrikePriceBText = ((String)Func.GetResource("PositionAssembleSettingWindow.Symbol.Low", "低行权价")).ToString();
                        }
                        break;
                    case 6:
                        ViewModel.SymbolInfoBText = "";
                        ViewModel.PointValueBText = "";
                        ViewModel.CallPutBText = "";
                        ViewModel.LongShortBText = "";
                        ViewModel.StrikePriceBText = "";
                        break;
                    case 7:
                        ViewModel.SymbolInfoBText = "";
                        ViewModel.PointValueBText = "";
                        ViewModel.CallPutBText = "";
                        ViewModel.LongShortBText = "";
                        ViewModel.StrikePriceBText = "";
                        break;
                    case 8:
                        ViewModel.StrikePriceBText = "　　　　";
                        break;
                    case 9:
                        ViewModel.StrikePriceBText = "　　　　";
                        break;
                    case 10:
                        ViewModel.StrikePriceBText = "　　　　";
                        break;
                    case 11:
                        ViewModel.StrikePriceBText = ("　　　　");
                        break;
                    default:
                        break;
                }

                SetQtyMax();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Rebuilds the product list for the selected account from the rules file. A position
        /// qualifies when its third dot segment names a file section. Its product key, the first
        /// four segments, is added once if any key in any section either equals the first three
        /// segments or starts with the key2 form plus "^". Example: symbol X.Y.Z.W gives key0
        /// "X.Y.Z", key "X.Y.Z.W" and key2 "X.Y2.Z.W"; a rule key "X.Y.Z" or "X.Y2.Z.W^V" adds
        /// product "X.Y.Z.W".
        /// </summary>
        private void FilterProduct()
        {
            try
            {
                // Clearing all four lists first means a new account never shows products,
                // strategies or legs left over from the previous one.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ViewModel.listProductComboBox.Clear();
                    ViewModel.listStrategyComboBox.Clear();
                    ViewModel.listSymbolAComboBox.Clear();
                    ViewModel.listSymbolBComboBox.Clear();
                }));

                //清空
                m_listProduct.Clear();
                // The product hint is made visible here and collapsed at the end only when at
                // least one product was found.
                ViewModel.ProductTextVisibility = Visibility.Visible;
                //筛选
                string brokerID = m_dicShowAccount_BrokerID[m_strSelectAccount];
                string accountID = m_dicShowAccount_AccountID[m_strSelectAccount];
                // Builds the "broker-account" form of the selected account so it can be compared
                // with each position's IDs.
                string strAccMask = brokerID + "-" + accountID;
                // The rules file is looked up under AppRootPath first and AppManagerPath second.
                // FilterStrategy and both symbol filters repeat the same lookup. With neither file
                // present, no product is added and the hint stays visible.
                string fileSetting0 = Prop.AppRootPath + @"CombPositionStrategySetting.ini";
                if (!File.Exists(fileSetting0))
                {
                    fileSetting0 = Prop.AppManagerPath + @"CombPositionStrategySetting.ini";
                }
                if (File.Exists(fileSetting0))
                {
                    var sections = TCoreAPI.Util.ReadSections(fileSetting0);
                    // Several positions of the same product can match this account. The
                    // m_listProduct checks below keep them from producing duplicate products.
                    var positionAccounts = m_positionData.FindAll(data => strAccMask.Equals(data.BrokerID + "-" + data.AccountID));
                    foreach (PositionViewData data in positionAccounts)
                    {
                        // Each qualifying symbol must split into at least four dot segments. A
                        // shorter one throws IndexOutOfRangeException, and the catch ends the
                        // rebuild with whatever was added so far.
                        string[] strs = data.Symbol.Split('.');
                        string key0 = "";
                        string key = "";
                        string key2 = "";
                        if (sections.Contains(strs[2]))
                        {
                            key0 = strs[0] + '.' + strs[1] + '.' + strs[2];
                            key = strs[0] + '.' + strs[1] + '.' + strs[2] + '.' + strs[3];
                            key2 = strs[0] + '.' + strs[1] + '2' + '.' + strs[2] + '.' + strs[3];
                            // The display name next to the fourth segment is the symbol service's
                            // classification group name, falling back to key0 when that name is
                            // empty.
                            SymbolInfoBase symInfo2 = PositionModule.SymbolInfoService.GetSymbolInfo(data.Symbol);
                            WriteLog("SymbolLookup symbol=" + data.Symbol + " reslut=" + string.Join("&",symInfo2), false);
                            // ClassTypeInfo is cast directly. Any other runtime type throws
                            // InvalidCastException, and the rebuild stops in the catch.
                            ClassificationsGroupInfo dtype = (ClassificationsGroupInfo)symInfo2.ClassTypeInfo;
                            string productName = string.IsNullOrEmpty(dtype.Name) ? key0 : dtype.Name;
                            //更新ComboBoxName
                            foreach (var temp in ViewModel.listProductComboBox)
                            {
                                // Refreshes the display text of a product item already listed
                                // under this key, so a later position of the same product updates
                                // the name without adding a second item.
                                if (temp.Tag.ToString().Equals(key))
                                {
                                    temp.ComboBoxName = strs[3] + " " + productName;
                                }
                            }
                            // Scans every key of every section, not just the position's own
                            // section, so a rule anywhere in the file can enable the product.
                            // productAdded is true only for the key that first adds the product,
                            // which gives one combo item per product key.
                            foreach (var temp in sections)
                            {
                                var keys = TCoreAPI.Util.ReadKeys(temp, fileSetting0);
                                foreach (var temp2 in keys)
                                {
                                    bool productAdded = false;
                                    if (temp2.StartsWith(key2 + "^"))
                                    {
                                        if (!m_listProduct.Contains(key))
                                        {
                                            m_listProduct.Add(key);
                                            productAdded = true;
                                        }
                                    }
                                    else if (temp2.Equals(key0))
                                    {
                                        if (!m_listProduct.Contains(key))
                                        {
                                            m_listProduct.Add(key);
                                            productAdded = true;
                                        }
                                    }
                                    if (productAdded)
                                    {
                                        var ChildList = new ComboBoxDataViewModel() { ComboBoxName = strs[3] + " " + productName, Tag = key };
                                        // The new item is added on the UI thread, and Invoke
                                        // waits, so the list order matches the order products were
                                        // found.
                                        Application.Current.Dispatcher.Invoke(new Action(() =>
                                        {
                                            ViewModel.listProductComboBox.Add(ChildList);
                                        }));
                                    }
                                }
                            }
                        }
                    }
                }

                // Preselects the first product and hides the hint, since at least one product is
                // now shown.
                if (ViewModel.listProductComboBox.Count > 0)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ViewModel.ProductComboBoxIndex = 0;
                    }));

                    ViewModel.ProductTextVisibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Builds the strategy list for a four-segment product key. Codes come from comma-separated
        /// values in the section named by the third segment. They are read from the key equal to
        /// the first three segments and from every key starting with the key2 form plus "^".
        /// Example: for product X.Y.Z.W, section Z with "X.Y.Z" = "0,4" and "X.Y2.Z.W^V" = "4,9"
        /// yields codes 0, 4 and 9 once each.
        /// </summary>
        private void FilterStrategy(string product)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ViewModel.listStrategyComboBox.Clear();
                }));

                m_listStrategy.Clear();
                // A null or empty product returns with both strategy lists empty.
                if(string.IsNullOrEmpty(product))
                {
                    return;
                }
                // The product key must have at least four segments, or the next two lines throw
                // and the catch logs it.
                string[] strs = product.Split('.');
                string key = strs[0] + '.' + strs[1] + '.' + strs[2];
                string key2 = strs[0] + '.' + strs[1] + '2' + '.' + strs[2] + '.' + strs[3];
                //转换为认购和认沽牛市价差/熊市价差（郑商所的叫法）
                String strStrategy0 = ((String)Func.GetResource("PositionAssembleSetting.Strategy.0." + strs[2], "认购牛市价差")).ToString();
                // Entries 0 and 2 are first looked up under a key suffixed with the section
                // segment, falling back to the generic key when that result is empty. A section
                // can therefore rename these two strategies while their codes stay 0 and 2.
                if (string.IsNullOrEmpty(strStrategy0))
                {
                    strStrategy0 = ((String)Func.GetResource("PositionAssembleSetting.Strategy.0", "认购牛市价差")).ToString();
                }
                m_listStrategyComboBoxItem[0] = strStrategy0;

                String strStrategy2 = ((String)Func.GetResource("PositionAssembleSetting.Strategy.2." + strs[2], "认沽牛市价差")).ToString();
                if (string.IsNullOrEmpty(strStrategy2))
                {
                    strStrategy2 = ((String)Func.GetResource("PositionAssembleSetting.Strategy.2", "认沽牛市价差")).ToString();
                }
                m_listStrategyComboBoxItem[2] = strStrategy2;

                string fileSetting0 = Prop.AppRootPath + @"CombPositionStrategySetting.ini";
                if (!File.Exists(fileSetting0))
                {
                    fileSetting0 = Prop.AppManagerPath + @"CombPositionStrategySetting.ini";
                }
                if (File.Exists(fileSetting0))
                {
                    string section = strs[2];
                    var keys = TCoreAPI.Util.ReadKeys(section, fileSetting0);
                    foreach (var temp in keys)
                    {
                        if (temp.Equals(key))
                        {
                            // Values are split on commas and matched as whole elements. "1,10"
                            // enables codes 1 and 10 but not 0, and an element with a space such
                            // as " 4" matches nothing. Within one key, codes are added in
                            // ascending order.
                            string[] values = TCoreAPI.Util.ReadString(section, temp, "", fileSetting0, "utf-8", 1024).Split(',');
                            for (int i = 0; i < m_listStrategyComboBoxItem.Count; i++)
                            {
                                if (values.Contains(i.ToString()))
                                {
                                    if (!m_listStrategy.Contains(m_listStrategyComboBoxItem[i]))
                                    {
                                        m_listStrategy.Add(m_listStrategyComboBoxItem[i]);
                                    }
                                }
                            }
                        }
                        // Both tests run for every key, so either kind of rule key can enable
                        // codes. Codes already listed are skipped.
                        if (temp.StartsWith(key2 + "^"))
                        {
                            string[] values = TCoreAPI.Util.ReadString(section, temp, "", fileSetting0, "utf-8", 1024).Split(',');
                            for (int i = 0; i < m_listStrategyComboBoxItem.Count; i++)
                            {
                                if (values.Contains(i.ToString()))
                                {
                                    if (!m_listStrategy.Contains(m_listStrategyComboBoxItem[i]))
                                    {
                                        m_listStrategy.Add(m_listStrategyComboBoxItem[i]);
                                    }
                                }
                            }
                        }
                    }
                }

                //0表示不启用备兑
                string result = Func.GetAppGlobalPermanentData("EnableCoverage", "1", isEncryptRequired: false);
                // EnableCoverage defaults to "1", and only "0" hides codes 6 and 7. It does so
                // both in the static strategy combo items matched by the two k01 resources and in
                // the list built below.
                if (result == "0")
                {
                    // Each entry in comboBox_strategy.Items is cast to ComboBoxItem. Matching
                    // items are collapsed and disabled, not removed.
                    foreach (ComboBoxItem it in comboBox_strategy.Items)
                    {
                        if (it.Content.ToString() == ((String)Func.GetResource("PositionAssembleSettingWindow.k01.7", "")).ToString()
                            || it.Content.ToString() == ((String)Func.GetResource("PositionAssembleSettingWindow.k01.8", "")).ToString())
                        {
                            it.Visibility = Visibility.Collapsed;
                            it.IsEnabled = false;
                        }
                    }
                }


                foreach (var temp in m_listStrategy)
                {
                    //0表示不启用备兑
                    if (result == "0")
                    {

                        // This comparison uses display names, so it relies on m_listStrategy
                        // holding the same resource strings for codes 6 and 7 as the generic
                        // resources.
                        if (temp.Equals(((String)Func.GetResource("PositionAssembleSetting.Strategy.6", "普通转备兑")).ToString())
                            || temp.Equals(((String)Func.GetResource("PositionAssembleSetting.Strategy.7", "备兑转普通")).ToString())
                            )
                        {
                            //不添加
                            continue;
                        }

                    }
                    // The Tag stores the code as text, found through IndexOf on the display name.
                    // The later int.Parse calls recover the strategy code from it.
                    var ChildList = new ComboBoxDataViewModel() { ComboBoxName = temp, Tag = m_listStrategyComboBoxItem.IndexOf(temp).ToString() };
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ViewModel.listStrategyComboBox.Add(ChildList);
                    }));
                }
                // Preselects the first strategy, or sets -1 when the product allows none.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ViewModel.StrategyComboBoxIndex = ViewModel.listStrategyComboBox.Count > 0 ? 0 : -1;
                }));
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Lists candidate leg A positions for the selected strategy. Each code maps to a required
        /// option type (C, P, CP for either, or empty for futures) and a side. L lists long
        /// available, S lists short available minus covered, C lists covered, and LS lists each
        /// side as its own entry. Item names carry the signed quantity then the product, for
        /// example "+5 " plus the product for 5 long lots; SetQtyMax and the leg handlers parse
        /// that sign and number back.
        /// </summary>
        private void FilterSymbolA()
        {
            try
            {
                if (ViewModel.StrategyComboBoxItem == null)
                {
                    return;
                }

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ViewModel.listSymbolAComboBox.Clear();
                }));

                // m_strSelectAccount must already be set by the account handler. Without it, the
                // dictionary lookup throws and leg A stays empty.
                string brokerID = m_dicShowAccount_BrokerID[m_strSelectAccount];
                string accountID = m_dicShowAccount_AccountID[m_strSelectAccount];
                string strAccMask = brokerID + "-" + accountID;
                // The Tag is the code text written by FilterStrategy.
                int strategyType = int.Parse(ViewModel.StrategyComboBoxItem.Tag.ToString());
                string symbol = null;
                // symbol is the selected product's four-segment key. It serves as a prefix filter
                // on position symbols and as the m_listProduct key.
                if (ViewModel.ProductComboBoxIndex >= 0)
                {
                    symbol = ViewModel.listProductComboBox[ViewModel.ProductComboBoxIndex].Tag;
                }
                // The product's SetPRIADJ is compared with each position's value below. A position
                // passes when both are empty or the two are equal.
                string setting = TCoreAPI.Util.GetInstrumentInfo(symbol).SetPRIADJ;

                if (!string.IsNullOrEmpty(strAccMask) && strategyType >= 0)
                {
                    string strCallPut = null;
                    string strLongShort = null;
                    // For codes 0, 2 and 5, the two exchange markers in the product key change the
                    // leg A rule. Code 0 takes long calls or puts instead of long calls only. Code
                    // 2 takes short calls or puts instead of long puts. Code 5 takes short puts
                    // instead of short calls.
                    switch (strategyType)
                    {
                        case 0:
                            if (symbol.Contains(".DCE") || symbol.Contains(".GFEX"))
                            {
                                strCallPut = "CP";
                            }
                            else
                            {
                                strCallPut = "C";
                            }
                            strLongShort = "L";
                            break;
                        case 1:
                            strCallPut = "P";
                            strLongShort = "L";
                            break;
                        case 2:
                            if (symbol.Contains(".DCE") || symbol.Contains(".GFEX"))
                            {
                                strCallPut = "CP";
                                strLongShort = "S";
                            }
                            else
                            {
                                strCallPut = "P";
                                strLongShort = "L";
                            }
                            break;
                        case 3:
                            strCallPut = "C";
                            strLongShort = "L";
                            break;
                        case 4:
                            strCallPut = "C";
                            strLongShort = "S";
                            break;
                        case 5:
                            if (symbol.Contains(".DCE") || symbol.Contains(".GFEX"))
                            {
                                strCallPut = "P";
                            }
                            else
                            {
                                strCallPut = "C";
                            }
                            strLongShort = "S";
                            break;
                        case 6:
                            strCallPut = "C";
                            strLongShort = "S";
                            break;
                        // Code 7 lists the covered quantity of calls, whereas code 6 lists short
                        // calls net of covered.
                        case 7:
                            strCallPut = "C";
                            strLongShort = "C";
                            break;
                        // Codes 8 to 10 set an empty option type, which routes them to the futures
                        // branch below. Codes 9 and 10 use LS, so both sides of a position can
                        // become separate entries.
                        case 8:
                            strCallPut = "";
                            strLongShort = "L";
                            break;
                        case 9:
                            strCallPut = "";
                            strLongShort = "LS";
                            break;
                        case 10:
                            strCallPut = "";
                            strLongShort = "LS";
                            break;
                        case 11:
                            strCallPut = "CP";
                            strLongShort = "S";
                            break;
                        case 12:
                            strCallPut = "CP";
                            strLongShort = "L";
                            break;
                        case 13:
                            strCallPut = "CP";
                            strLongShort = "L";
                            break;
                        case 14:
                            strCallPut = "CP";
                            strLongShort = "S";
                            break;
                        default:
                            break;
                    }

                    // Option strategies: a position needs a matching SetPRIADJ and this account.
                    // Its symbol must start with the product key, the product must be allowed, the
                    // side quantity must be above zero, and its CallPut must fit. Example: side S
                    // with ShortAvailable 8 and Covered 3 gives 5 and the item "-5 " plus product.
                    if (!string.IsNullOrEmpty(strCallPut) && !string.IsNullOrEmpty(strLongShort))
                    {
                        foreach (PositionViewData item in m_positionData)
                        {
                            string setting0 = TCoreAPI.Util.GetInstrumentInfo(item.Symbol).SetPRIADJ;
                            if (string.IsNullOrEmpty(setting) && string.IsNullOrEmpty(setting0) || setting.Equals(setting0))
                            {
                                if (strAccMask.Equals(item.BrokerID + "-" + item.AccountID))
                                {
                                    if (item.Symbol.StartsWith(symbol))
                                    {
                                        int availableQty = 0;
                                        if (strLongShort.Equals("L"))
                                        {
                                            availableQty = item.LongAvailable;
                                        }
                                        else if (strLongShort.Equals("S"))
                                        {
                                            availableQty = item.ShortAvailable - item.Covered;
                                        }
                                        else if (strLongShort.Equals("C"))
                                        {
                                            availableQty = item.Covered;
                                        }
                                        // Code 13 also needs both a long and a net short quantity
                                        // on the same position. For example, LongAvailable 2 with
                                        // ShortAvailable 4 and Covered 1 qualifies, and the listed
                                        // quantity is still the long one.
                                        if (strategyType != 13 || (item.LongAvailable > 0 && (item.ShortAvailable - item.Covered) > 0))
                                        {
                                            if (m_listProduct.Contains(symbol))
                                            {
                                                if (availableQty > 0)
                                                {
                                                    bool callPutMatches = false;
                                                    if (strCallPut.Equals("CP"))
                                                    {
                                                        if (item.CallPut.Equals("C") || item.CallPut.Equals("P"))
                                                        {
                                                            callPutMatches = true;
                                                        }
                                                    }
                                                    else if (item.CallPut.Equals(strCallPut))
                                                    {
                                                        callPutMatches = true;
                                                    }
                                                    if (callPutMatches)
                                                    {
                                                        string itemName = null;
                                                        // Covered quantities (side C) get a "-" like short
                                                        // ones, so the leg handlers treat them as short.
                                                        if (strLongShort.Equals("L"))
                                                        {
                                                            itemName = "+" + availableQty.ToString() + " " + item.Product;
                                                        }
                                                        else if (strLongShort.Equals("S") || strLongShort.Equals("C"))
                                                        {
                                                            itemName = "-" + availableQty.ToString() + " " + item.Product;
                                                        }
                                                        var ChildList = new ComboBoxDataViewModel() { ComboBoxName = itemName, Tag = item.Symbol, PositionTag = item };
                                                        Application.Current.Dispatcher.Invoke(new Action(() =>
                                                        {
                                                            ViewModel.listSymbolAComboBox.Add(ChildList);
                                                        }));

                                                    }

                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Futures strategies compare the position's first four segments exactly
                        // with the product key, rather than by prefix, and skip the SetPRIADJ
                        // comparison.
                        if (!string.IsNullOrEmpty(strLongShort))
                        {
                            foreach (PositionViewData item in m_positionData)
                            {
                                if (strAccMask.Equals(item.BrokerID + "-" + item.AccountID))
                                {
                                    int availableQty = 0;
                                    int availableLongValue = 0;
                                    int availableShortValue = 0;

                                    // With LS, a net short of zero or less counts as zero, and the
                                    // single-side quantity stays 0. With L, S or C, the raw value
                                    // is taken and must be above zero later.
                                    if (strLongShort.Equals("LS"))
                                    {
                                        if (item.LongAvailable > 0)
                                        {
                                            availableLongValue = item.LongAvailable;
                                        }
                                        if ((item.ShortAvailable - item.Covered) > 0)
                                        {
                                            availableShortValue = item.ShortAvailable - item.Covered;
                                        }
                                    }
                                    else if (strLongShort.Equals("L"))
                                    {
                                        availableQty = item.LongAvailable;
                                    }
                                    else if (strLongShort.Equals("S"))
                                    {
                                        availableQty = item.ShortAvailable - item.Covered;
                                    }
                                    else if (strLongShort.Equals("C"))
                                    {
                                        availableQty = item.Covered;
                                    }

                                    var strs = item.Symbol.Split('.');
                                    string key0 = strs[0] + '.' + strs[1] + '.' + strs[2] + '.' + strs[3];
                                    // key2 inserts "2" after the second segment, the form used
                                    // before "^" in rules file keys. For example, X.Y.Z.W gives
                                    // "X.Y2.Z.W".
                                    string key2 = strs[0] + '.' + strs[1] + '2' + '.' + strs[2] + '.' + strs[3];
                                    if (key0 == symbol)
                                    {
                                        // Code 9 needs CallPut to be exactly empty. Each positive
                                        // side becomes its own entry, so long 3 and net short 2
                                        // give "+3" and "-2" items for the same symbol.
                                        if (strategyType == 9)//期货跨期套利
                                        {
                                            if ((availableLongValue > 0 || availableShortValue > 0) && item.CallPut == "" && strLongShort.Equals("LS"))
                                            {
                                                if (availableLongValue > 0)
                                                {
                                                    var ChildList = new ComboBoxDataViewModel() { ComboBoxName = "+" + availableLongValue.ToString() + " " + item.Product, Tag = item.Symbol, PositionTag = item };
                                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                                    {
                                                        ViewModel.listSymbolAComboBox.Add(ChildList);
                                                    }));
                                                }
                                                if (availableShortValue > 0)
                                                {
                                                    var ChildList = new ComboBoxDataViewModel() { ComboBoxName = "-" + availableShortValue.ToString() + " " + item.Product, Tag = item.Symbol, PositionTag = item };
                                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                                    {
                                                        ViewModel.listSymbolAComboBox.Add(ChildList);
                                                    }));
                                                }
                                            }
                                        }
                                        else if (strategyType == 10)//期货跨品种
                                        {
                                            if ((availableLongValue > 0 || availableShortValue > 0) && item.CallPut == "")
                                            {
                                                string fileSetting0 = Prop.AppRootPath + @"CombPositionStrategySetting.ini";
                                                if (!File.Exists(fileSetting0))
                                                {
                                                    fileSetting0 = Prop.AppManagerPath + @"CombPositionStrategySetting.ini";
                                                }
                                                if (File.Exists(fileSetting0))
                                                {
                                                    var keys = TCoreAPI.Util.ReadKeys(strs[2], fileSetting0);
                                                    if (keys != null)
                                                    {
                                                        foreach (var temp2 in keys)
                                                        {
                                                            // Code 10 needs a key in the position's section that
                                                            // starts with the key2 form plus "^" and whose value
                                                            // contains the text "10". Contains is a substring
                                                            // test here, not the whole-element match
                                                            // FilterStrategy uses.
                                                            if (temp2.StartsWith(key2 + "^")
                                                                && TCoreAPI.Util.ReadString(strs[2], temp2, "", fileSetting0, "utf-8", 1024).Contains(strategyType.ToString())
                                                                && strLongShort.Equals("LS"))
                                                            {
                                                                bool legAdded = false;
                                                                if (availableLongValue > 0)
                                                                {
                                                                    var ChildList = new ComboBoxDataViewModel() { ComboBoxName = "+" + availableLongValue.ToString() + " " + item.Product, Tag = item.Symbol, PositionTag = item };
                                                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                                                    {
                                                                        ViewModel.listSymbolAComboBox.Add(ChildList);
                                                                    }));
                                                                    legAdded = true;
                                                                }
                                                                if (availableShortValue > 0)
                                                                {
                                                                    var ChildList = new ComboBoxDataViewModel() { ComboBoxName = "-" + availableShortValue.ToString() + " " + item.Product, Tag = item.Symbol, PositionTag = item };
                                                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                                                    {
                                                                        ViewModel.listSymbolAComboBox.Add(ChildList);
                                                                    }));
                                                                    legAdded = true;
                                                                }
                                                                // Stopping after the first matching key gives a
                                                                // position at most one long and one short entry,
                                                                // however many rule keys match.
                                                                if (legAdded)
                                                                {
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else if (m_listProduct.Contains(symbol) && availableQty > 0 && string.IsNullOrEmpty(item.CallPut))
                                        {
                                            // The remaining futures code, 8, lists long sides
                                            // only. The product must be allowed, the quantity
                                            // positive and CallPut empty.
                                            string itemName = null;
                                            if (strLongShort.Equals("L"))
                                            {
                                                itemName = "+" + availableQty.ToString() + " " + item.Product;
                                            }
                                            else if (strLongShort.Equals("S") || strLongShort.Equals("C"))
                                            {
                                                itemName = "-" + availableQty.ToString() + " " + item.Product;
                                            }
                                            var ChildList = new ComboBoxDataViewModel() { ComboBoxName = itemName, Tag = item.Symbol, PositionTag = item };
                                            Application.Current.Dispatcher.Invoke(new Action(() =>
                                            {
                                                ViewModel.listSymbolAComboBox.Add(ChildList);
                                            }));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Preselects the first leg A entry, or sets -1 when nothing qualified.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ViewModel.SymbolAComboBoxIndex = ViewModel.listSymbolAComboBox.Count > 0 ? 0 : -1;
                }));
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Lists leg B candidates that fit the selected leg A; the list itself is emptied by the
        /// leg A handler before this runs. The switch sets leg B's option type, side and strike
        /// relation. H means strictly higher than leg A, L strictly lower, E equal, and "-" no
        /// strike test. Codes with a relation take the option branch, codes 8 to 12 take the
        /// futures branch, and codes 6 and 7 set nothing, so leg B stays empty.
        /// </summary>
        private void FilterSymbolB()
        {
            try
            {
                if (ViewModel.StrategyComboBoxItem == null)
                {
                    return;
                }

                string brokerID = m_dicShowAccount_BrokerID[m_strSelectAccount];
                string accountID = m_dicShowAccount_AccountID[m_strSelectAccount];
                string strAccMask = brokerID + "-" + accountID;
                int strategyType = int.Parse(ViewModel.StrategyComboBoxItem.Tag.ToString());

                // A leg A item without a Tag or a PositionTag leaves leg B empty.
                if (ViewModel.SymbolAComboBoxItem == null || string.IsNullOrEmpty(ViewModel.SymbolAComboBoxItem.Tag))
                {
                    return;
                }

                PositionViewData dataA = ViewModel.SymbolAComboBoxItem.PositionTag;
                if (dataA == null)
                {
                    return;
                }
                string symbol = null;
                if (ViewModel.ProductComboBoxIndex >= 0)
                {
                    symbol = ViewModel.listProductComboBox[ViewModel.ProductComboBoxIndex].Tag;
                }
                // Leg B must share leg A's SetPRIADJ value, by the same both-empty-or-equal rule
                // as FilterSymbolA.
                string setting = TCoreAPI.Util.GetInstrumentInfo(dataA.Symbol).SetPRIADJ;
                if (!string.IsNullOrEmpty(strAccMask) && strategyType >= 0 && dataA != null)
                {
                    string strCallPut = null;
                    string strLongShort = null;
                    string strRelation = null;
                    switch (strategyType)
                    {
                        // On symbols with either exchange marker, codes 0 and 2 follow leg A's
                        // option type: a call leg A wants a higher-strike call, a put leg A a
                        // lower-strike put. Code 0 then lists short B legs and code 2 long ones.
                        // On other symbols, code 0 wants a short higher call and code 2 a short
                        // higher put.
                        case 0:
                            if (symbol.Contains(".DCE") || symbol.Contains(".GFEX"))
                            {
                                if (dataA.CallPut.Equals("C"))
                                {
                                    strCallPut = "C";
                                    strRelation = "H";
                                }
                                else if (dataA.CallPut.Equals("P"))
                                {
                                    strCallPut = "P";
                                    strRelation = "L";
                                }
                                strLongShort = "S";
                            }
                            else
                            {
                                strCallPut = "C";
                                strLongShort = "S";
                                strRelation = "H";
                            }
                            break;
                        // Codes 1 and 3 want a short leg B with a strictly lower strike, puts for
                        // 1 and calls for 3. Code 4 wants a short put at the same strike.
                        case 1:
                            strCallPut = "P";
                            strLongShort = "S";
                            strRelation = "L";
                            break;
                        case 2:
                            if (symbol.Contains(".DCE") || symbol.Contains(".GFEX"))
                            {
                                if (dataA.CallPut == "C")
                                {
                                    strCallPut = "C";
                                    strRelation = "H";
                                }
                                else if (dataA.CallPut == "P")
                                {
                                    strCallPut = "P";
                                    strRelation = "L";
                                }
                                strLongShort = "L";
                            }
                            else
                            {
                                strCallPut = "P";
                                strLongShort = "S";
                                strRelation = "H";
                            }
                            break;
                        case 3:
                            strCallPut = "C";
                            strLongShort = "S";
                            strRelation = "L";
                            break;
                        case 4:
                            strCallPut = "P";
                            strLongShort = "S";
                            strRelation = "E";
                            break;
                        // With a marker, code 5 wants a short higher-strike call; otherwise it
                        // wants a short lower-strike put.
                        case 5:
                            if (symbol.Contains(".DCE") || symbol.Contains(".GFEX"))
                            {
                                strCallPut = "C";
                                strLongShort = "S";
                                strRelation = "H";
                            }
                            else
                            {
                                strCallPut = "P";
                                strLongShort = "S";
                                strRelation = "L";
                            }
                            break;
                        // Code 8 wants the short side for the futures branch. Codes 9 and 10 use
                        // both sides and later keep only the side opposite leg A's sign.
                        case 8:
                            strCallPut = "";
                            strLongShort = "S";
                            break;
                        case 9:
                            strCallPut = "";
                            strLongShort = "LS";
                            break;
                        case 10:
                            strCallPut = "";
                            strLongShort = "LS";
                            break;
                        // Codes 11 and 12 choose leg B's futures side from leg A's option type. A
                        // call leg A gives long for 11 and short for 12, and a put gives the
                        // reverse. Any other type leaves the side null, and nothing is listed.
                        case 11:
                            strCallPut = "";
                            if (dataA.CallPut.Equals("C"))
                            {
                                strLongShort = "L";
                            }
                            else if (dataA.CallPut.Equals("P"))
                            {
                                strLongShort = "S";
                            }
                            break;
                        case 12:
                            strCallPut = "";
                            if (dataA.CallPut.Equals("C"))
                            {
                                strLongShort = "S";
                            }
                            else if (dataA.CallPut.Equals("P"))
                            {
                                strLongShort = "L";
                            }
                            break;
                        // Code 13 wants the short side of the same option as leg A. Code 14 wants
                        // a long option of leg A's type.
                        case 13:
                            strCallPut = "CP";
                            strLongShort = "S";
                            strRelation = "-";
                            break;
                        case 14:
                            strCallPut = "";
                            if (dataA.CallPut.Equals("C"))
                            {
                                strCallPut = "C";
                            }
                            else if (dataA.CallPut.Equals("P"))
                            {
                                strCallPut = "P";
                            }
                            strLongShort = "L";
                            strRelation = "-";
                            break;
                        default:
                            break;
                    }

                    // Option branch: only codes that set a type, a side and a relation reach it,
                    // namely 0 to 5, 13 and 14.
                    if (!string.IsNullOrEmpty(strCallPut) && !string.IsNullOrEmpty(strLongShort) && !string.IsNullOrEmpty(strRelation))
                    {
                        foreach (PositionViewData item in m_positionData)
                        {
                            string setting0 = TCoreAPI.Util.GetInstrumentInfo(item.Symbol).SetPRIADJ;
                            if (string.IsNullOrEmpty(setting) && string.IsNullOrEmpty(setting0) || setting.Equals(setting0))
                            {
                                if (strAccMask == (item.BrokerID + "-" + item.AccountID))
                                {
                                    int availableQty = 0;
                                    if (strLongShort.Equals("L"))
                                    {
                                        availableQty = item.LongAvailable;
                                    }
                                    else if (strLongShort.Equals("S"))
                                    {
                                        availableQty = item.ShortAvailable - item.Covered;
                                    }

                                    var strs = item.Symbol.Split('.');
                                    string key0 = strs[0] + '.' + strs[1] + '.' + strs[2] + '.' + strs[3];
                                    // Code 13 pairs a position with itself. Only rows whose symbol
                                    // equals leg A's are listed, each with its net short quantity.
                                    if (strategyType == 13)//期权对锁
                                    {
                                        if (item.Symbol.Equals(dataA.Symbol))
                                        {
                                            string itemName = null;
                                            if (strLongShort.Equals("L"))
                                            {
                                                itemName = "+" + availableQty.ToString() + " " + item.Product;
                                            }
                                            else if (strLongShort.Equals("S"))
                                            {
                                                itemName = "-" + availableQty.ToString() + " " + item.Product;
                                            }
                                            var ChildList = new ComboBoxDataViewModel() { ComboBoxName = itemName, Tag = item.Symbol, PositionTag = item };
                                            Application.Current.Dispatcher.Invoke(new Action(() =>
                                            {
                                                ViewModel.listSymbolBComboBox.Add(ChildList);
                                            }));
                                        }
                                    }
                                    else if (strategyType == 14)//日历价差组合
                                    {
                                        // Code 14 needs a different row with the same four-segment
                                        // key, option type and strike string, but a month that
                                        // parses to a larger number. For example, a leg A month of
                                        // 3 accepts 6 and rejects 2. A month that does not parse
                                        // counts as 0.
                                        var strs2 = dataA.Symbol.Split('.');
                                        string keyb = strs2[0] + '.' + strs2[1] + '.' + strs2[2] + '.' + strs2[3];
                                        if (availableQty > 0 && item.CallPut.Equals(strCallPut) && !item.Equals(dataA) && key0 == keyb &&
                                            !item.Month.Equals(dataA.Month) && item.StrikeString.Equals(dataA.StrikeString))
                                        {
                                            //check month
                                            int iMonthA = 0, iMonthB = 0;
                                            int.TryParse(dataA.Month, out iMonthA);
                                            int.TryParse(item.Month, out iMonthB);
                                            if (iMonthB <= iMonthA)
                                            {
                                                continue;
                                            }

                                            string itemName = null;
                                            if (strLongShort.Equals("L"))
                                            {
                                                itemName = "+" + availableQty.ToString() + " " + item.Product;
                                            }
                                            else if (strLongShort.Equals("S"))
                                            {
                                                itemName = "-" + availableQty.ToString() + " " + item.Product;
                                            }
                                            var ChildList = new ComboBoxDataViewModel() { ComboBoxName = itemName, Tag = item.Symbol, PositionTag = item };
                                            Application.Current.Dispatcher.Invoke(new Action(() =>
                                            {
                                                ViewModel.listSymbolBComboBox.Add(ChildList);
                                            }));
                                        }
                                    }
                                    else if (m_listProduct.Contains(key0) && availableQty > 0 && item.CallPut.Equals(strCallPut)
                                          && item != dataA && item.Underlying.Equals(dataA.Underlying) && item.Month.Equals(dataA.Month))
                                    {
                                        // Other relation codes need an allowed product, a positive
                                        // quantity, the same option type, underlying and month as
                                        // leg A, and a different row. Strikes parsed from
                                        // StrikeString count as 0 when they do not parse. With H
                                        // and a leg A strike of 3.0, a 3.1 row is listed while 3.0
                                        // and 2.9 are skipped; with E, only 3.0 stays.
                                        decimal strkA;
                                        decimal strk = 0;
                                        decimal.TryParse(dataA.StrikeString, out strkA);
                                        decimal.TryParse(item.StrikeString, out strk);
                                        if (strRelation.Equals("H"))
                                        {
                                            if (strkA >= strk)
                                            {
                                                continue;
                                            }
                                        }
                                        else if (strRelation.Equals("L"))
                                        {
                                            if (strkA <= strk)
                                            {
                                                continue;
                                            }
                                        }
                                        else if (strRelation.Equals("E"))
                                        {
                                            if (strkA != strk)
                                            {
                                                continue;
                                            }
                                        }
                                        //20190821, 仓单的点值也要相同
                                        decimal pointValueA, pointValue;
                                        // Point values that fail to parse count as 0. For example,
                                        // 10000 against 10000 passes, and 10000 against 10200
                                        // skips the row.
                                        pointValueA = pointValue = 0M;
                                        string strPointValueA = TCoreAPI.Util.GetInstrumentInfo(dataA.Symbol).PointValue;
                                        string strPointValue = TCoreAPI.Util.GetInstrumentInfo(item.Symbol).PointValue;
                                        decimal.TryParse(strPointValueA, out pointValueA);
                                        decimal.TryParse(strPointValue, out pointValue);
                                        if (!(pointValue.Equals(pointValueA)))
                                        {
                                            continue;
                                        }

                                        string itemName = null;
                                        if (strLongShort.Equals("L"))
                                        {
                                            itemName = "+" + availableQty.ToString() + " " + item.Product;
                                        }
                                        else if (strLongShort.Equals("S"))
                                        {
                                            itemName = "-" + availableQty.ToString() + " " + item.Product;
                                        }
                                        var ChildList = new ComboBoxDataViewModel() { ComboBoxName = itemName, Tag = item.Symbol, PositionTag = item };
                                        Application.Current.Dispatcher.Invoke(new Action(() =>
                                        {
                                            ViewModel.listSymbolBComboBox.Add(ChildList);
                                        }));
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Futures branch for codes 8 to 12. Rows are pre-filtered by account, then
                        // each row's LS or single-side quantity is computed as in FilterSymbolA,
                        // and its segments are compared with leg A's.
                        if (!string.IsNullOrEmpty(strLongShort))
                        {
                            var positionAccounts = m_positionData.FindAll(data => strAccMask.Equals(data.BrokerID + "-" + data.AccountID));
                            foreach (PositionViewData item in positionAccounts)
                            {
                                if (strAccMask.Equals(item.BrokerID + "-" + item.AccountID))
                                {
                                    //期货同合约对锁 期货开平步骤优化
                                    int availableQty = 0;
                                    int availableLongValue = 0;
                                    int availableShortValue = 0;

                                    if (strLongShort.Equals("LS"))
                                    {
                                        if (item.LongAvailable > 0)
                                        {
                                            availableLongValue = item.LongAvailable;
                                        }
                                        if ((item.ShortAvailable - item.Covered) > 0)
                                        {
                                            availableShortValue = item.ShortAvailable - item.Covered;
                                        }
                                    }
                                    else if (strLongShort.Equals("L"))
                                    {
                                        availableQty = item.LongAvailable;
                                    }
                                    else if (strLongShort.Equals("S"))
                                    {
                                        availableQty = item.ShortAvailable - item.Covered;
                                    }
                                    var strs = item.Symbol.Split('.');
                                    string key0 = strs[0] + '.' + strs[1] + '.' + strs[2] + '.' + strs[3];
                                    var strsA = dataA.Symbol.Split('.');
                                    // symbolA2 is leg A's four segments with "2" appended to the
                                    // second, the form rules file keys use before "^".
                                    string symbolA2 = strsA[0] + '.' + strsA[1] + '2' + '.' + strsA[2] + '.' + strsA[3];

                                    // Code 9 wants a futures row on leg A's exchange with the same
                                    // fourth segment and a month that parses to a larger number.
                                    // It lists the side opposite leg A's sign: a "+" leg A lists
                                    // net short quantities and a "-" leg A long ones. For example,
                                    // leg A "+3" in month 5 accepts a month-7 row with net short 2
                                    // as "-2". Months that do not parse skip the row.
                                    if (strategyType == 9)//期货跨期套利
                                    {
                                        if (string.IsNullOrEmpty(item.CallPut) && item.Exchange.Equals(dataA.Exchange) 
                                            && strs[3].Equals(strsA[3]) && !item.Month.Equals(dataA.Month))
                                        {
                                            int month1=0, month2=0;
                                            if (int.TryParse(dataA.Month, out month1) && int.TryParse(item.Month, out month2) && month1<month2)
                                            {
                                                if (ViewModel.SymbolAComboBoxItem.ComboBoxName.StartsWith("+"))
                                                {
                                                    if (availableShortValue > 0)
                                                    {
                                                        var ChildList = new ComboBoxDataViewModel() { ComboBoxName = "-" + availableShortValue.ToString() + " " + item.Product, Tag = item.Symbol, PositionTag = item };
                                                        Application.Current.Dispatcher.Invoke(new Action(() =>
                                                        {
                                                            ViewModel.listSymbolBComboBox.Add(ChildList);
                                                        }));
                                                    }
                                                }
                                                else if (ViewModel.SymbolAComboBoxItem.ComboBoxName.StartsWith("-"))
                                                {
                                                    if (availableLongValue > 0)
                                                    {
                                                        var ChildList = new ComboBoxDataViewModel() { ComboBoxName = "+" + availableLongValue.ToString() + " " + item.Product, Tag = item.Symbol, PositionTag = item };
                                                        Application.Current.Dispatcher.Invoke(new Action(() =>
                                                        {
                                                            ViewModel.listSymbolBComboBox.Add(ChildList);
                                                        }));
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else if (strategyType ==10)//期货跨品种
                                    {
                                        // Code 10 needs a key in leg A's section exactly equal to
                                        // symbolA2, then "^", then the row's fourth segment, whose
                                        // value contains the text "10". For leg A X.Y.Z.W and a
                                        // row with fourth segment V, that key is "X.Y2.Z.W^V". The
                                        // opposite-side rule of code 9 then applies.
                                        if (string.IsNullOrEmpty(item.CallPut))
                                        {
                                            string fileSetting0 = Prop.AppRootPath + @"CombPositionStrategySetting.ini";
                                            if (!File.Exists(fileSetting0))
                                            {
                                                fileSetting0 = Prop.AppManagerPath + @"CombPositionStrategySetting.ini";
                                            }
                                            if (File.Exists(fileSetting0))
                                            {
                                                var keys = TCoreAPI.Util.ReadKeys(strsA[2], fileSetting0);
                                                foreach (var temp2 in keys)
                                                {
                                                    if (TCoreAPI.Util.ReadString(strsA[2], temp2, "", fileSetting0, "utf-8", 1024).Contains(strategyType.ToString())
                                                        && temp2 == (symbolA2 + "^" + strs[3]))
                                                    {
                                                        if (ViewModel.SymbolAComboBoxItem.ComboBoxName.StartsWith("+"))
                                                        {
                                                            if (availableShortValue > 0)
                                                            {
                                                                var ChildList = new ComboBoxDataViewModel() { ComboBoxName = "-" + availableShortValue.ToString() + " " + item.Product, Tag = item.Symbol, PositionTag = item };
                                                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                                                {
                                                                    ViewModel.listSymbolBComboBox.Add(ChildList);
                                                                }));
                                                            }
                                                        }
                                                        else if (ViewModel.SymbolAComboBoxItem.ComboBoxName.StartsWith("-"))
                                                        {
                                                            if (availableLongValue > 0)
                                                            {
                                                                var ChildList = new ComboBoxDataViewModel() { ComboBoxName = "+" + availableLongValue.ToString() + " " + item.Product, Tag = item.Symbol, PositionTag = item };
                                                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                                                {
                                                                    ViewModel.listSymbolBComboBox.Add(ChildList);
                                                                }));
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else if (m_listProduct.Contains(key0) && availableQty > 0 && string.IsNullOrEmpty(item.CallPut)
                                          && item.Exchange.Equals(dataA.Exchange))
                                    {
                                        // Codes 8, 11 and 12 reach this path, needing an allowed
                                        // product, a positive quantity, no option type and leg A's
                                        // exchange. Only code 8 may pair a row with itself,
                                        // matching its long side in leg A with its short side
                                        // here.
                                        if (strategyType != 8 && item.Equals(dataA)) continue;

                                        bool legBMatches = false;
                                        if (strategyType == 8)
                                        {
                                            // Code 8 needs the same fourth segment and month as
                                            // leg A. Codes 11 and 12 need the row whose symbol
                                            // equals leg A's Underlying.
                                            if (strs[3].Equals(strsA[3]) && item.Month.Equals(dataA.Month))
                                            {
                                                legBMatches = true;
                                            }
                                        }
                                        else if (strategyType == 10)
                                        {
                                            if (!strs[3].Equals(strsA[3]) && item.Month.Equals(dataA.Month))
                                            {
                                                legBMatches = true;
                                            }
                                        }
                                        else if (strategyType == 11 || strategyType == 12)
                                        {
                                            if (dataA.Underlying.Equals(item.Symbol))
                                            {
                                                legBMatches = true;
                                            }
                                        }
                                        if (legBMatches)
                                        {
                                            string itemName = null;
                                            if (strLongShort.Equals("L"))
                                            {
                                                itemName = "+" + availableQty.ToString() + " " + item.Product;
                                            }
                                            else if (strLongShort.Equals("S"))
                                            {
                                                itemName = "-" + availableQty.ToString() + " " + item.Product;
                                            }
                                            var ChildList = new ComboBoxDataViewModel() { ComboBoxName = itemName, Tag = item.Symbol, PositionTag = item };
                                            Application.Current.Dispatcher.Invoke(new Action(() =>
                                            {
                                                ViewModel.listSymbolBComboBox.Add(ChildList);
                                            }));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Preselects the first leg B entry, or sets -1 when nothing qualified.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ViewModel.SymbolBComboBoxIndex = ViewModel.listSymbolBComboBox.Count > 0 ? 0 : -1;
                }));

            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Derives the volume range from the leg names: the first space-separated token is parsed
        /// and its sign dropped. For example, "+5 p" and "-3 q" give 5 and 3, so the range is 1 to
        /// 3 with 3 preset and OK enabled. Codes 6 and 7 use leg A alone. A needed quantity of 0 or
        /// an unparsable one disables the control at 0 and turns OK off.
        /// </summary>
        private void SetQtyMax()
        {
            try
            {
                int QtyA = 0;
                int QtyB = 0;
                int strategyType = ViewModel.StrategyComboBoxItem == null ? -1 : int.Parse(ViewModel.StrategyComboBoxItem.Tag);
                ComboBoxDataViewModel comboA = ViewModel.SymbolAComboBoxItem == null ? null : ViewModel.SymbolAComboBoxItem;
                ComboBoxDataViewModel comboB = ViewModel.SymbolBComboBoxItem == null ? null : ViewModel.SymbolBComboBoxItem;
                // An early return keeps whatever state the caller set. Both leg handlers reset the
                // controls to disabled before calling, so a missing leg leaves OK off.
                if (strategyType == 6 || strategyType == 7)
                {
                    if (comboA == null)
                    {
                        return;
                    }
                }
                else
                {
                    if (comboA == null || comboB == null)
                    {
                        return;
                    }
                }

                if (strategyType == 6 || strategyType == 7)
                {
                    int.TryParse(comboA.ComboBoxName.Split(' ')[0], out QtyA);
                    QtyA = Math.Abs(QtyA);
                    if (QtyA > 0)
                    {
                        ViewModel.IntegerUpDownEnabled = true;
                        ViewModel.IntegerUpDownMinimum = 1;
                        ViewModel.IntegerUpDownMaximum = QtyA;
                        ViewModel.IntegerUpDownValue = ViewModel.IntegerUpDownMaximum;
                        ViewModel.OKButtonEnabled = true;
                    }
                    else
                    {
                        ViewModel.IntegerUpDownEnabled = false;
                        ViewModel.IntegerUpDownMinimum = 0;
                        ViewModel.IntegerUpDownMaximum = 0;
                        ViewModel.IntegerUpDownValue = 0;
                        ViewModel.OKButtonEnabled = false;
                    }
                }
                else
                {
                    int.TryParse(comboA.ComboBoxName.Split(' ')[0], out QtyA);
                    QtyA = Math.Abs(QtyA);
                    int.TryParse(comboB.ComboBoxName.Split(' ')[0], out QtyB);
                    QtyB = Math.Abs(QtyB);
                    if (QtyA > 0 && QtyB > 0)
                    {
                        ViewModel.IntegerUpDownEnabled = true;
                        ViewModel.IntegerUpDownMinimum = 1;
                        ViewModel.IntegerUpDownMaximum = Math.Min(QtyA, QtyB);
                        ViewModel.IntegerUpDownValue = ViewModel.IntegerUpDownMaximum;
                        ViewModel.OKButtonEnabled = true;
                    }
                    else
                    {
                        ViewModel.IntegerUpDownEnabled = false;
                        ViewModel.IntegerUpDownMinimum = 0;
                        ViewModel.IntegerUpDownMaximum = 0;
                        ViewModel.IntegerUpDownValue = 0;
                        ViewModel.OKButtonEnabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Blocks typed text that contains any non-digit, so signs, decimal points and spaces can't
        /// be entered. For example, "12" passes while "1.5" and "-" are blocked.
        /// </summary>
        private void intUpDown_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                e.Handled = !IsTextAllowed_PosInt(e.Text);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private bool IsTextAllowed_PosInt(string text)
        {
            try
            {
                // The pattern matches any run of non-digits, so the method returns true only when
                // none exists. It returns true for "" and "42" and false for "4a"; an exception
                // also returns false, which blocks the input.
                Regex regex = new Regex("[^0-9]+");
                return !regex.IsMatch(text);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
            return false;
        }

        /// <summary>
        /// Copy, cut and paste are swallowed in the preview phase, so pasted text cannot get past
        /// the digit filter.
        /// </summary>
        private void intUpDown_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                //禁止粘贴
                if (e.Command == System.Windows.Input.ApplicationCommands.Copy ||
                e.Command == System.Windows.Input.ApplicationCommands.Cut ||
                e.Command == System.Windows.Input.ApplicationCommands.Paste)
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void intUpDown_KeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // After each key release, the value is clamped back into the control's range.
                CheckInputValueVaild(sender);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        /// <summary>
        /// Clamps the IntegerUpDown value into Minimum..Maximum and rewrites Text so the display
        /// agrees. For example, a range of 1 to 3 turns 7 into 3 and 0 into 1. A sender that is not
        /// an IntegerUpDown is ignored.
        /// </summary>
        private void CheckInputValueVaild(object obj)
        {
            try
            {
                var tb = obj as IntegerUpDown;
                if (tb != null)
                {
                    int value = tb.Value.Value;
                    int max = tb.Maximum.Value;
                    int min = tb.Minimum.Value;

                    int newValue = value;
                    if (newValue > max) newValue = max;
                    if (newValue < min) newValue = min;

                    tb.Value = newValue;
                    tb.Text = newValue.ToString();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        /// <summary>
        /// Builds and sends the combination request. It re-reads the strategy code and legs from
        /// the view model and assembles key=value pairs joined by "&amp;". After the volume check,
        /// it calls OrderService.GeneralQuery with leg A's account string, then closes the window,
        /// which hides it.
        /// </summary>
        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ComboBoxDataViewModel comboA = ViewModel.SymbolAComboBoxItem == null ? null : ViewModel.SymbolAComboBoxItem;
                ComboBoxDataViewModel comboB = ViewModel.SymbolBComboBoxItem == null ? null : ViewModel.SymbolBComboBoxItem;
                PositionViewData dataA = comboA == null ? null : comboA.PositionTag;
                PositionViewData dataB = comboB == null ? null : comboB.PositionTag;
                int type = 0;
                // A Tag that fails to parse leaves type at 0.
                int.TryParse(ViewModel.StrategyComboBoxItem.Tag, out type);
                if (type < 0)
                {
                    this.WriteLog("Strategy < 0", true);
                    return;
                }
                // Codes 6 and 7 need only leg A's position; every other code needs positions on
                // both legs.
                if (type == 6 || type == 7)
                {
                    if (dataA == null)
                    {
                        this.WriteLog(string.Format("DataA is null ; Strategy : {0}", type), true);
                        return;
                    }
                }
                else
                {
                    if (dataA == null || dataB == null)
                    {
                        this.WriteLog(string.Format("DataA & DataB is null ; Strategy : {0}", type), true);
                        return;
                    }
                }

                string parameters = "";
                // The account string sent with the request comes from leg A; both filters restrict
                // leg B to the same account.
                string strAccMask = dataA.BrokerID + "-" + dataA.AccountID;
                switch (type)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 8:
                    case 9:
                    case 10:
                    case 11:
                    case 12:
                    case 13:
                    case 14:
                        if ((dataA == null) || (dataB== null))
                        {
                            return;
                        }
                        // Sides come from the leg name signs: "+" gives 1, "-" gives 2, and
                        // anything else stays 0. For example, legs "+3 p" and "-3 q" produce
                        // SIDEA=1 and SIDEB=2 after the two symbols.
                        int sideA = 0;
                        int sideB = 0;
                        if (comboA.ComboBoxName.StartsWith("+"))
                        {
                            sideA = 1;

                        }
                        else if (comboA.ComboBoxName.StartsWith("-"))
                        {
                            sideA = 2;
                        }
                        if (comboB.ComboBoxName.StartsWith("+"))
                        {
                            sideB = 1;

                        }
                        else if (comboB.ComboBoxName.StartsWith("-"))
                        {

                            sideB = 2;
                        }
                        parameters = "SYMBOLA=" + dataA.Symbol + "&SYMBOLB=" + dataB.Symbol + "&SIDEA=" + sideA.ToString() + "&SIDEB=" + sideB.ToString();

                        break;
                    case 6:
                        if (dataA == null)
                        {
                            return;
                        }
                        // Codes 6 and 7 send a single SYMBOL with a fixed SIDE: 2 for code 6 and 1
                        // for code 7.
                        parameters = "SYMBOL=" + dataA.Symbol + "&SIDE=2";
                        break;

                    case 7:
                        if (dataA == null)
                        {
                            return;
                        }
                        parameters = "SYMBOL=" + dataA.Symbol + "&SIDE=1";
                        break;
                }


                // ACTIONTYPE is 1, except for code 7 on a symbol containing the marker tested
                // here, which sends 2.
                int ActionType = 1;
                if (type == 7 && dataA.Symbol.Contains(".SZSE."))
                {
                    ActionType = 2;
                }
                // VOLUME is appended before the quantity check below, and the whole string is
                // discarded if that check returns.
                parameters += "&VOLUME=" + ViewModel.IntegerUpDownValue.ToString() + "&ACTIONTYPE=" + ActionType.ToString();
                // OPTCOMB_CODE is normally the strategy code plus one, so code 9 sends 10. For
                // codes 0 and 2 on symbols with either exchange marker, it follows leg A's option
                // type instead. Code 0 sends 1 for a call and 2 for a put, and code 2 sends 3 for
                // a put and 4 for a call. An empty option type keeps code plus one.
                if ((type + 1) == 1 && (dataA.Symbol.Contains(".DCE") || dataA.Symbol.Contains(".GFEX")))
                {
                    if (string.IsNullOrEmpty(dataA.CallPut))
                    {
                        parameters += "&OPTCOMB_CODE=" + (type + 1).ToString();
                    }
                    else if (dataA.CallPut.Equals("C"))
                    {
                        parameters += "&OPTCOMB_CODE=1";
                    }
                    else if (dataA.CallPut.Equals("P"))
                    {
                        parameters += "&OPTCOMB_CODE=2";
                    }
                }
                else if ((type + 1) == 3 && (dataA.Symbol.Contains(".DCE") || dataA.Symbol.Contains(".GFEX")))
                {
                    if (string.IsNullOrEmpty(dataA.CallPut))
                    {
                        parameters += "&OPTCOMB_CODE=" + (type + 1).ToString();
                    }
                    else if (dataA.CallPut.Equals("P"))
                    {
                        parameters += "&OPTCOMB_CODE=3";
                    }
                    else if (dataA.CallPut.Equals("C"))
                    {
                        parameters += "&OPTCOMB_CODE=4";
                    }
                }
                else
                {
                    parameters += "&OPTCOMB_CODE=" + (type + 1).ToString();
                }

                // HedgeFlag always comes from leg A; HedgeFlag2 is added only when leg B has a
                // position.
                parameters += "&HedgeFlag=" + dataA.HedgeFlag;
                if (dataB != null)
                {
                    parameters += "&HedgeFlag2=" + dataB.HedgeFlag;
                }
                // A volume of 0 or less cancels the send and leaves the window open. The control
                // sits at 0 whenever SetQtyMax has disabled it.
                if (ViewModel.IntegerUpDownValue <= 0)
                {
                    WriteLog(string.Format("Qty <= 0 ; Strategy : {0}", type), true);
                    return;
                }
                // GeneralQuery receives a fixed broker value, the OPTCOMB request name, the built
                // parameters and strAccMask, which was built from leg A's broker and account IDs.
                int brokerId = 1;
                PositionModule.OrderService.GeneralQuery(brokerId, "OPTCOMB", parameters, 1, strAccMask);
                WriteLog("TradeAPI.GeneralQuery OPTCOMB " + parameters + " " + strAccMask, false);

                // Close goes through the Closing handler, so the window is hidden and can be
                // reopened with its state.
                this.Close();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Prefixes each message with the class tag and the calling member name, which
        /// CallerMemberName supplies. For example, a call from FilterProduct logs
        /// "[PositionAssembleSettingView][FilterProduct]" followed by the message. bIsException is
        /// passed through unchanged.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            PositionModule.WriteLog("[PositionAssembleSettingView]" + "[" + strCaller + "]" + strMsg, bIsException);
        }
    }
}

using I4Framework;
using OptionChains.ViewModels;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace OptionChains.Views
{
    /// <summary>
    /// The T-quote grid of the option chain: calls, strikes and puts side by side for the shown
    /// months (rows of its TQuoteViewModel), scrolled together. A click on a call or put row opens
    /// the order box for that contract (single or double click, as the global setting says).
    /// </summary>
    public partial class TQuoteView : UserControl, IDisposable
    {
        private static readonly ICommonLogs commonLogs = OptionChainsModule.CommonLogs;
        private static readonly string user_setting = Prop.AppRootPath + "UserSetting.ini";

        private OptionChainsView _parent;
        public TQuoteViewModel viewModel;
        private ColumnSettingWindowView columnSettingWindow;
        private bool isSyncingScroll;

        /// <summary>"1" lists strikes ascending, "2" descending (the column setting window's choice).</summary>
        public string StrikePriceSortType = "1";

        /// <summary>Set while a resize happens with the mouse held down; the chain redoes the size change on mouse up.</summary>
        public bool needDoSizeChangedAfterMouseUp = false;

        /// <summary>What was subscribed when the grid dropped its subscriptions, for SubAllSymbol to subscribe again.</summary>
        public List<string> temp_list_sub_symbols = new List<string>();
        public List<string> temp_list_sub_underlyings = new List<string>();
        public List<string> temp_list_sub_underlyingsG = new List<string>();

        public TQuoteView()
        {
            InitializeComponent();
            viewModel = new TQuoteViewModel();
            viewModel.view = this;
            StrikePriceSortType = TCoreAPI.Util.ReadString("OptionChains", "StrikePriceSortType", "1", user_setting, "utf-8", 1024);
            Func.RegisterMessage(this, "OptionChains_ChangeStrikePriceSort", false);
            Func.RegisterMessage(this, "OptionChains_ChangeColumnShowHide" + GetHashCode(), false);
            Func.RegisterMessage(this, "OptionChains_ResetToDefault" + GetHashCode(), false);
        }

        /// <summary>The chain view; its view model works with the same parent.</summary>
        public OptionChainsView parent
        {
            get { return _parent; }
            set
            {
                _parent = value;
                viewModel.parent = value;
            }
        }

        public void SetParent(OptionChainsView p)
        {
            parent = p;
        }

        public void SetItemSource()
        {
            dataGrid_Call.ItemsSource = viewModel.optionDatasCall;
            dataGrid_Price.ItemsSource = viewModel.priceDatas;
            dataGrid_Put.ItemsSource = viewModel.optionDatasPut;
        }

        /// <summary>Scrolls the three grids to the at-the-money strike of the month; select also selects that strike.</summary>
        public void GoATM(string month, bool select)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    if (!viewModel.dict_atm_price.TryGetValue(month, out decimal atm))
                    {
                        return;
                    }
                    if (!viewModel.dict_priceData.TryGetValue(month + "," + atm, out PriceData priceData))
                    {
                        return;
                    }
                    int index = viewModel.priceDatas.IndexOf(priceData);
                    if (index < 0)
                    {
                        return;
                    }
                    ScrollViewer put = GetScrollViewer(dataGrid_Put);
                    if (put != null)
                    {
                        // The put grid leads; the other two follow its offset (DataGrid_ScrollChanged).
                        put.ScrollToVerticalOffset(Math.Max(0, index - put.ViewportHeight / 2));
                    }
                    if (select)
                    {
                        dataGrid_Price.SelectedItem = priceData;
                    }
                }
                catch (Exception e)
                {
                    commonLogs.Error(this, e);
                }
            }));
        }

        /// <summary>Only the put grid shows a vertical scroll bar; the call and strike grids follow it.</summary>
        public void SetScrollBarVisibility(string caller)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ScrollViewer.SetVerticalScrollBarVisibility(dataGrid_Call, ScrollBarVisibility.Hidden);
                ScrollViewer.SetVerticalScrollBarVisibility(dataGrid_Price, ScrollBarVisibility.Hidden);
                ScrollViewer.SetVerticalScrollBarVisibility(dataGrid_Put, ScrollBarVisibility.Auto);
                ScrollViewer put = GetScrollViewer(dataGrid_Put);
                if (put != null)
                {
                    SyncVerticalOffset(put.VerticalOffset);
                }
            }));
        }

        public void SetCallPutScrollToBegining()
        {
            GetScrollViewer(dataGrid_Call)?.ScrollToHome();
            GetScrollViewer(dataGrid_Put)?.ScrollToHome();
            GetScrollViewer(dataGrid_Price)?.ScrollToHome();
        }

        /// <summary>Collapses a shown month (its rows leave the grid, its title row stays).</summary>
        public void HideMonth(string month)
        {
            if (viewModel.list_show_month.Contains(month))
            {
                viewModel.ShowHideMonth(month);
            }
        }

        public void ChangeShowStrike()
        {
            viewModel.ChangeShowStrike();
        }

        /// <summary>The gamma display mode saved for the product (UserSetting.ini, 0 when none).</summary>
        public void SetGammaTypeIndex(ClassTypeInfo classTypeInfo)
        {
            if (classTypeInfo == null)
            {
                return;
            }
            string value = TCoreAPI.Util.ReadString("OptionChains", "GammaTypeIndex_" + classTypeInfo.ExchangeInfo.Code + "_" + classTypeInfo.Code, "0", user_setting, "utf-8", 1024);
            int.TryParse(value, out int index);
            viewModel.GammaTypeIndex = index;
        }

        /// <summary>The click type of the order box changed: the setting is read again at the next click.</summary>
        public void SetOrderBoxClickType()
        {
            OptionChainsView.gobalSetting?.ClearOrderBoxClickType();
        }

        public void SubAll()
        {
            viewModel.SubAllSymbol();
        }

        /// <summary>Drops the options' subscriptions (a month or product change subscribes anew).</summary>
        public void UnSubAll()
        {
            viewModel.UnSubAllSymbol(false);
        }

        /// <summary>
        /// The chain has been hidden long enough: every subscription, underlyings too, is dropped and
        /// remembered, so SubAll can subscribe the same again when it is shown.
        /// </summary>
        public void UnSubAllByTimer()
        {
            lock (viewModel.list_sub_symbols)
            {
                temp_list_sub_symbols = viewModel.list_sub_symbols.ToList();
            }
            temp_list_sub_underlyings = viewModel.list_sub_underlyings.ToList();
            temp_list_sub_underlyingsG = viewModel.list_sub_underlyingsG.ToList();
            viewModel.UnSubAllSymbol(false);
            foreach (string symbol in temp_list_sub_underlyings)
            {
                viewModel.UnSubUnderlying(symbol);
            }
            foreach (string symbol in temp_list_sub_underlyingsG)
            {
                viewModel.UnSubUnderlyingG(symbol);
            }
        }

        public void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                needDoSizeChangedAfterMouseUp = true;
                return;
            }
            needDoSizeChangedAfterMouseUp = false;
            SetScrollBarVisibility("SizeChanged");
        }

        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                string group = Group.ToString();
                if (group == "OptionChains_ChangeStrikePriceSort")
                {
                    StrikePriceSortType = MsgData.ToString();
                    TCoreAPI.Util.WriteString("OptionChains", "StrikePriceSortType", StrikePriceSortType, user_setting);
                    viewModel.ReSetPriceList();
                }
                else if (group == "OptionChains_ChangeColumnShowHide" + GetHashCode())
                {
                    var columns = MsgData as IEnumerable<ColumnData>;
                    if (columns == null)
                    {
                        return;
                    }
                    foreach (ColumnData data in columns)
                    {
                        ShowColumn(dataGrid_Put, data.Name, data.Show);
                        ShowColumn(dataGrid_Call, data.Name, data.Show);
                    }
                }
                else if (group == "OptionChains_ResetToDefault" + GetHashCode())
                {
                    foreach (DataGridColumn column in dataGrid_Call.Columns.Concat(dataGrid_Put.Columns))
                    {
                        column.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception e)
            {
                commonLogs.Error(this, e);
            }
        }

        private static void ShowColumn(DataGrid grid, string header, bool show)
        {
            foreach (DataGridColumn column in grid.Columns)
            {
                // The window lists the CIV and PIV columns as one row, "CIV/PIV".
                string name = column.Header?.ToString();
                if (name != null && (name == header || (header == "CIV/PIV" && (name == "CIV" || name == "PIV"))))
                {
                    column.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        private void MenuItem_ColumnSetting_Click(object sender, RoutedEventArgs e)
        {
            if (columnSettingWindow == null || !columnSettingWindow.IsLoaded)
            {
                columnSettingWindow = new ColumnSettingWindowView(this);
            }
            columnSettingWindow.Owner = Window.GetWindow(this);
            columnSettingWindow.ShowDialog();
        }

        private void dataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (OptionChainsView.gobalSetting != null && OptionChainsView.gobalSetting.OrderBoxClickType != OrderBoxClickTypeEnum.Double)
            {
                OpenOrderBox(sender as DataGrid);
            }
        }

        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (OptionChainsView.gobalSetting != null && OptionChainsView.gobalSetting.OrderBoxClickType == OrderBoxClickTypeEnum.Double)
            {
                OpenOrderBox(sender as DataGrid);
            }
        }

        /// <summary>Asks the workspace for the order box (the global setting's kind) on the clicked contract, with the
        /// chain's account, as the underlying's quote does it.</summary>
        private void OpenOrderBox(DataGrid grid)
        {
            OptionData row = grid?.SelectedItem as OptionData;
            if (row == null || string.IsNullOrEmpty(row.Symbol) || parent?.eventPlatformFactory == null)
            {
                return;
            }
            var args = new OpenWidgetEventPlatformArgs(this, Guid.Empty)
            {
                Symbol = row.Symbol,
                Args = OptionChainsView.gobalSetting.OrderBoxType,
                SyncSymbol = viewModel.SyncSymbol,
                BrokerId = parent.m_tradingAcc?.BrokerId,
                AccountId = parent.m_tradingAcc?.AccountId,
            };
            args.SetChannel(EventPlatformChannelEnum.MultiWidgetChannel);
            parent.eventPlatformFactory.FetchEventPlatform(args.EventPlatformChannel).Publish(args);
        }

        private void DataGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.VerticalChange != 0)
            {
                SyncVerticalOffset(e.VerticalOffset);
            }
        }

        private void SyncVerticalOffset(double offset)
        {
            if (isSyncingScroll)
            {
                return;
            }
            isSyncingScroll = true;
            foreach (DataGrid grid in new[] { dataGrid_Call, dataGrid_Price, dataGrid_Put })
            {
                ScrollViewer viewer = GetScrollViewer(grid);
                if (viewer != null && viewer.VerticalOffset != offset)
                {
                    viewer.ScrollToVerticalOffset(offset);
                }
            }
            isSyncingScroll = false;
        }

        private static ScrollViewer GetScrollViewer(DependencyObject element)
        {
            if (element == null)
            {
                return null;
            }
            if (element is ScrollViewer viewer)
            {
                return viewer;
            }
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                ScrollViewer found = GetScrollViewer(VisualTreeHelper.GetChild(element, i));
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public void Dispose()
        {
            Func.UnRegisterAllMessage(this);
            viewModel.UnSetServiceEvents();
        }
    }
}

/*
 * Builds the localized column headers and the matching field-name fragments for the position
 * report's RTD (real-time data) columns, and replaces the grid's built-in column sorting with a
 * custom sorter. SetRTDToList appends one display header per column to RTDHeader, and SetRTDMap
 * appends one field fragment per column to RTDList. Both lists are filled in the same 56-entry
 * order, so the header and the fragment at the same index describe the same column. The DataGrid's
 * Sorting event is routed to SmartSort, which flips the clicked column's direction and installs a
 * SmartSorter on the grid's default collection view.
 */
using System;
using System.ComponentModel;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using I4Framework;
using System.Windows.Media.Animation;

using System.Windows.Forms;//引用获得关联本机屏幕数目的类
using Newtonsoft.Json;
using CommonControl;
using Xceed.Wpf.Toolkit;
using System.Windows.Threading;
namespace Order
{
    /// <summary>
    /// UserControl4.xaml 的交互逻辑
    /// </summary>
    public partial class UserControl4 : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// 获取RTD列表
        /// </summary>
        private void SetRTDToList()
        {
            // Any exception is caught and ignored, so if one lookup throws, the Add calls after it
            // never run and RTDHeader keeps only the entries added so far.
            try
            {
                // Each header comes from Func.GetResource with a resource key and Chinese default
                // text. ToString is called on every result, so a null result would throw and be
                // caught below.
                var AccontHeader = Func.GetResource("PositionReport.k03", "投资者").ToString();//投资者
                var SymbolHeader = Func.GetResource("PositionReport.k04", "合约").ToString();//合约
                var LongHeader = Func.GetResource("PositionReport.k06", "多仓").ToString();//多仓
                var ShortHeader = Func.GetResource("PositionReport.k07", "空仓").ToString();//空仓
                var TodayLongHeader = Func.GetResource("PositionReport.k081", "今多").ToString();//今多
                var TodayShortHeader = Func.GetResource("PositionReport.k082", "今空").ToString();//今空
                var YdLongHeader = Func.GetResource("PositionReport.k091", "昨多").ToString();//昨多
                var YdShortHeader = Func.GetResource("PositionReport.k092", "昨空").ToString();//昨空
                var MSHeader = Func.GetResource("PositionReport.k12", "市值").ToString();//市值
                var PositionCostHeader = Func.GetResource("PositionReport.k13", "持仓成本").ToString();//持仓成本
                var AvgpriceHeader = Func.GetResource("PositionReport.k14", "均价").ToString();//均价
                // This header sits at position 12 and pairs with the FloatProfitByTrade fragment
                // at the same position in RTDList.
                var First_OpenProfitHeader = Func.GetResource("PositionReport.k15", "逐笔浮动盈亏").ToString();//逐笔浮动盈亏
                var MyUsedMarginHeader = Func.GetResource("PositionReport.k30", "占用保证金").ToString();//占用保证金
                var MyCommissionHeader = Func.GetResource("PositionReport.k31", "手续费").ToString();//手续费
                var LongPriceHeader = Func.GetResource("PositionReport.k39", "多仓均价").ToString();//多仓均价
                var ShortPriceHeader = Func.GetResource("PositionReport.k40", "空仓均价").ToString();//空仓均价
                var FloatProfitByDateHeader = Func.GetResource("PositionReport.k41", "逐日浮动盈亏").ToString();//逐日浮动盈亏
                var CurrencyToSystemHeader = Func.GetResource("PositionReport.k42", "币别").ToString();//币别
                var L_FrozenHeader = Func.GetResource("PositionReport.k47", "多仓冻结").ToString();//多仓冻结
                var S_FrozenHeader = Func.GetResource("PositionReport.k48", "空仓冻结").ToString();//空仓冻结
                var Long_FrozenAmountHeader = Func.GetResource("PositionReport.k49", "多头开仓冻结金额").ToString();//多头开仓冻结金额
                var Short_FrozenAmountHeader = Func.GetResource("PositionReport.k50", "空头开仓冻结金额").ToString();//空头开仓冻结金额
                var OpenVolumeHeader = Func.GetResource("PositionReport.k51", "开仓量").ToString();//开仓量
                var CloseVolumeHeader = Func.GetResource("PositionReport.k52", "平仓量").ToString();//平仓量
                var OpenAmountHeader = Func.GetResource("PositionReport.k53", "今日开仓金额").ToString();//今日开仓金额
                var CloseAmountHeader = Func.GetResource("PositionReport.k54", "今日平仓金额").ToString();//今日平仓金额
                var OpenCostHeader = Func.GetResource("PositionReport.k55", "开仓成本").ToString();//开仓成本
                var CloseProfitByDateHeader = Func.GetResource("PositionReport.k56", "逐日盯市平仓盈亏").ToString();//逐日盯市平仓盈亏
                var CloseProfitByTradeHeader = Func.GetResource("PositionReport.k57", "逐笔对冲平仓盈亏").ToString();//逐笔对冲平仓盈亏
                var PreMarginHeader = Func.GetResource("PositionReport.k58", "上次占用保证金").ToString();//上次占用保证金
                var FrozenCashHeader = Func.GetResource("PositionReport.k59", "冻结资金(权利金)").ToString();//冻结资金(权利金)
                var CashInHeader = Func.GetResource("PositionReport.k60", "当日资金差额").ToString();//当日资金差额
                var StrikeFrozenHeader = Func.GetResource("PositionReport.k61", "执行冻结").ToString();//执行冻结
                var StrikeFrozenAmountHeader = Func.GetResource("PositionReport.k62", "执行冻结金额").ToString();//执行冻结金额
                var AbandonFrozenHeader = Func.GetResource("PositionReport.k63", "放弃执行冻结").ToString();//放弃执行冻结
                var CombLong_PositionHeader = Func.GetResource("PositionReport.k641", "组合多仓").ToString();//组合多仓
                var CombShort_PositionHeader = Func.GetResource("PositionReport.k642", "组合空仓").ToString();//组合空仓
                var CombLong_FrozenHeader = Func.GetResource("PositionReport.k65", "组合多头冻结").ToString();//组合多头冻结
                var CombShort_FrozenHeader = Func.GetResource("PositionReport.k66", "组合空头冻结").ToString();//组合空头冻结
                var CoveredHeader = Func.GetResource("PositionReport.k67", "备兑仓").ToString();//备兑仓
                var TransactTimeHeader = Func.GetResource("PositionReport.k72", "更新时间").ToString();//更新时间

                // These ten headers form the second group and take positions 42 to 51, in the same
                // order as the second group of fragments in SetRTDMap.
                var WorkingLongHeader = Func.GetResource("PositionReport.k73", "委托中(多)").ToString();//委托中(多)
                var WorkingShortHeader = Func.GetResource("PositionReport.k74", "委托中(空)").ToString();//委托中(空)
                var Lock_ExecFrozenHeader = Func.GetResource("PositionReport.k76", "锁券/执行冻结").ToString();//锁券/执行冻结
                var LongAvailableHeader = Func.GetResource("PositionReport.k77", "多仓可平仓量").ToString();//多仓可平仓量
                var ShortAvailableHeader = Func.GetResource("PositionReport.k78", "空仓可平仓量").ToString();//空仓可平仓量
                var TdBuyQtyHeader = Func.GetResource("PositionReport.k79", "买成").ToString();//买成
                var TdSellQtyHeader = Func.GetResource("PositionReport.k80", "卖成").ToString();//卖成
                var TdTotalQtyHeader = Func.GetResource("PositionReport.k81", "今成交").ToString();//今成交
                var OpenPriceHeader = Func.GetResource("PositionReport.k89", "开仓均价").ToString();//开仓均价
                var AssemFrozenMarginHeader = Func.GetResource("PositionReport.k96", "冻结保证金").ToString();//冻结保证金

                // These five headers close the list at positions 52 to 56 and pair with the last
                // five fragments in SetRTDMap.
                var LongOpenPriceHeader = Func.GetResource("PositionReport.k101", "多头开仓均价").ToString();//多头开仓均价
                var ShortOpenPriceHeader = Func.GetResource("PositionReport.k102", "空头开仓均价").ToString();//空头开仓均价
                var TodayProfitHeader = Func.GetResource("PositionReport.k103", "估算当日盈亏").ToString();//估算当日盈亏
                var TdBuyAvgPriceHeader = Func.GetResource("PositionReport.k104", "当日平均买进").ToString();//当日平均买进
                var TdSellAvgPriceHeader = Func.GetResource("PositionReport.k105", "当日平均卖出").ToString();//当日平均卖出

                // Add appends and nothing clears RTDHeader first, so each further call adds
                // another 56 headers after the existing ones. The Add order, not the order of the
                // lookups above, sets each header's index.
                RTDHeader.Add(AccontHeader);
                RTDHeader.Add(SymbolHeader);
                RTDHeader.Add(LongHeader);
                RTDHeader.Add(ShortHeader);
                RTDHeader.Add(TodayLongHeader);
                RTDHeader.Add(TodayShortHeader);
                RTDHeader.Add(YdLongHeader);
                RTDHeader.Add(YdShortHeader);
                RTDHeader.Add(MSHeader);
                RTDHeader.Add(PositionCostHeader);
                RTDHeader.Add(AvgpriceHeader);
                RTDHeader.Add(First_OpenProfitHeader);
                RTDHeader.Add(MyUsedMarginHeader);
                RTDHeader.Add(MyCommissionHeader);
                RTDHeader.Add(LongPriceHeader);
                RTDHeader.Add(ShortPriceHeader);
                RTDHeader.Add(FloatProfitByDateHeader);
                RTDHeader.Add(CurrencyToSystemHeader);
                RTDHeader.Add(L_FrozenHeader);
                RTDHeader.Add(S_FrozenHeader);
                RTDHeader.Add(Long_FrozenAmountHeader);
                RTDHeader.Add(Short_FrozenAmountHeader);
                RTDHeader.Add(OpenVolumeHeader);
                RTDHeader.Add(CloseVolumeHeader);
                RTDHeader.Add(OpenAmountHeader);
                RTDHeader.Add(CloseAmountHeader);
                RTDHeader.Add(OpenCostHeader);
                RTDHeader.Add(CloseProfitByDateHeader);
                RTDHeader.Add(CloseProfitByTradeHeader);
                RTDHeader.Add(PreMarginHeader);
                RTDHeader.Add(FrozenCashHeader);
                RTDHeader.Add(CashInHeader);
                RTDHeader.Add(StrikeFrozenHeader);
                RTDHeader.Add(StrikeFrozenAmountHeader);
                RTDHeader.Add(AbandonFrozenHeader);
                RTDHeader.Add(CombLong_PositionHeader);
                RTDHeader.Add(CombShort_PositionHeader);
                RTDHeader.Add(CombLong_FrozenHeader);
                RTDHeader.Add(CombShort_FrozenHeader);
                RTDHeader.Add(CoveredHeader);
                // TransactTimeHeader is the 41st entry and ends the first group, matching the
                // TransactTime fragment at the same index.
                RTDHeader.Add(TransactTimeHeader);

                RTDHeader.Add(WorkingLongHeader);
                RTDHeader.Add(WorkingShortHeader);
                RTDHeader.Add(Lock_ExecFrozenHeader);
                RTDHeader.Add(LongAvailableHeader);
                RTDHeader.Add(ShortAvailableHeader);
                RTDHeader.Add(TdBuyQtyHeader);
                RTDHeader.Add(TdSellQtyHeader);
                RTDHeader.Add(TdTotalQtyHeader);
                RTDHeader.Add(OpenPriceHeader);
                RTDHeader.Add(AssemFrozenMarginHeader);

                RTDHeader.Add(LongOpenPriceHeader);
                RTDHeader.Add(ShortOpenPriceHeader);
                RTDHeader.Add(TodayProfitHeader);
                RTDHeader.Add(TdBuyAvgPriceHeader);
                // This is the 56th and last header, the same count SetRTDMap adds to RTDList.
                RTDHeader.Add(TdSellAvgPriceHeader);

            }
            catch (Exception error)
            {

            }
        }
        /// <summary>
        /// 获取RTD的映射
        /// </summary>
        private void SetRTDMap()
        {
            // As in SetRTDToList, any exception is swallowed and RTDList stays as filled so far.
            // Add appends without clearing, so calling this twice doubles the list.
            try
            {
                // Each entry has the same shape. For example, "\",\"" + "AccountName" + "\")"
                // yields ","AccountName"). It ends a preceding quoted argument, adds the field
                // name as another quoted argument and closes the parenthesis.
                RTDList.Add("\",\"" + "AccountName" + "\")");
                RTDList.Add("\",\"" + "Symbol" + "\")");
                RTDList.Add("\",\"" + "SumLongQty" + "\")");
                RTDList.Add("\",\"" + "SumShortQty" + "\")");
                RTDList.Add("\",\"" + "TodayLongQty" + "\")");
                RTDList.Add("\",\"" + "TodayShortQty" + "\")");
                RTDList.Add("\",\"" + "YdLongQty" + "\")");
                RTDList.Add("\",\"" + "YdShortQty" + "\")");
                // This fragment is ninth and pairs by position with MSHeader, the ninth entry in
                // RTDHeader.
                RTDList.Add("\",\"" + "MarketPrice" + "\")");
                RTDList.Add("\",\"" + "PositionCost" + "\")");
                RTDList.Add("\",\"" + "AvgPrice" + "\")");
                RTDList.Add("\",\"" + "FloatProfitByTrade" + "\")");
                RTDList.Add("\",\"" + "UsedMargin" + "\")");
                RTDList.Add("\",\"" + "Commission" + "\")");
                RTDList.Add("\",\"" + "LongAvgPrice" + "\")");
                RTDList.Add("\",\"" + "ShortAvgPrice" + "\")");
                RTDList.Add("\",\"" + "FloatProfitByDate" + "\")");
                RTDList.Add("\",\"" + "CurrencyToSystem" + "\")");
                RTDList.Add("\",\"" + "LongFrozen" + "\")");
                RTDList.Add("\",\"" + "ShortFrozen" + "\")");
                RTDList.Add("\",\"" + "LongFrozenAmount" + "\")");
                RTDList.Add("\",\"" + "ShortFrozenAmount" + "\")");
                RTDList.Add("\",\"" + "OpenVolume" + "\")");
                RTDList.Add("\",\"" + "CloseVolume" + "\")");
                RTDList.Add("\",\"" + "OpenAmount" + "\")");
                RTDList.Add("\",\"" + "CloseAmount" + "\")");
                RTDList.Add("\",\"" + "OpenCost" + "\")");
                RTDList.Add("\",\"" + "CloseProfitByDate" + "\")");
                RTDList.Add("\",\"" + "CloseProfitByTrade" + "\")");
                RTDList.Add("\",\"" + "PreMargin" + "\")");
                RTDList.Add("\",\"" + "FrozenCash" + "\")");
                RTDList.Add("\",\"" + "CashIn" + "\")");
                RTDList.Add("\",\"" + "StrikeFrozen" + "\")");
                RTDList.Add("\",\"" + "StrikeFrozenAmount" + "\")");
                RTDList.Add("\",\"" + "AbandonFrozen" + "\")");
                RTDList.Add("\",\"" + "CombLongPosition" + "\")");
                RTDList.Add("\",\"" + "CombShortPosition" + "\")");
                RTDList.Add("\",\"" + "CombLongFrozen" + "\")");
                RTDList.Add("\",\"" + "CombShortFrozen" + "\")");
                RTDList.Add("\",\"" + "Covered" + "\")");
                RTDList.Add("\",\"" + "TransactTime" + "\")");

                // This starts the second group of ten fragments, in the same order as the second
                // group of headers.
                RTDList.Add("\",\"" + "WorkingLong" + "\")");
                RTDList.Add("\",\"" + "WorkingShort" + "\")");
                RTDList.Add("\",\"" + "Lock_ExecFrozen" + "\")");
                RTDList.Add("\",\"" + "LongAvailable" + "\")");
                RTDList.Add("\",\"" + "ShortAvailable" + "\")");
                RTDList.Add("\",\"" + "TdBuyQty" + "\")");
                RTDList.Add("\",\"" + "TdSellQty" + "\")");
                RTDList.Add("\",\"" + "TdTotalQty" + "\")");
                RTDList.Add("\",\"" + "OpenPrice" + "\")");
                // The field name here is FrozenMargin, while the matching header variable is
                // AssemFrozenMarginHeader. The two are paired only by their shared index (51), not
                // by name.
                RTDList.Add("\",\"" + "FrozenMargin" + "\")");
                RTDList.Add("\",\"" + "LongOpenPrice" + "\")");
                RTDList.Add("\",\"" + "ShortOpenPrice" + "\")");
                RTDList.Add("\",\"" + "TodayProfit" + "\")");
                RTDList.Add("\",\"" + "TdBuyAvgPrice" + "\")");
                // This is the 56th fragment. Adding, removing or reordering an entry here without
                // the same change in SetRTDToList shifts every later header onto the wrong field.
                RTDList.Add("\",\"" + "TdSellAvgPrice" + "\")");
            }
            catch (Exception error)
            {
            }
        }
        /// <summary>
        /// Handles the DataGrid's Sorting event, so clicking any sortable column header lands here.
        /// </summary>
        private void myDataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Setting Handled stops the DataGrid's default sort for this click. Only the
            // SmartSorter installed below then orders the rows.
            e.Handled = true;
            // Passes only the sender and the clicked column. Direction and sort key are worked out
            // from the column itself.
            SmartSort(sender, e.Column);
        }
        /// <summary>
        /// 排序
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="column"></param>
        private void SmartSort(object sender, DataGridColumn column)
        {
            // The new direction is Ascending unless the column is already Ascending. For example,
            // an unsorted column (null) goes to Ascending, then Descending on the next click, then
            // Ascending again. Assigning it back to the column keeps the header's arrow in step.
            // Any failure in the steps below is caught and ignored, leaving the view's previous
            // order.
            try
            {
                //获得排序的方向：升序、降序
                System.ComponentModel.ListSortDirection sortDirection = (column.SortDirection != System.ComponentModel.ListSortDirection.Ascending)
                                                  ? System.ComponentModel.ListSortDirection.Ascending
                                                  : System.ComponentModel.ListSortDirection.Descending;

                //设置排序的方向 
                column.SortDirection = sortDirection;

                //获取绑定的数据源 集合视图
                var myDataGrid = sender as System.Windows.Controls.DataGrid;
                // The cast works only when the default view of ItemsSource is a
                // ListCollectionView, which is WPF's default view for IList sources. Otherwise an
                // InvalidCastException is thrown and swallowed by the catch. Setting CustomSort
                // clears any SortDescriptions on the view and re-sorts it. The SmartSorter gets
                // the new direction and the column's SortMemberPath as its key.
                ListCollectionView collectionView = (ListCollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(myDataGrid.ItemsSource);

                //按照表头所绑定的属性进行排序
                collectionView.CustomSort = new SmartSorter(sortDirection, column.SortMemberPath);
            }
            catch (Exception ex)
            {
            }

        }



    }
}

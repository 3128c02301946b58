/*
 * Defines two property bags that hold values and do no validation. LayoutSetting extends
 * ConfigJsonData with chart parameters, line styles and the last-used chart selections, such as
 * exchange, class, symbol, refresh interval and tab index. QuerySymbolParameters carries one
 * symbol request with its quantity, side, simulation page and prices.
 */
using PositionAnalyzer.Utilities;
using PositionAnalyzer.ViewModels;
using Predefine.Domains.Infrastructure.ConfigData;
using System.Diagnostics.CodeAnalysis;

namespace PositionAnalyzer.DataStruct
{
    /// <summary>
    /// Turns off the CA1508 dead-conditional-code analyzer warning for this class only; it has no
    /// effect on runtime behavior.
    /// </summary>
    [SuppressMessage("Maintainability", "CA1508:Dead conditional code")]
    internal class LayoutSetting : ConfigJsonData
    {
        /// <summary>
        /// Chart參數
        /// </summary>
        public ChartParameters ChartParameters { get; set; }

        /// <summary>
        /// 上次設定的舊值
        /// </summary>
        public LineStyleManager LineStyleManager { get; set; }

        public string Tag { get; set; }

        #region ChartSetitng
        /// <summary>
        /// 上次設定的交易所，若交易所和類別為空，則載入全部商品。
        /// </summary>
        public string ExchangeCode { get; set; }

        /// <summary>
        /// 上次設定的類別，若交易所和類別為空，則載入全部商品。
        /// </summary>
        public string ClassTypeCode { get; set; }

        /// <summary>
        /// 上次設定的FUT或OPT
        /// </summary>
        public string SymbolType { get; set; }

        public string WhatIfSettingByMonth { get; set; }

        /// <summary>
        /// 上次設定的Symbol
        /// </summary>
        public string SelectedSymbol { get; set; }

        /// <summary>
        /// 最上方的Symbol
        /// </summary>
        public string TopBarSelectedSymbol { get; set; }

        /// <summary>
        /// 是否自動刷新
        /// </summary>
        public bool IsAutoRefresh { get; set; }

        /// <summary>
        /// 是否顯示選取的Position
        /// </summary>
        public bool IsShowPosition { get; set; }

        /// <summary>
        /// 是否顯示Risk Matrix
        /// </summary>
        public bool IsShowRiskMatrix { get; set; }

        /// <summary>
        /// 自動刷新的間隔秒數
        /// </summary>
        public int AutoRefreshSecond { get; set; }

        /// <summary>
        /// 上次設定的TabIndex
        /// </summary>
        public int SimPageSelectedIndex { get; set; }

        #endregion
    }

    public class QuerySymbolParameters
    {
        public int Quantity { get; set; }
        public bool IsSims { get; set; }
        public int Side { get; set; }
        public int SimPage { get; set; }
        /// <summary>
        /// Starts as an empty string, not null, so ToString prints "Symbol:" with nothing after it
        /// when no symbol was set.
        /// </summary>
        public string Symbol { get; set; } = string.Empty;
        public decimal AvgPrice {  get; set; }
        public decimal OpenPrice { get; set; }
        /// <summary>
        /// Prints only Symbol and Quantity, so Symbol TXF with Quantity 2 gives "Symbol:TXF,
        /// Quantity:2". Side, sim flag, page and prices are left out, and two different requests
        /// can print the same text.
        /// </summary>
        public override string ToString()
        {
            return $"Symbol:{Symbol}, Quantity:{Quantity}";
        }
    }
}

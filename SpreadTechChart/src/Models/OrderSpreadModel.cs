/*
 * Describes one spread: its legs as lists of symbols, names, accounts, quantities, time-in-force
 * values and calc-only flags, plus formula text, chase ticks, active flag and tick size. The
 * properties have no behaviour, and Clone is the only method.
 */
using Puzzle.Predefine.Enum.Services.Order;

namespace SpreadTechChart.Models
{
    using System.Collections.Generic;
    // 转出来的 OrderSpread 类
    public class OrderSpreadModel
    {
        // 分类
        public string Section { get; set; }

        // Spread 的名字
        public string Name { get; set; }

        // Spread 名称
        public string SpreadSymbol { get; set; }

        // Spread 包含的合约
        public List<string> Symbols { get; set; }

        // 每隔合约名
        public List<string> SymbolNames { get; set; }

        // 每个合约显示的名
        public List<string> SymbolShowNames { get; set; }

        // spread 使用的账户
        public List<string> Accounts { get; set; }

        // Spread 公式
        public string Formula { get; set; }

        // 显示的 Spread 公式, 合约中间有空格, 好看点
        public string DisplayFormula { get; set; }

        // 追价 Tick 数
        public int ChaseTick { get; set; }

        // Spread 是否启用
        public int Active { get; set; }

        // 订单类型
        public List<TimeInForce> TimeInForces { get; set; }

        // 每条腿合约的手数
        public List<int> Qunatities { get; set; }

        public List<int> DisplayQunatities { get; set; }

        // 是否只计算 Spread
        public List<bool> OnlyCalcs { get; set; }

        // 最小间隔
        public double? TickSize { get; set; }

        /// <summary>
        /// Each list is copied with new List&lt;T&gt;(...), so adding or removing items on the
        /// clone leaves the original's lists untouched. That constructor throws
        /// ArgumentNullException on a null source, so every list property must be set before Clone
        /// is called. TickSize stays null in the copy when it was unset.
        /// </summary>
        public OrderSpreadModel Clone()
        {
            return new OrderSpreadModel()
            {
                Section = this.Section,
                Name = this.Name,
                SpreadSymbol = this.SpreadSymbol,
                Symbols = new List<string>(this.Symbols),
                SymbolNames = new List<string>(this.SymbolNames),
                SymbolShowNames = new List<string>(this.SymbolShowNames),
                Accounts = new List<string>(this.Accounts),
                Formula = this.Formula,
                DisplayFormula = this.DisplayFormula,
                ChaseTick = this.ChaseTick,
                Active = this.Active,
                TimeInForces = new List<TimeInForce>(this.TimeInForces),
                OnlyCalcs = new List<bool>(this.OnlyCalcs),
                Qunatities = new List<int>(this.Qunatities),
                DisplayQunatities = new List<int>(this.DisplayQunatities),
                TickSize = this.TickSize
            };
        }
    }
}

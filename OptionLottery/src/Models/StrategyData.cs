/*
 * Holds one strategy's input settings together with display-ready texts, status-combo state,
 * button flags and brushes for showing it in a view. There is no logic: callers fill and read
 * every member directly. The brush defaults come from static members of OptionLotteryModule,
 * brought in with using static. The class raises no change notifications, so a bound view shows a
 * changed value only after it reads the item again.
 */
using OptionLottery.ViewModels;
using System.Collections.ObjectModel;
using System.Windows.Media;
using static OptionLottery.OptionLotteryModule;

namespace OptionLottery.Models
{
    public class StrategyData
    {
        /// <summary>
        /// TabName, TDays and CDays are public fields, not properties, so WPF data binding cannot
        /// target them.
        /// </summary>
        public string TabName;
        public int intStrategyID { get; set; }
        public string StrategyID { get; set; }
        public string StrategyTag { get; set; }
        public int intStrategySN { get; set; }
        public string StrategySN { get; set; }
        public string Security { get; set; }
        public string CP { get; set; }
        public decimal Cash { get; set; }
        /// <summary>
        /// Defaults of 250 and 365 apply to each new instance and can be overwritten per strategy.
        /// </summary>
        public decimal TDays = 250;
        public decimal CDays = 365;


        public decimal OpenPriceDn { get; set; }
        public decimal OpenPriceUp { get; set; }

        public bool IsStrikePriceAt { get; set; }

        public bool IsStrikePriceIn { get; set; }

        public int StrikePriceInD { get; set; }

        public int StrikePriceInU { get; set; }

        public bool IsStrikePriceOut { get; set; }

        public int StrikePriceOutD { get; set; }

        public int StrikePriceOutU { get; set; }

        public int Type { get; set; }

        public decimal Price { get; set; }

        public string PriceType { get; set; }

        public bool IsPoint { get; set; } = false;

        public int UnderlyingChangePoint { get; set; }

        public int UnderlyingChangePer { get; set; }

        public decimal RF { get; set; }

        public decimal DY { get; set; }

        public bool IsImplied { get; set; }

        public bool IsAdjustIVPlus { get; set; }
        public decimal AdjustIV { get; set; }

        public decimal Volatility { get; set; }

        public string EndDate { get; set; }

        public decimal PriceUp { get; set; }

        public decimal PriceDown { get; set; }
        /// <summary>
        /// Each Show text starts as "-", so a row whose value was never formatted shows a dash
        /// instead of an empty cell.
        /// </summary>
        public string ShowStrategyID { get; set; } = "-";
        public string ShowMargin { get; set; } = "-";
        public string ShowProduct { get; set; } = "-";
        public string ShowCallOrPut { get; set; } = "-";
        public string ShowOpenPriceRange { get; set; } = "-";
        public string ShowStrikePriceRange { get; set; } = "-";
        public string ShowOrderPrice { get; set; } = "-";
        public string ShowCalBasis { get; set; } = "-";
        public string ShowUnderlyingChange { get; set; } = "-";
        public string ShowVolatility { get; set; } = "-";
        public Brush StatusForeground { get; set; } = Brushes.White;
        public bool StatusComboboxEnabled { get; set; } = true;
        public bool DeleteButtonEnabled { get; set; } = true;
        public bool EditButtonEnabled { get; set; } = true;
        public bool CopyButtonEnabled { get; set; } = true;
        /// <summary>
        /// These brushes are references to shared static objects, so every new instance starts out
        /// holding the same Brush instances.
        /// </summary>
        public Brush EditButton_Brush { get; set; } = EditButton_IsMouseOver_False_Brush;
        public Brush CopyButton_Brush { get; set; } = CopyButton_IsMouseOver_False_Brush;
        public Brush DeleteButton_Brush { get; set; } = DeleteButton_IsMouseOver_False_Brush;
        public Brush Strategy_OrderPriceForeground { get; set; } = StrategyDataGrid_OrderPrice_Custom_True_Foreground;
        /// <summary>
        /// StatusItem and listStatusComboBox stay null and StatusIndex stays 0 until a caller
        /// assigns them.
        /// </summary>
        public ComboBoxDataViewModel StatusItem { get; set; }
        public ObservableCollection<ComboBoxDataViewModel> listStatusComboBox { get; set; }
        public int StatusIndex { get; set; }
    }
}

/*
 * Handles quote subscriptions for a strategy-order control and defines two bindable view models
 * for it. The OrderData overload of UnSubCustomGreeks releases a symbol's quote and Greeks feeds
 * only if the symbol is in list_sub_symbols. The string overload moves a subscription from an old
 * symbol to a new one: it drops the old symbol, clears PricePLList.oldparam, and calls SubSymbol
 * for the first order in Common.orderDatas that carries the new symbol. PriceListData holds a
 * limit row plus five up and five down rows of price, volume and an integer color code. SOData
 * holds strategy summary text, button enable flags and Greek values. Both models raise
 * PropertyChanged only when a setter receives a value different from the stored one.
 */
using I4Framework;
using Microsoft.Win32;
using Newtonsoft.Json;
using NewOrderBox;
using Order;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TechApp;
using TCoreAPI;
using static I4Framework.Define;

namespace OptionTrader
{
    /// <summary>
    /// StrategyOrder.xaml 的互動邏輯
    /// </summary>
    public partial class StrategyOrder : UserControl, INotifyPropertyChanged
    {
        //取消訂閱
        private void UnSubCustomGreeks(OrderData od)
        {
            // Any exception is logged as fatal and swallowed, so the caller gets no failure
            // signal. If an API call throws, the symbol has already left list_sub_symbols.
            try
            {
                // The feeds are released only for a tracked symbol. Calling this twice for the
                // same order does nothing the second time.
                if (list_sub_symbols.Contains(od.Symbol))
                {
                    list_sub_symbols.Remove(od.Symbol);
                    // The quote feed and the Greeks feed are released with separate calls. Both
                    // calls use the same QuoteAPI handle and symbol.
                    TCoreAPI.Quote.UnSubSymbol(QuoteAPI, (int)Define.EnumSearchType.SUB_SYMBOL, od.Symbol);
                    TCoreAPI.Quote.UnSubGreeks(QuoteAPI, od.Symbol);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Unlike the OrderData overload, the two unsubscribe calls below run even when old_symbol
        /// was never in list_sub_symbols.
        /// </summary>
        public void UnSubCustomGreeks(String old_symbol, String new_symbol)
        {
            try
            {
                if (list_sub_symbols.Contains(old_symbol))
                {
                    list_sub_symbols.Remove(old_symbol);
                }
                // This runs outside the Contains check, so the API receives unsubscribe requests
                // for old_symbol in every case.
                TCoreAPI.Quote.UnSubSymbol(QuoteAPI, (int)Define.EnumSearchType.SUB_SYMBOL, old_symbol);
                TCoreAPI.Quote.UnSubGreeks(QuoteAPI, old_symbol);
                // The stored parameter string on PricePLList is emptied before the new symbol is
                // subscribed.
                PricePLList.oldparam = string.Empty;
                // The int argument selects the (string, int) overload, so this is not a recursive
                // call into this method.
                UnSubCustomGreeks(old_symbol, 0);
                // Adding only when the symbol is absent keeps list_sub_symbols free of duplicates.
                // A single Remove in the unsubscribe paths therefore clears a symbol completely.
                if (!list_sub_symbols.Contains(new_symbol))
                {
                    list_sub_symbols.Add(new_symbol);
                }
                // Only the first order whose Symbol equals new_symbol is passed to SubSymbol. If
                // no order matches, new_symbol stays in list_sub_symbols but SubSymbol is never
                // called.
                foreach (var oo in Common.orderDatas)
                {
                    if (oo.Symbol == new_symbol)
                    {
                        SubSymbol(oo);
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                // As in the other overload, failures are only logged. A throw partway through can
                // leave old_symbol removed and new_symbol neither added nor subscribed.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_FATAL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


    }

    /// <summary>
    /// 報價列表資料
    /// </summary>
    public class PriceListData : INotifyPropertyChanged
    {
        // 名稱變更時事件
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name, or does nothing when no handler is attached.
        /// Every setter passes a literal string, and that string must match the property name
        /// exactly for bindings to refresh.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Price and volume strings start as null. Only the color codes and dataobj get values
        /// here.
        /// </summary>
        public PriceListData()
        {
            // dataobj points back to this same instance, so a binding that goes through dataobj
            // reaches this object's properties.
            _dataobj = this;

            // The limit row's color code starts at 2, while every up and down row starts at 0.
            _ColorLimitPrice = 2;
            _ColorUpPrice1 = 0;
            _ColorUpPrice2 = 0;
            _ColorUpPrice3 = 0;
            _ColorUpPrice4 = 0;
            _ColorUpPrice5 = 0;
            _ColorDownPrice1 = 0;
            _ColorDownPrice2 = 0;
            _ColorDownPrice3 = 0;
            _ColorDownPrice4 = 0;
            _ColorDownPrice5 = 0;
        }

        /// <summary>
        /// Prices are kept as text. The equality check is an ordinal string comparison, so "10"
        /// replaced by "10.0" counts as a change and notifies.
        /// </summary>
        private string _LimitPrice;
        public string LimitPrice
        {
            get => _LimitPrice;
            set
            {
                // The early return skips Notify when the value is unchanged. Writing the same
                // quote repeatedly therefore causes no binding refresh.
                if (_LimitPrice == value)
                    return;
                _LimitPrice = value;
                Notify("LimitPrice");
            }
        }

        /// <summary>
        /// UpPrice1 to UpPrice5 and DownPrice1 to DownPrice5 form five levels on each side. Each
        /// level pairs with the UpVolume/DownVolume and ColorUp/ColorDown property of the same
        /// index.
        /// </summary>
        private string _UpPrice1;
        public string UpPrice1
        {
            get => _UpPrice1;
            set
            {
                if (_UpPrice1 == value)
                    return;
                _UpPrice1 = value;
                Notify("UpPrice1");
            }
        }

        private string _UpPrice2;
        public string UpPrice2
        {
            get => _UpPrice2;
            set
            {
                if (_UpPrice2 == value)
                    return;
                _UpPrice2 = value;
                Notify("UpPrice2");
            }
        }

        private string _UpPrice3;
        public string UpPrice3
        {
            get => _UpPrice3;
            set
            {
                if (_UpPrice3 == value)
                    return;
                _UpPrice3 = value;
                Notify("UpPrice3");
            }
        }

        private string _UpPrice4;
        public string UpPrice4
        {
            get => _UpPrice4;
            set
            {
                if (_UpPrice4 == value)
                    return;
                _UpPrice4 = value;
                Notify("UpPrice4");
            }
        }

        private string _UpPrice5;
        public string UpPrice5
        {
            get => _UpPrice5;
            set
            {
                if (_UpPrice5 == value)
                    return;
                _UpPrice5 = value;
                Notify("UpPrice5");
            }
        }

        /// <summary>
        /// The down rows repeat the up rows' pattern: a string field, a setter that guards on
        /// equality, and a notify call using the property's own name.
        /// </summary>
        private string _DownPrice1;
        public string DownPrice1
        {
            get => _DownPrice1;
            set
            {
                if (_DownPrice1 == value)
                    return;
                _DownPrice1 = value;
                Notify("DownPrice1");
            }
        }

        private string _DownPrice2;
        public string DownPrice2
        {
            get => _DownPrice2;
            set
            {
                if (_DownPrice2 == value)
                    return;
                _DownPrice2 = value;
                Notify("DownPrice2");
            }
        }

        private string _DownPrice3;
        public string DownPrice3
        {
            get => _DownPrice3;
            set
            {
                if (_DownPrice3 == value)
                    return;
                _DownPrice3 = value;
                Notify("DownPrice3");
            }
        }

        private string _DownPrice4;
        public string DownPrice4
        {
            get => _DownPrice4;
            set
            {
                if (_DownPrice4 == value)
                    return;
                _DownPrice4 = value;
                Notify("DownPrice4");
            }
        }

        private string _DownPrice5;
        public string DownPrice5
        {
            get => _DownPrice5;
            set
            {
                if (_DownPrice5 == value)
                    return;
                _DownPrice5 = value;
                Notify("DownPrice5");
            }
        }

        /// <summary>
        /// Color codes are ints compared by value. Setting 0 on a row that already holds 0 raises
        /// no notification.
        /// </summary>
        private int _ColorLimitPrice;
        public int ColorLimitPrice
        {
            get => _ColorLimitPrice;
            set
            {
                if (_ColorLimitPrice == value)
                    return;
                _ColorLimitPrice = value;
                Notify("ColorLimitPrice");
            }
        }

        /// <summary>
        /// ColorUpPrice1 to ColorUpPrice5 start at 0 from the constructor and change only through
        /// these setters.
        /// </summary>
        private int _ColorUpPrice1;
        public int ColorUpPrice1
        {
            get => _ColorUpPrice1;
            set
            {
                if (_ColorUpPrice1 == value)
                    return;
                _ColorUpPrice1 = value;
                Notify("ColorUpPrice1");
            }
        }

        private int _ColorUpPrice2;
        public int ColorUpPrice2
        {
            get => _ColorUpPrice2;
            set
            {
                if (_ColorUpPrice2 == value)
                    return;
                _ColorUpPrice2 = value;
                Notify("ColorUpPrice2");
            }
        }

        private int _ColorUpPrice3;
        public int ColorUpPrice3
        {
            get => _ColorUpPrice3;
            set
            {
                if (_ColorUpPrice3 == value)
                    return;
                _ColorUpPrice3 = value;
                Notify("ColorUpPrice3");
            }
        }

        private int _ColorUpPrice4;
        public int ColorUpPrice4
        {
            get => _ColorUpPrice4;
            set
            {
                if (_ColorUpPrice4 == value)
                    return;
                _ColorUpPrice4 = value;
                Notify("ColorUpPrice4");
            }
        }

        private int _ColorUpPrice5;
        public int ColorUpPrice5
        {
            get => _ColorUpPrice5;
            set
            {
                if (_ColorUpPrice5 == value)
                    return;
                _ColorUpPrice5 = value;
                Notify("ColorUpPrice5");
            }
        }

        /// <summary>
        /// ColorDownPrice1 to ColorDownPrice5 mirror the up-side color codes index for index.
        /// </summary>
        private int _ColorDownPrice1;
        public int ColorDownPrice1
        {
            get => _ColorDownPrice1;
            set
            {
                if (_ColorDownPrice1 == value)
                    return;
                _ColorDownPrice1 = value;
                Notify("ColorDownPrice1");
            }
        }

        private int _ColorDownPrice2;
        public int ColorDownPrice2
        {
            get => _ColorDownPrice2;
            set
            {
                if (_ColorDownPrice2 == value)
                    return;
                _ColorDownPrice2 = value;
                Notify("ColorDownPrice2");
            }
        }

        private int _ColorDownPrice3;
        public int ColorDownPrice3
        {
            get => _ColorDownPrice3;
            set
            {
                if (_ColorDownPrice3 == value)
                    return;
                _ColorDownPrice3 = value;
                Notify("ColorDownPrice3");
            }
        }

        private int _ColorDownPrice4;
        public int ColorDownPrice4
        {
            get => _ColorDownPrice4;
            set
            {
                if (_ColorDownPrice4 == value)
                    return;
                _ColorDownPrice4 = value;
                Notify("ColorDownPrice4");
            }
        }

        private int _ColorDownPrice5;
        public int ColorDownPrice5
        {
            get => _ColorDownPrice5;
            set
            {
                if (_ColorDownPrice5 == value)
                    return;
                _ColorDownPrice5 = value;
                Notify("ColorDownPrice5");
            }
        }


        /// <summary>
        /// Volumes are strings like the prices, so any formatting difference counts as a change.
        /// </summary>
        private string _LimitVolume;
        public string LimitVolume
        {
            get => _LimitVolume;
            set
            {
                if (_LimitVolume == value)
                    return;
                _LimitVolume = value;
                Notify("LimitVolume");
            }
        }

        /// <summary>
        /// UpVolume1 to UpVolume5 pair with UpPrice1 to UpPrice5.
        /// </summary>
        private string _UpVolume1;
        public string UpVolume1
        {
            get => _UpVolume1;
            set
            {
                if (_UpVolume1 == value)
                    return;
                _UpVolume1 = value;
                Notify("UpVolume1");
            }
        }

        private string _UpVolume2;
        public string UpVolume2
        {
            get => _UpVolume2;
            set
            {
                if (_UpVolume2 == value)
                    return;
                _UpVolume2 = value;
                Notify("UpVolume2");
            }
        }

        private string _UpVolume3;
        public string UpVolume3
        {
            get => _UpVolume3;
            set
            {
                if (_UpVolume3 == value)
                    return;
                _UpVolume3 = value;
                Notify("UpVolume3");
            }
        }

        private string _UpVolume4;
        public string UpVolume4
        {
            get => _UpVolume4;
            set
            {
                if (_UpVolume4 == value)
                    return;
                _UpVolume4 = value;
                Notify("UpVolume4");
            }
        }

        private string _UpVolume5;
        public string UpVolume5
        {
            get => _UpVolume5;
            set
            {
                if (_UpVolume5 == value)
                    return;
                _UpVolume5 = value;
                Notify("UpVolume5");
            }
        }

        /// <summary>
        /// DownVolume1 to DownVolume5 pair with DownPrice1 to DownPrice5.
        /// </summary>
        private string _DownVolume1;
        public string DownVolume1
        {
            get => _DownVolume1;
            set
            {
                if (_DownVolume1 == value)
                    return;
                _DownVolume1 = value;
                Notify("DownVolume1");
            }
        }

        private string _DownVolume2;
        public string DownVolume2
        {
            get => _DownVolume2;
            set
            {
                if (_DownVolume2 == value)
                    return;
                _DownVolume2 = value;
                Notify("DownVolume2");
            }
        }

        private string _DownVolume3;
        public string DownVolume3
        {
            get => _DownVolume3;
            set
            {
                if (_DownVolume3 == value)
                    return;
                _DownVolume3 = value;
                Notify("DownVolume3");
            }
        }

        private string _DownVolume4;
        public string DownVolume4
        {
            get => _DownVolume4;
            set
            {
                if (_DownVolume4 == value)
                    return;
                _DownVolume4 = value;
                Notify("DownVolume4");
            }
        }

        private string _DownVolume5;
        public string DownVolume5
        {
            get => _DownVolume5;
            set
            {
                if (_DownVolume5 == value)
                    return;
                _DownVolume5 = value;
                Notify("DownVolume5");
            }
        }

        /// <summary>
        /// The dataobj setter does not call Notify, so reassigning it does not refresh bindings
        /// that read it.
        /// </summary>
        private object _dataobj;
        public object dataobj
        {
            get => _dataobj;
            set => _dataobj = value;
        }
    }

    public class SOData : INotifyPropertyChanged
    {
        // 名稱變更時事件
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Same notification helper as in PriceListData. Property names are passed as literals and
        /// must match exactly.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// A new summary starts with analysis of everything off, all four buttons enabled, and the
        /// market value row hidden.
        /// </summary>
        public SOData()
        {
            _IsAnalysisAll = false;
            _AddTargetButtonEnable = true;
            _FlipButtonEnable = true;
            _AddPositionButtonEnable = true;
            _AnalysisButtonEnable = true;

            // The titles come from localized resources looked up by key with an empty default, and
            // are converted with ToString.
            _PointTitle = Func.GetResource("OptionTrader.k1802", "").ToString();
            _MarketValueTitle = Func.GetResource("OptionTrader.k1036", "").ToString();
            // The market value row stays collapsed until something sets MarketValueVisibility to a
            // visible state.
            _MarketValueVisibility = Visibility.Collapsed;

            // "{0:N2}" with 0 yields "0.00" under a culture that uses a dot as the decimal
            // separator, or "0,00" under one that uses a comma. The Greeks therefore start as
            // culture-formatted zeros rather than empty text.
            _Delta = String.Format("{0:N2}", 0);
            _Gamma = String.Format("{0:N2}", 0);
            _Theta = String.Format("{0:N2}", 0);
            _Vega = String.Format("{0:N2}", 0);
        }

        /// <summary>
        /// Starts false from the constructor. Setting false again raises nothing.
        /// </summary>
        private bool _IsAnalysisAll;
        public bool IsAnalysisAll
        {
            get => _IsAnalysisAll;
            set
            {
                if (_IsAnalysisAll == value)
                    return;
                _IsAnalysisAll = value;
                Notify("IsAnalysisAll");
            }
        }

        /// <summary>
        /// Equity and Point start as empty strings from their initializers, since the constructor
        /// does not touch them.
        /// </summary>
        private string _Equity = "";
        public string Equity
        {
            get => _Equity;
            set
            {
                if (_Equity == value)
                    return;
                _Equity = value;
                Notify("Equity");
            }
        }

        private string _Point = "";
        public string Point
        {
            get => _Point;
            set
            {
                if (_Point == value)
                    return;
                _Point = value;
                Notify("Point");
            }
        }

        /// <summary>
        /// The empty initializer is replaced in the constructor by the resource text.
        /// </summary>
        private string _PointTitle = "";
        public string PointTitle
        {
            get => _PointTitle;
            set
            {
                if (_PointTitle == value)
                    return;
                _PointTitle = value;
                Notify("PointTitle");
            }
        }

        /// <summary>
        /// The button enable flags start true. Notification fires only when a flag actually flips.
        /// </summary>
        private bool _AddTargetButtonEnable;
        public bool AddTargetButtonEnable
        {
            get => _AddTargetButtonEnable;
            set
            {
                if (_AddTargetButtonEnable == value)
                    return;
                _AddTargetButtonEnable = value;
                Notify("AddTargetButtonEnable");
            }
        }

        /// <summary>
        /// FutureHasMonth is not set in the constructor, so it starts at false.
        /// </summary>
        private bool _FutureHasMonth;
        public bool FutureHasMonth
         {
            get => _FutureHasMonth;
            set
            {
                if (_FutureHasMonth == value)
                    return;
                _FutureHasMonth = value;
                Notify("FutureHasMonth");
            }
        }

        private bool _FlipButtonEnable;
        public bool FlipButtonEnable
        {
            get => _FlipButtonEnable;
            set
            {
                if (_FlipButtonEnable == value)
                    return;
                _FlipButtonEnable = value;
                Notify("FlipButtonEnable");
            }
        }

        private bool _AddPositionButtonEnable;
        public bool AddPositionButtonEnable
        {
            get => _AddPositionButtonEnable;
            set
            {
                if (_AddPositionButtonEnable == value)
                    return;
                _AddPositionButtonEnable = value;
                Notify("AddPositionButtonEnable");
            }
        }

        private bool _AnalysisButtonEnable;
        public bool AnalysisButtonEnable
        {
            get => _AnalysisButtonEnable;
            set
            {
                if (_AnalysisButtonEnable == value)
                    return;
                _AnalysisButtonEnable = value;
                Notify("AnalysisButtonEnable");
            }
        }

        private string _MarketValue = "";
        public string MarketValue
        {
            get => _MarketValue;
            set
            {
                if (_MarketValue == value)
                    return;
                _MarketValue = value;
                Notify("MarketValue");
            }
        }

        /// <summary>
        /// The empty initializer is replaced in the constructor by resource text, the same as
        /// PointTitle.
        /// </summary>
        private string _MarketValueTitle = "";
        public string MarketValueTitle
        {
            get => _MarketValueTitle;
            set
            {
                if (_MarketValueTitle == value)
                    return;
                _MarketValueTitle = value;
                Notify("MarketValueTitle");
            }
        }

        /// <summary>
        /// Visibility is an enum, so the guard compares enum values; setting Collapsed on an
        /// already collapsed row raises nothing.
        /// </summary>
        private Visibility _MarketValueVisibility;
        public Visibility MarketValueVisibility
        {
            get => _MarketValueVisibility;
            set
            {
                if (_MarketValueVisibility == value)
                    return;
                _MarketValueVisibility = value;
                Notify("MarketValueVisibility");
            }
        }

        /// <summary>
        /// The Greeks are stored as preformatted strings. Callers must format new values
        /// themselves, and a change that shows no difference after formatting raises no
        /// notification.
        /// </summary>
        private String _Delta = "";
        public string Delta
        {
            get => _Delta;
            set
            {
                if (_Delta == value)
                    return;
                _Delta = value;
                Notify("Delta");
            }
        }

        private String _Gamma = "";
        public string Gamma
        {
            get => _Gamma;
            set
            {
                if (_Gamma == value)
                    return;
                _Gamma = value;
                Notify("Gamma");
            }
        }

        private String _Theta = "";
        public string Theta
        {
            get => _Theta;
            set
            {
                if (_Theta == value)
                    return;
                _Theta = value;
                Notify("Theta");
            }
        }

        private String _Vega = "";
        public string Vega
        {
            get => _Vega;
            set
            {
                if (_Vega == value)
                    return;
                _Vega = value;
                Notify("Vega");
            }
        }

    }
}

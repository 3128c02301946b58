/*
 * Wraps one position row for WPF binding: most properties read and write a private PositionItem
 * model and raise PropertyChanged only when the value really changes. The net position, the
 * absolute quantity and the buy/sell direction are kept in step with each other, and unless
 * CanZeroPos is set, a request to zero the position flips its sign instead. For simulated rows,
 * setting Symbol rebuilds month, strike and call/put selector lists on the UI dispatcher from the
 * class-type info and from the maps passed to SetMonthStrikeCache. Picking another selector entry
 * builds a new symbol string and hands it out through MonthChanged, StrikeChanged or
 * SymbolTypeChanged; the row's own Symbol is left unchanged. Commands and the remaining events
 * pass the row itself to subscribers, which act on it.
 */
using System.Windows.Input;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using PositionAnalyzer.DataStruct;
using PositionAnalyzer.Enums;
using PositionAnalyzer.Model;
using PositionAnalyzer.Utilities;
using System.Collections.ObjectModel;

namespace PositionAnalyzer.ViewModels
{
    public class PositionItemViewModel : BindableBase
    {
        /// <summary>
        /// Source of the futures month list used by UpdateSelector; stays null when the row is
        /// built with the bool-only constructor, so that constructor is only fit for rows whose
        /// selector never takes the futures path.
        /// </summary>
        private readonly ClassTypeInfo m_objClassTypeInfo;
        /// <summary>
        /// Only stored here; this class never reads it.
        /// </summary>
        public PositionCache PositionCache { get; }

        /// <summary>
        /// Raised only through DeleteCommand via OnDelete; the row does not remove itself from any
        /// collection, so the subscriber must do that.
        /// </summary>
        public event Action<PositionItemViewModel> Delete;
        /// <summary>
        /// Raised from the NetPos setter only, and only when the previous net position was
        /// non-zero, so moving a fresh row off zero does not raise it; UpdateNetPos never raises
        /// it.
        /// </summary>
        public event Action<PositionItemViewModel> NetPosChanged;
        /// <summary>
        /// Raised by the AvgPrice setter before its PropertyChanged, so handlers see the new value
        /// already stored in the model.
        /// </summary>
        public event Action<PositionItemViewModel> AvgPriceChanged;

        /// <summary>
        /// 交易
        /// </summary>
        public event Action<PositionItemViewModel> Transcation;

        /// <summary>
        /// Raised by the NeedAnalyze setter before PropertyChanged; the constructor's assignment
        /// can also raise it, but no handler can be attached at that point.
        /// </summary>
        public event Action<PositionItemViewModel> NeedAnalyzeChanged;

        /// <summary>
        /// 月份轉換
        /// </summary>
        public event Action<PositionItemViewModel, string> MonthChanged;

        /// <summary>
        /// 履約價轉換
        /// </summary>
        public event Action<PositionItemViewModel, string> StrikeChanged;
        /// <summary>
        /// 類型轉換
        /// </summary>
        public event Action<PositionItemViewModel, string> SymbolTypeChanged;

        /// <summary>
        /// Unlike the month, strike and type events, this one passes the current Symbol unchanged,
        /// because a price-type switch does not select a different contract.
        /// </summary>
        public event Action<PositionItemViewModel, string> PriceTypeChanged;

        #region Property
        /// <summary>
        /// This property and the plain ones after it keep no state of their own: each forwards to
        /// m_objModel and skips the notification when the new value equals the stored one, so
        /// repeated identical updates cause no UI refresh.
        /// </summary>
        public bool IsVisible
        {
            get => m_objModel.IsVisible;
            set
            {
                if (m_objModel.IsVisible == value)
                    return;
                m_objModel.IsVisible = value;
                RaisePropertyChanged(nameof(IsVisible));
            }
        }

        /// <summary>
        /// 帳號
        /// </summary>
        public string Account
        {
            get => m_objModel.Account;
            set
            {
                if (m_objModel.Account == value)
                    return;
                m_objModel.Account = value;
                RaisePropertyChanged(nameof(Account));
            }
        }

        /// <summary>
        /// 交易所
        /// </summary>
        public string Exchange
        {
            get => m_objModel.Exchange;
            set
            {
                if (m_objModel.Exchange == value)
                    return;
                m_objModel.Exchange = value;
                RaisePropertyChanged(nameof(Exchange));
            }
        }

        /// <summary>
        /// 商品代碼
        /// </summary>
        public string Symbol
        {
            get => m_objModel.Symbol;
            set
            {
                // The guard stops OnSymbolChanged from rebuilding the selectors when the same
                // symbol is assigned again.
                if (m_objModel.Symbol != value)
                {
                    // The model is written before OnSymbolChanged because that method and
                    // UpdateSelector read Symbol back to decide the increment and to parse the
                    // contract.
                    m_objModel.Symbol = value;
                    OnSymbolChanged();
                    RaisePropertyChanged(nameof(Symbol));
                }
            }
        }

        /// <summary>
        /// 商品名稱
        /// </summary>
        public string SymbolName
        {
            get => m_objModel.SymbolName;
            set
            {
                if (m_objModel.SymbolName != value)
                {
                    m_objModel.SymbolName = value;
                    RaisePropertyChanged(nameof(SymbolName));
                }
            }
        }

        /// <summary>
        /// 買進均價
        /// </summary>
        public string BuyAvg
        {
            get => m_objModel.BuyAvg;
            set
            {
                if (m_objModel.BuyAvg != value)
                {
                    m_objModel.BuyAvg = value;
                    RaisePropertyChanged(nameof(BuyAvg));
                }
            }
        }

        /// <summary>
        /// 賣出均價
        /// </summary>
        public string SellAvg
        {
            get => m_objModel.SellAvg;
            set
            {
                if (m_objModel.SellAvg != value)
                {
                    m_objModel.SellAvg = value;
                    RaisePropertyChanged(nameof(SellAvg));
                }
            }
        }

        /// <summary>
        /// 開倉平均價
        /// </summary>
        public string OpenAvg
        {
            get => m_objModel.OpenAvg;
            set
            {
                if (m_objModel.OpenAvg != value)
                {
                    m_objModel.OpenAvg = value;
                    RaisePropertyChanged(nameof(OpenAvg));
                }
            }
        }

        /// <summary>
        /// 市值
        /// </summary>
        public string MarketValue
        {
            get => m_objModel.MarketValue;
            set
            {
                if (m_objModel.MarketValue != value)
                {
                    m_objModel.MarketValue = value;
                    RaisePropertyChanged(nameof(MarketValue));
                }
            }
        }

        /// <summary>
        /// 平倉損益 (當沖損益)
        /// </summary>
        public decimal TodayProfit
        {
            get => m_objModel.TodayProfit;
            set
            {
                if (m_objModel.TodayProfit != value)
                {
                    m_objModel.TodayProfit = value;
                    RaisePropertyChanged(nameof(TodayProfit));
                }
            }
        }

        /// <summary>
        /// 浮動損益
        /// </summary>
        public decimal FloatProfitByTrade
        {
            get => m_objModel.FloatProfitByTrade;
            set
            {
                if (m_objModel.FloatProfitByTrade != value)
                {
                    m_objModel.FloatProfitByTrade = value;
                    RaisePropertyChanged(nameof(FloatProfitByTrade));
                }
            }
        }

        /// <summary>
        /// 理論平倉損益總合
        /// </summary>
        public decimal EndTheoryByTrade
        {
            get => m_objModel.EndTheoryByTrade;
            set
            {
                if (m_objModel.EndTheoryByTrade != value)
                {
                    m_objModel.EndTheoryByTrade = value;
                    RaisePropertyChanged(nameof(EndTheoryByTrade));
                }
            }
        }

        /// <summary>
        /// 理論損益總合
        /// </summary>
        public decimal TheoPnLByTrade
        {
            get => m_objModel.TheoPnLByTrade;
            set
            {
                if (m_objModel.TheoPnLByTrade != value)
                {
                    m_objModel.TheoPnLByTrade = value;
                    RaisePropertyChanged(nameof(TheoPnLByTrade));
                }
            }
        }

        /// <summary>
        /// 理論價格
        /// </summary>
        public decimal Theory
        {
            get => m_objModel.Theory;
            set
            {
                if (m_objModel.Theory != value)
                {
                    m_objModel.Theory = value;
                    RaisePropertyChanged(nameof(Theory));
                }
            }
        }

        /// <summary>
        /// 當前PNL
        /// </summary>
        public decimal CurrentPNL
        {
            get => m_objModel.CurrentPNL;
            set
            {
                if (m_objModel.CurrentPNL != value)
                {
                    m_objModel.CurrentPNL = value;
                    RaisePropertyChanged(nameof(CurrentPNL));
                }
            }
        }

        /// <summary>
        /// Forward PNL
        /// </summary>
        public decimal ForwardPNL
        {
            get => m_objModel.ForwardPNL;
            set
            {
                if (m_objModel.ForwardPNL != value)
                {
                    m_objModel.ForwardPNL = value;
                    RaisePropertyChanged(nameof(ForwardPNL));
                }
            }
        }

        /// <summary>
        /// Delta
        /// </summary>
        public decimal Delta
        {
            get => m_objModel.Delta;
            set
            {
                if (m_objModel.Delta != value)
                {
                    m_objModel.Delta = value;
                    RaisePropertyChanged(nameof(Delta));
                }
            }
        }

        /// <summary>
        /// Gamma
        /// </summary>
        public decimal Gamma
        {
            get => m_objModel.Gamma;
            set
            {
                if (m_objModel.Gamma != value)
                {
                    m_objModel.Gamma = value;
                    RaisePropertyChanged(nameof(Gamma));
                }
            }
        }

        /// <summary>
        /// Gamma 1%
        /// </summary>
        public decimal Gamma1PercentageDollar
        {
            get => m_objModel.Gamma1PercentageDollar;
            set
            {
                if (m_objModel.Gamma1PercentageDollar != value)
                {
                    m_objModel.Gamma1PercentageDollar = value;
                    RaisePropertyChanged(nameof(Gamma1PercentageDollar));
                }
            }
        }

        /// <summary>
        /// Delta 1%
        /// </summary>
        public decimal Delta1PercentageDollar
        {
            get => m_objModel.Delta1PercentageDollar;
            set
            {
                if (m_objModel.Delta1PercentageDollar != value)
                {
                    m_objModel.Delta1PercentageDollar = value;
                    RaisePropertyChanged(nameof(Delta1PercentageDollar));
                }
            }
        }

        /// <summary>
        /// Vanna 1%
        /// </summary>
        public decimal Vanna1PercentageDollar
        {
            get => m_objModel.Vanna1PercentageDollar;
            set
            {
                if (m_objModel.Vanna1PercentageDollar != value)
                {
                    m_objModel.Vanna1PercentageDollar = value;
                    RaisePropertyChanged(nameof(Vanna1PercentageDollar));
                }
            }
        }

        /// <summary>
        /// Charm
        /// </summary>
        public decimal Charm
        {
            get => m_objModel.Charm;
            set
            {
                if (m_objModel.Charm != value)
                {
                    m_objModel.Charm = value;
                    RaisePropertyChanged(nameof(Charm));
                }
            }
        }

        /// <summary>
        /// Vanna
        /// </summary>
        public decimal Vanna
        {
            get => m_objModel.Vanna;
            set
            {
                if (m_objModel.Vanna != value)
                {
                    m_objModel.Vanna = value;
                    RaisePropertyChanged(nameof(Vanna));
                }
            }
        }

        /// <summary>
        /// Vomma
        /// </summary>
        public decimal Vomma
        {
            get => m_objModel.Vomma;
            set
            {
                if (m_objModel.Vomma != value)
                {
                    m_objModel.Vomma = value;
                    RaisePropertyChanged(nameof(Vomma));
                }
            }
        }

        /// <summary>
        /// Speed
        /// </summary>
        public decimal Speed
        {
            get => m_objModel.Speed;
            set
            {
                if (m_objModel.Speed != value)
                {
                    m_objModel.Speed = value;
                    RaisePropertyChanged(nameof(Speed));
                }
            }
        }

        /// <summary>
        /// Zomma
        /// </summary>
        public decimal Zomma
        {
            get => m_objModel.Zomma;
            set
            {
                if (m_objModel.Zomma != value)
                {
                    m_objModel.Zomma = value;
                    RaisePropertyChanged(nameof(Zomma));
                }
            }
        }

        /// <summary>
        /// Theta
        /// </summary>
        public decimal Theta
        {
            get => m_objModel.Theta;
            set
            {
                if (m_objModel.Theta != value)
                {
                    m_objModel.Theta = value;
                    RaisePropertyChanged(nameof(Theta));
                }
            }
        }

        /// <summary>
        /// Vega
        /// </summary>
        public decimal Vega
        {
            get => m_objModel.Vega;
            set
            {
                if (m_objModel.Vega != value)
                {
                    m_objModel.Vega = value;
                    RaisePropertyChanged(nameof(Vega));
                }
            }
        }

        /// <summary>
        /// Rho
        /// </summary>
        public decimal Rho
        {
            get => m_objModel.Rho;
            set
            {
                if (m_objModel.Rho != value)
                {
                    m_objModel.Rho = value;
                    RaisePropertyChanged(nameof(Rho));
                }
            }
        }

        /// <summary>
        /// 時間價值
        /// </summary>
        public decimal TimeValue
        {
            get => m_objModel.TimeValue;
            set
            {
                if (m_objModel.TimeValue != value)
                {
                    m_objModel.TimeValue = value;
                    RaisePropertyChanged(nameof(TimeValue));
                }
            }
        }

        /// <summary>
        /// 當前PNL字串
        /// </summary>
        public string CurrentPNLString
        {
            get => m_objModel.CurrentPNLString;
            set
            {
                if (m_objModel.CurrentPNLString != value)
                {
                    m_objModel.CurrentPNLString = value;
                    RaisePropertyChanged(nameof(CurrentPNLString));
                }
            }
        }

        /// <summary>
        /// Forward PNL字串
        /// </summary>
        public string ForwardPNLString
        {
            get => m_objModel.ForwardPNLString;
            set
            {
                if (m_objModel.ForwardPNLString != value)
                {
                    m_objModel.ForwardPNLString = value;
                    RaisePropertyChanged(nameof(ForwardPNLString));
                }
            }
        }

        /// <summary>
        /// 理論價格字串
        /// </summary>
        public string TheoryString
        {
            get => m_objModel.TheoryString;
            set
            {
                if (m_objModel.TheoryString != value)
                {
                    m_objModel.TheoryString = value;
                    RaisePropertyChanged(nameof(TheoryString));
                }
            }
        }

        /// <summary>
        /// Delta字串
        /// </summary>
        public string DeltaString
        {
            get => m_objModel.DeltaString;
            set
            {
                if (m_objModel.DeltaString != value)
                {
                    m_objModel.DeltaString = value;
                    RaisePropertyChanged(nameof(DeltaString));
                }
            }
        }

        /// <summary>
        /// PosDelta字串
        /// </summary>
        public string PosDeltaString
        {
            get => m_objModel.PosDeltaString;
            set
            {
                if (m_objModel.PosDeltaString != value)
                {
                    m_objModel.PosDeltaString = value;
                    RaisePropertyChanged(nameof(PosDeltaString));
                }
            }
        }

        /// <summary>
        /// Gamma字串
        /// </summary>
        public string GammaString
        {
            get => m_objModel.GammaString;
            set
            {
                if (m_objModel.GammaString != value)
                {
                    m_objModel.GammaString = value;
                    RaisePropertyChanged(nameof(GammaString));
                }
            }
        }

        /// <summary>
        /// Gamma 1%字串
        /// </summary>
        public string Gamma1PercentageDollarString
        {
            get => m_objModel.Gamma1PercentageDollarString;
            set
            {
                if (m_objModel.Gamma1PercentageDollarString != value)
                {
                    m_objModel.Gamma1PercentageDollarString = value;
                    RaisePropertyChanged(nameof(Gamma1PercentageDollarString));
                }
            }
        }

        /// <summary>
        /// Delta 1%字串
        /// </summary>
        public string Delta1PercentageDollarString
        {
            get => m_objModel.Delta1PercentageDollarString;
            set
            {
                if (m_objModel.Delta1PercentageDollarString != value)
                {
                    m_objModel.Delta1PercentageDollarString = value;
                    RaisePropertyChanged(nameof(Delta1PercentageDollarString));
                }
            }
        }

        /// <summary>
        /// Vanna 1%字串
        /// </summary>
        public string Vanna1PercentageDollarString
        {
            get => m_objModel.Vanna1PercentageDollarString;
            set
            {
                if (m_objModel.Vanna1PercentageDollarString != value)
                {
                    m_objModel.Vanna1PercentageDollarString = value;
                    RaisePropertyChanged(nameof(Vanna1PercentageDollarString));
                }
            }
        }

        /// <summary>
        /// Charm字串
        /// </summary>
        public string CharmString
        {
            get => m_objModel.CharmString;
            set
            {
                if (m_objModel.CharmString != value)
                {
                    m_objModel.CharmString = value;
                    RaisePropertyChanged(nameof(CharmString));
                }
            }
        }

        /// <summary>
        /// Vanna字串
        /// </summary>
        public string VannaString
        {
            get => m_objModel.VannaString;
            set
            {
                if (m_objModel.VannaString != value)
                {
                    m_objModel.VannaString = value;
                    RaisePropertyChanged(nameof(VannaString));
                }
            }
        }

        /// <summary>
        /// Vomma字串
        /// </summary>
        public string VommaString
        {
            get => m_objModel.VommaString;
            set
            {
                if (m_objModel.VommaString != value)
                {
                    m_objModel.VommaString = value;
                    RaisePropertyChanged(nameof(VommaString));
                }
            }
        }

        /// <summary>
        /// Speed字串
        /// </summary>
        public string SpeedString
        {
            get => m_objModel.SpeedString;
            set
            {
                if (m_objModel.SpeedString != value)
                {
                    m_objModel.SpeedString = value;
                    RaisePropertyChanged(nameof(SpeedString));
                }
            }
        }

        /// <summary>
        /// Zomma字串
        /// </summary>
        public string ZommaString
        {
            get => m_objModel.ZommaString;
            set
            {
                if (m_objModel.ZommaString != value)
                {
                    m_objModel.ZommaString = value;
                    RaisePropertyChanged(nameof(ZommaString));
                }
            }
        }

        /// <summary>
        /// Theta字串
        /// </summary>
        public string ThetaString
        {
            get => m_objModel.ThetaString;
            set
            {
                if (m_objModel.ThetaString != value)
                {
                    m_objModel.ThetaString = value;
                    RaisePropertyChanged(nameof(ThetaString));
                }
            }
        }

        /// <summary>
        /// Vega字串
        /// </summary>
        public string VegaString
        {
            get => m_objModel.VegaString;
            set
            {
                if (m_objModel.VegaString != value)
                {
                    m_objModel.VegaString = value;
                    RaisePropertyChanged(nameof(VegaString));
                }
            }
        }

        /// <summary>
        /// Rho字串
        /// </summary>
        public string RhoString
        {
            get => m_objModel.RhoString;
            set
            {
                if (m_objModel.RhoString != value)
                {
                    m_objModel.RhoString = value;
                    RaisePropertyChanged(nameof(RhoString));
                }
            }
        }

        /// <summary>
        /// 時間價值字串
        /// </summary>
        public string TimeValueString
        {
            get => m_objModel.TimeValueString;
            set
            {
                if (m_objModel.TimeValueString != value)
                {
                    m_objModel.TimeValueString = value;
                    RaisePropertyChanged(nameof(TimeValueString));
                }
            }
        }

        /// <summary>
        /// 平倉損益 (當沖損益)
        /// </summary>
        public string TodayProfitString
        {
            get => m_objModel.TodayProfitString;
            set
            {
                if (m_objModel.TodayProfitString != value)
                {
                    m_objModel.TodayProfitString = value;
                    RaisePropertyChanged(nameof(TodayProfitString));
                }
            }
        }

        /// <summary>
        /// 浮動損益
        /// </summary>
        public string FloatProfitByTradeString
        {
            get => m_objModel.FloatProfitByTradeString;
            set
            {
                if (m_objModel.FloatProfitByTradeString != value)
                {
                    m_objModel.FloatProfitByTradeString = value;
                    RaisePropertyChanged(nameof(FloatProfitByTradeString));
                }
            }
        }

        /// <summary>
        /// 理論平倉損益總合字串
        /// </summary>
        public string EndTheoryByTradeString
        {
            get => m_objModel.EndTheoryByTradeString;
            set
            {
                if (m_objModel.EndTheoryByTradeString != value)
                {
                    m_objModel.EndTheoryByTradeString = value;
                    RaisePropertyChanged(nameof(EndTheoryByTradeString));
                }
            }
        }

        /// <summary>
        /// 理論損益總合字串
        /// </summary>
        public string TheoPnLByTradeString
        {
            get => m_objModel.TheoPnLByTradeString;
            set
            {
                if (m_objModel.TheoPnLByTradeString != value)
                {
                    m_objModel.TheoPnLByTradeString = value;
                    RaisePropertyChanged(nameof(TheoPnLByTradeString));
                }
            }
        }

        #region Symbol 欄位更新

        /// <summary>
        /// 類型
        /// </summary>
        public string SymbolType
        {
            get => m_objModel.SymbolType;
            set
            {
                if (m_objModel.SymbolType != value)
                {
                    m_objModel.SymbolType = value;
                    RaisePropertyChanged(nameof(SymbolType));
                }
            }
        }

        /// <summary>
        /// 履約價
        /// </summary>
        public string Strike
        {
            get => m_objModel.Strike;
            set
            {
                if (m_objModel.Strike != value)
                {
                    m_objModel.Strike = value;
                    RaisePropertyChanged(nameof(Strike));
                }
            }
        }

        /// <summary>
        /// 到期日
        /// </summary>
        public string EndDate
        {
            get => m_objModel.EndDate;
            set
            {
                if (m_objModel.EndDate != value)
                {
                    m_objModel.EndDate = value;
                    RaisePropertyChanged(nameof(EndDate));
                }
            }
        }

        /// <summary>
        /// 委託買進口數
        /// </summary>
        public string BuyQty
        {
            get => m_objModel.BuyQty;
            set
            {
                if (m_objModel.BuyQty != value)
                {
                    m_objModel.BuyQty = value;
                    RaisePropertyChanged(nameof(BuyQty));
                }
            }
        }

        /// <summary>
        /// 委託賣出口數
        /// </summary>
        public string SellQty
        {
            get => m_objModel.SellQty;
            set
            {
                if (m_objModel.SellQty != value)
                {
                    m_objModel.SellQty = value;
                    RaisePropertyChanged(nameof(SellQty));
                }
            }
        }

        /// <summary>
        /// 參考波動度
        /// </summary>
        public string ImpVol
        {
            get => m_objModel.ImpVol;
            set
            {
                if (m_objModel.ImpVol != value)
                {
                    m_objModel.ImpVol = value;
                    RaisePropertyChanged(nameof(ImpVol));
                }
            }
        }

        /// <summary>
        /// 成交價
        /// </summary>
        public string LastPrice
        {
            get => m_objModel.LastPrice;
            set
            {
                if (m_objModel.LastPrice != value)
                {
                    m_objModel.LastPrice = value;
                    RaisePropertyChanged(nameof(LastPrice));
                }
            }
        }

        /// <summary>
        /// 每點價值
        /// </summary>
        public string PointValue
        {
            get => m_objModel.PointValue;
            set
            {
                if (m_objModel.PointValue != value)
                {
                    m_objModel.PointValue = value;
                    RaisePropertyChanged(nameof(PointValue));
                }
            }
        }
        #endregion

        /// <summary>
        /// 淨倉
        /// </summary>
        public int NetPos
        {
            get => m_objModel.NetPos;
            set
            {
                // Identical values return early, so NetPosChanged and the three notifications fire
                // only on a real change.
                if (m_objModel.NetPos != value)
                {
                    // The old value is kept so that, after the model is overwritten, the setter
                    // can still tell whether the position was previously zero.
                    var netPos = m_objModel.NetPos;
                    //淨倉0，交換淨倉最初設定正負號
                    if (!CanZeroPos && value == 0)
                        value = m_objModel.NetPos * -1;
                    // Example with CanZeroPos false and a stored NetPos of 3: assigning 0 becomes
                    // -3, Quantity becomes 3 and BSType becomes Sell. With CanZeroPos true, 0 is
                    // stored as is and the else branch below marks it Sell.
                    m_objModel.NetPos = value;
                    // Quantity and BSType are written to the model directly rather than through
                    // their setters, because those setters assign NetPos again and would re-enter
                    // this setter.
                    m_objModel.Quantity = Math.Abs(value);
                    if (value > 0)
                        m_objModel.BSType = BSType.Buy;
                    else
                        m_objModel.BSType = BSType.Sell;
                    // Goes through the NetPosString property so the displayed text is refreshed as
                    // well.
                    NetPosString = value.ToString();
                    // A fresh or zeroed row that gets its first non-zero position stays silent;
                    // only later changes reach NetPosChanged subscribers.
                    if (netPos != 0)
                        NetPosChanged?.Invoke(this);
                    RaisePropertyChanged(nameof(NetPos));
                    RaisePropertyChanged(nameof(Quantity));
                    RaisePropertyChanged(nameof(BSType));
                }
            }
        }

        /// <summary>
        /// 買賣口數
        /// </summary>
        public int Quantity
        {
            get => m_objModel.Quantity;
            set
            {
                // The model is updated first, then NetPos is derived from the current direction;
                // the NetPos setter writes Math.Abs of the result back, so Quantity ends up
                // consistent with NetPos.
                if (m_objModel.Quantity != value)
                {
                    m_objModel.Quantity = value;
                    // Example with BSType Sell, stored NetPos -5, CanZeroPos false and Quantity
                    // set to 0: NetPos is asked for 0, the zero rule turns it into 5, so the row
                    // ends as Buy 5 and Quantity reads 5 again.
                    if (BSType == BSType.Buy)
                        NetPos = value;
                    else if (BSType == BSType.Sell)
                        NetPos = -value;
                    RaisePropertyChanged(nameof(Quantity));
                }
            }
        }

        /// <summary>
        /// 淨倉顯示
        /// </summary>
        public string NetPosString
        {
            get => m_objModel.NetPosString;
            set
            {
                // Unlike most setters here, PropertyChanged is raised even when the text is
                // unchanged, so assigning the same value still refreshes bindings.
                if (m_objModel.NetPosString != value)
                    m_objModel.NetPosString = value;
                RaisePropertyChanged(nameof(NetPosString));
            }
        }

        public int NetPosIncrement
        {
            get => m_objModel.NetPosIncrement;
            set
            {
                // Same pattern as NetPosString: the notification is raised whether or not the
                // value changed. The value is set to 100 or 1 by OnSymbolChanged.
                if (m_objModel.NetPosIncrement != value)
                    m_objModel.NetPosIncrement = value;
                RaisePropertyChanged(nameof(NetPosIncrement));
            }
        }

        /// <summary>
        /// 是否需要分析
        /// </summary>
        public bool NeedAnalyze
        {
            get => m_objModel.NeedAnalyze;
            set
            {
                if (m_objModel.NeedAnalyze != value)
                {
                    m_objModel.NeedAnalyze = value;
                    NeedAnalyzeChanged?.Invoke(this);
                    RaisePropertyChanged(nameof(NeedAnalyze));
                }
            }
        }

        /// <summary>
        /// 是否為模擬倉
        /// </summary>
        public bool IsSim
        {
            get => m_objModel.IsSim;
            set
            {
                if (m_objModel.IsSim != value)
                {
                    m_objModel.IsSim = value;

                    RaisePropertyChanged(nameof(IsSim));
                }
            }
        }

        /// <summary>
        /// 淨倉是否可以為0
        /// </summary>
        public bool CanZeroPos
        {
            // Read by both the NetPos setter and the non-forced path of UpdateNetPos; when false,
            // a requested zero is replaced by the negated previous position.
            get => m_objModel.CanZeroPos;
            set
            {
                if (m_objModel.CanZeroPos != value)
                {
                    m_objModel.CanZeroPos = value;
                    RaisePropertyChanged(nameof(CanZeroPos));
                }
            }
        }

        /// <summary>
        /// 是否顯示價格類型
        /// </summary>
        public bool IsShowPriceType
        {
            get => m_objModel.IsShowPriceType;
            set
            {
                if (m_objModel.IsShowPriceType != value)
                {
                    m_objModel.IsShowPriceType = value;
                    RaisePropertyChanged(nameof(IsShowPriceType));
                }
            }
        }

        /// <summary>
        /// 均價
        /// </summary>
        public decimal AvgPrice
        {
            get => m_objModel.AvgPrice;
            set
            {
                if (m_objModel.AvgPrice != value)
                {
                    m_objModel.AvgPrice = value;
                    // The event fires before PropertyChanged, and only when the stored decimal
                    // differs.
                    AvgPriceChanged?.Invoke(this);
                    RaisePropertyChanged(nameof(AvgPrice));
                }
            }
        }

        /// <summary>
        /// 開倉均價
        /// </summary>
        public decimal OpenPrice { get; set; }

        /// <summary>
        /// 檔位
        /// </summary>
        public decimal TickSize
        {
            get => m_objModel.TickSize;
            set
            {
                if (m_objModel.TickSize != value)
                {
                    m_objModel.TickSize = value;
                    RaisePropertyChanged(nameof(TickSize));
                }
            }
        }

        /// <summary>
        /// 當前月份
        /// </summary>
        public ComboBoxItem SelectedMonth
        {
            get => m_objModel.SelectedMonth;
            set
            {
                // ComboBoxItem instances are compared by reference, so choosing an item with the
                // same text but a different instance still counts as a change.
                if (m_objModel.SelectedMonth != value)
                {
                    // Assigning through this property runs OnSelectedMonth and so raises
                    // MonthChanged; UpdateSelector writes the model field directly instead, to
                    // mark the current month without asking for a symbol switch.
                    m_objModel.SelectedMonth = value;
                    OnSelectedMonth();
                    RaisePropertyChanged(nameof(SelectedMonth));
                }
            }
        }

        /// <summary>
        /// 當前履約價
        /// </summary>
        public ComboBoxItem SelectedStrike
        {
            get => m_objModel.SelectedStrike;
            set
            {
                if (m_objModel.SelectedStrike != value)
                {
                    m_objModel.SelectedStrike = value;
                    OnSelectedStrike();
                    RaisePropertyChanged(nameof(SelectedStrike));
                }
            }
        }

        /// <summary>
        /// 當前商品類型(Call/Put)
        /// </summary>
        public ComboBoxItem SelectedSymbolType
        {
            get => m_objModel.SelectedSymbolType;
            set
            {
                if (m_objModel.SelectedSymbolType != value)
                {
                    m_objModel.SelectedSymbolType = value;
                    OnSelectedSymbolType();
                    RaisePropertyChanged(nameof(SelectedSymbolType));
                }
            }
        }

        /// <summary>
        /// Setting the price type raises PriceTypeChanged before PropertyChanged.
        /// </summary>
        public PriceType SelectedPriceType
        {
            get => m_objModel.SelectedPriceType;
            set
            {
                if (m_objModel.SelectedPriceType != value)
                {
                    m_objModel.SelectedPriceType = value;
                    PriceTypeChanged?.Invoke(this, Symbol);
                    RaisePropertyChanged(nameof(SelectedPriceType));
                }
            }
        }

        /// <summary>
        /// 月份列表
        /// </summary>
        public ObservableCollection<ComboBoxItem> MonthList
        {
            get => m_objModel.MonthList;
            set
            {
                // Compared by reference; UpdateSelector only clears and refills the existing
                // collections, so bindings to these instances stay attached after a rebuild.
                if (m_objModel.MonthList != value)
                {
                    m_objModel.MonthList = value;
                    RaisePropertyChanged(nameof(MonthList));
                }
            }
        }

        /// <summary>
        /// 履約價列表
        /// </summary>
        public ObservableCollection<ComboBoxItem> StrikeList
        {
            get => m_objModel.StrikeList;
            set
            {
                if (m_objModel.StrikeList != value)
                {
                    m_objModel.StrikeList = value;
                    RaisePropertyChanged(nameof(StrikeList));
                }
            }
        }

        /// <summary>
        /// 商品類型列表(Call/Put)
        /// </summary>
        public ObservableCollection<ComboBoxItem> SymbolTypeList
        {
            get => m_objModel.SymbolTypeList;
            set
            {
                if (m_objModel.SymbolTypeList != value)
                {
                    m_objModel.SymbolTypeList = value;
                    RaisePropertyChanged(nameof(SymbolTypeList));
                }
            }
        }

        /// <summary>
        /// 交易方向
        /// </summary>
        public BSType BSType
        {
            get => m_objModel.BSType;
            set
            {
                if (m_objModel.BSType != value)
                {
                    // The direction is stored first, then NetPos is rebuilt as plus or minus
                    // Quantity; the NetPos setter derives BSType again from the sign. Example:
                    // Quantity 4 and switching to Sell gives NetPos -4 and BSType Sell.
                    m_objModel.BSType = value;
                    if (value == BSType.Buy)
                        NetPos = Quantity;
                    else if (value == BSType.Sell)
                        NetPos = -Quantity;
                    RaisePropertyChanged(nameof(BSType));
                }
            }
        }
        #endregion

        #region Command

        /// <summary>
        /// Executing the command only raises Transcation with this row; the subscriber carries out
        /// the action.
        /// </summary>
        private readonly RelayCommand m_objTranscationCommand;
        public ICommand TranscationCommand => m_objTranscationCommand;

        private readonly RelayCommand m_objDeleteCommand;
        public ICommand DeleteCommand => m_objDeleteCommand;

        public ICommand SymbolChangeCommand => m_objDeleteCommand;
        #endregion

        #region Symbol 相關
        /// <summary>
        /// Plain property with no change notification; holds the parsed call/put code ("C" or "P"
        /// as set by OnSelectedSymbolType) and is updated by UpdateSelector and
        /// OnSelectedSymbolType.
        /// </summary>
        public string CallPut { get; set; }
        #endregion

        #region construct
        /// <summary>
        /// The chained bool constructor runs first, so every default is already in place;
        /// m_objClassTypeInfo and PositionCache are still null while that body runs and only get
        /// their values afterwards.
        /// </summary>
        public PositionItemViewModel(ClassTypeInfo objClassTypeInfo, PositionCache positionCache, bool bIsSim) : this(bIsSim)
        {
            m_objClassTypeInfo = objClassTypeInfo;
            PositionCache = positionCache;
            
        }

        /// <summary>
        /// Field initializers run before either constructor body, so the model exists when the
        /// property setters in the constructor write to it.
        /// </summary>
        private readonly PositionItem m_objModel = new PositionItem();
        /// <summary>
        /// Fills each display field with "-" and each numeric field with zero, so an empty row
        /// shows placeholders rather than blanks; ClearDataWithBlank uses "" instead.
        /// </summary>
        public PositionItemViewModel(bool bIsSim)
        {
            // IsSim is assigned before any code that reads it; the Symbol assignment below
            // bypasses the setter, so no selector rebuild runs during construction.
            IsVisible = true;
            NeedAnalyze = true;
            IsSim = bIsSim;
            IsShowPriceType = true;
            NetPosIncrement = 1;
            // Written to the model directly, skipping the Symbol setter and therefore
            // OnSymbolChanged and UpdateSelector, which need the dispatcher and the class-type
            // info.
            m_objModel.Symbol = "";
            Account = "-";
            Exchange = "-";
            SymbolName = "-";
            BuyAvg = "-";
            SellAvg = "-";
            OpenAvg = "-";
            MarketValue = "-";
            TodayProfit = decimal.Zero;
            EndTheoryByTrade = decimal.Zero;
            TheoPnLByTrade = decimal.Zero;
            Theory = decimal.Zero;
            FloatProfitByTrade = decimal.Zero;
            CurrentPNL = decimal.Zero;
            ForwardPNL = decimal.Zero;
            Delta = decimal.Zero;
            Gamma = decimal.Zero;
            Gamma1PercentageDollar = decimal.Zero;
            Delta1PercentageDollar = decimal.Zero;
            Vanna1PercentageDollar = decimal.Zero;
            Charm = decimal.Zero;
            Vanna = decimal.Zero;
            Vomma = decimal.Zero;
            Speed = decimal.Zero;
            Zomma = decimal.Zero;
            Theta = decimal.Zero;
            Vega = decimal.Zero;
            Rho = decimal.Zero;
            TimeValue = decimal.Zero;
            TodayProfitString = "-";
            FloatProfitByTradeString = "-";
            EndTheoryByTradeString = "-";
            TheoPnLByTradeString = "-";
            TheoryString = "-";
            CurrentPNLString = "-";
            ForwardPNLString = "-";
            PosDeltaString = "-";
            DeltaString = "-";
            GammaString = "-";
            Gamma1PercentageDollarString = "-";
            Delta1PercentageDollarString = "-";
            Vanna1PercentageDollarString = "-";
            CharmString = "-";
            VannaString = "-";
            VommaString = "-";
            SpeedString = "-";
            ZommaString = "-";
            ThetaString = "-";
            VegaString = "-";
            RhoString = "-";
            TimeValueString = "-";
            SymbolType = "-";
            Strike = "-";
            EndDate = "-";
            BuyQty = "-";
            SellQty = "-";
            ImpVol = "-";
            LastPrice = "-";
            PointValue = "-";
            // Non-forced, so nothing happens if the model already holds 0; with CanZeroPos false
            // and a non-zero value, the sign would be flipped instead of cleared.
            UpdateNetPos(0,false);
            NetPosString = "0";
            // Leaves the increment at 0 until a Symbol is assigned, which sets it to 100 or 1.
            NetPosIncrement = 0;
            AvgPrice = decimal.Zero;
            OpenPrice = decimal.Zero;
            TickSize = decimal.Zero;
            // The three lists are created once here; later rebuilds clear them in place.
            MonthList = new ObservableCollection<ComboBoxItem>();
            StrikeList = new ObservableCollection<ComboBoxItem>();
            SymbolTypeList = new ObservableCollection<ComboBoxItem>();
            // Both commands use only an execute action, so any can-execute behaviour comes from
            // RelayCommand itself.
            m_objTranscationCommand = new RelayCommand(OnTranscation);
            m_objDeleteCommand = new RelayCommand(OnDelete);
        }
        #endregion

        /// <summary>
        /// Changes the direction without touching NetPos or Quantity, unlike the BSType setter,
        /// which rebuilds NetPos from Quantity.
        /// </summary>
        public void UpdateBSType(BSType bsType)
        {
            if (m_objModel.BSType != bsType)
            {
                m_objModel.BSType = bsType;
                RaisePropertyChanged(nameof(BSType));
            }
        }

        /// <summary>
        /// Updates NetPos, its text and Quantity together without changing BSType or raising
        /// NetPosChanged, for callers that set the position without triggering the handlers
        /// attached to the setter.
        /// </summary>
        public void UpdateNetPos(int netPos, bool forceUpdate = false)
        {
            // The forced path stores the value exactly, zero included, bypassing both the equality
            // check and the CanZeroPos rule; ClearDataWithBlank depends on this to reset to 0.
            if (forceUpdate)
            {
                m_objModel.NetPos = netPos;
                m_objModel.NetPosString = netPos.ToString();
                m_objModel.Quantity = Math.Abs(netPos);
                RaisePropertyChanged(nameof(NetPos));
                RaisePropertyChanged(nameof(NetPosString));
                RaisePropertyChanged(nameof(Quantity));
                return;
            }
            if (m_objModel.NetPos != netPos)
            {
                //淨倉0，交換淨倉最初設定正負號
                if (!CanZeroPos && netPos == 0)
                    netPos = m_objModel.NetPos * -1;
                m_objModel.NetPos = netPos;
                m_objModel.NetPosString = netPos.ToString();
                m_objModel.Quantity = Math.Abs(netPos);
                RaisePropertyChanged(nameof(NetPos));
                RaisePropertyChanged(nameof(NetPosString));
                RaisePropertyChanged(nameof(Quantity));
            }
        }

        /// <summary>
        /// Keeps the caller's dictionary references rather than copies, so later changes made to
        /// them by the caller are visible here. They must be set before an option symbol is
        /// assigned to a simulated row, because UpdateSelector and OnSelectedStrike index them.
        /// </summary>
        public void SetMonthStrikeCache(Dictionary<string, List<string>> monthToStrike,
            Dictionary<string, HashSet<string>> strikeToMonth,
            Dictionary<string, string> strikeToAdj)
        {
            m_mapMonthToStrike = monthToStrike;
            m_mapStrikeToMonth = strikeToMonth;
            m_mapStrikeToAdj = strikeToAdj;
        }

        /// <summary>
        /// Resets the same fields as the constructor but to empty strings instead of "-". Symbol,
        /// the selector lists, IsSim, CanZeroPos and NeedAnalyze are left untouched.
        /// </summary>
        public void ClearDataWithBlank()
        {
            Account = "";
            Exchange = "";
            SymbolName = "";
            BuyAvg = "";
            SellAvg = "";
            OpenAvg = "";
            MarketValue = "";
            TodayProfit = decimal.Zero;
            EndTheoryByTrade = decimal.Zero;
            TheoPnLByTrade = decimal.Zero;
            Theory = decimal.Zero;
            FloatProfitByTrade = decimal.Zero;
            CurrentPNL = decimal.Zero;
            ForwardPNL = decimal.Zero;
            Delta = decimal.Zero;
            Gamma = decimal.Zero;
            Gamma1PercentageDollar = decimal.Zero;
            Delta1PercentageDollar = decimal.Zero;
            Vanna1PercentageDollar = decimal.Zero;
            Charm = decimal.Zero;
            Vanna = decimal.Zero;
            Vomma = decimal.Zero;
            Speed = decimal.Zero;
            Zomma = decimal.Zero;
            Theta = decimal.Zero;
            Vega = decimal.Zero;
            Rho = decimal.Zero;
            TimeValue = decimal.Zero;
            TodayProfitString = "";
            FloatProfitByTradeString = "";
            EndTheoryByTradeString = "";
            TheoPnLByTradeString = "";
            TheoryString = "";
            CurrentPNLString = "";
            ForwardPNLString = "";
            PosDeltaString = "";
            DeltaString = "";
            GammaString = "";
            Gamma1PercentageDollarString = "";
            Delta1PercentageDollarString = "";
            Vanna1PercentageDollarString = "";
            CharmString = "";
            VannaString = "";
            VommaString = "";
            SpeedString = "";
            ZommaString = "";
            ThetaString = "";
            VegaString = "";
            RhoString = "";
            TimeValueString = "";
            SymbolType = "";
            Strike = "";
            EndDate = "";
            BuyQty = "";
            SellQty = "";
            ImpVol = "";
            LastPrice = "";
            PointValue = "";
            // Forced so the position really becomes 0 even when CanZeroPos is false.
            UpdateNetPos(0, true);
            NetPosIncrement = 0;
            AvgPrice = decimal.Zero;
            OpenPrice = decimal.Zero;
            TickSize = decimal.Zero;
            // Runs after UpdateNetPos, which writes "0" into NetPosString; reversing the order
            // would leave "0" showing.
            NetPosString = "";
        }

        #region Event Handler
        /// <summary>
        /// Command target for TranscationCommand; with no subscriber the null-conditional call does
        /// nothing.
        /// </summary>
        private void OnTranscation()
        {
            Transcation?.Invoke(this);
        }
        private void OnDelete()
        {
            Delete?.Invoke(this);
        }

        /// <summary>
        /// Runs on every real Symbol change; the increment is set before the selector rebuild is
        /// queued.
        /// </summary>
        private void OnSymbolChanged()
        {
            // A symbol containing "TC.S." steps the net position by 100, any other symbol by 1.
            if (Symbol.Contains("TC.S."))
                NetPosIncrement = 100;
            else
                NetPosIncrement = 1;
            UpdateSelector();
        }

        /// <summary>
        /// Rebuilds the selector lists for simulated rows only. Parsing happens on the calling
        /// thread; clearing and refilling the lists is queued with InvokeAsync, so the lists are
        /// not yet updated when this method returns.
        /// </summary>
        private void UpdateSelector()
        {
            if (!IsSim)
                return;
            // The parse result is captured by the lambda, so the queued work uses the symbol as it
            // was at this call, even if Symbol changes before the dispatcher runs it.
            var objSymbolInfo = GlobalFunction.ParseTCoreSymbol(Symbol);
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // The lists are cleared before the null check, so an unparsable symbol leaves all
                // three selectors empty.
                StrikeList.Clear();
                MonthList.Clear();
                SymbolTypeList.Clear();
                if (objSymbolInfo == null)
                    return;
                // The futures path needs a non-empty month and reads from m_objClassTypeInfo,
                // which is only set by the three-argument constructor.
                if (objSymbolInfo.Type == "F" && !string.IsNullOrEmpty(objSymbolInfo.Month))
                {
                    var month = GlobalFunction.GetSymbolMonth(objSymbolInfo);
                    foreach (var strMonth in m_objClassTypeInfo.MonthList)
                    {
                        // "000000" entries in the class month list are never offered as choices.
                        if (strMonth == "000000")
                            continue;
                        // The display text drops the first two characters, for example "123456"
                        // shows as "3456", while the comparison below still uses the full
                        // six-character entry.
                        var objComboBox = new ComboBoxItem { Content = strMonth.Substring(2) };
                        MonthList.Add(objComboBox);
                        // Writes the model field, not SelectedMonth, so OnSelectedMonth does not
                        // run and no MonthChanged event is raised just for showing the current
                        // month.
                        if (strMonth == month)
                            m_objModel.SelectedMonth = objComboBox;
                    }
                }
                else if (objSymbolInfo.Type == "O")
                {
                    // Months for an option come from the strike-to-month map, so only months that
                    // list this strike are offered; the month is turned into display form first so
                    // it matches the map's entries.
                    if (objSymbolInfo.Strike != null && m_mapStrikeToMonth.ContainsKey(objSymbolInfo.Strike))
                    {
                        var month = GlobalFunction.ConvertMonthToDisplay(GlobalFunction.GetSymbolMonth(objSymbolInfo));
                        foreach (var strMonth in m_mapStrikeToMonth[objSymbolInfo.Strike])
                        {
                            // Both "000000" and "0000" entries are skipped.
                            if (strMonth == "000000" || strMonth == "0000")
                                continue;
                            var objComboBox = new ComboBoxItem { Content = strMonth };
                            MonthList.Add(objComboBox);
                            if (strMonth == month)
                                m_objModel.SelectedMonth = objComboBox;
                        }
                    }

                    // The strike list is the full strike set of the current month, looked up by
                    // the display form of the month; an unknown month leaves the list empty and
                    // nothing selected.
                    if (objSymbolInfo != null && objSymbolInfo.Strike != null)
                    {
                        var strMonth = GlobalFunction.ConvertMonthToDisplay(GlobalFunction.GetSymbolMonth(objSymbolInfo));
                        if (m_mapMonthToStrike.ContainsKey(strMonth))
                            foreach (var strStrike in m_mapMonthToStrike[strMonth])
                            {
                                var objComboBox = new ComboBoxItem { Content = strStrike };
                                StrikeList.Add(objComboBox);
                                // The match is an exact string comparison with the parsed strike,
                                // so differently formatted strike text selects nothing.
                                if (strStrike == objSymbolInfo.Strike)
                                    m_objModel.SelectedStrike = objComboBox;
                            }
                    }

                    // Call/put choices appear only when the parsed symbol carries a call/put code,
                    // so futures keep an empty type list.
                    if (objSymbolInfo != null && objSymbolInfo.CallPut != null)
                    {
                        var objCallItem = new ComboBoxItem { Content = "Call" };
                        var objPutItem = new ComboBoxItem { Content = "Put" };

                        SymbolTypeList.Add(objCallItem);
                        SymbolTypeList.Add(objPutItem);
                        // CallPut is refreshed here without a change notification.
                        CallPut = objSymbolInfo.CallPut;
                        // Any code other than "C" selects Put.
                        if (objSymbolInfo.CallPut == "C")
                            m_objModel.SelectedSymbolType = objCallItem;
                        else
                            m_objModel.SelectedSymbolType = objPutItem;
                    }
                }
                // Selections were written straight to the model, so these notifications are what
                // make the bound combo boxes show the rebuilt lists and choices; they are also
                // raised when the symbol did not parse.
                RaisePropertyChanged(nameof(SelectedMonth));
                RaisePropertyChanged(nameof(SelectedStrike));
                RaisePropertyChanged(nameof(SelectedSymbolType));
                RaisePropertyChanged(nameof(MonthList));
                RaisePropertyChanged(nameof(StrikeList));
                RaisePropertyChanged(nameof(SymbolTypeList));
            });
        }

        /// <summary>
        /// For simulated rows, disables each selector entry whose resulting symbol string is
        /// already in arrSymbol. Each entry is checked against a freshly parsed copy of the current
        /// symbol, so the changes made for one entry do not carry over into the next.
        /// </summary>
        public void RemoveSelectorBySymbol(HashSet<string> arrSymbol)
        {
            if (!IsSim)
                return;
            for (var i = 0; i < MonthList.Count; ++i)
            {
                var objSymbolInfo = GlobalFunction.ParseTCoreSymbol(Symbol);
                var strMonth = (string)MonthList[i].Content;
                // Keeps the first two characters of the parsed month and appends the entry's
                // display text, rebuilding the full month string that the entry stands for.
                objSymbolInfo.Month = objSymbolInfo.Month.Remove(2) + strMonth;
                // A display month containing "W" maps to a weekly variety: "MX" plus the entry's
                // last character without call/put, "TX" plus it with call/put; the month is then
                // cut at the "W".
                if (strMonth.Contains("W"))
                {
                    if (string.IsNullOrEmpty(objSymbolInfo.CallPut))
                        objSymbolInfo.Variety = $"MX{((string)MonthList[i].Content).Last()}";
                    else
                        objSymbolInfo.Variety = $"TX{((string)MonthList[i].Content).Last()}";
                    objSymbolInfo.Month = objSymbolInfo.Month.Remove(objSymbolInfo.Month.IndexOf('W'));
                    MonthList[i].IsEnabled = !arrSymbol.Contains(objSymbolInfo.ToString());
                }
                else if (objSymbolInfo.Variety == "SR_MS")
                {
                    // For an SR_MS symbol, an entry containing "MS" keeps the SR_MS variety with
                    // "MS" removed from the month; any other entry is checked as plain "SR".
                    if (objSymbolInfo.Month.Contains("MS"))
                        objSymbolInfo.Month = objSymbolInfo.Month.Replace("MS", "");
                    else
                        objSymbolInfo.Variety = "SR";
                    MonthList[i].IsEnabled = !arrSymbol.Contains(objSymbolInfo.ToString());
                }
                else
                {
                    // Otherwise a weekly TX variety is turned back into its monthly form, TXF for
                    // futures and TXO for options, before the lookup.
                    if (GlobalFunction.CheckVarietyIsTXWeek(objSymbolInfo.Variety, out _))
                    {
                        if (string.IsNullOrEmpty(objSymbolInfo.CallPut))
                            objSymbolInfo.Variety = "TXF";
                        else
                            objSymbolInfo.Variety = "TXO";
                    }

                    MonthList[i].IsEnabled = !arrSymbol.Contains(objSymbolInfo.ToString());
                }
            }

            for (var i = 0; i < StrikeList.Count; ++i)
            {
                var objSymbolInfo = GlobalFunction.ParseTCoreSymbol(Symbol);
                // Only the strike differs from the current symbol, so an entry is disabled when
                // the same contract at that strike is already held.
                objSymbolInfo.Strike = (string)StrikeList[i].Content;
                StrikeList[i].IsEnabled = !arrSymbol.Contains(objSymbolInfo.ToString());
            }

            for (var i = 0; i < SymbolTypeList.Count; ++i)
            {
                var objSymbolInfo = GlobalFunction.ParseTCoreSymbol(Symbol);
                // Any content other than "Call" is treated as "P".
                var strCallPut = (string)SymbolTypeList[i].Content == "Call" ? "C" : "P";
                objSymbolInfo.CallPut = strCallPut;
                SymbolTypeList[i].IsEnabled = !arrSymbol.Contains(objSymbolInfo.ToString());
            }  
        }

        /// <summary>
        /// For simulated rows, turns the chosen month entry into a full symbol string and raises
        /// MonthChanged with it; the row's Symbol stays as it was, so a subscriber must apply the
        /// new symbol. A symbol that does not parse raises nothing.
        /// </summary>
        private void OnSelectedMonth()
        {
            if (IsSim)
            {
                var objSymbolInfo = GlobalFunction.ParseTCoreSymbol(Symbol);
                if (objSymbolInfo != null)
                {
                    var strMonth = (string)SelectedMonth.Content;
                    // Same month rebuild as in RemoveSelectorBySymbol: the first two characters of
                    // the parsed month plus the display text.
                    objSymbolInfo.Month = objSymbolInfo.Month.Substring(0, 2) + strMonth;
                    // Weekly entry: the variety becomes "MX" or "TX" followed by the entry's last
                    // character, chosen by whether the symbol has a call/put code, and the month
                    // is cut at the "W".
                    if (strMonth.Contains("W"))
                    {
                        if (string.IsNullOrEmpty(objSymbolInfo.CallPut))
                            objSymbolInfo.Variety = $"MX{((string)SelectedMonth.Content).Last()}";
                        else
                            objSymbolInfo.Variety = $"TX{((string)SelectedMonth.Content).Last()}";
                        // IndexOf cannot return -1 here because this branch is entered only when
                        // the text contains "W", and the first two characters come from the parsed
                        // month.
                        objSymbolInfo.Month = objSymbolInfo.Month.Remove(objSymbolInfo.Month.IndexOf('W'));
                    }
                    else if (!strMonth.Contains("MS") && objSymbolInfo.Variety == "SR_MS")
                        objSymbolInfo.Variety = "SR";
                    else if (strMonth.Contains("MS") && objSymbolInfo.Variety != "SR_MS")
                    {
                        // Moving from a non-SR_MS variety to an "MS" entry switches the variety to
                        // SR_MS and strips "MS" from the month string.
                        objSymbolInfo.Variety = "SR_MS";
                        objSymbolInfo.Month = objSymbolInfo.Month.Replace("MS", "");
                    }
                    else
                    {
                        // Any other entry moves a weekly TX variety back to TXF for futures or TXO
                        // for options, matching how the lookups in RemoveSelectorBySymbol build
                        // their monthly symbols.
                        if (GlobalFunction.CheckVarietyIsTXWeek(objSymbolInfo.Variety, out _))
                        {
                            if (string.IsNullOrEmpty(objSymbolInfo.CallPut))
                                objSymbolInfo.Variety = "TXF";
                            else
                                objSymbolInfo.Variety = "TXO";
                        }
                    }
                    // The new symbol string is built by the parsed symbol object's ToString, the
                    // same form RemoveSelectorBySymbol compares against arrSymbol.
                    MonthChanged?.Invoke(this, objSymbolInfo.ToString());
                }
            }
        }

        /// <summary>
        /// Month in display form mapped to the strikes offered for that month; used to fill
        /// StrikeList.
        /// </summary>
        private Dictionary<string, List<string>> m_mapMonthToStrike;
        /// <summary>
        /// Strike mapped to the months in which it is listed; used to fill MonthList for options.
        /// </summary>
        private Dictionary<string, HashSet<string>> m_mapStrikeToMonth;
        /// <summary>
        /// Strike mapped to a suffix that OnSelectedStrike adds to or removes from the variety when
        /// moving between strikes whose suffixes differ.
        /// </summary>
        private Dictionary<string, string> m_mapStrikeToAdj;
        /// <summary>
        /// For simulated rows, builds the symbol for the chosen strike and raises StrikeChanged.
        /// Both the current and the chosen strike must be keys of the adjustment map, because the
        /// dictionary indexer throws on a missing key.
        /// </summary>
        private void OnSelectedStrike()
        {
            if (IsSim)
            {
                var objSymbolInfo = GlobalFunction.ParseTCoreSymbol(Symbol);
                var strStrike = (string)SelectedStrike.Content;
                if (objSymbolInfo != null)
                {
                    // The variety is changed only when the two strikes carry different suffixes.
                    if (m_mapStrikeToAdj[objSymbolInfo.Strike] != m_mapStrikeToAdj[strStrike])
                    {
                        // From a strike with an empty suffix, the new strike's suffix is appended
                        // to the variety; otherwise the last character of the variety is removed.
                        // Example: an empty suffix on the old strike and "A" on the new one turns
                        // "TXO" into "TXOA"; going back removes the "A".
                        if (string.IsNullOrEmpty(m_mapStrikeToAdj[objSymbolInfo.Strike]))
                            objSymbolInfo.Variety += m_mapStrikeToAdj[strStrike];
                        else
                            objSymbolInfo.Variety = objSymbolInfo.Variety.Remove(objSymbolInfo.Variety.Length - 1, 1);
                    }

                    // The strike is replaced after the variety change, and the result is passed
                    // out through StrikeChanged without being applied to Symbol.
                    objSymbolInfo.Strike = strStrike;
                    StrikeChanged?.Invoke(this, objSymbolInfo.ToString());
                }
            }
        }

        /// <summary>
        /// For simulated option rows, switches the call/put code and raises SymbolTypeChanged with
        /// the rebuilt symbol; futures, whose parsed CallPut is null, raise nothing.
        /// </summary>
        private void OnSelectedSymbolType()
        {
            if (IsSim)
            {
                var objSymbolInfo = GlobalFunction.ParseTCoreSymbol(Symbol);
                var strCallPut = (string)SelectedSymbolType.Content;
                // The check is on the parsed symbol's own call/put code, so a symbol without one
                // ignores the selection even though the list holds Call and Put items.
                if (objSymbolInfo != null && objSymbolInfo.CallPut != null)
                {
                    if (strCallPut == "Call")
                        objSymbolInfo.CallPut = "C";
                    else
                        objSymbolInfo.CallPut = "P";
                    // CallPut is updated locally before the event, so handlers already read the
                    // new code here while Symbol still holds the old contract.
                    CallPut = objSymbolInfo.CallPut;
                    SymbolTypeChanged?.Invoke(this, objSymbolInfo.ToString());
                }
            }
        }
        #endregion


        /// <summary>
        /// Text form with the symbol, direction and signed net position, for example "Symbol:X,
        /// BSType:Sell, NetPos:-3".
        /// </summary>
        public override string ToString()
        {
            return $"Symbol:{Symbol}, BSType:{BSType}, NetPos:{NetPos}";
        }
    }
}

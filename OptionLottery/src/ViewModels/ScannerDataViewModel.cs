/*
 * Wraps one scanner record for display: it keeps the raw fields in a ScannerData model and raises
 * change notifications when a property actually changes value. Update merges a dynamic report into
 * that model. Top-level fields come from the report itself, and the remaining fields come from its
 * nested "Data" member. Many values are reformatted before they are stored, such as dates, times,
 * percentages and labelled prices. A field that is missing or empty in a report leaves the
 * previous value in place, so a series of partial reports builds up one row.
 */
using System.Runtime.CompilerServices;

namespace OptionLottery.ViewModels
{
    using System;
    using System.Linq;
    using OptionLottery.Models;

    public class ScannerDataViewModel : ViewModelBase
    {
        /// <summary>
        /// Looks up a public property by its exact, case-sensitive name through reflection, so
        /// callers can read or write any property below by string; a name with no matching property
        /// makes GetProperty return null and the access throws.
        /// </summary>
        public object this[string propertyName]
        {
            get { return typeof(ScannerDataViewModel).GetProperty(propertyName).GetValue(this, null); }
            set { typeof(ScannerDataViewModel).GetProperty(propertyName).SetValue(this, value, null); }
        }

        /// <summary>
        /// Sole backing store for every property in this class; the view model keeps no copy of its
        /// own, so reading a property always returns what the model holds.
        /// </summary>
        private ScannerData m_objModel = new ScannerData();

        public string StrategyType
        {
            get => this.m_objModel.StrategyType;
            set
            {
                // Skipping equal values means assigning the same string again raises no
                // notification; strings compare by content here.
                if (this.m_objModel.StrategyType == value)
                    return;
                this.m_objModel.StrategyType = value;
                this.OnPropertyChanged("StrategyType");
            }
        }

        public string StrategyID
        {
            get => this.m_objModel.StrategyID;
            set
            {
                if (this.m_objModel.StrategyID == value)
                    return;
                this.m_objModel.StrategyID = value;
                this.OnPropertyChanged("StrategyID");
            }
        }

        public string StrategySN
        {
            get => this.m_objModel.StrategySN;
            set
            {
                if (this.m_objModel.StrategySN == value)
                    return;
                this.m_objModel.StrategySN = value;
                this.OnPropertyChanged("StrategySN");
            }
        }

        public string MsgType
        {
            get => this.m_objModel.MsgType;
            set
            {
                if (this.m_objModel.MsgType == value)
                    return;
                this.m_objModel.MsgType = value;
                this.OnPropertyChanged("MsgType");
            }
        }

        public string ShowStrategyID
        {
            get => this.m_objModel.ShowStrategyID;
            set
            {
                if (this.m_objModel.ShowStrategyID == value)
                    return;
                this.m_objModel.ShowStrategyID = value;
                this.OnPropertyChanged("ShowStrategyID");
            }
        }

        public string Symbol
        {
            get => this.m_objModel.Symbol;
            set
            {
                if (this.m_objModel.Symbol == value)
                    return;
                this.m_objModel.Symbol = value;
                this.OnPropertyChanged("Symbol");
            }
        }

        public string Date
        {
            get => this.m_objModel.Date;
            set
            {
                if (this.m_objModel.Date == value)
                    return;
                this.m_objModel.Date = value;
                this.OnPropertyChanged("Date");
            }
        }

        public string Time
        {
            get => this.m_objModel.Time;
            set
            {
                if (this.m_objModel.Time == value)
                    return;
                this.m_objModel.Time = value;
                this.OnPropertyChanged("Time");
            }
        }

        public string OpenPrice
        {
            get => this.m_objModel.OpenPrice;
            set
            {
                if (this.m_objModel.OpenPrice == value)
                    return;
                this.m_objModel.OpenPrice = value;
                this.OnPropertyChanged("OpenPrice");
            }
        }

        public string TheoryPrice
        {
            get => this.m_objModel.TheoryPrice;
            set
            {
                if (this.m_objModel.TheoryPrice == value)
                    return;
                this.m_objModel.TheoryPrice = value;
                this.OnPropertyChanged("TheoryPrice");
            }
        }

        public string UnderlyingSymbol
        {
            get => this.m_objModel.UnderlyingSymbol;
            set
            {
                if (this.m_objModel.UnderlyingSymbol == value)
                    return;
                this.m_objModel.UnderlyingSymbol = value;
                this.OnPropertyChanged("UnderlyingSymbol");
            }
        }

        public string UnderlyingPrice
        {
            get => this.m_objModel.UnderlyingPrice;
            set
            {
                if (this.m_objModel.UnderlyingPrice == value)
                    return;
                this.m_objModel.UnderlyingPrice = value;
                this.OnPropertyChanged("UnderlyingPrice");
            }
        }

        public string UnderlyingChange
        {
            get => this.m_objModel.UnderlyingChange;
            set
            {
                if (this.m_objModel.UnderlyingChange == value)
                    return;
                this.m_objModel.UnderlyingChange = value;
                this.OnPropertyChanged("UnderlyingChange");
            }
        }

        public string Volatility
        {
            get => this.m_objModel.Volatility;
            set
            {
                if (this.m_objModel.Volatility == value)
                    return;
                this.m_objModel.Volatility = value;
                this.OnPropertyChanged("Volatility");
            }
        }

        public string RF
        {
            get => this.m_objModel.RF;
            set
            {
                if (this.m_objModel.RF == value)
                    return;
                this.m_objModel.RF = value;
                this.OnPropertyChanged("RF");
            }
        }

        public string DY
        {
            get => this.m_objModel.DY;
            set
            {
                if (this.m_objModel.DY == value)
                    return;
                this.m_objModel.DY = value;
                this.OnPropertyChanged("DY");
            }
        }

        public string EndDate
        {
            get => this.m_objModel.EndDate;
            set
            {
                if (this.m_objModel.EndDate == value)
                    return;
                this.m_objModel.EndDate = value;
                this.OnPropertyChanged("EndDate");
            }
        }

        public string PriceUpOrDn
        {
            get => this.m_objModel.PriceUpOrDn;
            set
            {
                if (this.m_objModel.PriceUpOrDn == value)
                    return;
                this.m_objModel.PriceUpOrDn = value;
                this.OnPropertyChanged("PriceUpOrDn");
            }
        }

        public string OpenPriceOK
        {
            get => this.m_objModel.OpenPriceOK;
            set
            {
                if (this.m_objModel.OpenPriceOK == value)
                    return;
                this.m_objModel.OpenPriceOK = value;
                this.OnPropertyChanged("OpenPriceOK");
            }
        }

        public string Stamp
        {
            get => this.m_objModel.Stamp;
            set
            {
                if (this.m_objModel.Stamp == value)
                    return;
                this.m_objModel.Stamp = value;
                this.OnPropertyChanged("Stamp");
            }
        }

        public System.Windows.Media.Brush ScannerForeground
        {
            get => this.m_objModel.ScannerForeground;
            set
            {
                // Brush has no equality operator of its own, so this compares references and any
                // different Brush instance counts as a change.
                if (this.m_objModel.ScannerForeground == value)
                    return;
                this.m_objModel.ScannerForeground = value;
                this.OnPropertyChanged("ScannerForeground");
            }
        }

        public int SegType
        {
            get => this.m_objModel.SegType;
            set
            {
                if (this.m_objModel.SegType == value)
                    return;
                this.m_objModel.SegType = value;
                this.OnPropertyChanged("SegType");
            }
        }

        public void Update(dynamic dyReport)
        {
            try
            {
                string property = null;

                // Each lookup assigns the found value or re-assigns the current one; because
                // setters ignore equal values, an absent field neither changes the model nor
                // raises a notification.
                this.StrategyType = IsExistInDynamic(dyReport, "StrategyType", out property) ? property : this.StrategyType;
                this.StrategyID = IsExistInDynamic(dyReport, "StrategyID", out property) ? property : this.StrategyID;
                this.StrategySN = IsExistInDynamic(dyReport, "StrategySN", out property) ? property : this.StrategySN;
                this.MsgType = IsExistInDynamic(dyReport, "MsgType", out property) ? property : this.MsgType;
                // ShowStrategyID is the third underscore-separated segment, e.g. "A_B_C_D" gives
                // "C"; with fewer than three segments or an empty ID it keeps its previous value.
                if (!string.IsNullOrEmpty(this.StrategyID))
                {
                    var arrSeg = this.StrategyID.Split('_');
                    if (arrSeg.Count() >= 3)
                    {
                        this.ShowStrategyID = this.StrategyID.Split('_')[2];
                    }
                }
                // Everything from here on reads from the nested "Data" member; if the report has
                // no such member the indexer throws, and the catch below ends the update with only
                // the top-level fields applied.
                this.Symbol = IsExistInDynamic(dyReport["Data"], "Symbol", out property) ? property : this.Symbol;
                string strDate = IsExistInDynamic(dyReport["Data"], "Date", out property) ? property : null;
                if (!string.IsNullOrEmpty(strDate))
                {
                    // Inserting at index 6 before index 4 keeps the first insert from shifting the
                    // second: "12345678" becomes "123456/78", then "1234/56/78". A value shorter
                    // than six characters throws here and aborts the rest of Update.
                    this.Date = strDate.Insert(6, "/").Insert(4, "/");
                }
                string strTime = IsExistInDynamic(dyReport["Data"], "Time", out property) ? property : null;
                if (!string.IsNullOrEmpty(strTime))
                {
                    // A five-digit time is treated as missing its leading zero, e.g. "12345"
                    // becomes "012345" and then "01:23:45"; any length other than five or six
                    // leaves Time unchanged.
                    if (strTime.Length == 5)
                    {
                        strTime = "0" + strTime;
                    }

                    if (strTime.Length == 6)
                    {
                        this.Time = strTime.Insert(4, ":").Insert(2, ":");
                    }
                }

                this.OpenPrice = IsExistInDynamic(dyReport["Data"], "OpenPrice", out property) ? property : this.OpenPrice;
                string strTheoryPrice = IsExistInDynamic(dyReport["Data"], "TheoryPrice", out property) ? property : null;
                if (!string.IsNullOrEmpty(strTheoryPrice))
                {
                    // Zero is handled apart because the "#.##" format renders a zero decimal as an
                    // empty string.
                    if(strTheoryPrice.Equals("0"))
                    {
                        this.TheoryPrice = "0";
                    }
                    else
                    {
                        decimal dCalc = 0;
                        // A value that fails to parse leaves dCalc at 0 and so also becomes an
                        // empty string. Otherwise the value is rounded to at most two places with
                        // no leading zero, e.g. "12.3456" gives "12.35" and "0.5" gives ".5";
                        // parsing and formatting both follow the current culture.
                        decimal.TryParse(strTheoryPrice, out dCalc);
                        this.TheoryPrice = dCalc.ToString("#.##");
                    }

                }
                this.UnderlyingSymbol = IsExistInDynamic(dyReport["Data"], "UnderlyingSymbol", out property) ? property : this.UnderlyingSymbol;
                string strUnderlyingPriceType = IsExistInDynamic(dyReport["Data"], "PriceType", out property) ? property : null;
                string strUnderlyingPrice = IsExistInDynamic(dyReport["Data"], "UnderlyingPrice", out property) ? property : null;
                string strUnderlyingChange = IsExistInDynamic(dyReport["Data"], "UnderlyingChange", out property) ? property : null;
                string strUnderlyingChangeP = IsExistInDynamic(dyReport["Data"], "UnderlyingChange%", out property) ? property : null;
                // PriceType selects a one-character label prefix; a type outside the four cases
                // leaves UnderlyingPrice unchanged, while a missing type stores the bare price.
                if (!string.IsNullOrEmpty(strUnderlyingPrice))
                {
                    if (!string.IsNullOrEmpty(strUnderlyingPriceType))
                    {
                        switch (strUnderlyingPriceType)
                        {
                            case "O":
                                this.UnderlyingPrice = "開: " + strUnderlyingPrice;
                                break;
                            case "L":
                                this.UnderlyingPrice = "新: " + strUnderlyingPrice;
                                break;
                            case "Y":
                                this.UnderlyingPrice = "昨: " + strUnderlyingPrice;
                                break;
                            case "R":
                                this.UnderlyingPrice = "結: " + strUnderlyingPrice;
                                break;
                        }
                    }
                    else
                    {
                        this.UnderlyingPrice = strUnderlyingPrice;
                    }
                }

                // An absolute change takes precedence; the percentage form is used only when no
                // absolute value came, e.g. "1.5" is stored as "1.5%".
                if (!string.IsNullOrEmpty(strUnderlyingChange))
                {
                    this.UnderlyingChange = strUnderlyingChange;
                }
                else if (!string.IsNullOrEmpty(strUnderlyingChangeP))
                {
                    this.UnderlyingChange = strUnderlyingChangeP + "%";
                }

                string strVol = IsExistInDynamic(dyReport["Data"], "Volatility", out property) ? property : null;
                if (!string.IsNullOrEmpty(strVol))
                {
                    // Only the exact string "-1" gets the first prefix, shown as that prefix
                    // followed by "-1%"; every other non-empty value gets the second prefix.
                    if (strVol.Equals("-1"))
                    {
                        this.Volatility = "雲: " + strVol + "%";
                    }
                    else
                    {
                        this.Volatility = "自: " + strVol + "%";
                    }
                }

                string strRF = IsExistInDynamic(dyReport["Data"], "RF", out property) ? property : null;
                if (!string.IsNullOrEmpty(strRF))
                {
                    this.RF = strRF + "%";
                }
                
                string strDY = IsExistInDynamic(dyReport["Data"], "DY", out property) ? property : null;
                if (!string.IsNullOrEmpty(strDY))
                {
                    this.DY = strDY + "%";
                }

                // EndDate is assembled from up to three optional parts in a fixed order. For
                // example, Days "30", type "T" and EndDate "12345678" give "30 交易日 (1234/56/78)".
                string strEndDate = "";
                string strDays = IsExistInDynamic(dyReport["Data"], "Days", out property) ? property : null;
                string strEndDateType = IsExistInDynamic(dyReport["Data"], "EndDateType", out property) ? property : null;
                string strEndDay = IsExistInDynamic(dyReport["Data"], "EndDate", out property) ? property : null;
                if (!string.IsNullOrEmpty(strDays))
                {
                    strEndDate = strEndDate + strDays + " ";
                }
                // A type code other than "T" or "C" adds nothing to the text.
                if (!string.IsNullOrEmpty(strEndDateType))
                {
                    if (strEndDateType.Equals("T"))
                    {
                        strEndDate += "交易日 ";
                    }
                    else if (strEndDateType.Equals("C"))
                    {
                        strEndDate += "日曆日 ";
                    }
                }
                if (!string.IsNullOrEmpty(strEndDay))
                {
                    strEndDate = strEndDate + "(" + strEndDay.Insert(6, "/").Insert(4, "/") + ")";
                }
                // If none of the three parts arrived, the composed string is empty and the
                // previous EndDate stays.
                if (!string.IsNullOrEmpty(strEndDate))
                {
                    this.EndDate = strEndDate;
                }

                string strRefPriceUp;
                string strRefPriceDn;
                string strRefPriceUpDn = "";
                strRefPriceUp = IsExistInDynamic(dyReport["Data"], "PriceUp", out property) ? property : null;
                strRefPriceDn = IsExistInDynamic(dyReport["Data"], "PriceDn", out property) ? property : null;
                if (!string.IsNullOrEmpty(strRefPriceUp))
                {
                    strRefPriceUpDn += strRefPriceUp;
                }

                // The dash is always added, so missing sides show as gaps: Up "10" alone gives
                // "10-", and Dn "8" alone gives "-8".
                strRefPriceUpDn += "-";
                if (!string.IsNullOrEmpty(strRefPriceDn))
                {
                    strRefPriceUpDn += strRefPriceDn;
                }

                // A lone "-" means neither side arrived, and then PriceUpOrDn keeps its previous
                // value.
                if (!strRefPriceUpDn.Equals("-"))
                {
                    this.PriceUpOrDn = strRefPriceUpDn;
                }

                string strOpenPriceOK;
                strOpenPriceOK = IsExistInDynamic(dyReport["Data"], "OpenPriceOK", out property) ? property : null;
                // Stamp is assigned on its own and does not depend on the OpenPriceOK branch that
                // follows.
                this.Stamp = IsExistInDynamic(dyReport["Data"], "Stamp", out property) ? property : this.Stamp;
                if (!string.IsNullOrEmpty(strOpenPriceOK))
                {
                    // Only the exact string "0" maps to "否"; any other non-empty value, including
                    // "1" or "N", maps to "是".
                    this.OpenPriceOK = strOpenPriceOK.Equals("0") ? "否" : "是";
                    if (this.OpenPriceOK.Equals("是"))
                    {
                        // The row colour follows the flag, using brushes taken from
                        // OptionLotteryModule, so a report without OpenPriceOK leaves both the
                        // flag and the colour as they were.
                        this.ScannerForeground = OptionLotteryModule.ScannerForegroundOK;
                    }
                    else if (this.OpenPriceOK.Equals("否"))
                    {
                        this.ScannerForeground = OptionLotteryModule.ScannerForegroundNOTOK;
                    }
                }
            }
            catch (Exception ex)
            {
                // Assignments made before the failure stay applied and have already notified; the
                // exception is logged and not rethrown, so the caller cannot see that the report
                // was applied only in part.
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// 判斷這個instance裡面有沒有某個name
        /// </summary>
        /// <param name="dyReport"></param>
        /// <param name="name"></param>
        /// <param name="property"></param>
        /// <returns></returns>
        private bool IsExistInDynamic(dynamic dyReport, string name, out string property)
        {
            property = null;
            // Update treats false as "field absent" and keeps the current value or skips the
            // derived assignment; on true, property carries the value that gets assigned or
            // formatted.
            return OptionLotteryModule.DoesPropertyExist(dyReport, name, out property);
        }
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName]string strCaller = null)
        {
            // CallerMemberName fills strCaller with the calling method's name, so a failure inside
            // Update is logged with the prefix "[ScannerDataViewModel][Update]".
            OptionLotteryModule.WriteLog("[ScannerDataViewModel][" + strCaller + "]" + strMsg, bIsException);
        }
    }

}

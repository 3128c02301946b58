/*
 * Wraps one PositionData record as a bindable row for the strategy position grid. Each named
 * property reads and writes a field of the single private model and raises PropertyChanged only
 * when the stored value actually changes, while the string indexer reaches the same properties by
 * name through reflection. Update copies a Position into the row in one pass, and on the way it
 * derives the signed quantity, the display account ID and label, the total flag, the row height
 * and the quantity comparison text. StrategyPositionViewModel.Feed calls Update on a new row
 * before adding it to its grid collection, and calls it again on that same instance for later
 * replies with the same symbol and key. Failures inside Update are caught and written to the
 * module log with a class prefix.
 */
using System;
using System.Collections.Concurrent;
using StrategyPositionModule.Model;
using I4Framework;
using Puzzle.Predefine.Domains.Services.Order;
using System.Windows;

namespace StrategyPositionModule.ViewModels
{
    /// <summary>
    /// ViewModel 持仓数据
    /// </summary>
    public class PositionDataViewModel : ViewModelBase
    {
        /// <summary>
        /// This is the backing store for every named property. It is created with the row and never
        /// reassigned, so all getters and setters work on the same instance and the row holds no
        /// other state.
        /// </summary>
        private PositionData m_objModel = new PositionData();


        //列显示数据 
        public object this[string propertyName]
        {
            // The indexer resolves properties by name through reflection, so a column key must
            // match a public property name exactly. An unknown name makes GetProperty return null
            // and the call throws.
            get { return typeof(PositionDataViewModel).GetProperty(propertyName).GetValue(this, null); }
            // The value must already match the property's type, since SetValue does no conversion;
            // for example, Quantity needs an int, not a string.
            set { typeof(PositionDataViewModel).GetProperty(propertyName).SetValue(this, value, null); }
        }
        /// <summary>
        /// Every value starts at the PositionData defaults. A row only holds position data after
        /// Update, which Feed calls right after construction and before the row enters the grid
        /// collection.
        /// </summary>
        public PositionDataViewModel()
        {
        }

        //算润风险使用信息 
        #region 
        public string AccountID
        {
            get { return m_objModel.AccountID; }
            set
            {
                // String == compares contents, so when a repeated Update brings the same text the
                // setter stops here and raises no PropertyChanged, and bound cells refresh only on
                // real changes. Every property in this class uses the same early exit.
                if (m_objModel.AccountID == value)
                {
                    return;
                }

                // The model is written before the notification, so a handler that reads AccountID
                // back sees the new value.
                m_objModel.AccountID = value;
                // The literal must equal the property name because listeners match it against
                // their binding path. It is the same string CallerMemberName would supply, so
                // renaming the property means editing this text too.
                OnPropertyChanged("AccountID");
            }
        }

        /// <summary>
        /// Update leaves this empty when the position has no account name, so grouped rows can hide
        /// the ID while AccountID keeps the real value.
        /// </summary>
        public string ShowAccountID
        {
            get { return m_objModel.ShowAccountID; }
            set
            {
                if (m_objModel.ShowAccountID == value)
                {
                    return;
                }

                m_objModel.ShowAccountID = value;
                OnPropertyChanged("ShowAccountID");
            }
        }

        public string AccountName
        {
            get { return m_objModel.AccountName; }
            set
            {
                if (m_objModel.AccountName == value)
                {
                    return;
                }

                m_objModel.AccountName = value;
                OnPropertyChanged("AccountName");
            }
        }

        /// <summary>
        /// This holds the display label: the localized ungrouped text for "Other", the account ID
        /// for "Total", and otherwise the account name.
        /// </summary>
        public string ShowAccountName
        {
            get { return m_objModel.ShowAccountName; }
            set
            {
                if (m_objModel.ShowAccountName == value)
                {
                    return;
                }

                // The grid's default view groups rows by ShowAccountName, so this value decides
                // which group header the row sits under.
                m_objModel.ShowAccountName = value;
                OnPropertyChanged("ShowAccountName");
            }
        }

        public string Symbol
        {
            get { return m_objModel.Symbol; }
            set
            {
                if (m_objModel.Symbol == value)
                {
                    return;
                }

                m_objModel.Symbol = value;
                OnPropertyChanged("Symbol");
            }
        }

        public string ProductShowName
        {
            get { return m_objModel.ProductShowName; }
            set
            {
                if (m_objModel.ProductShowName == value)
                {
                    return;
                }

                // Update writes position.ProductShowName into both this and ProductName, so after
                // an Update the two hold the same text.
                m_objModel.ProductShowName = value;
                OnPropertyChanged("ProductShowName");
            }
        }

        public string ProductName
        {
            get { return m_objModel.ProductName; }
            set
            {
                if (m_objModel.ProductName == value)
                {
                    return;
                }

                m_objModel.ProductName = value;
                OnPropertyChanged("ProductName");
            }
        }

        public string Exchange
        {
            get { return m_objModel.Exchange; }
            set
            {
                if (m_objModel.Exchange == value)
                {
                    return;
                }

                m_objModel.Exchange = value;
                OnPropertyChanged("Exchange");
            }
        }

        public int Quantity
        {
            get { return m_objModel.Quantity; }
            set
            {
                if (m_objModel.Quantity == value)
                {
                    return;
                }

                // After Update this holds the signed quantity, so a position on a non-Buy side is
                // stored as a negative number. Feed builds each group member string from this
                // signed value, so a Sell of 5 gives a member ending in ":-5".
                m_objModel.Quantity = value;
                OnPropertyChanged("Quantity");
            }
        }

        /// <summary>
        /// This holds the position's TodayNetQty and is compared with the signed Quantity in
        /// Update.
        /// </summary>
        public int OtherQty
        {
            get { return m_objModel.OtherQty; }
            set
            {
                if (m_objModel.OtherQty == value)
                {
                    return;
                }

                // Update writes this only from position.TodayNetQty and, unlike Quantity, applies
                // no sign adjustment.
                m_objModel.OtherQty = value;
                OnPropertyChanged("OtherQty");
            }
        }

        /// <summary>
        /// The value is "是" when the signed Quantity equals OtherQty and "否" otherwise, so it is
        /// text rather than a bool.
        /// </summary>
        public string OtherQtyEqualQuantity
        {
            get { return m_objModel.OtherQtyEqualQuantity; }
            set
            {
                if (m_objModel.OtherQtyEqualQuantity == value)
                {
                    return;
                }

                // For example, a Sell of 3 gives Quantity -3, and with TodayNetQty -3 the text is
                // "是". A Buy of 3 against the same TodayNetQty compares 3 with -3 and gives "否".
                m_objModel.OtherQtyEqualQuantity = value;
                OnPropertyChanged("OtherQtyEqualQuantity");
            }
        }

        public string AveragePriceString
        {
            get { return m_objModel.AveragePriceString; }
            set
            {
                if (m_objModel.AveragePriceString == value)
                {
                    return;
                }

                m_objModel.AveragePriceString = value;
                OnPropertyChanged("AveragePriceString");
            }
        }

        /// <summary>
        /// The String properties hold text already formatted by the Position. Update copies them as
        /// they are, and they are not computed here from the decimal values of the same name.
        /// </summary>
        public string DDeltaString
        {
            get { return m_objModel.DDeltaString; }
            set
            {
                if (m_objModel.DDeltaString == value)
                {
                    return;
                }

                m_objModel.DDeltaString = value;
                OnPropertyChanged("DDeltaString");
            }
        }

        public string DGammaString
        {
            get { return m_objModel.DGammaString; }
            set
            {
                if (m_objModel.DGammaString == value)
                {
                    return;
                }

                m_objModel.DGammaString = value;
                OnPropertyChanged("DGammaString");
            }
        }

        public string PctDGammaString
        {
            get { return m_objModel.PctDGammaString; }
            set
            {
                if (m_objModel.PctDGammaString == value)
                {
                    return;
                }

                m_objModel.PctDGammaString = value;
                OnPropertyChanged("PctDGammaString");
            }
        }

        public string DVegaString
        {
            get { return m_objModel.DVegaString; }
            set
            {
                if (m_objModel.DVegaString == value)
                {
                    return;
                }

                m_objModel.DVegaString = value;
                OnPropertyChanged("DVegaString");
            }
        }

        public string DThetaString
        {
            get { return m_objModel.DThetaString; }
            set
            {
                if (m_objModel.DThetaString == value)
                {
                    return;
                }

                m_objModel.DThetaString = value;
                OnPropertyChanged("DThetaString");
            }
        }

        public string DRhoString
        {
            get { return m_objModel.DRhoString; }
            set
            {
                if (m_objModel.DRhoString == value)
                {
                    return;
                }

                m_objModel.DRhoString = value;
                OnPropertyChanged("DRhoString");
            }
        }

        public string DCharmString
        {
            get { return m_objModel.DCharmString; }
            set
            {
                if (m_objModel.DCharmString == value)
                {
                    return;
                }

                m_objModel.DCharmString = value;
                OnPropertyChanged("DCharmString");
            }
        }

        public string DVannaString
        {
            get { return m_objModel.DVannaString; }
            set
            {
                if (m_objModel.DVannaString == value)
                {
                    return;
                }

                m_objModel.DVannaString = value;
                OnPropertyChanged("DVannaString");
            }
        }

        public string PctDVannaString
        {
            get { return m_objModel.PctDVannaString; }
            set
            {
                if (m_objModel.PctDVannaString == value)
                {
                    return;
                }

                m_objModel.PctDVannaString = value;
                OnPropertyChanged("PctDVannaString");
            }
        }

        public string DVommaString
        {
            get { return m_objModel.DVommaString; }
            set
            {
                if (m_objModel.DVommaString == value)
                {
                    return;
                }

                m_objModel.DVommaString = value;
                OnPropertyChanged("DVommaString");
            }
        }

        public string DSpeedString
        {
            get { return m_objModel.DSpeedString; }
            set
            {
                if (m_objModel.DSpeedString == value)
                {
                    return;
                }

                m_objModel.DSpeedString = value;
                OnPropertyChanged("DSpeedString");
            }
        }

        public string DZommaString
        {
            get { return m_objModel.DZommaString; }
            set
            {
                if (m_objModel.DZommaString == value)
                {
                    return;
                }

                m_objModel.DZommaString = value;
                OnPropertyChanged("DZommaString");
            }
        }

        /// <summary>
        /// Like the other text fields, a null or empty value from the Position is stored as given.
        /// A null replacing an empty string counts as a change and raises the event.
        /// </summary>
        public string TheoPnLString
        {
            get { return m_objModel.TheoPnLString; }
            set
            {
                if (m_objModel.TheoPnLString == value)
                {
                    return;
                }

                m_objModel.TheoPnLString = value;
                OnPropertyChanged("TheoPnLString");
            }
        }

        public string FloatProfitByDateString
        {
            get { return m_objModel.FloatProfitByDateString; }
            set
            {
                if (m_objModel.FloatProfitByDateString == value)
                {
                    return;
                }

                m_objModel.FloatProfitByDateString = value;
                OnPropertyChanged("FloatProfitByDateString");
            }
        }

        public string TimeValueString
        {
            get { return m_objModel.TimeValueString; }
            set
            {
                if (m_objModel.TimeValueString == value)
                {
                    return;
                }

                m_objModel.TimeValueString = value;
                OnPropertyChanged("TimeValueString");
            }
        }
        public string RiskGroup
        {
            get { return m_objModel.RiskGroup; }
            set
            {
                if (m_objModel.RiskGroup == value)
                {
                    return;
                }

                m_objModel.RiskGroup = value;
                OnPropertyChanged("RiskGroup");
            }
        }

        public string Key
        {
            get { return m_objModel.Key; }
            set
            {
                if (m_objModel.Key == value)
                {
                    return;
                }

                m_objModel.Key = value;
                OnPropertyChanged("Key");
            }
        }

        public Visibility RowVisibility       
        {
            get { return m_objModel.RowVisibility; }
            set
            {
                if (m_objModel.RowVisibility == value)
                {
                    return;
                }

                m_objModel.RowVisibility = value;
                OnPropertyChanged("RowVisibility");
            }
        }

        /// <summary>
        /// Update sets this to 0 for the "Total" row and to 25 for every other row, so total rows
        /// collapse in the grid.
        /// </summary>
        public int RowHeight
        {
            get { return m_objModel.RowHeight; }
            set
            {
                if (m_objModel.RowHeight == value)
                {
                    return;
                }

                // Update only ever writes 0 or 25 here, and the setter exits early when the height
                // is unchanged, so most updates of an existing row raise nothing for it.
                m_objModel.RowHeight = value;
                OnPropertyChanged("RowHeight");
            }
        }

        //风险行情使用
        #region
         public decimal DDelta
        {
            get { return m_objModel.DDelta; }
            set
            {
                // Decimal == compares numeric value, not scale. If DDelta holds 1.0 and Update
                // brings 1.00, the setter returns here, no event fires, and the stored value keeps
                // its old scale.
                if (m_objModel.DDelta == value)
                {
                    return;
                }

                m_objModel.DDelta = value;
                OnPropertyChanged("DDelta");
            }
        }
        
        public decimal DGamma
        {
            get { return m_objModel.DGamma; }
            set
            {
                if (m_objModel.DGamma == value)
                {
                    return;
                }

                m_objModel.DGamma = value;
                OnPropertyChanged("DGamma");
            }
        }
        
        /// <summary>
        /// Percent values are copied from the Position like the other Greeks, and nothing in this
        /// class rescales them.
        /// </summary>
        public decimal PctDGamma
        {
            get { return m_objModel.PctDGamma; }
            set
            {
                if (m_objModel.PctDGamma == value)
                {
                    return;
                }

                m_objModel.PctDGamma = value;
                OnPropertyChanged("PctDGamma");
            }
        }
        
        public decimal DVega
        {
            get { return m_objModel.DVega; }
            set
            {
                if (m_objModel.DVega == value)
                {
                    return;
                }

                m_objModel.DVega = value;
                OnPropertyChanged("DVega");
            }
        }
        
        public decimal DTheta
        {
            get { return m_objModel.DTheta; }
            set
            {
                if (m_objModel.DTheta == value)
                {
                    return;
                }

                m_objModel.DTheta = value;
                OnPropertyChanged("DTheta");
            }
        }
        
        public decimal DRho
        {
            get { return m_objModel.DRho; }
            set
            {
                if (m_objModel.DRho == value)
                {
                    return;
                }

                m_objModel.DRho = value;
                OnPropertyChanged("DRho");
            }
        }
        
        public decimal DCharm
        {
            get { return m_objModel.DCharm; }
            set
            {
                if (m_objModel.DCharm == value)
                {
                    return;
                }

                m_objModel.DCharm = value;
                OnPropertyChanged("DCharm");
            }
        }
        
        public decimal DVanna
        {
            get { return m_objModel.DVanna; }
            set
            {
                if (m_objModel.DVanna == value)
                {
                    return;
                }

                m_objModel.DVanna = value;
                OnPropertyChanged("DVanna");
            }
        }
        
        public decimal PctDVanna
        {
            get { return m_objModel.PctDVanna; }
            set
            {
                if (m_objModel.PctDVanna == value)
                {
                    return;
                }

                m_objModel.PctDVanna = value;
                OnPropertyChanged("PctDVanna");
            }
        }
        
        public decimal DVomma
        {
            get { return m_objModel.DVomma; }
            set
            {
                if (m_objModel.DVomma == value)
                {
                    return;
                }

                m_objModel.DVomma = value;
                OnPropertyChanged("DVomma");
            }
        }
        
        public decimal DSpeed
        {
            get { return m_objModel.DSpeed; }
            set
            {
                if (m_objModel.DSpeed == value)
                {
                    return;
                }

                m_objModel.DSpeed = value;
                OnPropertyChanged("DSpeed");
            }
        }
        
        public decimal DZomma
        {
            get { return m_objModel.DZomma; }
            set
            {
                if (m_objModel.DZomma == value)
                {
                    return;
                }

                m_objModel.DZomma = value;
                OnPropertyChanged("DZomma");
            }
        }
        

        /// <summary>
        /// Update sets this to true only for a position whose AccountName is "Total".
        /// </summary>
        public bool bIsTotal
        {
            get { return m_objModel.bIsTotal; }
            set
            {
                if (m_objModel.bIsTotal == value)
                {
                    return;
                }
              
                // Feed reads this right after Update to keep total rows out of the risk group and
                // member dictionaries, so it must be current by the time Update returns.
                m_objModel.bIsTotal = value;
                OnPropertyChanged("bIsTotal");
            }
        }

        #endregion
        #endregion

        //更新数据
        #region
        
        /// <summary>
        /// 更新数据
        /// </summary>
        /// <param name="position"></param>
        public void Update(Position position)
        {
            // Everything below runs in one guarded block. An exception, such as a null position
            // failing at its first member access, stops the copy at that point. Properties
            // assigned earlier keep their new values and the rest keep what they held before.
            try
            {
                // The quantity is signed by side: a Buy of 5 gives 5, and any other side of 5
                // gives -5.
                int qty = position.BSType == BSType.Buy ? position.Quantity : -position.Quantity;

                // Key is copied as given. Feed stores rows per symbol under this same position
                // key, so a row it finds again already carries it.
                this.Key = position.Key;
                // An empty account ID is shown when the account name is null or empty; AccountID
                // itself always stores the raw ID.
                this.ShowAccountID = string.IsNullOrEmpty(position.AccountName) ? "" : position.AccountID;
                this.AccountID = position.AccountID;
                
                //修改成使用英文好解决显示问题
                if ("Other".Equals(position.AccountName))
                {
                    // GetResource returns the localized text for the key, with the Chinese string
                    // as the fallback. Since every "Other" row gets the same label, they all fall
                    // into one group in the grid, whatever their AccountID.
                    this.ShowAccountName = Func.GetResource("StrategyPositionModule.Group.UnGroup", "未分类").ToString();
                    this.bIsTotal = false;
                    // "Other" rows are ordinary visible rows, so they get the normal height and
                    // are not marked as totals.
                    this.RowHeight = 25;
                }
                else if ("Total".Equals(position.AccountName))
                {
                    // A total row displays its account ID as the label.
                    this.ShowAccountName = position.AccountID;
                    this.bIsTotal = true;
                    // A height of 0 makes the total row take no space in the grid. It stays in the
                    // collection and is still passed to PositionSum.Add like any other row.
                    this.RowHeight = 0;
                }
                else
                {
                    // Any other name, including null or empty, is shown as given. The comparisons
                    // above are case-sensitive, so "total" or "other" also land here.
                    this.ShowAccountName = position.AccountName;
                    this.bIsTotal = false;
                    this.RowHeight = 25;
                }

                this.ProductShowName = position.ProductShowName;
                // ProductName is filled from ProductShowName, not from a separate product name.
                this.ProductName = position.ProductShowName;
                this.Exchange = position.Exchange;
                
                this.Quantity = qty;
                this.OtherQty = position.TodayNetQty;
                // This reads the properties assigned just above, so Quantity and OtherQty must be
                // set before this line.
                this.OtherQtyEqualQuantity = Quantity == OtherQty ? "是" : "否";
                
                // These copies do not depend on each other, so their order does not matter, unlike
                // the Quantity block above.
                this.AveragePriceString = position.AveragePriceString;
                this.DDeltaString = position.DDeltaString;
                this.DGammaString = position.DGammaString;
                this.PctDGammaString = position.PctDGammaString;
                this.DVegaString = position.DVegaString;
                this.DThetaString = position.DThetaString;
                this.DRhoString = position.DRhoString;
                this.DCharmString = position.DCharmString;
                this.DVannaString = position.DVannaString;
                this.PctDVannaString = position.PctDVannaString;
                this.DVommaString = position.DVommaString;
                this.DSpeedString = position.DSpeedString;
                this.DZommaString = position.DZommaString;

                this.TheoPnLString = position.TheoPnLString;
                this.FloatProfitByDateString = position.FloatProfitByDateString;
                this.TimeValueString = position.TimeValueString;
                // The raw decimal Greeks are copied after their text forms. Each setter raises its
                // own PropertyChanged, so a full update can raise one event for every property
                // that changed.
                this.DDelta = position.DDelta;
                this.DGamma = position.DGamma;
                this.PctDGamma = position.PctDGamma;
               
                this.DVega = position.DVega;
                this.DTheta = position.DTheta;
                this.DRho = position.DRho;

                this.DCharm = position.DCharm;
                this.DVanna = position.DVanna;
                this.PctDVanna = position.PctDVanna;
                this.DVomma = position.DVomma;
                this.DSpeed = position.DSpeed;
                this.DZomma = position.DZomma;
            }
            catch (Exception ex)
            {
                // The exception is formatted with its full ToString, so the log holds its type,
                // message and stack trace. WriteLog adds the class prefix, giving an entry such as
                // "[PositionDataViewModel]Update:System.NullReferenceException: ...". The
                // exception does not reach the caller, so Feed carries on as if the update had
                // succeeded.
                WriteLog(string.Format("Update:{0}", ex), true);
            }
        }

       
        #endregion

        #region

        /// <summary>
        /// bIsException defaults to false. In this class the helper is only called, with true, from
        /// Update's catch block.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false)
        {
            // Every message goes through the module-wide logger with the same class prefix, so
            // entries from this view model can be found by that tag.
            StrategyPositionModule.WriteLog("[PositionDataViewModel]" + strMsg, bIsException);
        }

        #endregion
    }
}

/*
 * Presents one combined-position grid row by wrapping a PositionData model and forwarding most
 * properties to it. Each setter compares the new value with the stored one and calls
 * OnPropertyChanged with the property's name only when the value changed. Update fills the row
 * from a Position through those setters, so a repeated update reaches the binding only for the
 * columns that changed. Four display columns read blank when IsTopMost is true, while the raw
 * identifiers behind them keep their values. The string indexer reaches the same properties by
 * name through reflection, and a failure in Update is written to the module log with this class
 * and the calling member as a prefix.
 */
using CombPositionModule.Models;
using Prism.Mvvm;
using CommonServiceLocator;
using System;
using System.Windows;
using System.Runtime.CompilerServices;

namespace CombPositionModule.ViewModels
{
    /// <summary>
    /// One grid row built from a Position. Subclasses that override IsTopMost to true blank the
    /// descriptive columns, so they can serve as summary rows.
    /// </summary>
    public class PositionDataViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing store for every forwarding property below. It is created with the row and never
        /// replaced in this class, so Update and the setters always write into the same model
        /// instance.
        /// </summary>
        private PositionData m_objModel = new PositionData();

        /// <summary>
        /// The row starts with the model's default values and has no position data until Update is
        /// called.
        /// </summary>
        public PositionDataViewModel()
        {
        }

        /// <summary>
        /// Reads and writes properties by name through reflection. An unknown name throws, because
        /// GetProperty returns null.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                // The lookup uses typeof(PositionDataViewModel), not GetType(), so a property
                // declared only on a subclass is not found. GetValue still calls the getter
                // through virtual dispatch, so an overridden IsTopMost returns the subclass value.
                return typeof(PositionDataViewModel).GetProperty(propertyName).GetValue(this, null);
            }
            set
            {
                // The value goes through the normal setter, so the same unchanged-value check and
                // notification apply. A value of the wrong type makes SetValue throw, and so does
                // the name IsTopMost, because that property has no setter.
                typeof(PositionDataViewModel).GetProperty(propertyName).SetValue(this, value, null);
            }
        }
        public object dataObj
        {
            // Update sets this property to the row itself, so the binding can reach the row
            // object.
            get { return m_objModel.dataObj; }
            set
            {
                // Both sides are typed object, so == compares references: two boxed copies of an
                // equal number count as different and raise a notification. After the first Update
                // this holds the row itself, so later updates raise nothing here.
                if (m_objModel.dataObj == value)
                {
                    return;
                }
                m_objModel.dataObj = value;
                OnPropertyChanged("dataObj");
            }
        }

        public string Symbol
        {
            get { return m_objModel.Symbol; }
            set
            {
                // String == compares content, so a notification follows only a real text change.
                // Null and "" count as different, so switching between them does notify.
                if (m_objModel.Symbol == value)
                {
                    return;
                }
                m_objModel.Symbol = value;
                OnPropertyChanged("Symbol");
            }
        }

        public string BrokerID
        {
            get { return m_objModel.BrokerID; }
            set
            {
                if (m_objModel.BrokerID == value)
                {
                    return;
                }
                m_objModel.BrokerID = value;
                OnPropertyChanged("BrokerID");
            }
        }

        public string AccountID
        {
            get { return m_objModel.AccountID; }
            set
            {
                if (m_objModel.AccountID == value)
                {
                    return;
                }
                m_objModel.AccountID = value;
                OnPropertyChanged("AccountID");
            }
        }

        public string ShowAccount
        {
            get
            {
                // A top-most row always shows blank text here, whatever value is stored.
                if (IsTopMost) return "";
                return m_objModel.ShowAccount;
            }
            set
            {
                // The stored value is still updated and notified on a top-most row, even though
                // the getter keeps returning blank text.
                if (m_objModel.ShowAccount == value)
                {
                    return;
                }
                m_objModel.ShowAccount = value;
                OnPropertyChanged("ShowAccount");
            }
        }

        public string ShowOptCombCodeString
        {
            get
            {
                // Like ShowAccount, this column is blanked for a top-most row. OptCombCode, the
                // raw value behind it, is a separate property and is not blanked.
                if (IsTopMost) return "";
                return m_objModel.ShowOptCombCodeString;
            }
            set
            {
                if (m_objModel.ShowOptCombCodeString == value)
                {
                    return;
                }
                m_objModel.ShowOptCombCodeString = value;
                OnPropertyChanged("ShowOptCombCodeString");
            }
        }

        public string ShowProductShowName
        {
            get
            {
                // Blanked for top-most rows. This property has no unblanked counterpart in this
                // class.
                if (IsTopMost) return "";
                return m_objModel.ShowProductShowName;
            }
            set
            {
                if (m_objModel.ShowProductShowName == value)
                {
                    return;
                }
                m_objModel.ShowProductShowName = value;
                OnPropertyChanged("ShowProductShowName");
            }
        }

        public string ShowOptCombID
        {
            get
            {
                // OptCombID, further down, holds the same source value unblanked. Update fills
                // both from position.OptCombID.
                if (IsTopMost) return "";
                return m_objModel.ShowOptCombID;
            }
            set
            {
                if (m_objModel.ShowOptCombID == value)
                {
                    return;
                }
                m_objModel.ShowOptCombID = value;
                OnPropertyChanged("ShowOptCombID");
            }
        }

        public Puzzle.Predefine.Domains.Services.Order.BSType BSType
        {
            get { return m_objModel.BSType; }
            set
            {
                // BSType is compared with Equals, so setting an equal value raises no change
                // notification.
                if (null != m_objModel.BSType && null != value && (m_objModel.BSType).Equals(value))
                {
                    return;
                }
                // When either side is null the Equals test is skipped, so the value is stored and
                // notified even if it did not change.
                m_objModel.BSType = value;
                OnPropertyChanged("BSType");
            }
        }

        public int Quantity
        {
            get { return m_objModel.Quantity; }
            set
            {
                // For value types the null checks are always true, so only the Equals comparison
                // decides whether to notify.
                if (null != m_objModel.Quantity && null != value && (m_objModel.Quantity).Equals(value))
                {
                    return;
                }
                // Update always writes ShowQuantity right after this, so the numeric and text
                // columns change together when the row is updated from a Position.
                m_objModel.Quantity = value;
                OnPropertyChanged("Quantity");
            }
        }

        public string ShowQuantity
        {
            // Holds whatever text was last assigned. Update sets it from Quantity.ToString() with
            // no format, so 1200 shows as "1200" with no group separators.
            get { return m_objModel.ShowQuantity; }
            set
            {
                if (m_objModel.ShowQuantity == value)
                {
                    return;
                }
                m_objModel.ShowQuantity = value;
                OnPropertyChanged("ShowQuantity");
            }
        }

        public int SumLongQty
        {
            get { return m_objModel.SumLongQty; }
            set
            {
                if (null != m_objModel.SumLongQty && null != value && (m_objModel.SumLongQty).Equals(value))
                {
                    return;
                }
                // Update pairs this with ShowSumLongQty. Setting the number directly does not
                // refresh the text column.
                m_objModel.SumLongQty = value;
                OnPropertyChanged("SumLongQty");
            }
        }

        public string ShowSumLongQty
        {
            get { return m_objModel.ShowSumLongQty; }
            set
            {
                if (m_objModel.ShowSumLongQty == value)
                {
                    return;
                }
                m_objModel.ShowSumLongQty = value;
                OnPropertyChanged("ShowSumLongQty");
            }
        }

        public int SumShortQty
        {
            get { return m_objModel.SumShortQty; }
            set
            {
                if (null != m_objModel.SumShortQty && null != value && (m_objModel.SumShortQty).Equals(value))
                {
                    return;
                }
                // Update pairs this with ShowSumShortQty, which it builds in the same way from the
                // number just stored.
                m_objModel.SumShortQty = value;
                OnPropertyChanged("SumShortQty");
            }
        }

        public string ShowSumShortQty
        {
            get { return m_objModel.ShowSumShortQty; }
            set
            {
                if (m_objModel.ShowSumShortQty == value)
                {
                    return;
                }
                m_objModel.ShowSumShortQty = value;
                OnPropertyChanged("ShowSumShortQty");
            }
        }

        public decimal UsedMargin
        {
            get { return m_objModel.UsedMargin; }
            set
            {
                // Decimal Equals ignores scale, so changing 1.0m to 1.00m counts as no change: the
                // old value with its old scale stays stored and nothing is notified.
                if (null != m_objModel.UsedMargin && null != value && (m_objModel.UsedMargin).Equals(value))
                {
                    return;
                }
                m_objModel.UsedMargin = value;
                OnPropertyChanged("UsedMargin");
            }
        }

        public string ShowUsedMargin
        {
            get { return m_objModel.ShowUsedMargin; }
            set
            {
                // Independent of UsedMargin. Update copies position.UsedMarginString here, so the
                // text can differ from the decimal's own formatting.
                if (m_objModel.ShowUsedMargin == value)
                {
                    return;
                }
                m_objModel.ShowUsedMargin = value;
                OnPropertyChanged("ShowUsedMargin");
            }
        }

        public decimal SplitMargin
        {
            get { return m_objModel.SplitMargin; }
            set
            {
                // The same scale-insensitive comparison as UsedMargin applies here, for example
                // 2.50m and 2.5m are treated as equal.
                if (null != m_objModel.SplitMargin && null != value && (m_objModel.SplitMargin).Equals(value))
                {
                    return;
                }
                m_objModel.SplitMargin = value;
                OnPropertyChanged("SplitMargin");
            }
        }

        public string ShowSplitMargin
        {
            get { return m_objModel.ShowSplitMargin; }
            set
            {
                // Filled from position.SplitMarginString, not derived from SplitMargin.
                if (m_objModel.ShowSplitMargin == value)
                {
                    return;
                }
                m_objModel.ShowSplitMargin = value;
                OnPropertyChanged("ShowSplitMargin");
            }
        }

        public string OptCombID
        {
            get { return m_objModel.OptCombID; }
            set
            {
                // Unlike ShowOptCombID, this getter does not check IsTopMost, so a top-most row
                // still exposes the stored identifier here.
                if (m_objModel.OptCombID == value)
                {
                    return;
                }
                m_objModel.OptCombID = value;
                OnPropertyChanged("OptCombID");
            }
        }

        public string OptCombCode
        {
            get { return m_objModel.OptCombCode; }
            set
            {
                if (m_objModel.OptCombCode == value)
                {
                    return;
                }
                m_objModel.OptCombCode = value;
                OnPropertyChanged("OptCombCode");
            }
        }
        public string HedgeFlag
        {
            get { return m_objModel.HedgeFlag; }
            set
            {
                if (m_objModel.HedgeFlag == value)
                {
                    return;
                }
                // Both hedge flags are copied from the position as strings, with no translation or
                // validation.
                m_objModel.HedgeFlag = value;
                OnPropertyChanged("HedgeFlag");
            }
        }

        public string HedgeFlag2
        {
            get { return m_objModel.HedgeFlag2; }
            set
            {
                if (m_objModel.HedgeFlag2 == value)
                {
                    return;
                }
                m_objModel.HedgeFlag2 = value;
                OnPropertyChanged("HedgeFlag2");
            }
        }

        public string DDeltaString
        {
            get { return m_objModel.DDeltaString; }
            set
            {
                // None of the Greek text or decimal properties is assigned by Update, so they
                // change only through direct assignment or the indexer. Each text property is
                // independent of its decimal property of the same name.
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

        public decimal DDelta
        {
            get { return m_objModel.DDelta; }
            set
            {
                if (null != m_objModel.DDelta && null != value && (m_objModel.DDelta).Equals(value))
                {
                    return;
                }
                // Setting the decimal does not update DDeltaString. A caller that needs both
                // columns to match must assign both.
                m_objModel.DDelta = value;
                OnPropertyChanged("DDelta");
            }
        }

        public decimal DGamma
        {
            get { return m_objModel.DGamma; }
            set
            {
                if (null != m_objModel.DGamma && null != value && (m_objModel.DGamma).Equals(value))
                {
                    return;
                }
                m_objModel.DGamma = value;
                OnPropertyChanged("DGamma");
            }
        }

        public decimal DTheta
        {
            get { return m_objModel.DTheta; }
            set
            {
                if (null != m_objModel.DTheta && null != value && (m_objModel.DTheta).Equals(value))
                {
                    return;
                }
                m_objModel.DTheta = value;
                OnPropertyChanged("DTheta");
            }
        }

        public decimal DVega
        {
            get { return m_objModel.DVega; }
            set
            {
                if (null != m_objModel.DVega && null != value && (m_objModel.DVega).Equals(value))
                {
                    return;
                }
                // The same scale-insensitive decimal comparison applies to every Greek value in
                // this group.
                m_objModel.DVega = value;
                OnPropertyChanged("DVega");
            }
        }

        public decimal DRho
        {
            get { return m_objModel.DRho; }
            set
            {
                if (null != m_objModel.DRho && null != value && (m_objModel.DRho).Equals(value))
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
                if (null != m_objModel.DCharm && null != value && (m_objModel.DCharm).Equals(value))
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
                if (null != m_objModel.DVanna && null != value && (m_objModel.DVanna).Equals(value))
                {
                    return;
                }
                m_objModel.DVanna = value;
                OnPropertyChanged("DVanna");
            }
        }

        public decimal DVomma
        {
            get { return m_objModel.DVomma; }
            set
            {
                if (null != m_objModel.DVomma && null != value && (m_objModel.DVomma).Equals(value))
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
                if (null != m_objModel.DSpeed && null != value && (m_objModel.DSpeed).Equals(value))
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
                if (null != m_objModel.DZomma && null != value && (m_objModel.DZomma).Equals(value))
                {
                    return;
                }
                // With no assignment in this class, every Greek decimal stays at the model's
                // default until something outside Update sets it.
                m_objModel.DZomma = value;
                OnPropertyChanged("DZomma");
            }
        }
        /// <summary>
        /// This has no setter here and defaults to false. Only a subclass override can make a row
        /// top-most.
        /// </summary>
        public virtual bool IsTopMost { get; }

        /// <summary>
        /// Kept on the view model itself, not in m_objModel, so Update never changes it. The
        /// default value of the Visibility enum is Visible.
        /// </summary>
        private Visibility _IsVisible;
        public Visibility IsVisible
        {
            get { return _IsVisible; }
            set
            {
                // Visibility is an enum, so this check reduces to an equality test.
                if (null != _IsVisible && null != value && (_IsVisible).Equals(value))
                {
                    return;
                }
                _IsVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// Copies one Position into the row. Every setter skips notification when its value is
        /// unchanged, so repeated updates only refresh the columns that changed.
        /// </summary>
        public void Update(Puzzle.Predefine.Domains.Services.Order.Position position)
        {
            try
            {
                // This runs first, so the row points to itself even if a later line throws. When
                // position is null, the next line throws after this assignment has already been
                // made.
                dataObj = this;
                Symbol = position.Symbol;
                BrokerID = position.BrokerID;
                AccountID = position.AccountID;
                ShowAccount = position.ShowAccount;
                ShowOptCombCodeString = position.OptCombCodeString;
                ShowProductShowName = position.ProductShowName;
                ShowOptCombID = position.OptCombID;
                BSType = position.BSType;
                // Quantity is stored before ShowQuantity reads it back, so this order must stay.
                Quantity = position.Quantity;
                // The display string is taken from the property just assigned, so it always
                // matches the numeric value.
                ShowQuantity = Quantity.ToString();
                SumLongQty = position.SumLongQty;
                ShowSumLongQty = SumLongQty.ToString();
                SumShortQty = position.SumShortQty;
                ShowSumShortQty = SumShortQty.ToString();

                // An exception on any line aborts the rest, leaving the earlier columns updated
                // and the later ones unchanged. The exception is only logged, not rethrown.
                UsedMargin = position.UsedMargin;
                // Margin display strings come from the position as given, not from the decimals,
                // so the two can be set independently.
                ShowUsedMargin = position.UsedMarginString;
                SplitMargin = position.SplitMargin;
                ShowSplitMargin = position.SplitMarginString;
                // The same source also fills ShowOptCombID above, which is blanked for a top-most
                // row while this copy is not.
                OptCombID = position.OptCombID;
                OptCombCode = position.OptCombCode;
                HedgeFlag = position.HedgeFlag;
                HedgeFlag2 = position.HedgeFlag2;

            }
            catch (Exception ex) { WriteLog($"{ex}", true); }
        }


        /// <summary>
        /// CallerMemberName fills strCaller with the calling member's name. For a call from Update
        /// the message starts with "[PositionDataViewModel][Update]".
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            // The exception flag is passed through unchanged. Update always passes true.
            CombPositionModule.WriteLog("[PositionDataViewModel][" + strCaller + "]" + strMsg, bIsException);
        }
    }
}

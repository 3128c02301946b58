/*
 * Holds one option-strategy row as a bindable view model: most public properties read and write a
 * field of an inner StrategyData object and call OnPropertyChanged when the value changes. Rows
 * are filled in four ways: Update and EditUpdate parse a string dictionary, StrateguJSONUpdate
 * reads a dynamic settings object, and CopyUpdate clones another row under a new ID. Each of these
 * sets raw numeric fields and also builds ready-made Show* display strings, so a number and its
 * text must be kept in step when either changes. Every fill method catches its own exceptions and
 * logs them through WriteLog.
 */
using System;
using System.Windows.Media;
using System.Collections.Generic;
using OptionLottery.Models;
using System.Collections.ObjectModel;
using System.Linq;
using I4Framework;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace OptionLottery.ViewModels
{
    /// <summary>
    /// View model for one strategy row. Values live in m_objModel, except dataObj and the status
    /// list, which have fields of their own. Setters compare with the stored value first, so a
    /// binding is told only about real changes.
    /// </summary>
    public class StrategyDataViewModel : ViewModelBase
    {
        #region  --  初始 --
        /// <summary>
        /// Backing store for nearly every property below. The getters and setters only delegate to
        /// it, so anything holding this view model sees the same data through the properties or
        /// through the indexer.
        /// </summary>
        StrategyData m_objModel = new StrategyData();
        /// <summary>
        /// Items shown in the status combo box. SetStatusComboBoxItem adds to this collection. The
        /// listStatusComboBox property returns this same instance, so items added here appear in
        /// the bound list without a replace notification.
        /// </summary>
        public ObservableCollection<ComboBoxDataViewModel> _listStatuscombobox = new ObservableCollection<ComboBoxDataViewModel>();
        #endregion

        #region  --  屬性 --
        /// <summary>
        /// Backing field for dataObj. It is kept outside m_objModel and each fill method sets it to
        /// this instance.
        /// </summary>
        private object _dataObj;

        /// <summary>
        /// Reads or writes any public property by its name through reflection. For example,
        /// this["Cash"] returns the Cash decimal boxed as object. Writes go through the real
        /// setter, so the equality guard and OnPropertyChanged still apply.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                // Inside this class the simple name Type is the int property declared below, so
                // the reflection type must be written as System.Type.
                System.Type myType = typeof(StrategyDataViewModel);
                System.Reflection.PropertyInfo myPropInfo = myType.GetProperty(propertyName);
                return myPropInfo.GetValue(this, null);
            }
            set
            {
                System.Type myType = typeof(StrategyDataViewModel);
                System.Reflection.PropertyInfo myPropInfo = myType.GetProperty(propertyName);
                // The value passed must already be the property's own type, because
                // PropertyInfo.SetValue does not convert it. For example, Cash needs a decimal,
                // not a string.
                myPropInfo.SetValue(this, value, null);
            }
        }

        
        /// <summary>
        /// Short label for the grid, built by the fill methods as "#" plus intStrategyID, for
        /// example "#3". Like most setters here, it returns early on an equal value so no change
        /// event is raised.
        /// </summary>
        public string ShowStrategyID
        {
            get
            {
                
                return m_objModel.ShowStrategyID;
            }
            set
            {
                if (m_objModel.ShowStrategyID == value)
                    return;

                m_objModel.ShowStrategyID = value;
                OnPropertyChanged("ShowStrategyID");
            }
        }


        public string TabName
        {
            get
            {
                
                return m_objModel.TabName;
            }
            set
            {
                if (m_objModel.TabName == value)
                    return;

                m_objModel.TabName = value;
                OnPropertyChanged("TabName");
            }
        }


        /// <summary>
        /// Numeric strategy ID. The fill methods set it before building StrategyID and
        /// ShowStrategyID, because both format strings read it.
        /// </summary>
        public int intStrategyID
        {
            get
            {
                
                return m_objModel.intStrategyID;
            }
            set
            {
                if (m_objModel.intStrategyID == value)
                    return;

                m_objModel.intStrategyID = value;
                OnPropertyChanged("intStrategyID");
            }
        }


        /// <summary>
        /// Composite key in the form TabName_hash_#id, for example "A_h1_#3" for tab "A", hash "h1"
        /// and ID 3.
        /// </summary>
        public string StrategyID
        {
            get
            {
                
                return m_objModel.StrategyID;
            }
            set
            {
                if (m_objModel.StrategyID == value)
                    return;

                m_objModel.StrategyID = value;
                OnPropertyChanged("StrategyID");
            }
        }


        /// <summary>
        /// Same prefix as StrategyID without the "#id" tail, for example "A_h1_". Rows from one tab
        /// and hash therefore share a tag.
        /// </summary>
        public string StrategyTag
        {
            get
            {
                
                return m_objModel.StrategyTag;
            }
            set
            {
                if (m_objModel.StrategyTag == value)
                    return;

                m_objModel.StrategyTag = value;
                OnPropertyChanged("StrategyTag");
            }
        }


        /// <summary>
        /// Serial number. Of the fill methods, only StrateguJSONUpdate reads it from input. The
        /// others leave it as it is and only format it into StrategySN.
        /// </summary>
        public int intStrategySN
        {
            get
            {
                
                return m_objModel.intStrategySN;
            }
            set
            {
                if (m_objModel.intStrategySN == value)
                    return;

                m_objModel.intStrategySN = value;
                OnPropertyChanged("intStrategySN");
            }
        }


        /// <summary>
        /// Text form of intStrategySN. The fill methods rebuild it with string.Format("{0}", ...),
        /// so 7 becomes "7".
        /// </summary>
        public string StrategySN
        {
            get
            {
              
                return m_objModel.StrategySN;               
            }
            set
            {
                if (m_objModel.StrategySN == value)
                    return;

                m_objModel.StrategySN = value;
                OnPropertyChanged("StrategySN");
            }
        }


        /// <summary>
        /// Security code string. The fill methods compare it with one exact literal to choose
        /// between two product resource labels for ShowProduct.
        /// </summary>
        public string Security
        {
            get
            {
                
                return m_objModel.Security;
            }
            set
            {
                if (m_objModel.Security == value)
                    return;

                m_objModel.Security = value;
                OnPropertyChanged("Security");
            }
        }


        /// <summary>
        /// Raw CP text from input. The fill methods also copy it into ShowCallOrPut and append it
        /// to ShowProduct after a slash.
        /// </summary>
        public string CP
        {
            get
            {
                
                return m_objModel.CP;
            }
            set
            {
                if (m_objModel.CP == value)
                    return;

                m_objModel.CP = value;
                OnPropertyChanged("CP");
            }
        }


        /// <summary>
        /// Parsed numeric amount. ShowMargin keeps the original input text, so "1,000" in the input
        /// can display as typed while Cash holds whatever decimal.TryParse produced, or 0 if
        /// parsing failed.
        /// </summary>
        public decimal Cash
        {
            get
            {
                
                return m_objModel.Cash;
            }
            set
            {
                if (m_objModel.Cash == value)
                    return;

                m_objModel.Cash = value;
                OnPropertyChanged("Cash");
            }
        }


        /// <summary>
        /// Lower end of the open-price range. ShowOpenPriceRange joins the raw texts as "Dn~Up",
        /// for example "100~200".
        /// </summary>
        public decimal OpenPriceDn
        {
            get
            {
                
                return m_objModel.OpenPriceDn;
            }
            set
            {
                if (m_objModel.OpenPriceDn == value)
                    return;

                m_objModel.OpenPriceDn = value;
                OnPropertyChanged("OpenPriceDn");
            }
        }


        /// <summary>
        /// Upper end of the open-price range, paired with OpenPriceDn.
        /// </summary>
        public decimal OpenPriceUp
        {
            get
            {
                
                return m_objModel.OpenPriceUp;
            }
            set
            {
                if (m_objModel.OpenPriceUp == value)
                    return;

                m_objModel.OpenPriceUp = value;
                OnPropertyChanged("OpenPriceUp");
            }
        }


        /// <summary>
        /// Flag for the first strike-price group. When true, the fill methods put the fixed "價平"
        /// entry first in ShowStrikePriceRange.
        /// </summary>
        public bool IsStrikePriceAt
        {
            get
            {
                
                return m_objModel.IsStrikePriceAt;
            }
            set
            {
                if (m_objModel.IsStrikePriceAt == value)
                    return;

                m_objModel.IsStrikePriceAt = value;
                OnPropertyChanged("IsStrikePriceAt");
            }
        }


        /// <summary>
        /// Flag that adds a "價內 D-U" entry to ShowStrikePriceRange, using StrikePriceInD and
        /// StrikePriceInU.
        /// </summary>
        public bool IsStrikePriceIn
        {
            get
            {
                
                return m_objModel.IsStrikePriceIn;
            }
            set
            {
                if (m_objModel.IsStrikePriceIn == value)
                    return;

                m_objModel.IsStrikePriceIn = value;
                OnPropertyChanged("IsStrikePriceIn");
            }
        }


        /// <summary>
        /// Lower bound of the 價內 range. StrateguJSONUpdate's compact input always sets it to 1.
        /// </summary>
        public int StrikePriceInD
        {
            get
            {
                
                return m_objModel.StrikePriceInD;
            }
            set
            {
                if (m_objModel.StrikePriceInD == value)
                    return;

                m_objModel.StrikePriceInD = value;
                OnPropertyChanged("StrikePriceInD");
            }
        }


        /// <summary>
        /// Upper bound of the 價內 range. In the compact JSON form it takes the StrikePriceIn count.
        /// </summary>
        public int StrikePriceInU
        {
            get
            {
                
                return m_objModel.StrikePriceInU;
            }
            set
            {
                if (m_objModel.StrikePriceInU == value)
                    return;

                m_objModel.StrikePriceInU = value;
                OnPropertyChanged("StrikePriceInU");
            }
        }


        /// <summary>
        /// Flag that adds a "價外 D-U" entry to ShowStrikePriceRange, using StrikePriceOutD and
        /// StrikePriceOutU.
        /// </summary>
        public bool IsStrikePriceOut
        {
            get
            {
                
                return m_objModel.IsStrikePriceOut;
            }
            set
            {
                if (m_objModel.IsStrikePriceOut == value)
                    return;

                m_objModel.IsStrikePriceOut = value;
                OnPropertyChanged("IsStrikePriceOut");
            }
        }


        /// <summary>
        /// Lower bound of the 價外 range. StrateguJSONUpdate's compact input always sets it to 1.
        /// </summary>
        public int StrikePriceOutD
        {
            get
            {
                
                return m_objModel.StrikePriceOutD;
            }
            set
            {
                if (m_objModel.StrikePriceOutD == value)
                    return;

                m_objModel.StrikePriceOutD = value;
                OnPropertyChanged("StrikePriceOutD");
            }
        }


        /// <summary>
        /// Upper bound of the 價外 range. In the compact JSON form it takes the StrikePriceOut count.
        /// </summary>
        public int StrikePriceOutU
        {
            get
            {
                
                return m_objModel.StrikePriceOutU;
            }
            set
            {
                if (m_objModel.StrikePriceOutU == value)
                    return;

                m_objModel.StrikePriceOutU = value;
                OnPropertyChanged("StrikePriceOutU");
            }
        }


        /// <summary>
        /// Order-price mode. The fill methods handle 1 (fixed Price) and 2 (a calculated price).
        /// Any other value leaves the order-price display fields and their foreground untouched.
        /// </summary>
        public int Type
        {
            get
            {
                
                return m_objModel.Type;
            }
            set
            {
                if (m_objModel.Type == value)
                    return;

                m_objModel.Type = value;
                OnPropertyChanged("Type");
            }
        }


        /// <summary>
        /// Fixed order price. The fill methods parse it only when Type is 1; for other types it
        /// keeps its earlier value.
        /// </summary>
        public decimal Price
        {
            get
            {
                
                return m_objModel.Price;
            }
            set
            {
                if (m_objModel.Price == value)
                    return;

                m_objModel.Price = value;
                OnPropertyChanged("Price");
            }
        }


        /// <summary>
        /// One-letter code, O, L, Y or R, that selects the ShowCalBasis resource text when Type is
        /// 2. Any other code leaves ShowCalBasis unchanged.
        /// </summary>
        public string PriceType
        {
            get
            {
                
                return m_objModel.PriceType;
            }
            set
            {
                if (m_objModel.PriceType == value)
                    return;

                m_objModel.PriceType = value;
                OnPropertyChanged("PriceType");
            }
        }



        /// <summary>
        /// Chooses which underlying-change value ShowUnderlyingChange shows: the point text when
        /// true, the percentage text with "%" when false.
        /// </summary>
        public bool IsPoint
        {
            get
            {
                
                return m_objModel.IsPoint;
            }
            set
            {
                if (m_objModel.IsPoint == value)
                    return;

                m_objModel.IsPoint = value;
                OnPropertyChanged("IsPoint");
            }
        }


        /// <summary>
        /// Point amount for the underlying change. It is parsed in every fill path, whatever the
        /// Type.
        /// </summary>
        public int UnderlyingChangePoint
        {
            get
            {
                
                return m_objModel.UnderlyingChangePoint;
            }
            set
            {
                if (m_objModel.UnderlyingChangePoint == value)
                    return;

                m_objModel.UnderlyingChangePoint = value;
                OnPropertyChanged("UnderlyingChangePoint");
            }
        }


        /// <summary>
        /// Percentage amount for the underlying change. It is parsed in every fill path;
        /// ShowUnderlyingChange adds the "%" sign only to the display text.
        /// </summary>
        public int UnderlyingChangePer
        {
            get
            {
                
                return m_objModel.UnderlyingChangePer;
            }
            set
            {
                if (m_objModel.UnderlyingChangePer == value)
                    return;

                m_objModel.UnderlyingChangePer = value;
                OnPropertyChanged("UnderlyingChangePer");
            }
        }


        /// <summary>
        /// Parsed decimal input; a failed parse stores 0.
        /// </summary>
        public decimal RF
        {
            get
            {
                
                return m_objModel.RF;
            }
            set
            {
                if (m_objModel.RF == value)
                    return;

                m_objModel.RF = value;
                OnPropertyChanged("RF");
            }
        }


        /// <summary>
        /// Parsed decimal input; a failed parse stores 0.
        /// </summary>
        public decimal DY
        {
            get
            {
                
                return m_objModel.DY;
            }
            set
            {
                if (m_objModel.DY == value)
                    return;

                m_objModel.DY = value;
                OnPropertyChanged("DY");
            }
        }


        /// <summary>
        /// Selects between the two volatility inputs. When true, Volatility is forced to -1 and
        /// AdjustIV is used. When false, Volatility is used and AdjustIV is left as it was.
        /// </summary>
        public bool IsImplied
        {
            get
            {
                
                return m_objModel.IsImplied;
            }
            set
            {
                if (m_objModel.IsImplied == value)
                    return;

                m_objModel.IsImplied = value;
                OnPropertyChanged("IsImplied");
            }
        }


        /// <summary>
        /// Sign of the AdjustIV display. It is read only in the Type 2 branch of the fill methods,
        /// so other types keep the earlier value.
        /// </summary>
        public bool IsAdjustIVPlus
        {
            get
            {
                
                return m_objModel.IsAdjustIVPlus;
            }
            set
            {
                if (m_objModel.IsAdjustIVPlus == value)
                    return;

                m_objModel.IsAdjustIVPlus = value;
                OnPropertyChanged("IsAdjustIVPlus");
            }
        }


        /// <summary>
        /// Adjustment amount, parsed only when IsImplied is true. The display adds "+" or "-" from
        /// IsAdjustIVPlus rather than signing this number.
        /// </summary>
        public decimal AdjustIV
        {
            get
            {
                
                return m_objModel.AdjustIV;
            }
            set
            {
                if (m_objModel.AdjustIV == value)
                    return;

                m_objModel.AdjustIV = value;
                OnPropertyChanged("AdjustIV");
            }
        }


        /// <summary>
        /// Holds -1 as a marker while IsImplied is true. Otherwise it holds the parsed input, with
        /// an input of -1 mapped to 0.
        /// </summary>
        public decimal Volatility
        {
            get
            {
                
                return m_objModel.Volatility;
            }
            set
            {
                if (m_objModel.Volatility == value)
                    return;

                m_objModel.Volatility = value;
                OnPropertyChanged("Volatility");
            }
        }


        /// <summary>
        /// End date kept as the raw input string; no parsing or date validation happens here.
        /// </summary>
        public string EndDate
        {
            get
            {
                
                return m_objModel.EndDate;
            }
            set
            {
                if (m_objModel.EndDate == value)
                    return;

                m_objModel.EndDate = value;
                OnPropertyChanged("EndDate");
            }
        }


        /// <summary>
        /// Parsed decimal; a failed parse stores 0.
        /// </summary>
        public decimal PriceUp
        {
            get
            {
                
                return m_objModel.PriceUp;
            }
            set
            {
                if (m_objModel.PriceUp == value)
                    return;

                m_objModel.PriceUp = value;
                OnPropertyChanged("PriceUp");
            }
        }


        /// <summary>
        /// Parsed decimal; a failed parse stores 0.
        /// </summary>
        public decimal PriceDown
        {
            get
            {
                
                return m_objModel.PriceDown;
            }
            set
            {
                if (m_objModel.PriceDown == value)
                    return;

                m_objModel.PriceDown = value;
                OnPropertyChanged("PriceDown");
            }
        }


        /// <summary>
        /// Day count capped at 365. The guard compares the incoming value before the cap, so
        /// setting 400 stores 365, and setting 400 again passes the guard (365 is not 400) and
        /// raises the event again.
        /// </summary>
        public decimal TDays
        {
            get
            {
                
                return m_objModel.TDays;
            }
            set
            {
                if (m_objModel.TDays == value)
                    return;

                m_objModel.TDays = value;

                // Cap applied after storing, so the raised change already carries the capped
                // value.
                if (m_objModel.TDays > 365)
                    m_objModel.TDays = 365;

                OnPropertyChanged("TDays");
            }
        }


        /// <summary>
        /// Day count capped at 365, with the same compare-before-cap behaviour as TDays.
        /// </summary>
        public decimal CDays
        {
            get
            {
                
                return m_objModel.CDays;
            }
            set
            {
                if (m_objModel.CDays == value)
                    return;

                m_objModel.CDays = value;

                // Cap applied after storing; for example, 500 becomes 365.
                if (m_objModel.CDays > 365)
                    m_objModel.CDays = 365;

                OnPropertyChanged("CDays");
            }
        }







        /// <summary>
        /// Raw input text that goes with Cash. This setter has no equality guard, so every
        /// assignment raises a change, even an unchanged one.
        /// </summary>
        public string ShowMargin
        {
            get
            {
                
                return m_objModel.ShowMargin;
            }
            set
            {

                
                m_objModel.ShowMargin = value;
                OnPropertyChanged("ShowMargin");
            }
        }


        public string ShowProduct
        {
            get
            {
                
                return m_objModel.ShowProduct;
            }
            set
            {
                if (m_objModel.ShowProduct == value)
                    return;

                m_objModel.ShowProduct = value;
                OnPropertyChanged("ShowProduct");
            }
        }


        /// <summary>
        /// Raw CP text for display. Like ShowMargin, it raises a change on every assignment because
        /// it has no equality guard.
        /// </summary>
        public string ShowCallOrPut
        {
            get
            {
                
                return m_objModel.ShowCallOrPut;
            }
            set
            {

                
                m_objModel.ShowCallOrPut = value;
                OnPropertyChanged("ShowCallOrPut");
            }
        }


        /// <summary>
        /// Display text in the form "Dn~Up", built from the raw input strings rather than the
        /// parsed decimals.
        /// </summary>
        public string ShowOpenPriceRange
        {
            get
            {
                
                return m_objModel.ShowOpenPriceRange;
            }
            set
            {
                if (m_objModel.ShowOpenPriceRange == value)
                    return;

                m_objModel.ShowOpenPriceRange = value;
                OnPropertyChanged("ShowOpenPriceRange");
            }
        }


        /// <summary>
        /// Up to three entries joined with " | ". It is an empty string when none of the three
        /// strike flags is set.
        /// </summary>
        public string ShowStrikePriceRange
        {
            get
            {
                
                return m_objModel.ShowStrikePriceRange;
            }
            set
            {
                if (m_objModel.ShowStrikePriceRange == value)
                    return;

                m_objModel.ShowStrikePriceRange = value;
                OnPropertyChanged("ShowStrikePriceRange");
            }
        }


        /// <summary>
        /// For Type 1 this is the raw price text; for Type 2 it is a resource label. Its foreground
        /// comes from Strategy_OrderPriceForeground.
        /// </summary>
        public string ShowOrderPrice
        {
            get
            {
                
                return m_objModel.ShowOrderPrice;
            }
            set
            {
                if (m_objModel.ShowOrderPrice == value)
                    return;

                m_objModel.ShowOrderPrice = value;
                OnPropertyChanged("ShowOrderPrice");
            }
        }



        /// <summary>
        /// "-" for Type 1; for Type 2 it is a resource label chosen by PriceType.
        /// </summary>
        public string ShowCalBasis
        {
            get
            {
                
                return m_objModel.ShowCalBasis;
            }
            set
            {
                if (m_objModel.ShowCalBasis == value)
                    return;

                m_objModel.ShowCalBasis = value;
                OnPropertyChanged("ShowCalBasis");
            }
        }


        /// <summary>
        /// "-" for Type 1; for Type 2 it is the point text or the percentage text plus "%", chosen
        /// by IsPoint.
        /// </summary>
        public string ShowUnderlyingChange
        {
            get
            {
                
                return m_objModel.ShowUnderlyingChange;
            }
            set
            {
                if (m_objModel.ShowUnderlyingChange == value)
                    return;

                m_objModel.ShowUnderlyingChange = value;
                OnPropertyChanged("ShowUnderlyingChange");
            }
        }


        /// <summary>
        /// "-" for Type 1. For Type 2 it is a prefixed percentage built from AdjustIV or
        /// Volatility, depending on IsImplied.
        /// </summary>
        public string ShowVolatility
        {
            get
            {
                
                return m_objModel.ShowVolatility;
            }
            set
            {
                if (m_objModel.ShowVolatility == value)
                    return;

                m_objModel.ShowVolatility = value;
                OnPropertyChanged("ShowVolatility");
            }
        }


        /// <summary>
        /// Object reference that the fill methods point at this view model. The comparison in the
        /// setter is by reference.
        /// </summary>
        public object dataObj
        {
            get
            {
                return _dataObj;
            }
            set
            {
                // Because the check is by reference, only the first fill raises the change; later
                // fills assign the same instance and return early.
                if (_dataObj == value)
                    return;

                _dataObj = value;
                OnPropertyChanged("dataObj");
            }
        }


        /// <summary>
        /// Selected status item. StrateguJSONUpdate sets StatusIndex instead of this, while
        /// CopyUpdate copies both from the source row.
        /// </summary>
        public ComboBoxDataViewModel StatusItem
        {
            get
            {
                return m_objModel.StatusItem;
            }
            set
            {
                if (m_objModel.StatusItem == value)
                    return;

                m_objModel.StatusItem = value;
                OnPropertyChanged("StatusItem");
            }
        }

        /// <summary>
        /// Replacing the collection raises the change, but adding items to the existing collection
        /// does not go through this setter.
        /// </summary>
        public ObservableCollection<ComboBoxDataViewModel> listStatusComboBox
        {
            get
            {
                return _listStatuscombobox;
            }
            set
            {
                if (_listStatuscombobox == value)
                    return;

                _listStatuscombobox = value;
                OnPropertyChanged("listStatusComboBox");
            }
        }

        /// <summary>
        /// Status position in the combo list. Index 0 is the first item SetStatusComboBoxItem adds.
        /// Setting the index also updates the text colour.
        /// </summary>
        public int StatusIndex
        {
            get
            {
                return m_objModel.StatusIndex;
            }
            set
            {
                if (m_objModel.StatusIndex == value)
                    return;

                m_objModel.StatusIndex = value;
                // Index 0 gives a white foreground. Any other index, including 1 or -1, gives red.
                if (m_objModel.StatusIndex == 0)
                {
                    StatusForeground = Brushes.White;
                }
                else
                {
                    StatusForeground = Brushes.Red;
                }
                    // Raised after StatusForeground has already been updated, so a listener
                    // reacting to the index sees the new colour.
                    OnPropertyChanged("StatusIndex");
            }
        }


        /// <summary>
        /// Colour for the status text. StatusIndex sets it, and it can also be set directly.
        /// </summary>
        public Brush StatusForeground
        {
            get
            {
                return m_objModel.StatusForeground;
            }
            set
            {
                if (m_objModel.StatusForeground == value)
                    return;

                m_objModel.StatusForeground = value;
                OnPropertyChanged("StatusForeground");
            }
        }



        /// <summary>
        /// Enable flag for the status combo box. None of this class's fill methods set it, and
        /// CopyUpdate does not copy it.
        /// </summary>
        public bool StatusComboboxEnabled
        {
            get
            {
                return m_objModel.StatusComboboxEnabled;
            }
            set
            {
                if (m_objModel.StatusComboboxEnabled == value)
                    return;

                m_objModel.StatusComboboxEnabled = value;
                OnPropertyChanged("StatusComboboxEnabled");
            }
        }

        /// <summary>
        /// Enable flag for the delete button. It is set from outside this class's fill methods and
        /// is not copied by CopyUpdate.
        /// </summary>
        public bool DeleteButtonEnabled
        {
            get
            {
                return m_objModel.DeleteButtonEnabled;
            }
            set
            {
                if (m_objModel.DeleteButtonEnabled == value)
                    return;

                m_objModel.DeleteButtonEnabled = value;
                OnPropertyChanged("DeleteButtonEnabled");
            }
        }

        /// <summary>
        /// Enable flag for the edit button. It is set from outside this class's fill methods and is
        /// not copied by CopyUpdate.
        /// </summary>
        public bool EditButtonEnabled
        {
            get
            {
                return m_objModel.EditButtonEnabled;
            }
            set
            {
                if (m_objModel.EditButtonEnabled == value)
                    return;

                m_objModel.EditButtonEnabled = value;
                OnPropertyChanged("EditButtonEnabled");
            }
        }

        /// <summary>
        /// Enable flag for the copy button. It is set from outside this class's fill methods and is
        /// not copied by CopyUpdate.
        /// </summary>
        public bool CopyButtonEnabled
        {
            get
            {
                return m_objModel.CopyButtonEnabled;
            }
            set
            {
                if (m_objModel.CopyButtonEnabled == value)
                    return;

                m_objModel.CopyButtonEnabled = value;
                OnPropertyChanged("CopyButtonEnabled");
            }
        }

        /// <summary>
        /// Edit button brush. None of the fill methods assign it.
        /// </summary>
        public Brush EditButton_Brush
        {
            get
            {
                return m_objModel.EditButton_Brush;
            }
            set
            {
                if (m_objModel.EditButton_Brush == value)
                    return;

                m_objModel.EditButton_Brush = value;
                OnPropertyChanged("EditButton_Brush");
            }
        }


        /// <summary>
        /// Copy button brush. None of the fill methods assign it.
        /// </summary>
        public Brush CopyButton_Brush
        {
            get
            {
                return m_objModel.CopyButton_Brush;
            }
            set
            {
                if (m_objModel.CopyButton_Brush == value)
                    return;

                m_objModel.CopyButton_Brush = value;
                OnPropertyChanged("CopyButton_Brush");
            }
        }


        /// <summary>
        /// Delete button brush. None of the fill methods assign it.
        /// </summary>
        public Brush DeleteButton_Brush
        {
            get
            {
                return m_objModel.DeleteButton_Brush;
            }
            set
            {
                if (m_objModel.DeleteButton_Brush == value)
                    return;

                m_objModel.DeleteButton_Brush = value;
                OnPropertyChanged("DeleteButton_Brush");
            }
        }


        /// <summary>
        /// Order-price text colour. Each fill method takes it from one of two OptionLotteryModule
        /// brushes, chosen by Type 1 or 2.
        /// </summary>
        public Brush Strategy_OrderPriceForeground
        {
            get
            {
                return m_objModel.Strategy_OrderPriceForeground;
            }
            set
            {
                if (m_objModel.Strategy_OrderPriceForeground == value)
                    return;

                m_objModel.Strategy_OrderPriceForeground = value;
                OnPropertyChanged("Strategy_OrderPriceForeground");
            }
        }

        #endregion


        #region  --  方法 --

        #region Update
        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="dicData"></param>
        /// <param name="strHashCode"></param>
        public void Update
            (
            Dictionary<string, string> dicData,
            string strHashCode
            )
        {
            // Fills a new row from a string dictionary keyed by property name. Any missing key
            // throws KeyNotFoundException, which is caught below and logged. Properties assigned
            // before the failing key keep their new values, so the row can be left partly filled.
            try
            {
                // Points dataObj at this row before any field is filled.
                dataObj = this;

                #region -- listStatuscomboBox --
                // Adds the two status entries to the combo list before the status is set anywhere.
                SetStatusComboBoxItem();
                #endregion

                #region -- 筆數 --
                // Scratch values reused by every TryParse below. TryParse writes 0 on failure, so
                // text that does not parse stores 0 rather than keeping the previous field's
                // value.
                decimal decData = new decimal();
                int intData = 0;

                // For example, "12" becomes 12 and "abc" becomes 0.
                int.TryParse(dicData["intStrategyID"], out intData);
                // Must come before the three ID strings below, because each of them reads
                // intStrategyID.
                intStrategyID = intData;
                // ==============================
                TabName = dicData["TabName"];
                // With TabName "A", hash "h1" and ID 3, this gives "A_h1_#3".
                StrategyID = string.Format(@"{0}_{1}_#{2}", dicData["TabName"], strHashCode, intStrategyID);
                // The same prefix without the ID, "A_h1_", so rows from one tab and hash share it.
                StrategyTag = dicData["TabName"] + "_" + strHashCode + "_";
                // Gives "#3" for ID 3. StrategySN, set next, formats the intStrategySN already
                // held, because Update does not read it from dicData.
                ShowStrategyID = string.Format("#{0}", intStrategyID);
                // ======================================
                StrategySN = string.Format("{0}", intStrategySN);
                // ===================================
                Security = dicData["Security"];
                // Local product label, later joined with CP into ShowProduct.
                string strProdect = null;
                // Exact, case-sensitive match on the security code. Any other code, including an
                // empty one, takes the second label.
                if (Security.Equals("TC.O.TWF.TXO.HOT"))
                {
                    // GetResource is given a fallback text. The result is turned into a string
                    // before it is joined with CP.
                    strProdect = I4Framework.Func.GetResource("OptionLottery.StrategyDataGrid.Product.TXO", "月").ToString();
                }
                else
                {
                    strProdect = I4Framework.Func.GetResource("OptionLottery.StrategyDataGrid.Product.TX", "周").ToString();
                }
                // The raw CP text goes to both CP and ShowCallOrPut.
                CP = dicData["CP"];
                ShowCallOrPut = dicData["CP"];
                // For example, label "L" and CP "C" give "L/C".
                ShowProduct = strProdect + "/" + CP;
                //==============================================
                decimal.TryParse(dicData["Cash"], out decData);
                // Numeric margin, or 0 if the text does not parse.
                Cash = decData;
                // Keeps the text exactly as given, so the display does not depend on the parse.
                ShowMargin = dicData["Cash"];
                //==============================================
                decimal.TryParse(dicData["OpenPriceDn"], out decData);
                // Parse the lower bound; 0 on failure.
                OpenPriceDn = decData;
                decimal.TryParse(dicData["OpenPriceUp"], out decData);
                // Parse the upper bound; 0 on failure.
                OpenPriceUp = decData;
                // Built from the raw texts, so input "100" and "200" shows "100~200" even if a
                // parse failed.
                ShowOpenPriceRange = dicData["OpenPriceDn"] + "~" + dicData["OpenPriceUp"];
                //==============================================
                IsStrikePriceAt = dicData["IsStrikePriceAt"].Equals("true") ? true : false;
                // Same exact lowercase "true" rule as the line before.
                IsStrikePriceIn = dicData["IsStrikePriceIn"].Equals("true") ? true : false;

                // The four bounds below reuse intData, and each TryParse overwrites it.
                int.TryParse(dicData["StrikePriceInD"], out intData);
                StrikePriceInD = intData;
                int.TryParse(dicData["StrikePriceInU"], out intData);
                StrikePriceInU = intData;
                // Same exact lowercase "true" rule.
                IsStrikePriceOut = dicData["IsStrikePriceOut"].Equals("true") ? true : false;
                int.TryParse(dicData["StrikePriceOutD"], out intData);
                StrikePriceOutD = intData;
                int.TryParse(dicData["StrikePriceOutU"], out intData);
                StrikePriceOutU = intData;

                // Builds the strike display in a fixed order: 價平, then 價內, then 價外.
                List<string> list = new List<string>();
                if (IsStrikePriceAt)
                    list.Add("價平");

                // With D 1 and U 3 this adds "價內 1-3".
                if (IsStrikePriceIn)
                    list.Add(string.Format(@"價內 {0}-{1}", StrikePriceInD, StrikePriceInU));

                // With D 2 and U 5 this adds "價外 2-5".
                if (IsStrikePriceOut)
                    list.Add(string.Format(@"價外 {0}-{1}", StrikePriceOutD, StrikePriceOutU));

                // For example, all three flags with the bounds above give "價平 | 價內 1-3 | 價外 2-5".
                // With no flags set the result is "".
                ShowStrikePriceRange = string.Join(" | ", list);
                //==========================================================
                int.TryParse(dicData["Type"], out intData);
                Type = intData;
                // PriceType and EndDate are stored as raw text.
                PriceType = dicData["PriceType"];
                EndDate = dicData["EndDate"];
                // IsPoint and IsImplied use the same lowercase "true" rule and are read by the
                // Type 2 display logic below.
                IsPoint = dicData["IsPoint"].Equals("true") ? true : false;
                IsImplied = dicData["IsImplied"].Equals("true") ? true : false;

                // Type 1 uses a fixed price and blanks the calculated fields with "-". Type 2
                // describes a calculated price.
                if (Type == 1)
                {
                    // Colour for a fixed order price.
                    Strategy_OrderPriceForeground = OptionLotteryModule.StrategyDataGrid_OrderPrice_Custom_True_Foreground;

                    // The numeric Price and its display text are set only in this branch.
                    decimal.TryParse(dicData["Price"], out decData);
                    Price = decData;
                    ShowOrderPrice = dicData["Price"];
                    // The calculated-price fields do not apply to a fixed price, so they show "-".
                    ShowCalBasis = "-";
                    ShowVolatility = "-";
                    ShowUnderlyingChange = "-";
                }
                else if (Type == 2)
                {
                    // Colour for a calculated order price.
                    Strategy_OrderPriceForeground = OptionLotteryModule.StrategyDataGrid_OrderPrice_Custom_False_Foreground;
                    // A resource label replaces a number, because the price is not fixed.
                    ShowOrderPrice = I4Framework.Func.GetResource("OptionLottery.ReportDataGrid.AddNewStrategy.OrderPrice.Cal", "即時運算").ToString();
                    // No default case: a code other than O, L, Y or R leaves ShowCalBasis with its
                    // earlier value.
                    switch (PriceType)
                    {
                        case "O":
                            ShowCalBasis = I4Framework.Func.GetResource("OptionLottery.ReportDataGrid.AddNewStrategy.OrderPrice.Cal.Target.OpenPrice", "開盤價").ToString();
                            break;
                        case "L":
                            ShowCalBasis = I4Framework.Func.GetResource("OptionLottery.ReportDataGrid.AddNewStrategy.OrderPrice.Cal.Target.Price", "最新價").ToString();
                            break;
                        case "Y":
                            ShowCalBasis = I4Framework.Func.GetResource("OptionLottery.ReportDataGrid.AddNewStrategy.OrderPrice.Cal.Target.YtClosed", "昨收盤").ToString();
                            break;
                        case "R":
                            ShowCalBasis = I4Framework.Func.GetResource("OptionLottery.ReportDataGrid.AddNewStrategy.OrderPrice.Cal.Target.ReferencePrice", "昨日結").ToString();
                            break;
                    }

                    // In point mode the raw text is shown and a null value becomes "". In
                    // percentage mode "%" is appended, so "5" shows as "5%".
                    if (IsPoint == true)
                        ShowUnderlyingChange = dicData["UnderlyingChangePoint"] ?? "";
                    else
                        ShowUnderlyingChange = dicData["UnderlyingChangePer"] + "%";

                    // Set only in this branch; it decides the sign prefix of ShowVolatility just
                    // below.
                    IsAdjustIVPlus = dicData["IsAdjustIVPlus"].Equals("true") ? true : false;
                    // For example, with IsImplied true, IsAdjustIVPlus true and AdjustIV "2", this
                    // gives "雲:+2%"; with IsAdjustIVPlus false it gives "雲:-2%".
                    if (IsImplied)
                    {
                        if (IsAdjustIVPlus == true)
                            ShowVolatility = ("雲:+") + dicData["AdjustIV"] + "%";
                        else
                            ShowVolatility = ("雲:-") + dicData["AdjustIV"] + "%";
                    }
                    else
                    {
                        // A volatility text of exactly "-1" is shown as "自:0%"; otherwise the raw
                        // text goes between "自:" and "%".
                        if (dicData["Volatility"].Equals("-1"))
                            ShowVolatility = "自:0%";
                        else
                            ShowVolatility = ("自:") + dicData["Volatility"] + "%";
                    }
                }
                //=============================================================
                int.TryParse(dicData["UnderlyingChangePoint"], out intData);
                // The numeric underlying-change values are parsed for every Type, even when the
                // display shows "-".
                UnderlyingChangePoint = intData;
                int.TryParse(dicData["UnderlyingChangePer"], out intData);
                UnderlyingChangePer = intData;

                // While IsImplied is true, Volatility holds the marker -1 and only AdjustIV is
                // parsed.
                if (IsImplied == true)
                {
                    Volatility = -1;

                    // Parsed only in the implied case; in the other case AdjustIV keeps its
                    // earlier value.
                    decimal.TryParse(dicData["AdjustIV"], out decData);
                    AdjustIV = decData;
                }
                else
                {
                    decimal.TryParse(dicData["Volatility"], out decData);
                    // An input of -1 is stored as 0, which matches the "自:0%" display above.
                    if (decData.Equals(-1))
                        Volatility = 0;
                    else
                        Volatility = decData;
                }

                // The remaining decimals are parsed one after another into the shared decData;
                // each failed parse stores 0.
                decimal.TryParse(dicData["RF"], out decData);
                RF = decData;
                decimal.TryParse(dicData["DY"], out decData);
                DY = decData;
                decimal.TryParse(dicData["PriceUp"], out decData);
                PriceUp = decData;
                decimal.TryParse(dicData["PriceDown"], out decData);
                PriceDown = decData;
                decimal.TryParse(dicData["TDays"], out decData);
                // The TDays setter caps the value at 365, so an input of 400 is stored as 365.
                TDays = decData;
                decimal.TryParse(dicData["CDays"], out decData);
                // CDays is capped at 365 by its setter in the same way.
                CDays = decData;
                #endregion
            }
            catch (Exception ex)
            {
                // Logs the full exception text. The method name is added by WriteLog, so a log
                // line starts "[StrategyDataViewModel][Update]".
                WriteLog(string.Format(@"{0}", ex), true);
            }
        }
        #endregion

        #region -- CopyUpdate --
        /// <summary>
        /// Fills this row as a copy of another row under a new intStrategyID and hash. Display
        /// strings are copied as they are rather than rebuilt, so they stay exactly as the source
        /// showed them. Button flags, button brushes, dataObj targets and intStrategySN are not
        /// taken from the source.
        /// </summary>
        public void CopyUpdate(
            int intStrategyID,
            StrategyDataViewModel item,
            string strHashCode
            )
        {

            try
            {
                // Same as in Update: dataObj points at this row.
                dataObj = this;

                #region -- listStatuscomboBox --
                // Adds the two status entries here as well, so the copied StatusIndex later on has
                // items to refer to.
                SetStatusComboBoxItem();
                #endregion

                #region -- 筆數 --
                // "this." is needed because the parameter has the same name as the property.
                this.intStrategyID = intStrategyID;
                // ==============================
                TabName = item.TabName;
                // Uses the new ID parameter and the source's TabName. For example, source tab "A",
                // hash "h2" and ID 4 give "A_h2_#4".
                StrategyID = string.Format(@"{0}_{1}_#{2}", TabName, strHashCode, intStrategyID);
                StrategyTag = TabName + "_" + strHashCode + "_";
                ShowStrategyID = string.Format("#{0}", intStrategyID);
                // ======================================
                StrategySN = string.Format("{0}", intStrategySN);
                // ===================================
                Security = item.Security; ;
                // From here on, values are copied field by field. Setting them in this order
                // raises one change per changed field.
                CP = item.CP;
                ShowCallOrPut = item.CP;
                // Copied as it is, so it is not checked against the copied Security and CP.
                ShowProduct = item.ShowProduct;
                Cash = item.Cash;
                ShowMargin = item.ShowMargin;
                OpenPriceDn = item.OpenPriceDn;
                OpenPriceUp = item.OpenPriceUp;
                ShowOpenPriceRange = item.ShowOpenPriceRange;
                IsStrikePriceAt = item.IsStrikePriceAt;
                IsStrikePriceIn = item.IsStrikePriceIn;
                StrikePriceInD = item.StrikePriceInD;
                StrikePriceInU = item.StrikePriceInU;
                IsStrikePriceOut = item.IsStrikePriceOut;
                StrikePriceOutD = item.StrikePriceOutD;
                StrikePriceOutU = item.StrikePriceOutU;
                // The strike display text is copied rather than rebuilt from the copied flags and
                // bounds.
                ShowStrikePriceRange = item.ShowStrikePriceRange;
                // Type and the order-price fields are copied without branching on Type, so fields
                // the source never set are copied too.
                Type = item.Type;
                PriceType = item.PriceType;
                EndDate = item.EndDate;
                IsPoint = item.IsPoint;
                IsImplied = item.IsImplied;
                Price = item.Price;
                ShowOrderPrice = item.ShowOrderPrice;
                ShowCalBasis = item.ShowCalBasis;
                ShowUnderlyingChange = item.ShowUnderlyingChange;
                IsAdjustIVPlus = item.IsAdjustIVPlus;
                ShowVolatility = item.ShowVolatility;
                //==========================================================
                UnderlyingChangePoint = item.UnderlyingChangePoint;
                UnderlyingChangePer = item.UnderlyingChangePer;
                // Copies the -1 marker unchanged when the source is implied.
                Volatility = item.Volatility;
                AdjustIV = item.AdjustIV;
                RF = item.RF;
                DY = item.DY;
                PriceUp = item.PriceUp;
                PriceDown = item.PriceDown;
                // These pass through the capped setters, but the source values are already at most
                // 365.
                TDays = item.TDays;
                CDays = item.CDays;
                // Setting the index also sets StatusForeground to white or red. The source's brush
                // is then copied by the StatusItem and order-price lines after it.
                StatusIndex = item.StatusIndex;
                // Copies the source's selected item reference as it is.
                StatusItem = item.StatusItem;
                Strategy_OrderPriceForeground = item.Strategy_OrderPriceForeground;
                #endregion
            }
            catch (Exception ex)
            {
                // On failure, fields copied before the error keep their new values.
                WriteLog(string.Format(@"{0}", ex), true);
            }
        }
        #endregion

        #region -- EditUpdate --

        /// <summary>
        /// Rewrites the editable strategy settings from a string dictionary, using the same parsing
        /// rules as Update. It does not touch the ID fields, TabName, StrategySN or status, and it
        /// does not add status items, so the row keeps its identity and status list. Missing keys
        /// are caught and logged like in Update.
        /// </summary>
        public void EditUpdate
            (
            Dictionary<string, string> dicData
            )
        {
            try
            {
                // Assigns the same instance again, so after the first fill the dataObj guard
                // suppresses the event.
                dataObj = this;

                #region -- 筆數 --
                decimal decData = new decimal();
                int intData = 0;

                // From here on the steps match Update: product label, margin, open range, strike
                // ranges, then Type-dependent display.
                Security = dicData["Security"];
                string strProdect = null;
                if (Security.Equals("TC.O.TWF.TXO.HOT"))
                {
                    strProdect = I4Framework.Func.GetResource("OptionLottery.StrategyDataGrid.Product.TXO", "月").ToString();
                }
                else
                {
                    strProdect = I4Framework.Func.GetResource("OptionLottery.StrategyDataGrid.Product.TX", "周").ToString();
                }
                CP = dicData["CP"];
                ShowCallOrPut = dicData["CP"];
                ShowProduct = strProdect + "/" + CP;
                //==============================================
                decimal.TryParse(dicData["Cash"], out decData);
                Cash = decData;
                ShowMargin = dicData["Cash"];
                //==============================================
                decimal.TryParse(dicData["OpenPriceDn"], out decData);
                OpenPriceDn = decData;
                decimal.TryParse(dicData["OpenPriceUp"], out decData);
                OpenPriceUp = decData;
                ShowOpenPriceRange = dicData["OpenPriceDn"] + "~" + dicData["OpenPriceUp"];
                //==============================================
                IsStrikePriceAt = dicData["IsStrikePriceAt"].Equals("true") ? true : false;
                IsStrikePriceIn = dicData["IsStrikePriceIn"].Equals("true") ? true : false;

                int.TryParse(dicData["StrikePriceInD"], out intData);
                StrikePriceInD = intData;
                int.TryParse(dicData["StrikePriceInU"], out intData);
                StrikePriceInU = intData;
                IsStrikePriceOut = dicData["IsStrikePriceOut"].Equals("true") ? true : false;
                int.TryParse(dicData["StrikePriceOutD"], out intData);
                StrikePriceOutD = intData;
                int.TryParse(dicData["StrikePriceOutU"], out intData);
                StrikePriceOutU = intData;

                List<string> list = new List<string>();
                if (IsStrikePriceAt)
                    list.Add("價平");

                if (IsStrikePriceIn)
                    list.Add(string.Format(@"價內 {0}-{1}", StrikePriceInD, StrikePriceInU));

                if (IsStrikePriceOut)
                    list.Add(string.Format(@"價外 {0}-{1}", StrikePriceOutD, StrikePriceOutU));

                ShowStrikePriceRange = string.Join(" | ", list);
                //==========================================================
                int.TryParse(dicData["Type"], out intData);
                Type = intData;
                PriceType = dicData["PriceType"];
                // The same exact lowercase "true" rule as Update.
                IsPoint = dicData["IsPoint"].Equals("true") ? true : false;
                IsImplied = dicData["IsImplied"].Equals("true") ? true : false;



                // Type 1 and Type 2 displays are built as in Update. Other Type values leave
                // earlier display text in place.
                if (Type == 1)
                {
                    Strategy_OrderPriceForeground = OptionLotteryModule.StrategyDataGrid_OrderPrice_Custom_True_Foreground;

                    decimal.TryParse(dicData["Price"], out decData);
                    Price = decData;
                    ShowOrderPrice = dicData["Price"];
                    ShowCalBasis = "-";
                    ShowVolatility = "-";
                    ShowUnderlyingChange = "-";
                }
                else if (Type == 2)
                {
                    Strategy_OrderPriceForeground = OptionLotteryModule.StrategyDataGrid_OrderPrice_Custom_False_Foreground;
                    ShowOrderPrice = I4Framework.Func.GetResource("OptionLottery.ReportDataGrid.AddNewStrategy.OrderPrice.Cal", "即時運算").ToString();
                    switch (PriceType)
                    {
                        case "O":
                            ShowCalBasis = I4Framework.Func.GetResource("OptionLottery.ReportDataGrid.AddNewStrategy.OrderPrice.Cal.Target.OpenPrice", "開盤價").ToString();
                            break;
                        case "L":
                            ShowCalBasis = I4Framework.Func.GetResource("OptionLottery.ReportDataGrid.AddNewStrategy.OrderPrice.Cal.Target.Price", "最新價").ToString();
                            break;
                        case "Y":
                            ShowCalBasis = I4Framework.Func.GetResource("OptionLottery.ReportDataGrid.AddNewStrategy.OrderPrice.Cal.Target.YtClosed", "昨收盤").ToString();
                            break;
                        case "R":
                            ShowCalBasis = I4Framework.Func.GetResource("OptionLottery.ReportDataGrid.AddNewStrategy.OrderPrice.Cal.Target.ReferencePrice", "昨日結").ToString();
                            break;
                    }

                    if (IsPoint == true)
                        ShowUnderlyingChange = dicData["UnderlyingChangePoint"] ?? "";
                    else
                        ShowUnderlyingChange = dicData["UnderlyingChangePer"] + "%";

                    IsAdjustIVPlus = dicData["IsAdjustIVPlus"].Equals("true") ? true : false;
                    if (IsImplied)
                    {
                        if (IsAdjustIVPlus == true)
                            ShowVolatility = ("雲:+") + dicData["AdjustIV"] + "%";
                        else
                            ShowVolatility = ("雲:-") + dicData["AdjustIV"] + "%";
                    }
                    else
                    {
                        if (dicData["Volatility"].Equals("-1"))
                            ShowVolatility = "自:0%";
                        else
                            ShowVolatility = ("自:") + dicData["Volatility"] + "%";
                    }
                }
                //=============================================================
                int.TryParse(dicData["UnderlyingChangePoint"], out intData);
                UnderlyingChangePoint = intData;
                int.TryParse(dicData["UnderlyingChangePer"], out intData);
                UnderlyingChangePer = intData;
                // Same volatility rule as Update: -1 while implied, otherwise an input of -1
                // becomes 0.
                if (IsImplied == true)
                {
                    Volatility = -1;

                    decimal.TryParse(dicData["AdjustIV"], out decData);
                    AdjustIV = decData;
                }
                else
                {
                    decimal.TryParse(dicData["Volatility"], out decData);
                    if (decData.Equals(-1))
                        Volatility = 0;
                    else
                        Volatility = decData;
                }
                decimal.TryParse(dicData["RF"], out decData);
                RF = decData;
                decimal.TryParse(dicData["DY"], out decData);
                DY = decData;
                // EndDate is set here, later than in Update. The order does not matter because
                // nothing reads it in between.
                EndDate = dicData["EndDate"];
                decimal.TryParse(dicData["PriceUp"], out decData);
                PriceUp = decData;
                decimal.TryParse(dicData["PriceDown"], out decData);
                PriceDown = decData;
                decimal.TryParse(dicData["TDays"], out decData);
                TDays = decData;
                decimal.TryParse(dicData["CDays"], out decData);
                CDays = decData;
                #endregion
            }
            catch (Exception ex)
            {
                // A failure here leaves the settings only partly edited.
                WriteLog(string.Format(@"{0}", ex), true);
            }
        }

        #endregion

        #region -- StrateguJSONUpdate --

        /// <summary>
        /// Fills a row from a dynamic settings object where booleans are "True" strings. Values are
        /// read by indexer, so their runtime types decide conversion: plain assignments to string
        /// or int properties need matching values or they throw, and the catch logs the error.
        /// Strike ranges come in two forms, and optional keys get defaults through
        /// IsExistInDynamic.
        /// </summary>
        public void StrateguJSONUpdate
            (
            dynamic dySetting,
            string strHashCode
            )
        {
            try
            {
                // Receives values from IsExistInDynamic. It is overwritten on each lookup.
                string strValue = null;

                dataObj = this;
                #region -- listStatuscomboBox --
                // The status items must be present before StatusIndex is set below.
                SetStatusComboBoxItem();
                #endregion

                #region -- 筆數 --
                decimal decData = new decimal();
                int intData = 0;
                string strData = null;

                // Exact match with the default text of the first combo item gives index 0 and a
                // white foreground; any other text gives index 1 and red.
                strData = dySetting["StatusItem"];
                if (strData.Equals("啟用"))
                    StatusIndex = 0;
                else
                    StatusIndex = 1;

                // Read as a string, then parsed; a failed parse gives ID 0.
                strData = dySetting["intStrategyID"];
                int.TryParse(strData, out intData);
                intStrategyID = intData;
                TabName = dySetting["TabName"];
                // The dynamic TabName is formatted directly, so a value of "A" with hash "h1" and
                // ID 3 gives "A_h1_#3", as in Update.
                StrategyID = string.Format(@"{0}_{1}_#{2}", dySetting["TabName"], strHashCode, intStrategyID);
                StrategyTag = string.Format(@"{0}_{1}_", dySetting["TabName"], strHashCode);
                ShowStrategyID = string.Format("#{0}", intStrategyID);
                // Assigned directly from the dynamic value without parsing, so it must already
                // convert to int at runtime.
                intStrategySN = dySetting["intStrategySN"];
                // Only this fill method sets intStrategySN from input before formatting it.
                StrategySN = string.Format("{0}", intStrategySN);
                Security = dySetting["Security"];
                string strProdect = null;
                // Same exact-match product choice as in the dictionary methods.
                if (Security.Equals("TC.O.TWF.TXO.HOT"))
                {
                    strProdect = I4Framework.Func.GetResource("OptionLottery.StrategyDataGrid.Product.TXO", "月").ToString();
                }
                else
                {
                    strProdect = I4Framework.Func.GetResource("OptionLottery.StrategyDataGrid.Product.TX", "周").ToString();
                }
                CP = dySetting["CP"];
                ShowCallOrPut = dySetting["CP"];
                ShowProduct = strProdect + "/" + CP;

                strData = dySetting["Cash"];
                decimal.TryParse(strData, out decData);
                Cash = decData;
                // Raw margin value, assigned to a string property.
                ShowMargin = dySetting["Cash"];

                strData = dySetting["OpenPriceDn"];
                decimal.TryParse(strData, out decData);
                OpenPriceDn = decData;
                strData = dySetting["OpenPriceUp"];
                decimal.TryParse(strData, out decData);
                OpenPriceUp = decData;
                // Formats both raw values, giving for example "100~200".
                ShowOpenPriceRange = string.Format(@"{0}~{1}", dySetting["OpenPriceDn"], dySetting["OpenPriceUp"]);

                // A present StrikePriceIn key selects the compact form. Its absence, or the
                // literal text "null", selects the full set of flag and bound keys in the else
                // branch.
                strData = IsExistInDynamic(dySetting, "StrikePriceIn", out strValue) ? strValue : "null";
                if (!strData.Equals("null"))
                {
                    // Reads the count again; if it is missing, "0" is used.
                    strData = IsExistInDynamic(dySetting, "StrikePriceIn", out strValue) ? strValue : "0";
                    int.TryParse(strData, out intData);
                    int intStrikePriceIn = intData;

                    // StrikePriceOut may be missing in the compact form; "0" then turns the
                    // out-of-range group off.
                    strData = IsExistInDynamic(dySetting, "StrikePriceOut", out strValue) ? strValue : "0";
                    int.TryParse(strData, out intData);
                    int intStrikePriceOut = intData;

                    // The compact form always includes the 價平 group.
                    IsStrikePriceAt = true;
                    // A positive count turns the range on as 1 to count. For example,
                    // StrikePriceIn "3" and no StrikePriceOut give "價平 | 價內 1-3".
                    if (intStrikePriceIn > 0)
                    {
                        IsStrikePriceIn = true;
                        StrikePriceInD = 1;
                        StrikePriceInU = intStrikePriceIn;
                    }
                    else
                    {
                        // A count of 0 or less, or text that did not parse, turns the group off
                        // and leaves the bounds at 1-1.
                        IsStrikePriceIn = false;
                        StrikePriceInD = 1;
                        StrikePriceInU = 1;
                    }

                    // Same rule for the out-of-range group: a positive count gives 1 to count.
                    if (intStrikePriceOut > 0)
                    {
                        IsStrikePriceOut = true;
                        StrikePriceOutD = 1;
                        StrikePriceOutU = intStrikePriceOut;
                    }
                    else
                    {
                        // A count of 0 or less turns the group off, with bounds 1-1.
                        IsStrikePriceOut = false;
                        StrikePriceOutD = 1;
                        StrikePriceOutU = 1;
                    }
                }
                else
                {
                    // This form expects the capitalised "True". The lowercase "true" used by the
                    // dictionary methods gives false here.
                    strData = dySetting["IsStrikePriceAt"];
                    IsStrikePriceAt = strData.Equals("True") ? true : false;
                    strData = dySetting["IsStrikePriceIn"];
                    IsStrikePriceIn = strData.Equals("True") ? true : false;

                    // Each bound is read as a string and parsed, so a value that does not parse
                    // stores 0.
                    strData = dySetting["StrikePriceInD"];
                    int.TryParse(strData, out intData);
                    StrikePriceInD = intData;
                    strData = dySetting["StrikePriceInU"];
                    int.TryParse(strData, out intData);
                    StrikePriceInU = intData;
                    strData = dySetting["IsStrikePriceOut"];
                    IsStrikePriceOut = strData.Equals("True") ? true : false;
                    strData = dySetting["StrikePriceOutD"];
                    int.TryParse(strData, out intData);
                    StrikePriceOutD = intData;
                    strData = dySetting["StrikePriceOutU"];
                    int.TryParse(strData, out intData);
                    StrikePriceOutU = intData;
                }

                // Builds the display from whichever form set the flags and bounds, with the same
                // order and separator as Update.
                List<string> list = new List<string>();
                if (IsStrikePriceAt)
                    list.Add("價平");

                if (IsStrikePriceIn)
                    list.Add(string.Format(@"價內 {0}-{1}", StrikePriceInD, StrikePriceInU));

                if (IsStrikePriceOut)
                    list.Add(string.Format(@"價外 {0}-{1}", StrikePriceOutD, StrikePriceOutU));

                ShowStrikePriceRange = string.Join(" | ", list);

                // An unparsable Type becomes 0 and matches neither display branch below.
                strData = dySetting["Type"];
                int.TryParse(strData, out intData);
                Type = intData;

                PriceType = dySetting["PriceType"];


                // Uses the capitalised "True" rule, like the other flags in this method.
                strData = dySetting["IsPoint"];
                IsPoint = strData.Equals("True") ? true : false;

                EndDate = dySetting["EndDate"];

                // IsImplied must be set before the Type 2 branch, because that branch reads it.
                strData = dySetting["IsImplied"];
                IsImplied = strData.Equals("True") ? true : false;
                // Same branching as Update. The text values are passed through string.Format or
                // assigned to strings directly.
                if (Type == 1)
                {
                    Strategy_OrderPriceForeground = OptionLotteryModule.StrategyDataGrid_OrderPrice_Custom_True_Foreground;
                    strData = dySetting["Price"];
                    decimal.TryParse(strData, out decData);
                    Price = decData;
                    ShowOrderPrice = dySetting["Price"];
                    ShowCalBasis = "-";
                    ShowVolatility = "-";
                    ShowUnderlyingChange = "-";
                }
                else if (Type == 2)
                {
                    Strategy_OrderPriceForeground = OptionLotteryModule.StrategyDataGrid_OrderPrice_Custom_False_Foreground;
                    ShowOrderPrice = I4Framework.Func.GetResource("OptionLottery.ReportDataGrid.AddNewStrategy.OrderPrice.Cal", "即時運算").ToString();
                    switch (PriceType)
                    {
                        case "O":
                            ShowCalBasis = I4Framework.Func.GetResource("OptionLottery.ReportDataGrid.AddNewStrategy.OrderPrice.Cal.Target.OpenPrice", "開盤價").ToString();
                            break;
                        case "L":
                            ShowCalBasis = I4Framework.Func.GetResource("OptionLottery.ReportDataGrid.AddNewStrategy.OrderPrice.Cal.Target.Price", "最新價").ToString();
                            break;
                        case "Y":
                            ShowCalBasis = I4Framework.Func.GetResource("OptionLottery.ReportDataGrid.AddNewStrategy.OrderPrice.Cal.Target.YtClosed", "昨收盤").ToString();
                            break;
                        case "R":
                            ShowCalBasis = I4Framework.Func.GetResource("OptionLottery.ReportDataGrid.AddNewStrategy.OrderPrice.Cal.Target.ReferencePrice", "昨日結").ToString();
                            break;
                    }

                    // Point mode shows the formatted value as it is; percentage mode appends "%",
                    // so 5 becomes "5%".
                    if (IsPoint == true)
                        ShowUnderlyingChange = string.Format(@"{0}", dySetting["UnderlyingChangePoint"]);
                    else
                        ShowUnderlyingChange = string.Format(@"{0}%", dySetting["UnderlyingChangePer"]);

                    // A missing IsAdjustIVPlus key defaults to "False", which gives the "-"
                    // prefix.
                    strData = IsExistInDynamic(dySetting, "IsAdjustIVPlus", out strValue) ? strValue : "False";
                    IsAdjustIVPlus = strData.Equals("True") ? true : false;
                    if (IsImplied)
                    {
                        // For example, AdjustIV "2" with IsAdjustIVPlus "True" gives "雲:+2%".
                        if (IsAdjustIVPlus == true)

                            ShowVolatility = string.Format(@"雲:+{0}%", dySetting["AdjustIV"]);
                        else
                            ShowVolatility = string.Format(@"雲:-{0}%", dySetting["AdjustIV"]);
                    }
                    else
                    {
                        // The value is cast to string for an exact "-1" check; a match shows
                        // "自:0%".
                        if (((string)dySetting["Volatility"]).Equals("-1"))
                            ShowVolatility = "自:0%";
                        else
                            ShowVolatility = string.Format(@"自:{0}%", dySetting["Volatility"]);
                    }
                }

                strData = dySetting["UnderlyingChangePoint"];
                int.TryParse(strData, out intData);
                UnderlyingChangePoint = intData;
                strData = dySetting["UnderlyingChangePer"];
                int.TryParse(strData, out intData);
                UnderlyingChangePer = intData;

                // Same marker rule as Update. A missing AdjustIV key defaults to "0".
                if (IsImplied == true)
                {
                    Volatility = -1;
                    strData = IsExistInDynamic(dySetting, "AdjustIV", out strValue) ? strValue : "0";
                    decimal.TryParse(strData, out decData);
                    AdjustIV = decData;
                }
                else
                {
                    // When not implied, "Volatility" must be present. An input of -1 is then
                    // stored as 0.
                    strData = dySetting["Volatility"];
                    decimal.TryParse(strData, out decData);
                    if (decData.Equals(-1))
                        Volatility = 0;
                    else
                        Volatility = decData;
                }
                // The remaining required decimals are each read as a string and parsed; a failed
                // parse stores 0.
                strData = dySetting["RF"];
                decimal.TryParse(strData, out decData);
                RF = decData;
                strData = dySetting["DY"];
                decimal.TryParse(strData, out decData);
                DY = decData;
                strData = dySetting["PriceUp"];
                decimal.TryParse(strData, out decData);
                PriceUp = decData;
                strData = dySetting["PriceDown"];
                decimal.TryParse(strData, out decData);
                PriceDown = decData;

                // A missing TDays key falls back to 250 days.
                if (IsExistInDynamic(dySetting, "TDays", out strValue) == true)
                    strData = strValue;
                else
                    strData = "250";

                decimal.TryParse(strData, out decData);
                TDays = decData;

                // A missing CDays key falls back to 365, which is also the setter's cap.
                if (IsExistInDynamic(dySetting, "CDays", out strValue) == true)
                    strData = strValue;
                else
                    strData = "365";

                decimal.TryParse(strData, out decData);
                CDays = decData;
                #endregion
            }
            catch (Exception ex)
            {
                // Logged with the caller name StrateguJSONUpdate. Fields set before the failure
                // keep their values.
                WriteLog(string.Format(@"{0}", ex), true);
            }
        }

        #endregion



        #region SetStatusComboBoxItem
        // ====================== StatusComboBox ==========================
        #region -- SetStatusComboBoxItem --
        private void SetStatusComboBoxItem()
        {
            // Adds two items to the status list in a fixed order, so index 0 is the first label
            // and index 1 the second. This order is what StatusIndex and the white-or-red colour
            // rule depend on. Each call adds both items again.
            ComboBoxDataViewModel combobox = new ComboBoxDataViewModel()
            {
                ComboBoxItem = I4Framework.Func.GetResource("OptionLottery.StrategyDataGrid.Start", "啟用").ToString()
            };
            // Added first, so this item is at index 0 and goes with a white foreground.
            listStatusComboBox.Add(combobox);

            combobox = new ComboBoxDataViewModel()
            {
                ComboBoxItem = I4Framework.Func.GetResource("OptionLottery.StrategyDataGrid.Stop", "停用").ToString()
            };
            // Added second, so this item is at index 1 and goes with a red foreground.
            listStatusComboBox.Add(combobox);

        }
        #endregion

        #region -- Dynamic --
        /// <summary>
        /// Returns whether the dynamic object has the named entry and, through the out parameter,
        /// its string value. The lookup itself is done by OptionLotteryModule.DoesPropertyExist.
        /// </summary>
        private bool IsExistInDynamic(
            dynamic dyReport,
            string name,
            out string property
            )
        {
            // The out parameter is set before the call, as C# requires for any out parameter on
            // every path.
            property = null;
            // Passes the same out parameter on, so the module's result becomes this method's
            // output.
            return OptionLotteryModule.DoesPropertyExist(dyReport, name, out property);

        }
        #endregion

        #region -- WriteLog --
        /// <summary>
        /// Sends a message to the module log with the class name and calling method in front.
        /// Because of CallerMemberName, callers need not pass their own name.
        /// </summary>
        private void WriteLog(
            string strMsg,
            bool bIsException = false,
            [CallerMemberName] string strCaller = null
            )
        {
            // For example, a call from Update with message "m" logs
            // "[StrategyDataViewModel][Update]m" and passes the exception flag on.
            OptionLotteryModule.WriteLog(
                "[StrategyDataViewModel][" + strCaller + "]" + strMsg, bIsException);
        }
        #endregion

        #endregion

        #endregion
    }
}

/*
 * Holds one editable row of the report-monitor settings grid and keeps it bound to WPF through
 * property-change notifications. Picking an exchange refills the product list, picking a product
 * derives Symbol from ReportMonitorSettingWindow.dict_product, and picking an account derives
 * AccMask from the selected item's Tag. When a selection that already had a value is changed,
 * ReportMonitorSettingWindow.self is first asked to delete the old setting. A selection rejected
 * by CheckIfIndexDuplicate is reset to -1 later through MainContent.sync. While IsInit is true,
 * setters still update and notify but skip every Save call; once it is false, most edits are saved
 * at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Security.AccessControl;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using System.Windows.Ink;
using System.Windows.Resources;
using Newtonsoft.Json.Linq;
using System.Windows.Interop;
using System.Windows.Documents;
using TCoreAPI;
using I4Framework;

namespace APPManager.SystemManager
{
    public class ReportMonitorSettingData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// True by default. Every Save call in this class is guarded by a check of it, and the
        /// posted ProductIndex reset restores the old Symbol only when it is false.
        /// </summary>
        public bool IsInit { get; set; } = true;

        /// <summary>
        /// Raises PropertyChanged with the given name. Names such as "IndexWatermark" refer to
        /// computed properties, whose getters are re-evaluated when the binding receives the
        /// notification.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        /// <summary>
        /// Public entry point that lets other code raise a notification for this row without
        /// changing any value.
        /// </summary>
        public void DoNotify(string propName)
        {
            Notify(propName);
        }

        #region implementation

        private int _ID = -1;
        private bool _IsChecked = false;
        private DateTime _AddTime = DateTime.Now;
        private string _Symbol = "";
        private string _AccMask = "";
        private bool _Enable = false;
        private int _AlertType = 0;
        private bool _AlertSound = false;

        private ObservableCollection<ComboBoxItem> _ExchangeList = new ObservableCollection<ComboBoxItem>();

        private ObservableCollection<string> _ProductList = new ObservableCollection<string>();

        private ObservableCollection<ComboBoxItem> _AccountList = new ObservableCollection<ComboBoxItem>();

        /// <summary>
        /// The three selection indexes start at -1, meaning nothing is chosen. The watermark
        /// getters show the "click to set" prompt for any negative index, and the setters treat
        /// only values &gt;= 0 as a real selection.
        /// </summary>
        private int _ExchangeIndex = -1;

        private int _ProductIndex = -1;

        private int _AccountIndex = -1;

        private string _Exchange = "";
        private string _Product = "";
        private int _Index = -1;
        private int _Condition = -1;
        /// <summary>
        /// This is the same 100 that the Index setter writes for index 4 and for every index other
        /// than 6 and 7.
        /// </summary>
        private decimal _Value = 100.0m;
        /// <summary>
        /// Always reads as an empty string and ignores assignments, so binding to it never changes
        /// any state.
        /// </summary>
        public string RowTitle
        {
            get
            {
                return "";
            }
            set
            {
            }
        }
        public int ID
        {
            get
            {
                return _ID;
            }
            set
            {
                // A write of the same value returns early, so no notification or save fires; every
                // plain setter in this class follows this pattern.
                if (_ID == value)
                    return;
                _ID = value;
                Notify("ID");
            }
        }
        public bool IsChecked
        {
            get
            {
                return _IsChecked;
            }
            set
            {
                if (_IsChecked == value)
                    return;
                _IsChecked = value;
                Notify("IsChecked");
            }
        }

        public DateTime AddTime
        {
            get
            {
                return _AddTime;
            }
            set
            {
                if (_AddTime == value)
                    return;
                _AddTime = value;
                Notify("AddTime");
            }
        }

        public string Symbol
        {
            get
            {
                return _Symbol;
            }
            set
            {
                if (_Symbol == value)
                    return;
                _Symbol = value;
                Notify("Symbol");
            }
        }

        public string AccMask
        {
            get
            {
                return _AccMask;
            }
            set
            {
                if (_AccMask == value)
                    return;
                _AccMask = value;
                Notify("AccMask");
            }
        }

        public bool Enable
        {
            get
            {
                return _Enable;
            }
            set
            {
                if (_Enable == value)
                    return;
                _Enable = value;
                Notify("Enable");
                //也通知写入Ini文件，防止用户修改了Ini文件
                if (!IsInit)
                {
                    // Save is reached through the static ReportMonitorSettingWindow.self, so that
                    // reference has to be set whenever IsInit is false.
                    ReportMonitorSettingWindow.self.Save(this);
                }
            }
        }

        public int AlertType
        {
            get
            {
                return _AlertType;
            }
            set
            {
                if (_AlertType == value)
                    return;
                _AlertType = value;
                Notify("AlertType");
                //也通知写入Ini文件，防止用户修改了Ini文件
                if (!IsInit)
                {
                    ReportMonitorSettingWindow.self.Save(this);
                }
            }
        }

        public bool AlertSound
        {
            get
            {
                return _AlertSound;
            }
            set
            {
                if (_AlertSound == value)
                    return;
                _AlertSound = value;
                Notify("AlertSound");
                //也通知写入Ini文件，防止用户修改了Ini文件
                if (!IsInit)
                {
                    ReportMonitorSettingWindow.self.Save(this);
                }
            }
        }

        public string Exchange
        {
            get
            {
                return _Exchange;
            }
            set
            {
                if (_Exchange == value)
                    return;
                _Exchange = value;
                Notify("Exchange");
            }
        }

        public string Product
        {
            get
            {
                return _Product;
            }
            set
            {
                if (_Product == value)
                    return;
                _Product = value;
                Notify("Product");
            }
        }

        public int Index
        {
            get
            {
                return _Index;
            }
            set
            {
                if (_Index == value)
                    return;
                // The old setting is deleted only when moving from one real index to another.
                // Going from -1 to a value, or back to -1, deletes nothing.
                if (_Index >= 0 && value >= 0)
                {
                    ReportMonitorSettingWindow.self.DeleteSettingToTCore(this);
                }
                _Index = value;
                // Besides Index itself, the watermark, the three visibility properties and
                // MaxValue are all derived from _Index. Each is renotified so its binding rereads
                // it.
                Notify("Index");
                Notify("IndexWatermark");
                Notify("IntValueVisibility");
                Notify("PercentVisibility");
                Notify("ConditionVisibility");
                Notify("MaxValue");

                //检查是否重复的索引
                if (ReportMonitorSettingWindow.self.CheckIfIndexDuplicate(this))
                {
                    // The reset is posted through MainContent.sync instead of being done inline,
                    // so it runs after this setter returns and the binding ends up showing -1.
                    // Returning here also skips the save and the default values below.
                    MainContent.sync.Post(theState =>
                   {
                       _Index = -1;
                       Notify("Index");
                       Notify("IntValueVisibility");
                       Notify("PercentVisibility");
                       Notify("ConditionVisibility");
                       Notify("MaxValue");
                   }, null);
                    return;
                }
                //也通知写入Ini文件，防止用户修改了Ini文件
                if (!IsInit)
                {
                    ReportMonitorSettingWindow.self.Save(this);
                }

                // Each index gets a starting Value and Condition 0; with IsInit false, both
                // assignments save. Example for index 7 with a RepeatOrder Count of 3: reading
                // MaxValue returns 2 and has already clamped Value from 100 to 2, so Value =
                // Math.Min(4, 2) is then a no-op.
                if (_Index == 6)
                {
                    Value = 4;
                    Condition = 0;
                }
                else if (_Index == 7)
                {
                    Value = Math.Min(4, MaxValue);
                    Condition = 0;
                }
                else if (_Index == 4)
                {
                    Value = 100.0m;
                    Condition = 0;
                }
                else
                {
                    // The int literal 100 converts implicitly to decimal 100.
                    Value = 100;
                    Condition = 0;
                }
            }
        }
        public int Condition
        {
            get
            {
                return _Condition;
            }
            set
            {
                if (_Condition == value)
                    return;
                _Condition = value;
                Notify("Condition");
                //也通知写入Ini文件，防止用户修改了Ini文件
                if (!IsInit)
                {
                    ReportMonitorSettingWindow.self.Save(this);
                }
            }
        }
        public decimal Value
        {
            get
            {
                return _Value;
            }
            // There is no range check here; Value is clamped only when MaxValue is read.
            set
            {
                if (_Value == value)
                    return;
                _Value = value;
                Notify("Value");
                //也通知写入Ini文件，防止用户修改了Ini文件
                if (!IsInit)
                {
                    ReportMonitorSettingWindow.self.Save(this);
                }
            }
        }
        /// <summary>
        /// Returns the localized "click to set" prompt, with the fallback text passed as the
        /// default, while no exchange is chosen, and an empty string otherwise. The setter does
        /// nothing.
        /// </summary>
        public string ExchangeWatermark
        {
            get
            {
                if (ExchangeIndex < 0)
                    return I4Framework.Func.GetResource("ReportMonitorSetting.ClickToSet", "点击设置").ToString();
                else
                    return "";
            }
            set
            {
            }
        }

        public string ProductWatermark
        {
            get
            {
                if (ProductIndex < 0)
                    return I4Framework.Func.GetResource("ReportMonitorSetting.ClickToSet", "点击设置").ToString();
                else
                    return "";
            }
            set
            {
            }
        }


        public string IndexWatermark
        {
            get
            {
                if (Index < 0)
                    return I4Framework.Func.GetResource("ReportMonitorSetting.ClickToSet", "点击设置").ToString();
                else
                    return "";
            }
            set
            {
            }
        }

        /// <summary>
        /// Collapsed only for Index 4. PercentVisibility below is visible only for 5, and
        /// ConditionVisibility collapses for 6 and 7, so each index shows its own set of editors.
        /// </summary>
        public System.Windows.Visibility IntValueVisibility
        {
            get
            {
                if (Index == 4)
                    return System.Windows.Visibility.Collapsed;
                else
                    return System.Windows.Visibility.Visible;
            }
            set
            {

            }
        }

        public System.Windows.Visibility PercentVisibility
        {
            get
            {
                if (Index == 5)
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Collapsed;
            }
            set
            {

            }
        }

        public System.Windows.Visibility ConditionVisibility
        {
            get
            {
                if (Index == 6 || Index == 7)
                    return System.Windows.Visibility.Collapsed;
                else
                    return System.Windows.Visibility.Visible;
            }
            set
            {

            }
        }


        /// <summary>
        /// The list instances can be replaced through these setters. The constructor registers
        /// synchronization only for the instances that exist at construction time.
        /// </summary>
        public ObservableCollection<ComboBoxItem> ExchangeList
        {
            get
            {
                return _ExchangeList;
            }
            set
            {
                if (_ExchangeList == value)
                    return;
                _ExchangeList = value;
                Notify("ExchangeList");
            }
        }
        public ObservableCollection<string> ProductList
        {
            get
            {
                return _ProductList;
            }
            set
            {
                if (_ProductList == value)
                    return;
                _ProductList = value;
                Notify("ProductList");
            }
        }
        public ObservableCollection<ComboBoxItem> AccountList
        {
            get
            {
                return _AccountList;
            }
            set
            {
                if (_AccountList == value)
                    return;
                _AccountList = value;
                Notify("AccountList");
            }

        }
        public int ExchangeIndex
        {
            get
            {
                return _ExchangeIndex;
            }
            set
            {
                if (_ExchangeIndex == value)
                    return;
                // Same delete rule as for Index. UpdateProductListByExchange then resets
                // ProductIndex to -1, so changing the exchange also clears a chosen product and
                // runs the product setter's duplicate check.
                if (_ExchangeIndex >= 0 && value >= 0)
                {
                    ReportMonitorSettingWindow.self.DeleteSettingToTCore(this);
                }
                _ExchangeIndex = value;
                Notify("ExchangeIndex");
                Notify("ExchangeWatermark");
                UpdateProductListByExchange();
            }
        }

        public int ProductIndex
        {
            get
            {
                return _ProductIndex;
            }
            set
            {
                if (_ProductIndex == value)
                    return;
                if (_ProductIndex >= 0 && value >= 0)
                {
                    ReportMonitorSettingWindow.self.DeleteSettingToTCore(this);
                }
                _ProductIndex = value;
                Notify("ProductIndex");
                Notify("ProductWatermark");
                // The Symbol from before re-derivation is kept so that the posted reset can
                // restore it if the new product is rejected as a duplicate.
                string oldSymbol = Symbol;
                UpdateSymbolByProduct();

                //检查是否重复的索引
                if (ReportMonitorSettingWindow.self.CheckIfIndexDuplicate(this))
                {
                    // The reset runs later on MainContent.sync. UpdateSymbolByProduct does nothing
                    // there because the index is -1, which is why Symbol is restored explicitly
                    // when IsInit is false.
                    MainContent.sync.Post(theState =>
                    {
                        _ProductIndex = -1;
                        Notify("ProductIndex");
                        Notify("ProductWatermark");
                        UpdateSymbolByProduct();
                        if (!IsInit)
                        {
                            Symbol = oldSymbol;
                        }
                    }, null);
                }
            }
        }

        public int AccountIndex
        {
            get
            {
                return _AccountIndex;
            }
            set
            {
                if (_AccountIndex == value)
                    return;
                if (_AccountIndex >= 0 && value >= 0)
                {
                    ReportMonitorSettingWindow.self.DeleteSettingToTCore(this);
                }
                _AccountIndex = value;
                Notify("AccountIndex");
                Notify("AccountWatermark");
                // AccMask is derived from the new account before the duplicate check. The posted
                // reset calls UpdateAccMask again, which leaves AccMask unchanged at index -1.
                UpdateAccMask();

                //检查是否重复的索引
                if (ReportMonitorSettingWindow.self.CheckIfIndexDuplicate(this))
                {
                    MainContent.sync.Post(theState =>
                    {
                        _AccountIndex = -1;
                        Notify("AccountIndex");
                        Notify("AccountWatermark");
                        UpdateAccMask();
                    }, null);
                }
            }
        }

        public string AccountWatermark
        {
            get
            {
                if (AccountIndex < 0)
                    return I4Framework.Func.GetResource("ReportMonitorSetting.ClickToSet", "点击设置").ToString();
                else
                    return "";
            }
            set
            {
            }
        }

        /// <summary>
        /// Upper bound for Value, chosen by index. Index 6 gives 99. Index 7 gives the RepeatOrder
        /// Count entry of ReportMonitorSettingWindow.ini_file minus one: the default "5" gives 4,
        /// and a non-numeric entry gives 99. Every other index gives 99999.
        /// </summary>
        public int MaxValue
        {
            get
            {
                int max = 0;
                if (Index == 6)
                    max = 99;
                else if (Index == 7)
                {
                    if (int.TryParse(Util.ReadString("RepeatOrder", "Count", "5", ReportMonitorSettingWindow.ini_file, "utf-8"), out int iMax))
                    {
                        max = iMax - 1;
                    }
                    else
                    {
                        max = 99;
                    }
                }
                else
                    max = 99999;
                // Reading this property clamps Value as a side effect, which can trigger a save. A
                // binding that rereads MaxValue therefore also trims an out-of-range Value, e.g.
                // Value 100 becomes 99 for index 6.
                Value = Math.Min(Value, max);
                return max;
            }
            set
            {
            }
        }
        /// <summary>
        /// One lock per bound collection; each is passed to WPF in the constructor.
        /// </summary>
        readonly object uiThreadLockObject1 = new object();
        readonly object uiThreadLockObject2 = new object();
        readonly object uiThreadLockObject3 = new object();
        public ReportMonitorSettingData()
        {
            // dataobj starts out pointing at the row itself.
            _dataobj = this;
            // Registers each collection with its own lock, so WPF bindings can follow changes made
            // to the lists from threads other than the UI thread.
            BindingOperations.EnableCollectionSynchronization(this.ExchangeList, uiThreadLockObject1);
            BindingOperations.EnableCollectionSynchronization(this.ProductList, uiThreadLockObject2);
            BindingOperations.EnableCollectionSynchronization(this.AccountList, uiThreadLockObject3);
        }
        /// <summary>
        /// Rebuilds ProductList for the selected exchange. Exchange is taken from the selected
        /// item's Tag. If ReportMonitorSettingWindow.dict_class holds that exchange, the list
        /// becomes a localized "All" entry followed by the first comma-separated field of each
        /// class entry; otherwise it stays empty.
        /// </summary>
        public void UpdateProductListByExchange()
        {
            // Clearing the list and resetting ProductIndex together keep the index from pointing
            // past the end of the new list.
            ProductList.Clear();
            ProductIndex = -1;
            if (ExchangeList.Count > 0 && ExchangeIndex >= 0)
            {
                Exchange = ExchangeList[ExchangeIndex].Tag.ToString();
                if (ReportMonitorSettingWindow.dict_class.TryGetValue(Exchange, out List<string> dictClassList))
                {
                    ProductList.Add(I4Framework.Func.GetResource("ReportMonitorSetting.All", "全部").ToString());
                    foreach (var product in dictClassList)
                    {
                        string[] temp = product.Split(',');
                        // Example: the entry "P1,rest" adds "P1", and an entry with no comma is
                        // added whole.
                        ProductList.Add(temp[0]);
                    }
                }
            }
        }
        /// <summary>
        /// Turns the selected product into Symbol by looking up "Exchange,product" in dict_product.
        /// Nothing changes when no product is selected or the key is missing.
        /// </summary>
        public void UpdateSymbolByProduct()
        {
            if (ProductIndex >= 0)
            {
                string newSymbol = "";
                Product = ProductList[ProductIndex];
                string proID = Product;
                bool bAll = false; //商品代码是加所有交易序列
                // The "All" entry sits at position 0 of the list built above. For it, the next
                // entry (the first real product) supplies the lookup key, and the symbol is later
                // cut down to its first three dot-separated parts.
                if (Product == I4Framework.Func.GetResource("ReportMonitorSetting.All", "全部").ToString())
                {
                    bAll = true;
                    proID = ProductList[ProductIndex + 1];
                }
                string key1 = Exchange + "," + proID;
                if (ReportMonitorSettingWindow.dict_product.TryGetValue(key1, out string dictProduct))
                {
                    string strd = TCoreAPI.Util.GetSingleInstrumentInfo("SetPRIADJ", dictProduct);
                    // Removes the SetPRIADJ suffix returned by
                    // TCoreAPI.Util.GetSingleInstrumentInfo, but only when the looked-up string
                    // actually ends with it.
                    if (!string.IsNullOrEmpty(strd) && dictProduct.EndsWith(strd))
                        dictProduct = dictProduct.Substring(0, dictProduct.Length - strd.Length);
                    if (bAll)
                    {
                        // Example: "A.B.C.D" becomes "A.B.C".
                        var symbol = dictProduct.Split('.');
                        dictProduct = symbol[0] + "." + symbol[1] + "." + symbol[2];
                    }
                    newSymbol = dictProduct;
                    if (Symbol != newSymbol)
                    {
                        // The existing-entry check is given the old AccMask and Symbol, before
                        // Symbol is overwritten.
                        ReportMonitorSettingWindow.self.CheckIfAccSymbolExist(AccMask, Symbol, this, "UpdateSymbolByProduct");
                        Symbol = newSymbol;
                        if (!IsInit)
                        {
                            ReportMonitorSettingWindow.self.Save(this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the selected account's Tag into AccMask. With an empty list or no selection, it
        /// returns without changing anything.
        /// </summary>
        public void UpdateAccMask()
        {
            if (AccountList.Count > 0 && AccountIndex >= 0)
            {
                string newAccMask = "";
                newAccMask = AccountList[AccountIndex].Tag.ToString();
                if (AccMask != newAccMask)
                {
                    // As in UpdateSymbolByProduct, the check sees the previous AccMask and Symbol,
                    // before the new mask is stored.
                    ReportMonitorSettingWindow.self.CheckIfAccSymbolExist(AccMask, Symbol, this, "UpdateAccMask");
                    AccMask = newAccMask;
                    if (!IsInit)
                    {
                        ReportMonitorSettingWindow.self.Save(this);
                    }
                }
            }
        }
        #endregion implementation

        /// <summary>
        /// Set to this row by the constructor; the property lets callers replace it with any
        /// object.
        /// </summary>
        private object _dataobj = null;
        public object dataobj
        {
            get { return _dataobj; }
            set
            {
                _dataobj = value;
            }
        }
    }
}

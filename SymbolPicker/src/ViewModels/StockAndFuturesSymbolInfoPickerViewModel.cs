/*
 * Lists the symbols of the current ClassInfo for a stock and futures picker, rebuilding
 * ItemsSource on a worker task. For a class whose code contains "HOT", it asks the quote service
 * for a '|'-separated list, takes the symbol before the first ',' of each entry, resolves each
 * through the symbol info service and shows them in the order received. Otherwise, or when none
 * resolve, it shows all of the class's symbols sorted by SymbolComparer. Symbol info updates and
 * ResetState both rebuild the list. GetSelected returns the single SelectionSymbolInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SymbolPicker.DataStruct;
using Prism.Commands;
using System.Collections.ObjectModel;
using System.Windows.Data;
using TCoreAPI;

namespace SymbolPicker.ViewModels
{
    class StockAndFuturesSymbolInfoPickerViewModel : SymbolInfoPickerBaseViewModel
    {
        #region ====Proerties====

        private SymbolInfoBase selectionSymbolInfo;
        public SymbolInfoBase SelectionSymbolInfo
        {
            get { return selectionSymbolInfo; }
            // Raises the change on every assignment, even when the value is the same.
            set { selectionSymbolInfo = value; RaisePropertyChanged("SelectionSymbolInfo"); }
        }

        public ObservableCollection<SymbolInfoBase> ItemsSource { get; } = new ObservableCollection<SymbolInfoBase>();
        private readonly object uiThreadLockObject = new object();
        #endregion ====Proerties====

        #region ====Methods====

        public StockAndFuturesSymbolInfoPickerViewModel(ISymbolInfoService symbolInfoService)
            :base(symbolInfoService)
        {
            // Registers uiThreadLockObject with WPF so bindings lock it while reading ItemsSource,
            // letting the task in InitializeItemsSource change the collection off the UI thread.
            System.Windows.Data.BindingOperations.EnableCollectionSynchronization(this.ItemsSource, uiThreadLockObject);  // 多线程更新UI对象
        }

        public override object GetAllSymbol()
        {
            List<SymbolInfoBase> arraySymbol = new List<SymbolInfoBase>();

            // Returns a new list copy, or an empty list (not null) when nothing is loaded.
            if(this.ItemsSource != null && this.ItemsSource.Count > 0)
            {
                arraySymbol = this.ItemsSource.ToList();
            }

            return arraySymbol;
        }

        public override object GetSelected()
        {
            if(this.SelectionSymbolInfo == null)
            {
                return null;
            }

            return this.SelectionSymbolInfo;
        }

        /// <summary>
        /// 初始化列表数据
        /// </summary>
        protected override void InitializeItemsSource()
        {
            // Wait blocks the caller until loading finishes, so the list is complete when this
            // method returns. Exceptions inside are logged in the catch below and not rethrown.
            Task.Run(() =>
            {
                try
                {
                    // The list is cleared before ClassInfo is checked, so a null ClassInfo leaves
                    // an empty list with IsReady false and IsLoading untouched.
                    IsReady = false;
                    this.ItemsSource.Clear();
                    if(this.ClassInfo == null)
                    {
                        return;
                    }
                    this.IsLoading = true;

                    bool hasClassByHOT = false;

                    //获取该分类下热门产品列表
                    string classShortname = this.ClassInfo.ClissifyName;
                    string oriCode = this.ClassInfo.ExchangeInfo.OriCode;
                    string classCode = this.ClassInfo.Code;

                    // The hot-list query is made only when the classify name, exchange code and
                    // class code are all non-empty and the class code contains "HOT".
                    if (!string.IsNullOrEmpty(classShortname)
                        && !string.IsNullOrEmpty(oriCode)
                        && !string.IsNullOrEmpty(classCode)
                        && classCode.Contains("HOT")
                        )
                    {
                        string data = SymbolPickerModule.QuoteService.GetSymbolClassifications(classShortname, oriCode, classCode, "", "");
                        if (!string.IsNullOrEmpty(data))
                        {
                            List<string> listHOTSymbols = new List<string>();

                            string[] _array = data.Split('|');

                            foreach (var one in _array)
                            {
                                // Each entry keeps only its part before the first comma, so
                                // "A,x|B,y" yields the symbols A and B.
                                string _symbol = one.Split(',')[0];
                                listHOTSymbols.Add(_symbol);
                            }

                            var sortList = ClassInfo.SymbolInfoDictionary.Values.ToList();

                            var list_get = new List<SymbolInfoBase>();
                            foreach (var _symbol in listHOTSymbols)
                            {
                                // Unresolved symbols are logged and skipped, and the rest keep the
                                // service's order without sorting.
                                var _item = symbolInfoService.GetSymbolInfo(_symbol);
                                if (_item != null)
                                {
                                    list_get.Add(_item);
                                }
                                else
                                {
                                    Logger.Debug(this, "[InitializeItemsSource] get SymbolInfoBase failed!!! symbol=" + _symbol);
                                }
                            }

                            sortList = list_get.ToList();

                            // hasClassByHOT is set only when at least one hot symbol resolved. An
                            // empty reply or no resolved symbol falls through to the full class
                            // list below.
                            if (sortList.Count > 0)
                            {
                                hasClassByHOT = true;
                                this.ItemsSource.AddRange(sortList);
                            }
                        }
                    }

                    if (!hasClassByHOT)
                    {
                        List<SymbolInfoBase> sortList = this.ClassInfo.SymbolInfoDictionary.Values.ToList();
                        sortList.Sort(new SymbolComparer());
                        this.ItemsSource.AddRange(sortList);
                    }
                    // Both flags are set only when the load completes without an exception.
                    this.IsLoading = false;
                    IsReady = true;
                }
                catch (Exception ex)
                {
                    Logger.Exception(this, ex);
                }
            }).Wait();
            
        }

        protected override void OnSymbolInfoUpdate()
        {
            this.InitializeItemsSource();
        }

        public override void ResetState()
        {
            this.InitializeItemsSource();
        }

        /// <summary>
        /// This picker has no month items to show.
        /// </summary>
        public override void ShowMonthItem()
        {
            // do nothing
            return;
        }

        #endregion ====Methods====
    }

    public class SymbolComparer : IComparer<SymbolInfoBase>
    {
        /// <summary>
        /// Culture-sensitive comparison of Symbol. A pair where either Symbol is null or empty
        /// compares as equal, and any exception thrown during the comparison also yields 0.
        /// </summary>
        public int Compare(SymbolInfoBase x, SymbolInfoBase y)
        {
            try
            {
                if (string.IsNullOrEmpty(x.Symbol) || string.IsNullOrEmpty(y.Symbol))
                {
                    return 0;
                }
                return String.Compare(x.Symbol, y.Symbol);
            }
            catch
            {
                return 0;
            }
        }
    }
}

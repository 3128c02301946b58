/*
 * Builds and maintains the checkable tree behind a symbol picker: exchange nodes with class-type
 * children and optional month nodes, or, in merge mode, a portfolio tree assembled from layered
 * classification queries plus entries read from an ini file. InitializeItemsSource chooses which
 * tree to build. ApplyItemsSource then swaps that tree into ItemsSource under uiThreadLockObject,
 * on a worker task that the caller waits on. The portfolio tree is kept in a static list that is
 * built at most once and shared by all instances, and mapExg must be filled by
 * MakeCustomItemsSource before LoadCustomSetting runs. GetSelected, GetAllSymbol and the status
 * methods walk ItemsSource under the same lock to report checked class types or class/month pairs.
 */
using Prism.Commands;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Data;

namespace SymbolPicker.ViewModels
{
    /// <summary>
    /// 商品选择器ViewModel的基类
    /// </summary>
    abstract class ClassTypePickerBaseViewModel : BaseViewModel
    {
        //该变量标识是否全选
        private bool _SelectAll = false;
        //该变量标识OK按钮是否可用
        private bool _EnableOK = false;

        //商品选择器表示的类型
        virtual public SymbolType SymbolType { get; }
        //商品选择器表示的类型列表,当SymbolType为0时,使用该列表
        virtual public List<SymbolType> SymbolTypeList { get; } = new List<SymbolType>();

        /// <summary>
        /// Decides when a classification code is complete enough to look up directly: matching
        /// codes go straight to GetClassTypeInfoBySymbol, while other codes are extended level by
        /// level in MakeCustomItemsSource until they match. It is static, so one compiled instance
        /// serves every picker.
        /// </summary>
        private static readonly Regex symbolCodeRegex = new Regex("TC[.][F|O|S][.]");
        //树的根节点
        public ObservableCollection<SymbolInfoTreeViewItemModel> ItemsSource { get; } = new ObservableCollection<SymbolInfoTreeViewItemModel>();
        /// <summary>
        /// Guards every read and write of ItemsSource. After EnableCollectionSynchronization, WPF
        /// binding takes the same lock, which is what lets ApplyItemsSource replace items from a
        /// pool thread.
        /// </summary>
        private readonly object uiThreadLockObject = new object(); //鎖定機制 lock物件
        /// <summary>
        /// Class nodes from the last MakeSymbolItemsSource call. ShowMonthItem reads this list to
        /// attach each class's months, so it is cleared and refilled on every rebuild.
        /// </summary>
        private List<SymbolInfoTreeViewItemModel> list_symbol_item = new List<SymbolInfoTreeViewItemModel>();
        private Dictionary<string, SymbolInfoTreeViewItemModel> mapExg = new Dictionary<string, SymbolInfoTreeViewItemModel>(); //串流商品歸檔 group = portfolio, key: Code, value: exchange node(scroll bar tracking)
        /// <summary>
        /// Portfolio tree shared by every instance because it is static. It is only assigned while
        /// null, so once built it is reused and never rebuilt here, and LoadCustomSetting appends
        /// to this same list.
        /// </summary>
        private static List<SymbolInfoTreeViewItemModel> m_arPORTFOLIO = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        public ClassTypePickerBaseViewModel(ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {
            // Must run before InitializeItemsSource, because ApplyItemsSource modifies ItemsSource
            // from a pool thread.
            BindingOperations.EnableCollectionSynchronization(ItemsSource, uiThreadLockObject);
            InitializeItemsSource();
            // Subscribed after the first build; each later update rebuilds through
            // SymbolInfoService_SymbolInfoUpdate.
            symbolInfoService.SymbolInfoUpdate += SymbolInfoService_SymbolInfoUpdate;
        }

        /// <summary>
        /// 当合约信息更新时发生
        /// </summary>
        private void SymbolInfoService_SymbolInfoUpdate()
        {
            // Clears the loading flag first so the guard in InitializeItemsSource cannot skip the
            // rebuild this update asks for.
            IsLoading = false;
            InitializeItemsSource();
        }

        /// <summary>
        /// 初始化树的根节点
        /// </summary>
        protected override void InitializeItemsSource()
        {
            try
            {
                // Re-entry guard: while a build is in progress, later calls return without doing
                // anything. ApplyItemsSource clears IsLoading once the new items are in place.
                if (IsLoading)
                    return;

                IsLoading = true;
                IsReady = false;
                // Without merge mode the tree is built from exchange data. In merge mode it is
                // either the portfolio tree or, when MergeUseProtfolio is off, the exchange tree
                // for SymbolType alone.
                if (VisibilityMerge != Visibility.Visible)
                {
                    List<ExchangeInfo> exchangeInfos = new List<ExchangeInfo>();
                    
                    // A concrete SymbolType wins; SymbolTypeList is read only when SymbolType is
                    // Unknown. The list's exchange lists are concatenated in list order, skipping
                    // null results, and if both sources are empty the tree ends up empty.
                    if (SymbolType != SymbolType.Unknown)
                    {
                        exchangeInfos = symbolInfoService.GetExchangeInfos(SymbolType);
                    }
                    else if (SymbolTypeList.Count > 0)
                    {
                        foreach (SymbolType item in SymbolTypeList)
                        {
                            var tmp = symbolInfoService.GetExchangeInfos(item);
                            if (tmp != null)
                            {
                                exchangeInfos.AddRange(tmp);
                            }
                        }
                    }

                    var list_parent = MakeSymbolItemsSource(exchangeInfos);

                    ApplyItemsSource(list_parent);

                    // In this branch the portfolio list is only prepared in the static field, not
                    // shown. LoadCustomSetting is not called here, and it would return early
                    // anyway because merge is not visible.
                    if (this.MergeUseProtfolio == true && symbolInfoService.IsSymbolInfoServiceReady && m_arPORTFOLIO == null)
                    {
                        string strCustom = SymbolPickerModule.QuoteService.GetSymbolClassifications("PORTFOLIO", "", "", "", "");
                        TCoreAPI.Logger.Debug(this, "GetSymbolClassifications PORTFOLIO ret=" + strCustom);
                        // The reply is '|'-separated tokens of "code,name". For example,
                        // "A,Alpha|B,Beta" gives the pairs (A, Alpha) and (B, Beta), and each pair
                        // becomes one exchange node.
                        var tokenize = strCustom.Split('|');
                        var list_custom = new List<Tuple<string, string>>();
                        foreach (var item in tokenize)
                        {
                            var spk = item.Split(',');
                            var custom = Tuple.Create(spk[0], spk[1]);
                            list_custom.Add(custom);
                        }
                        m_arPORTFOLIO = MakeCustomItemsSource(list_custom);
                    }
                }
                else
                {
                    if (this.MergeUseProtfolio == true)
                    {
                        // When the service is not ready nothing is applied and ItemsSource keeps
                        // its old contents. The next SymbolInfoUpdate clears IsLoading and tries
                        // again.
                        if (symbolInfoService.IsSymbolInfoServiceReady)
                        {
                            if (m_arPORTFOLIO == null)
                            {
                                string strCustom = SymbolPickerModule.QuoteService.GetSymbolClassifications("PORTFOLIO", "", "", "", "");
                                TCoreAPI.Logger.Debug(this, "GetSymbolClassifications PORTFOLIO ret=" + strCustom);
                                var tokenize = strCustom.Split('|');
                                var list_custom = new List<Tuple<string, string>>();
                                foreach (var item in tokenize)
                                {
                                    var spk = item.Split(',');
                                    // Tokens without both a code and a name, such as an empty
                                    // trailing token, are dropped here.
                                    if (spk.Length < 2)
                                        continue;
                                    var custom = Tuple.Create(spk[0], spk[1]);
                                    list_custom.Add(custom);
                                }
                                m_arPORTFOLIO = MakeCustomItemsSource(list_custom);
                                // Order matters here. LoadCustomSetting relies on the mapExg
                                // filled by MakeCustomItemsSource just above, and its appended
                                // exchange nodes must be in the list before ApplyItemsSource
                                // copies it into ItemsSource.
                                LoadCustomSetting(m_arPORTFOLIO);
                                ApplyItemsSource(m_arPORTFOLIO);
                            }
                            else
                            {
                                // Later builds reuse the cached list, including nodes
                                // LoadCustomSetting added earlier; the ini file is not read again.
                                ApplyItemsSource(m_arPORTFOLIO);
                            }
                        }
                    }
                    else
                    {
                        // Only SymbolType is used in this branch; SymbolTypeList is not consulted.
                        List<ExchangeInfo> exchangeInfos = symbolInfoService.GetExchangeInfos(SymbolType);
                    
                        //整理成需要的Model
                        var list_parent = MakeSymbolItemsSource(exchangeInfos);
                        //放入树的根节点
                        ApplyItemsSource(list_parent);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged. If the exception happens before ApplyItemsSource,
                // IsLoading stays true, so only the SymbolInfoUpdate handler, which clears it
                // first, can start another build.
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Runs on a pool task but blocks the caller with Wait until it is done, so callers see the
        /// new ItemsSource on return. Exceptions inside are logged in the task and not rethrown.
        /// </summary>
        private void ApplyItemsSource(List<SymbolInfoTreeViewItemModel> list)
        {
            Task.Run(() =>
            {
                try
                {
                    // Links the first three levels of each tree to this view model and unchecks
                    // each root. In the exchange tree the third level holds only month nodes that
                    // ShowMonthItem has already moved into Items; in the portfolio tree it holds
                    // the class nodes.
                    for (int i = 0; i < list.Count; ++i)
                    {
                        list[i].IsChecked = false;
                        list[i].ParentViewModel = this;
                        foreach (var classNode in list[i].Items)
                        {
                            classNode.ParentViewModel = this;
                            foreach (var monthNode in classNode.Items)
                            {
                                monthNode.ParentViewModel = this;
                            }
                        }
                    }

                    // Setting SelectAll to false runs its setter, which unchecks the old roots
                    // before Clear. The swap happens under the lock, so binding never reads a
                    // half-filled collection.
                    lock (uiThreadLockObject)
                    {
                        SelectAll = false;
                        ItemsSource.Clear();
                        ItemsSource.AddRange(list);
                    }
                    // Marks the build finished; this is the point that reopens the IsLoading guard
                    // in InitializeItemsSource.
                    IsLoading = false;
                    IsReady = true;
                }
                catch (Exception ex)
                {
                    TCoreAPI.Logger.Exception(this, ex);
                }
            }).Wait();
        }
        /// <summary>
        /// 把合约的树形结构整理成所需要的Model
        /// </summary>
        private List<SymbolInfoTreeViewItemModel> MakeSymbolItemsSource(List<ExchangeInfo> list)
        {
            List <SymbolInfoTreeViewItemModel> full_items_source = new List<SymbolInfoTreeViewItemModel>();
            try
            {
                // A null list yields an empty tree without clearing list_symbol_item, so
                // ShowMonthItem still sees the previous class nodes.
                if (list == null)
                    return full_items_source;

                list_symbol_item.Clear();
                // One exchange node is made per ExchangeInfo. Because i is the index in the
                // combined list, with several symbol types merged the default expansion applies
                // only to the very first exchange overall, not the first of each type.
                for (int i = 0; i < list.Count; ++i)
                {
                    ExchangeInfo exchangeInfo = list[i];
                    SymbolInfoTreeViewItemModel root = new SymbolInfoTreeViewItemModel(exchangeInfo.GetDisplayExchange(), NodeTypeEnum.Exchange, exchangeInfo);
                    // Expansion rule per symbol type: _OPT serves Options, _FUT Futures and _STK
                    // Stocks. If that list is empty, only the exchange at index 0 opens; otherwise
                    // every exchange whose Code is listed opens. Other symbol types stay
                    // collapsed.
                    if (exchangeInfo.SymbolType == SymbolType.Options)
                    {
                        //國家級交易所
                        if (SymbolPickerModule.ListExchandedExchangeCode_OPT.Count == 0)
                        {
                            //default only first pop
                            if (i == 0)
                            {
                                root.IsExpanded = true;
                            }
                        }
                        else
                        {
                            if (SymbolPickerModule.ListExchandedExchangeCode_OPT.Contains(exchangeInfo.Code))
                            {
                                root.IsExpanded = true;
                            }
                        }
                    }                    
                    else if (exchangeInfo.SymbolType == SymbolType.Futures)
                    {
                        //國家級交易所
                        if (SymbolPickerModule.ListExchandedExchangeCode_FUT.Count == 0)
                        {
                            //default only first pop
                            if (i == 0)
                            {
                                root.IsExpanded = true;
                            }
                        }
                        else
                        {
                            if (SymbolPickerModule.ListExchandedExchangeCode_FUT.Contains(exchangeInfo.Code))
                            {
                                root.IsExpanded = true;
                            }
                        }
                    }
                    else if (exchangeInfo.SymbolType == SymbolType.Stocks)
                    {
                        //國家級交易所
                        if (SymbolPickerModule.ListExchandedExchangeCode_STK.Count == 0)
                        {
                            //default only first pop
                            if (i == 0)
                            {
                                root.IsExpanded = true;
                            }
                        }
                        else
                        {
                            if (SymbolPickerModule.ListExchandedExchangeCode_STK.Contains(exchangeInfo.Code))
                            {
                                root.IsExpanded = true;
                            }
                        }
                    }                    
    
                    // Virtual and index class types get no node. Month nodes are kept in
                    // list_month rather than Items, so they appear only after ShowMonthItem.
                    foreach (ClassTypeInfo classTypeInfo in exchangeInfo.ClassTypeInfoHashSet)
                    {
                        //略過虛擬，生成root.Items
                        if (!classTypeInfo.IsVirtual && !classTypeInfo.IsIndex)
                        {
                            SymbolInfoTreeViewItemModel item = new SymbolInfoTreeViewItemModel(classTypeInfo.GetDisplayClassType(), NodeTypeEnum.Class, classTypeInfo);
                            list_symbol_item.Add(item);
                            foreach (var month in classTypeInfo.MonthList)
                            {
                                //建商品&月份樹項目
                                SymbolInfoTreeViewItemModel mItem = new SymbolInfoTreeViewItemModel(month, NodeTypeEnum.Month, classTypeInfo);
                                // HOT is tested first, so a month equal to both HOT and HOT2 is
                                // marked IsHOT only.
                                if (classTypeInfo.HOT == month)
                                {
                                    mItem.IsHOT = true;
                                }
                                else if (classTypeInfo.HOT2 == month)
                                {
                                    mItem.IsHOT2 = true;
                                }
                                item.list_month.Add(mItem);
                            }
                            root.Items.Add(item);
                        }
                    }

                    // Exchanges with no remaining class nodes are dropped from the tree.
                    if (root.Items.Count > 0)
                    {
                        full_items_source.Add(root);
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the exchanges built so far are returned, so the tree may be partial.
                TCoreAPI.Logger.Exception(this, ex);
            }
            return full_items_source;
        }
        /// <summary>
        /// Builds the portfolio tree from layered GetClassifications queries under the group
        /// "PORTFOLIO". The levels are the exchange from list, then a symbol-type node, then a
        /// product, then code fragments until a full code is reached. Each exchange node is
        /// recorded in mapExg by its Code for LoadCustomSetting.
        /// </summary>
        private List<SymbolInfoTreeViewItemModel> MakeCustomItemsSource(IEnumerable<Tuple<string, string>> list)
        {
            // Cleared up front so mapExg only describes the tree this call returns.
            mapExg.Clear();
            List<SymbolInfoTreeViewItemModel> full_items_source = new List<SymbolInfoTreeViewItemModel>();
            try
            {
                if (list == null)
                    return full_items_source;

                var group = "PORTFOLIO";
                bool bSetDefaultExpand = false;
                foreach (var item in list)
                {
                    TCoreAPI.Logger.Debug(this, "[MakeCustomItemsSource] exchange " + item.Item1 + "," + item.Item2);
                    var exchangeInfo = new ExchangeInfo() { Code = item.Item1, Name = item.Item2, ClissifyName = group }; //設定交易所分類
                    SymbolInfoTreeViewItemModel root = new SymbolInfoTreeViewItemModel(exchangeInfo.GetDisplayExchange(), NodeTypeEnum.Exchange, exchangeInfo);
                    mapExg[exchangeInfo.Code] = root;
                    // Only the first exchange in the list starts expanded.
                    if (!bSetDefaultExpand)
                    {
                        root.IsExpanded = true;
                        bSetDefaultExpand = true;
                    }

                    //class
                    Dictionary<string, string> classes = new Dictionary<string, string>();
                    var l2 = symbolInfoService.GetClassifications(group, item.Item1, string.Empty, string.Empty, string.Empty);

                    foreach (var item2 in l2)
                    {
                        TCoreAPI.Logger.Debug(this, "[MakeCustomItemsSource] \t class " + item2.Item1 + "," + item2.Item2);
                        // The type entry's code sets the Info of the type node. "Futures" and
                        // "Options" map to those types, and anything else, including "Underlying",
                        // is treated as Stocks; LoadCustomSetting later matches on this value.
                        SymbolType symbolType = SymbolType.Stocks;
                        if (item2.Item1 == "Futures")
                        {
                            symbolType = SymbolType.Futures;
                        }
                        else if (item2.Item1 == "Options")
                        {
                            symbolType = SymbolType.Options;
                        }
                        SymbolInfoTreeViewItemModel item2_old = new SymbolInfoTreeViewItemModel(item2.Item2, NodeTypeEnum.Class, symbolType);

                        //product
                        //option的product需建立dummy classtype info
                        var l3 = symbolInfoService.GetClassifications(group, item.Item1, item2.Item1, string.Empty, string.Empty);
                        foreach (var item3 in l3)
                        {
                            TCoreAPI.Logger.Debug(this, "[MakeCustomItemsSource] \t\t product " + item3.Item1 + "," + item3.Item2);
                            // Products coded "HOT" are skipped entirely.
                            if (item3.Item1 == "HOT")
                            {
                                //hot會出現兩次，在過濾該節點
                                continue;
                            }
                            ClassTypeInfo classTypeInfo = null; 
                            //Option
                            if (!symbolCodeRegex.IsMatch(item3.Item1))
                            {
                                IEnumerable<Tuple<string, string>> l4 = symbolInfoService.GetClassifications(group, item.Item1, item2.Item1, item3.Item1, string.Empty);
                                string key = string.Empty;
                                // Only the first level-4 entry is used; the break at the end
                                // leaves the loop after it. For "Futures" the entry is looked up
                                // as a symbol. For "Underlying" a ClassTypeInfo is built from the
                                // entry's fourth dot-separated field (e.g. "a.b.c.d" gives "d")
                                // and holds that single symbol.
                                foreach (var item4 in l4)
                                {
                                    if (item2.Item1 == "Futures")
                                    {
                                        classTypeInfo = symbolInfoService.GetClassTypeInfoBySymbol(item4.Item1);
                                    }
                                    else if (item2.Item1 == "Underlying")
                                    {
                                        string[] tk = item4.Item1.Split('.');
                                        classTypeInfo = new ClassTypeInfo() { Code = tk[3], Name = item3.Item2, ClissifyName = group, ExchangeInfo = exchangeInfo };
                                        var item5 = symbolInfoService.GetSymbolInfo(item4.Item1);
                                        classTypeInfo.SymbolInfoHashSet.Add(item5);
                                        classTypeInfo.SymbolInfoDictionary[item4.Item1] = item5;
                                    }

                                    if (string.IsNullOrEmpty(key))
                                    {
                                        key = item4.Item1;
                                    }
                                    else
                                    {
                                        key += string.Format(".{0}", item4.Item1);
                                    }
                                    break;
                                }

                                // With no level-4 entry the product is skipped and gets no node.
                                if (!string.IsNullOrEmpty(key))
                                {
                                    // The key is extended one level at a time until it matches the
                                    // pattern. If a level returns nothing, the key does not change
                                    // and the loop stops.
                                    while (!symbolCodeRegex.IsMatch(key))
                                    {
                                        string prevKey = key;
                                        // Each round passes the key built so far as the last
                                        // argument and appends the first returned code, so key "X"
                                        // with reply "Y" becomes "X.Y". Only a returned code
                                        // starting with "TC.O" replaces classTypeInfo.
                                        foreach (var item4 in symbolInfoService.GetClassifications(group, item.Item1, item2.Item1, item3.Item1, key))
                                        {
                                            if (string.IsNullOrEmpty(key))
                                            {
                                                key = item4.Item1;
                                            }
                                            else
                                            {
                                                key += string.Format(".{0}", item4.Item1);
                                            }

                                            if (!item4.Item1.StartsWith("TC.O"))
                                            {
                                                break;
                                            }

                                            classTypeInfo = symbolInfoService.GetClassTypeInfoBySymbol(item4.Item1);                                            
                                            break;
                                        }
                                        if (key == prevKey)
                                        {
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                classTypeInfo = symbolInfoService.GetClassTypeInfoBySymbol(item3.Item1);
                            }
                            
                            // If no lookup produced a class type, a placeholder with the product's
                            // code and name is used. The node then still carries ClassTypeInfo
                            // Info and is returned by GetSelected and GetAllSymbol.
                            if (classTypeInfo == null) //option可能有null
                            {
                                classTypeInfo = new ClassTypeInfo() { Code = item3.Item1, Name = item3.Item2, ClissifyName = group, ExchangeInfo = exchangeInfo };
                            }                            
                            SymbolInfoTreeViewItemModel item3_old = new SymbolInfoTreeViewItemModel(item3.Item2, NodeTypeEnum.Class, classTypeInfo);
                            item2_old.Items.Add(item3_old);
                        }

                        //add portfolio(classify) classtype into that exchange node
                        root.Items.Add(item2_old);                        
                    }

                    // Exchanges with no type nodes are left out of the result but stay in mapExg.
                    if (root.Items.Count > 0)
                    {
                        full_items_source.Add(root);
                    }
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
            return full_items_source;
        }

        /// <summary>
        /// Merges ini entries into the portfolio list, and runs only in merge mode. Each key
        /// "exchange.class" under section "SymbolPicker" adds that class type under the matching
        /// type node of its exchange, creating an exchange node when mapExg has none for that code.
        /// </summary>
        private void LoadCustomSetting(List<SymbolInfoTreeViewItemModel> list)
        {
            try
            {
                if (VisibilityMerge != Visibility.Visible)
                    return;

                // With no path set, CustomSetting.ini in the entry assembly's directory is used.
                // That path is stored in the static field for all later calls.
                if (string.IsNullOrEmpty(CustomSettingFile))
                {
                    FileInfo fl = new FileInfo(Assembly.GetEntryAssembly().Location);
                    CustomSettingFile = fl.Directory.FullName + @"\CustomSetting.ini";
                }
                string[] keys = TCoreAPI.Util.ReadKeys("SymbolPicker", CustomSettingFile);
                if (keys == null)
                    return;

                foreach (string key in keys)
                {
                    string[] codes = key.Split('.');
                    // Keys with any other number of dot-separated parts are ignored. For example,
                    // "X.Y" gives exchange code "X" and class code "Y", and the key's value is
                    // passed as the name.
                    if (codes.Length == 2)
                    {
                        string name = TCoreAPI.Util.ReadValue("SymbolPicker", key, CustomSettingFile, "");
                        ClassTypeInfo classTypeInfo = symbolInfoService.GetClassTypeInfo(codes[0], codes[1], name);
                        if (classTypeInfo != null)
                        {
                            bool isExists = false;
                            ExchangeInfo exchangeInfo = classTypeInfo.ExchangeInfo;

                            SymbolInfoTreeViewItemModel root = null;
                            // isExists is set only for a newly created exchange node. Such nodes
                            // are appended to list at the end, while existing nodes are changed in
                            // place.
                            if (mapExg.ContainsKey(codes[0])) //find existing exchange node
                            {
                                root = mapExg[codes[0]];
                            }
                            else //a new exchange node
                            {
                                root = new SymbolInfoTreeViewItemModel(exchangeInfo.GetDisplayExchange(), NodeTypeEnum.Exchange, exchangeInfo);
                                isExists = true;
                            }

                            // Only the first non-virtual, non-index entry whose Code equals the
                            // found class type's Code is used; the break at the end stops the
                            // search.
                            foreach (ClassTypeInfo cti in exchangeInfo.ClassTypeInfoHashSet)
                            {
                                //略過虛擬
                                if (!cti.IsVirtual && !cti.IsIndex && classTypeInfo.Code == cti.Code)
                                {
                                    SymbolInfoTreeViewItemModel item = new SymbolInfoTreeViewItemModel(cti.GetDisplayClassType(), NodeTypeEnum.Class, cti);
                                    // A new exchange node gets one type node headed by the symbol
                                    // type's name, so the loop below has a place to add the class.
                                    if (isExists && root.Items.Count == 0)
                                    {
                                        root.Items.Add(new SymbolInfoTreeViewItemModel(cti.SymbolType.ToString(), NodeTypeEnum.Class, cti.SymbolType));
                                    }
                                    foreach (var sit in root.Items)
                                    {
                                        // Matching is by the type node's SymbolType Info, and only
                                        // the first node of that type is considered. The class is
                                        // skipped when a child already has a header equal to the
                                        // class type's Name, so repeated keys add no duplicates.
                                        // If an existing exchange has no node of that type,
                                        // nothing is added.
                                        SymbolType symbolType1 = ((SymbolType)(sit.Info));
                                        if (symbolType1 == cti.SymbolType)
                                        {
                                            //check to see if already included
                                            bool bAdded = false;
                                            foreach (SymbolInfoTreeViewItemModel sitn in sit.Items)
                                            {
                                                if (classTypeInfo.Name == sitn.Header)
                                                {
                                                    bAdded = true;
                                                    break;
                                                }
                                            }

                                            if (bAdded)
                                            {
                                                break;
                                            }

                                            sit.Items.Add(item);
                                            break;
                                        }

                                    }

                                    break;
                                }
                            }

                            //down below task will find this new item into full_items_source: (ItemsSource.AddRange(list);)
                            if (root.Items.Count > 0 & isExists)
                            {
                                mapExg[exchangeInfo.GetDisplayExchange()] = root;
                                list.Add(root);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }
        /// <summary>
        /// Static and shared by every picker; LoadCustomSetting fills it with a default path when
        /// it is empty.
        /// </summary>
        public static string CustomSettingFile = "";

        #region Methods

        /// <summary>
        /// 取得树的根节点中所有合约的ClassTypeInfo
        /// </summary>
        public override object GetAllSymbol()
        {
            // Collects every Class node under the lock, then keeps those whose Info is a
            // ClassTypeInfo; portfolio type nodes carry a SymbolType and drop out. Duplicates are
            // not removed, and an empty result returns null rather than an empty list.
            List<SymbolInfoTreeViewItemModel> stack = new List<SymbolInfoTreeViewItemModel>();
            lock (uiThreadLockObject)
            {
                for (int i = 0; i < ItemsSource.Count; ++i)
                    GetAll(ItemsSource[i], stack);
            }

            List<ClassTypeInfo> result = new List<ClassTypeInfo>();
            for (int i = 0; i < stack.Count; ++i)
            {
                if (stack[i].Info is ClassTypeInfo classTypeInfo)
                    result.Add(classTypeInfo);
            }

            if (result.Count != 0)
                return result;
            return null;
        }

        /// <summary>
        /// 取得树的根节点中选中的ClassTypeInfo或月份的ClassTypeInfo和月份
        /// </summary>
        public override object GetSelected()
        {
            // The return type depends on what is checked. Any checked Month node with
            // ClassTypeInfo Info yields a list of (class type, month header) tuples; otherwise the
            // result is a distinct list of checked class types. It returns null when nothing
            // qualifies or an exception is thrown.
            List<SymbolInfoTreeViewItemModel> stack;
            try
            {
                stack = new List<SymbolInfoTreeViewItemModel>();
                lock (uiThreadLockObject)
                {
                    for (int i = 0; i < ItemsSource.Count; ++i)
                        GetSelected(ItemsSource[i], stack);
                }

                List<ClassTypeInfo> classTypeInfos = new List<ClassTypeInfo>();
                List<Tuple<ClassTypeInfo, string>> classTypeInfoMonths = new List<Tuple<ClassTypeInfo, string>>();
                for (int i = 0; i < stack.Count; ++i)
                {
                    if (stack[i].NodeType == NodeTypeEnum.Month)
                    {
                        if (stack[i].Info is ClassTypeInfo classTypeInfo)
                        {
                            string month = stack[i].Header;
                            classTypeInfoMonths.Add(Tuple.Create(classTypeInfo, month));
                        }
                    }
                }
                // Class nodes are only looked at when no month is checked, so checking a class and
                // one of its months returns just the month pair.
                if (classTypeInfoMonths.Count == 0)
                {
                    for (int i = 0; i < stack.Count; ++i)
                    {
                        if (stack[i].Info is ClassTypeInfo classTypeInfo)
                        {
                            if (!classTypeInfos.Contains(classTypeInfo))
                                classTypeInfos.Add(classTypeInfo);
                        }
                    }
                }

                if (classTypeInfos.Count > 0)
                    return classTypeInfos;
                if (classTypeInfoMonths.Count > 0)
                    return classTypeInfoMonths;
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 遍历结点，获取选中的ClassTypeInfoModel（不仅包括最后一层，还包括商品类型层）
        /// </summary>
        /// <param name="node"></param>
        /// <param name="result"></param>
        private void GetSelected(SymbolInfoTreeViewItemModel node, List<SymbolInfoTreeViewItemModel> result)
        {
            try
            {
                // A null IsChecked (partial state) is not treated as checked, but the walk still
                // visits that node's children. Exchange nodes are never collected themselves.
                if (node.IsChecked != null)
                {
                    if ((bool)node.IsChecked)
                    {
                        if (node.NodeType == NodeTypeEnum.Class || node.NodeType == NodeTypeEnum.Month)
                        {
                            result.Add(node);
                        }
                    }
                }

                for (int i = 0; i < node.Items.Count; ++i)
                    GetSelected(node.Items[i], result);
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// 递归，获取所有的ClassTypeInfoModel（不论是否选中）
        /// </summary>
        /// <param name="node"></param>
        /// <param name="result"></param>
        private void GetAll(SymbolInfoTreeViewItemModel node, List<SymbolInfoTreeViewItemModel> result)
        {
            // Unlike GetSelected, this walk ignores the check state and does not collect Month
            // nodes.
            if (node.NodeType == NodeTypeEnum.Class)
            {
                result.Add(node);
            }

            for (int i = 0; i < node.Items.Count; ++i)
                GetAll(node.Items[i], result);
        }

        /// <summary>
        /// Goes through the IsLoading guard, so it does nothing while a build is in progress.
        /// </summary>
        protected override void OnSymbolInfoUpdate()
        {
            InitializeItemsSource();
        }

        /// <summary>
        /// 更新全选框的状态
        /// </summary>
        public void UpdateSelectAllStatus()
        {
            // Writes the backing field instead of the SelectAll property, so the setter does not
            // re-check or uncheck every root. An unchecked or partial (null) root makes it false,
            // and an empty ItemsSource makes it true.
            foreach (var node in ItemsSource)
            {
                if (!node.IsChecked.GetValueOrDefault())
                {
                    _SelectAll = false;
                    RaisePropertyChanged("SelectAll");
                    return;
                }
            }

            _SelectAll = true;
            RaisePropertyChanged("SelectAll");
        }

        /// <summary>
        /// 更新交易按钮是否可用状态
        /// </summary>
        public void UpdateOKButtonStatus()
        {
            // OK is enabled exactly when at least one Class or Month node anywhere in the tree is
            // checked.
            List<SymbolInfoTreeViewItemModel> stack = new List<SymbolInfoTreeViewItemModel>();
            lock (uiThreadLockObject)
            {
                for (int i = 0; i < ItemsSource.Count; ++i)
                    GetSelected(ItemsSource[i], stack);
            }

            if (stack.Count > 0)
                EnableOK = true;
            else
                EnableOK = false;
        }
        #endregion
        
        #region Properties

        /// <summary>
        /// 全选框绑定的bool变量
        /// </summary>
        public bool SelectAll
        {
            get { return _SelectAll; }
            set
            {
                _SelectAll = value;
                RaisePropertyChanged("SelectAll");
                // Only the root nodes are set here; any change to their children is left to the
                // item model.
                if (_SelectAll)
                {
                    foreach (var item in ItemsSource)
                        item.IsChecked = true;
                }
                else
                {
                    foreach (var item in ItemsSource)
                        item.IsChecked = false;
                }
            }
        }
        /// <summary>
        /// 交易事件中OK按钮绑定的bool变量
        /// </summary>
        public bool EnableOK
        {
            get { return _EnableOK; }
            set
            {
                _EnableOK = value;
                RaisePropertyChanged("EnableOK");
            }
        }
        /// <summary>
        /// 列表添加月份
        /// </summary>
        public override void ShowMonthItem()
        {
            // Nothing happens unless ShowMonth is set. Repeated calls are harmless because months
            // already in Items are not added twice.
            if (!ShowMonth)
                return;

            foreach (var item in list_symbol_item)
            {
                if (item.list_month.Count > 0)
                {
                    //add all Month
                    foreach (var mItem in item.list_month)
                    {
                        if (!item.Items.Contains(mItem))
                        {
                            item.Items.Add(mItem);
                        }
                    }

                    // The class opens only if it is the first child of its parent, so only the
                    // first class under each parent shows its months expanded.
                    var parent = item.Parent;
                    if (parent != null)
                    {
                        if (parent.Items.IndexOf(item) == 0)
                        {
                            item.IsExpanded = true;
                        }
                    }
                }
            }
        }
        #endregion
    }
}

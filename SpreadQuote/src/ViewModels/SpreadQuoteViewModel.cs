/*
 * Drives the spread quote window. EditSpread turns comma-separated call and put leg lists into
 * per-month spread names, aligned leg pairs and month choices. GetSelectMonth then unsubscribes
 * the old month, registers and subscribes the chosen month's spreads through SubSymbol, and
 * rebuilds the grid rows. OnQuoteData writes each matching quote to its grid row and keeps per-key
 * bid and ask lists, which it uses to find the highest bid and lowest ask. The key
 * m_strSelectSymbol + "." + m_strMonth ties these steps together, so EditSpread has to run before
 * a month is chosen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using SpreadQuote.Views;
using SpreadQuote.Models;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using I4Framework;
using System.Linq;
using Puzzle.Predefine.Interfaces.Services.Quote;
using TCoreAPI;

namespace SpreadQuote.ViewModels
{
    public class SpreadQuoteViewModel : ViewModelBase
    {
        #region property

        //資料集
        public ObservableCollection<GridDataViewModel> _listdatagrid = new ObservableCollection<GridDataViewModel>();
        //資料集
        public ObservableCollection<ComboBoxDataViewModel> _listcombobox = new ObservableCollection<ComboBoxDataViewModel>();

        
        
        /// <summary>
        /// Replacing the whole collection raises listDataGrid so bindings switch to the new
        /// instance; SetDataGridRow and OnQuoteData otherwise change it in place.
        /// </summary>
        public ObservableCollection<GridDataViewModel> listDataGrid
        {
            get
            {
                return _listdatagrid;
            }
            set
            {
                _listdatagrid = value;
                OnPropertyChanged("listDataGrid");
            }
        }

        public ObservableCollection<ComboBoxDataViewModel> listComboBox
        {
            get
            {
                return _listcombobox;
            }
            set
            {
                _listcombobox = value;
                OnPropertyChanged("listComboBox");
            }
        }

		#endregion

		#region GetBidAsk Para
		//存放Bid值的Dictionary
		private Dictionary<string, List<decimal>> m_dicBid = new Dictionary<string, List<decimal>>();
        //存放Ask值的Dictionary
        private Dictionary<string, List<decimal>> m_dicAsk = new Dictionary<string, List<decimal>>();
        //排序時紀錄最大Bid值Symbol
        private string m_strMaxBidSymbol = "";
        //排序時紀錄最小Ask值Symbol
        private string m_strMinAskSymbol = "";
        #endregion

        #region other Para
        //私有變數-Spread商品別標題
        private string m_strSpreadSymbolTitle = "TC.SP.Algo.SpreadQuote";
        // 選取到月份
        private string m_strMonth = "";
        //選取到的選單
        private string m_strSelectSymbol = "";
        //選到的月份是哪些
        private Dictionary<string, List<string>> m_dicSubSymbol = new Dictionary<string, List<string>>();
        //選到的月份是哪些A
        private Dictionary<string, List<string>> m_dicSubSymbolA = new Dictionary<string, List<string>>();
        //選到的月份是哪些B
        private Dictionary<string, List<string>> m_dicSubSymbolB = new Dictionary<string, List<string>>();
        /// <summary>
        /// This is separate from the private View field: this public field is what the
        /// symbol-classification callbacks use, while Sort and GetSelectMonth use View.
        /// </summary>
        public SpreadQuoteView view;
        //私有變數-訂閱方式
        private int m_intSort;
        /// <summary>
        /// Maps each spread name to the suffix appended to its grid label. EditSpread stores the
        /// leg's adjustment value only for SSE or SZSE markets and "" otherwise, so each name in
        /// m_dicSubSymbol has an entry.
        /// </summary>
        private Dictionary<string, string> m_dicPRIADJ = new Dictionary<string, string>();
        #endregion

        private List<string> m_listKey = new List<string>();

        /// <summary>
        /// Symbols subscribed since the last UnSubSymbol, recorded so that UnSubSymbol can release
        /// exactly these.
        /// </summary>
        private List<string> list_subbedSymbol = new List<string>();

        /// <summary>
        /// Spread names already sent to m_objGreekServices.EditSpread. Only Contains and Add are
        /// used on it, so each name is registered once per view model.
        /// </summary>
        private List<string> list_spreadSetting = new List<string>();

        public ComboBoxData SelectedMonth { get; set; }

        /// <summary>
        /// Assigned only in EditSpread; Sort and GetSelectMonth dereference it.
        /// </summary>
        private SpreadQuoteView View;

        #region public function

        #region GreeksModuleAPI(public) 主檔服務功能
        /// <summary>
        /// 設定服務事件
        /// </summary>
        public void SetServiceEvents()
        {
            try
            {
                //設定回補行情更新
                lock (SpreadQuoteModule.m_objQuoteService)
                {
                    // Each call adds another copy of each handler, and UnSetServiceEvents removes
                    // one copy. The lock serializes this with any other code that locks the same
                    // service object.
                    SpreadQuoteModule.m_objQuoteService.OnInitialized += OnInitialized;
                    //行情模組有新的行情產生時，自動通知該訂閱商品有更新
                    SpreadQuoteModule.m_objQuoteService.OnQuoteData += OnQuoteData;
                }

                //啟動商品的服務事件--啟用
                lock (SpreadQuoteModule.m_objSymbolInfoService)
                {
                    SpreadQuoteModule.m_objSymbolInfoService.SymbolInfoUpdate += SymbolInfoUpdate;
                }
            }
            catch (Exception ex)
            {
                //寫錯誤記錄
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 關閉服務事件
        /// </summary>
        public void UnSetServiceEvents()
        {
            try
            {
                //關閉回補行情更新
                lock (SpreadQuoteModule.m_objQuoteService)
                {
                    // Detaches the handlers attached by SetServiceEvents, under the same locks.
                    SpreadQuoteModule.m_objQuoteService.OnInitialized -= OnInitialized;
                    SpreadQuoteModule.m_objQuoteService.OnQuoteData -= OnQuoteData;
                }

                //關閉商品的服務事件
                lock (SpreadQuoteModule.m_objSymbolInfoService)
                {
                    SpreadQuoteModule.m_objSymbolInfoService.SymbolInfoUpdate -= SymbolInfoUpdate;
                }

                //取消訂閱商品
                UnSubSymbol();
            }
            catch (Exception ex)
            {
                //寫錯誤記錄
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>未來行情服務初始化通知</summary>
        public void OnInitialized()
        {
            try
            {
                view.OnSymbolClassificationsUpdate();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>商品有更新時</summary>
        public void SymbolInfoUpdate()
        {
            try
            {
                //檢查商品屬性分類樹是否有連結
                if (this.view != null)
                {
                    this.view.OnSymbolClassificationsUpdate();
                }
            }
            catch (Exception ex)
            {
                //寫錯誤記錄
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>商品行情服務發行行情通知</summary>
        /// <param name="Symbol">商品代碼</param>
        /// <param name="QuoteData">商品行情資料</param>
        private void OnQuoteData(string Symbol, QuoteData QuoteData)
        {
            // A quote gets through only if it belongs to the currently selected spread month. Its
            // name must contain the spread title, the selected key must have a subscription list
            // that holds the name, and the grid must have rows. The name's position in that list
            // is its grid row, because SetDataGridRow fills rows in the same order.
            try
            {
                #region 行情更新到模組及更新所有Spread合約的Bid Volume、 Bid 、 Ask、 Ask Volume、 Change、 Change%、 Change時顯示顏色

                // 更新到datagridview的Bid、Bid Volume 、Ask、Ask Volume、Change、Change%
                // 要過濾到Spread合約、此視窗選取到的Spread合約及此Spread合約月份訂閱到的商品(下所有腳)才要做更新
                if (Symbol.Contains(m_strSpreadSymbolTitle) &&
                    m_dicSubSymbol.ContainsKey(m_strSelectSymbol + "." + m_strMonth) &&
                    m_dicSubSymbol[m_strSelectSymbol + "." + m_strMonth].Contains(Symbol) &&
                    listDataGrid.Count != 0)
                {
                    decimal Bid;
                    decimal Ask;
                    // Digit is a fixed-point format with two fewer decimals than the tick-size
                    // text has characters: "0.25" gives "f2". Tick text shorter than two
                    // characters leaves Digit empty, which gives default formatting.
                    string Digit = "";
                    if (QuoteData.TickSizeString.Length >= 2)
                    {
                        Digit = string.Format("f{0}", QuoteData.TickSizeString.Length - 2);
                    }

                    // 讀取Spread商品代號在第幾個
                    int index = m_dicSubSymbol[m_strSelectSymbol + "." + m_strMonth].IndexOf(Symbol);
                    // Parsing the ToString text leaves 0 when the value is not a decimal.
                    decimal.TryParse(QuoteData.Bid.ToString(), out Bid);
                    decimal.TryParse(QuoteData.Ask.ToString(), out Ask);
                    // When the shown symbol contains "A" or "B" and the symbol has a non-empty
                    // m_dicPRIADJ suffix, its last character is dropped before the suffix is
                    // appended again below. This block runs on every quote.
                    if ((listDataGrid[index].Symbol.Contains("A") || listDataGrid[index].Symbol.Contains("B")) && m_dicPRIADJ[Symbol] != "")
                    {
                        listDataGrid[index].Symbol = listDataGrid[index].Symbol.Substring(0, listDataGrid[index].Symbol.Length - 1);
                    }
                    // Raw prices are divided by 10^10; for example 25000000000 becomes 2.5, shown
                    // as "2.50" with Digit "f2".
                    Bid = Bid / (decimal)Math.Pow(10, 10);
                    Ask = Ask / (decimal)Math.Pow(10, 10);
                    // Every name reaching here has an m_dicPRIADJ entry (EditSpread stores one
                    // before listing the name). With a one-character suffix on a symbol containing
                    // "A" or "B", the trim above and this append leave the label unchanged across
                    // quotes.
                    listDataGrid[index].Symbol += m_dicPRIADJ[Symbol];
                    listDataGrid[index].BidVolume = QuoteData.BidVolume.ToString();
                    // Any price whose text contains "-", that is a negative one, shows "-", the
                    // same placeholder SetDataGridRow puts in empty rows.
                    listDataGrid[index].Bid = (Bid.ToString().Contains("-")) ? "-" : Bid.ToString(Digit);
                    listDataGrid[index].Ask = (Ask.ToString().Contains("-")) ? "-" : Ask.ToString(Digit);
                    // AskSort keeps the formatted number even when Ask shows "-".
                    listDataGrid[index].AskSort = Ask.ToString(Digit);
                    listDataGrid[index].AskVolume = QuoteData.AskVolume.ToString();
                    // An empty change string shows "-", while a null one shows "".
                    listDataGrid[index].Change = (QuoteData.ChangeString == "") ? "-" : QuoteData.ChangeString ?? "";
                    listDataGrid[index].ChangePercent = (QuoteData.ChangePercentString == "") ? "-" : QuoteData.ChangePercentString ?? "";
                    // For example, "▼0.5" or "" gives 1, while "+0.5" or null gives 0.
                    listDataGrid[index].ChangeColorType = ((QuoteData.ChangeString ?? "").Contains("▼") || QuoteData.ChangeString == "") ? 1 : 0;

                    #endregion

                    #region Sort

                    // The sort lists are fed from the displayed text, not the raw quote. A missing
                    // bid counts as 0 and a missing ask as 10000000, so an unpriced row loses the
                    // max-bid and min-ask searches to any priced row whose bid is above 0 or whose
                    // ask is below 10000000.
                    if (listDataGrid[index].Bid == "-")
                    {
                        decimal.TryParse("0", out Bid);
                    }
                    else
                    {
                        decimal.TryParse(listDataGrid[index].Bid, out Bid);
                    }
                    if (listDataGrid[index].Ask == "-")
                    {
                        decimal.TryParse("10000000", out Ask);
                    }
                    else
                    {
                        decimal.TryParse(listDataGrid[index].Ask, out Ask);
                    }
                    try
                    {
                        // 更新商品在Dictionary裡的Bid和Ask值
                        m_dicBid[m_strSelectSymbol + "." + m_strMonth][index] = Bid;
                        // If the list for this key is shorter than index, the empty catch leaves
                        // the stored values as they were. If the key has no list at all, the
                        // Max/Min lookups below throw and the outer catch logs it.
                        m_dicAsk[m_strSelectSymbol + "." + m_strMonth][index] = Ask;
                    }
                    catch (Exception)
                    {
                    }

                    // 找出目前Bid和Ask值的index
                    int MaxIndex = m_dicBid[m_strSelectSymbol + "." + m_strMonth].IndexOf(m_dicBid[m_strSelectSymbol + "." + m_strMonth].Max());
                    // IndexOf returns the first match, so ties go to the earliest row; for
                    // example, bids [0, 2.5, 2.5] give MaxIndex 1.
                    int MinIndex = m_dicAsk[m_strSelectSymbol + "." + m_strMonth].IndexOf(m_dicAsk[m_strSelectSymbol + "." + m_strMonth].Min());
                    // 反映Bid Sort
                    if (listDataGrid[MaxIndex].Bid != "-" && listDataGrid[MaxIndex].Symbol != m_strMaxBidSymbol)
                    {
                        // The view is re-sorted only when the leading row's symbol changes, the
                        // row has a real price and the sort mode matches, not on every quote.
                        m_strMaxBidSymbol = listDataGrid[MaxIndex].Symbol;
                        if (m_intSort == (int)EnumSortType.Bid)
                        {
                            Sort();
                        }
                    }
                    // 反映Ask Sort
                    if (listDataGrid[MinIndex].Ask != "-" && listDataGrid[MinIndex].Symbol != m_strMinAskSymbol)
                    {
                        // Same rule for the lowest ask: record the new leader and re-sort only in
                        // Ask mode.
                        m_strMinAskSymbol = listDataGrid[MinIndex].Symbol;
                        // 反映Ask Sort
                        if (m_intSort == (int)EnumSortType.Ask)
                        {
                            Sort();
                        }
                    }

                    #endregion
                }
            }
            catch (Exception ex)
            {
                //寫錯誤記錄
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        #region SpreadQuoteView(public) 界面跟Model的溝通
        /// <summary>
        /// 修改Spread合約
        /// </summary>
        /// <param name="listSymbolCall"></param>
        /// <param name="listSymbolPut"></param>
        /// <param name="listMonth"></param>
        /// <param name="strHot"></param>
        /// <param name="strHot2"></param>
        /// <param name="view"></param>
        public void EditSpread(List<string> listSymbolCall, List<string> listSymbolPut, List<string> listMonth, string strHot, string strHot2, DependencyObject view)
        {
            // All parsing runs on a thread-pool task, so the caller returns at once. Changes to
            // bound collections go through Dispatcher.Invoke so they run on the UI thread.
            Task.Run(() =>
            {
                try
                {
                    View = (SpreadQuoteView)view;
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        //C#中ObservableCollection Clear方法會調用Items.Clear()清空ItemsSource，在UI上面presentation一定要在UI Thread操作，不能跨Thread使用，
                        listComboBox.Clear();
                    });

                    // The call, put and month lists are read at the same index z, so they must
                    // share one order, and the call and put lists must be at least as long as
                    // listMonth.
                    for (int z = 0; z < listMonth.Count; z++)
                    {
                        List<string> listSub = new List<string>();
                        List<string> listSubA = new List<string>();
                        List<string> listSubB = new List<string>();
                        // Each entry is a comma-separated list of leg symbols, and call leg i
                        // pairs with put leg i. The first call leg needs at least five
                        // dot-separated parts; a shorter one throws, and the outer catch then ends
                        // the whole run, leaving later months unprocessed.
                        string[] spl_CallSymbol = listSymbolCall[z].Split(',');
                        string[] spl_PutSymbol = listSymbolPut[z].Split(',');
                        // 拆Call第一腳商品代號字串
                        string[] spl_CallOption = spl_CallSymbol[0].Split('.');

                        #region Spread合約別
                        // Spread商品代號
                        string SpreadOption = spl_CallOption[4];
                        // 選出符號
                        var strPriadj = TCoreAPI.Util.GetSingleInstrumentInfo("SetPRIADJ", spl_CallSymbol[0]);
                        // The adjustment is appended to the fifth dot-part only outside SSE and
                        // SZSE, and only when the fourth part already ends with "_" plus that
                        // value. For example, product "HO_A" with adjustment "A" turns option
                        // "201510" into "201510A".
                        if (!String.IsNullOrEmpty(strPriadj))
                        {
                            var market = "";
                            if (spl_CallOption.Length > 2)
                            {
                                market = spl_CallOption[2];
                            }
                            var product = spl_CallOption[3];
                            if (market != "SSE" && market != "SZSE" && product.EndsWith("_" + strPriadj))
                            {
                                SpreadOption = SpreadOption + strPriadj;
                            }
                        }
                        // EX:CME HO Add 月價差商品別為TC.SP.CME.F.HO+
                        string key = m_strSpreadSymbolTitle + "." + spl_CallSymbol[0].Split('.')[0] + "." + spl_CallSymbol[0].Split('.')[1] + "." + spl_CallSymbol[0].Split('.')[2] + "." + SpreadOption;
                        // key joins the title, the first three dot-parts of the first call leg and
                        // SpreadOption; GetSelectMonth rebuilds it from m_strSelectSymbol and the
                        // chosen month, so the month it receives must equal SpreadOption. Each
                        // pass also overwrites m_strSelectSymbol, so after the loop it comes from
                        // the last month's first call leg.
                        m_listKey.Add(key);
                        // 設定視窗選取到的Spread商品 EX:TC.SP.CME.F.HO
                        m_strSelectSymbol = m_strSpreadSymbolTitle + "." + spl_CallSymbol[0].Split('.')[0] + "." + spl_CallSymbol[0].Split('.')[1] + "." + spl_CallSymbol[0].Split('.')[2];

                        #endregion

                        #region Spread所有腳商品別
                        // A leg whose lookup or name building throws is skipped by the empty catch
                        // before any Add runs, so listSub, listSubA and listSubB keep the same
                        // length and stay aligned by index.
                        for (int i = 0; i < spl_CallSymbol.Length; i++)
                        {
                            try
                            {
                                var subA = TCoreAPI.Util.GetInstrumentInfo(spl_CallSymbol[i]);
                                string strPriadj2 = subA.SetPRIADJ;
                                // The spread name is the title, the whole call leg and the put
                                // leg's sixth and seventh dot-parts, plus its eighth when it has
                                // exactly eight. A put leg with fewer than seven parts throws, and
                                // the leg is skipped.
                                string strPutPriadj = (spl_PutSymbol[i].Split('.').Length == 8) ? m_strSpreadSymbolTitle + "." + spl_CallSymbol[i] + "." + spl_PutSymbol[i].Split('.')[5] + "." + spl_PutSymbol[i].Split('.')[6] + "." + spl_PutSymbol[i].Split('.')[7] : m_strSpreadSymbolTitle + "." + spl_CallSymbol[i] + "." + spl_PutSymbol[i].Split('.')[5] + "." + spl_PutSymbol[i].Split('.')[6];

                                // The market comes from the first call leg, not from leg i. Only
                                // SSE and SZSE keep the suffix; every other case stores "".
                                if (!string.IsNullOrEmpty(strPriadj2))
                                {
                                    var market = "";
                                    if (spl_CallOption.Length > 2)
                                    {
                                        market = spl_CallOption[2];
                                    }
                                    if (market == "SSE" || market == "SZSE")
                                    {
                                        m_dicPRIADJ[strPutPriadj] = strPriadj2;
                                    }
                                    else
                                    {
                                        m_dicPRIADJ[strPutPriadj] = "";
                                    }
                                }
                                else
                                {
                                    m_dicPRIADJ[strPutPriadj] = "";
                                }

                                listSub.Add(strPutPriadj);// EX:TC.SP.CME.F.HO.HO_201510
                                listSubA.Add(spl_CallSymbol[i]);
                                listSubB.Add(spl_PutSymbol[i]);
                            }
                            catch (Exception) { }
                        }
                        // 產生Dictionary EX: m_dicSubSymbol[TC.SP.CME.F.HO.201510] = TC.SP.CME.F.HO.HO_201510、TC.SP.CME.F.HO.HO_201511
                        m_dicSubSymbol[key] = listSub;
                        // A key that is already present is replaced with the new lists.
                        m_dicSubSymbolA[key] = listSubA;
                        m_dicSubSymbolB[key] = listSubB;
                        #endregion

                        // Invoke blocks until the UI thread runs the lambda, so z inside it is
                        // still this iteration's value.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            string strMonth = listMonth[z];
                            // Substring(2) drops the first two characters: "201510" shows as
                            // "1510", and if it equals strHot it becomes "1510 " followed by the
                            // hot-month label. A month string shorter than two characters throws
                            // and ends the run.
                            string strShowMonth = listMonth[z].Substring(2);
                            if (strHot == listMonth[z])
                            {
                                strShowMonth = strShowMonth + " " + Func.GetResource("SpreadQuote.Hot", "热门月");
                            }
                            else if (strHot2 == listMonth[z])
                            {
                                strShowMonth = strShowMonth + " " + Func.GetResource("SpreadQuote.Hot2", "次热门月");
                            }
                            ComboBoxDataViewModel objMonth = new ComboBoxDataViewModel()
                            {
                                Month = strShowMonth,
                                RealMonth = strMonth
                            };
                            listComboBox.Add(objMonth);
                        });
                    }

                }
                catch (Exception ex)
                {
                    //寫錯誤記錄
                    WriteLog(string.Format("{0}", ex), true);
                }
            });
        }

        #region DataGrid Button
        /// <summary>
        /// 取得DataGrid上選取到的月份
        /// </summary>
        /// <param name="strMonth"></param>
        public void GetSelectMonth(string strMonth)
        {
            try
            {
                // Old subscriptions are dropped first, so only one month is subscribed at a time.
                // A month with no entry in m_dicSubSymbol throws at the lookup below and is
                // logged, after the unsubscribe has already happened.
                UnSubSymbol();
                m_strMonth = strMonth;
                string objKey = m_strSelectSymbol + "." + m_strMonth;
                List<string> listSymbol = m_dicSubSymbol[objKey];
                // 將該月份訂閱到的商品訂閱一次
                SubSymbol(objKey, listSymbol);


                // 更改Grid上的Symbol和Spread Symbol
                SetDataGridRow();
                View.comboSortBox.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                //寫錯誤記錄
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 依照不同方式做排序
        /// </summary>
        /// <param name="intSort"></param>
        public void GetSelectSort(int intSort)
        {
            try
            {
                // Stores the mode that OnQuoteData checks before re-sorting on a change of leader,
                // then sorts at once.
                m_intSort = intSort;
                Sort();
            }
            catch (Exception ex)
            {
                //寫錯誤記錄
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 依照不同方式做排序(IOS)
        /// </summary>
        private void Sort()
        {
            // A mode matching none of the three EnumSortType cases leaves the order unchanged.
            switch (m_intSort)
            {
                case (int)EnumSortType.Symbol:
                    View.SortSymbol();
                    break;
                case (int)EnumSortType.Bid:
                    View.SortBid();
                    break;
                case (int)EnumSortType.Ask:
                    View.SortAsk();
                    break;
            }
        }
        #endregion

        #endregion

        #endregion
        #region Other Function

        /// <summary>
        /// 設定Grid上面顯示有幾行
        /// </summary>
        public void SetDataGridRow()
        {

            // Runs on the UI thread because it changes the bound collection and its rows; Invoke
            // blocks the caller until the rows are rebuilt.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    #region Symbol

                    // 更改datagradview上Symbol顯示，因為CNY和TW商品，故不能直接show玩一項項的商品別，而是要重打一次EX: Call ZSE.510050 Put ZSE.510050P
                    int count = m_dicSubSymbol[m_strSelectSymbol + "." + m_strMonth].Count - listDataGrid.Count;
                    // 要增加列數
                    if (count > 0)
                    {
                        // Rows are resized to one per subscribed spread name; for example, 5 names
                        // and 3 rows add 2 blank rows.
                        for (int i = 0; i < count; i++)
                        {
                            GridDataViewModel dataSpread = new GridDataViewModel
                            {
                                Symbol = "",
                                BidVolume = "",
                                Bid = "",
                                Ask = "",
                                AskSort = "",
                                AskVolume = "",
                                Change = "",
                                ChangePercent = "",
                                ChangeColorType = 0
                            };
                            listDataGrid.Add(dataSpread);
                        }
                    }
                    // 要減列數
                    else if (count < 0)
                    {
                        for (int i = 0; i < -count; i++)
                        {
                            // For example, 3 names and 5 rows remove the first 2. Every remaining
                            // row is rewritten below, so which rows go does not matter.
                            listDataGrid.RemoveAt(0);
                        }
                    }

                    for (int i = 0; i < m_dicSubSymbol[m_strSelectSymbol + "." + m_strMonth].Count; i++)
                    {
                        string strSymbol = m_dicSubSymbol[m_strSelectSymbol + "." + m_strMonth][i];
                        int Len = strSymbol.Split('.').Length;
                        // Contains matches anywhere in the name. SSE/SZSE names whose
                        // second-to-last part is not "P" show that part and the last one, with the
                        // last padded with zeros to three characters: "2.3" becomes "2.300", while
                        // "2.300" stays as it is.
                        if ((strSymbol.Contains("SSE") || strSymbol.Contains("SZSE")) && (strSymbol.Split('.')[Len - 2] != "P"))
                        {
                            // EX:SSE.510050_201609.C.2.300， 產生EX：510050.C.2.300
                            listDataGrid[i].Symbol = strSymbol.Split('.')[Len - 2] + "." + strSymbol.Split('.').Last();
                            for (int k = 0; k < (3 - strSymbol.Split('.').Last().Length); k++)
                            {
                                listDataGrid[i].Symbol += "0";
                            }
                        }
                        else
                        {
                            // EX:TC.SP.SSE.CO.510050_201609.C.2.300、TC.SP.SSE.CO.510050_201609.C.2.300.SSE.000000_000， 產生EX：C.2.300、C.2.300 SSE
                            listDataGrid[i].Symbol = strSymbol.Split('.').Last() ?? "";
                            // An SSE/SZSE name whose second-to-last part is "P" shows its last
                            // part followed by ".000"; other names show only their last part.
                            if (strSymbol.Contains("SSE") || strSymbol.Contains("SZSE"))
                            {
                                listDataGrid[i].Symbol += ".";
                                for (int j = 0; j < 3; j++)
                                {
                                    listDataGrid[i].Symbol += "0";
                                }
                            }
                        }

                        // 自無&CO加上調整值
                        listDataGrid[i].Symbol += m_dicPRIADJ[strSymbol];
                        // SpreadSymbol keeps the full subscription name, while Symbol holds the
                        // shortened label.
                        listDataGrid[i].SpreadSymbol = strSymbol; // EX:TC.SP.CME.F.HO.HO_201510

                        // Every quote field starts as "-" until OnQuoteData fills it; OnQuoteData
                        // treats "-" as no price when it sorts.
                        listDataGrid[i].BidVolume = "-";
                        listDataGrid[i].Bid = "-";
                        listDataGrid[i].Ask = "-";
                        listDataGrid[i].AskSort = "-";
                        listDataGrid[i].AskVolume = "-";
                        listDataGrid[i].Change = "-";
                        listDataGrid[i].ChangePercent = "-";
                        listDataGrid[i].ChangeColorType = 0;
                    }
                    #endregion
                }
                catch (Exception ex)
                {
                    //寫錯誤記錄
                    WriteLog(string.Format("{0}", ex), true);
                }
            });
        }


        /// <summary>
        /// 訂閱月份商品
        /// </summary>
        /// <param name="listKey"></param>
        /// <param name="listSymbol"></param>
        private void SubSymbol(string listKey, List<string> listSymbol)
        {
            try
            {
                // Spread definitions are registered on a separate thread while the subscriptions
                // below go ahead on the calling thread, so the two run concurrently.
                new Thread(new ThreadStart(() => 
                {
                    for (int i = 0; i < listSymbol.Count; i++)
                    {
                        string strSpreadSymbol = listSymbol[i];
                        // Index i addresses the same leg in all three lists, because EditSpread
                        // appended to them in step.
                        string strSymbolA = m_dicSubSymbolA[listKey][i];
                        string strSymbolB = m_dicSubSymbolB[listKey][i];

                        // Choosing a month again sends nothing new, because list_spreadSetting
                        // keeps every name already registered.
                        if (!list_spreadSetting.Contains(strSpreadSymbol))
                        {
                            list_spreadSetting.Add(strSpreadSymbol);
                            SpreadSetting objSpreadSetting = new SpreadSetting();
                            objSpreadSetting.Symbol = strSpreadSymbol;
                            objSpreadSetting.SymbolName = objSpreadSetting.Symbol;
                            objSpreadSetting.SymbolA = strSymbolA;
                            objSpreadSetting.SymbolB = strSymbolB;
                            // Every spread gets the same formula, bid/ask flag and side settings;
                            // only the symbol names differ.
                            objSpreadSetting.Formula = "A.Price-B.Price+A.STK";
                            objSpreadSetting.CalBidAsk = 1;
                            objSpreadSetting.SideA = 1;
                            objSpreadSetting.SideB = 2;

                            SpreadQuoteModule.m_objGreekServices.EditSpread(objSpreadSetting);
                        }
                    }
                })).Start();

                // The bid list holds 0 and the ask list 10000000 for every symbol, in subscription
                // order, which matches the row indexes OnQuoteData writes to.
                List<decimal> listInit0 = new List<decimal>();
                List<decimal> listInit10000 = new List<decimal>();
                // 依照現在選取到的Spread開啟行情服務
                for (int i = 0; i < listSymbol.Count; i++)
                {
                    string strSymbol = listSymbol[i];
                    listInit0.Add(0);
                    listInit10000.Add(10000000);
                    // 記錄月報價差Symbol的Bid和Ask值，Bid初始為0，Ask初始為10000000
                    SpreadQuoteModule.m_objQuoteService.SubSymbol(strSymbol);
                    // Recording each subscription lets UnSubSymbol release exactly these symbols.
                    list_subbedSymbol.Add(strSymbol);
                }
                // These replace any earlier lists for the key, so returning to a month restarts
                // its bid and ask tracking from the initial values.
                m_dicBid[listKey] = listInit0;
                m_dicAsk[listKey] = listInit10000;
            }
            catch (Exception ex)
            {
                //寫錯誤記錄
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 流程會有取消訂閱，全取消
        /// </summary>
        public void UnSubSymbol()
        {
            try
            {
                foreach (var subbedSymbol in list_subbedSymbol)
                {
                    SpreadQuoteModule.m_objQuoteService.UnSubSymbol(subbedSymbol);
                }
                // Cleared after the loop, so the next SubSymbol starts with an empty record.
                list_subbedSymbol.Clear();
            }
            catch (Exception ex)
            {
                //寫錯誤記錄
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 記錄錯誤記錄
        /// </summary>
        /// <param name="strMsg"></param>
        /// <param name="bIsException"></param>
        private void WriteLog(string strMsg, bool bIsException = false)
        {
            //呼叫主程式寫入記錄
            SpreadQuoteModule.WriteLog("[SpreadQuoteViewModel]" + strMsg, bIsException);
        }
        #endregion
    }
}

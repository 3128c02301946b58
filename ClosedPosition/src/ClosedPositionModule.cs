/*
 * Registers the closed-position list with the host as a Prism module and provides static helpers
 * for the list's code. Prism calls RegisterTypes first, which only stores this instance's hash
 * code as a log tag. It then calls OnInitialized, which fills the static service properties once,
 * registers ClosedPositionView for its region and updates the main-menu entry that opens it.
 * WriteLog needs the CommonLogs that OnInitialized sets. GetSymbolAB splits a '^'-joined two-leg
 * symbol into its leg symbols, and GetProductAndProductName uses those legs and a spread type to
 * build display texts. SetRenderModeSoftwareOnly applies a stored rendering preference to the
 * window that hosts an element.
 */
using ClosedPosition.Views;
using Microsoft.Win32;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows;
using I4Framework;
using System.Windows.Threading;
using TCoreAPI;

namespace ClosedPosition
{
    /// <summary>
    /// <para>Create Date: 2019/08/19</para>
    /// <para>Feature: 平倉查詢列表</para>
    /// </summary>
    public class ClosedPositionModule : IModule
    {
        /// <summary>
        /// Container captured by the first OnInitialized call and kept in this static for the whole
        /// module; OnInitialized then uses it to resolve the log and order factories.
        /// </summary>
        public static IContainerProvider ContainerProvider
        {
            get;
            private set;
        }

        /// <summary>
        /// 日誌
        /// </summary>
        public static ICommonLogs CommonLogs
        {
            get;
            private set;
        }

        /// <summary>
        /// 委託單訂閱
        /// </summary>
        public static IOrderService OrderService
        {
            get;
            private set;
        }

        /// <summary>
        /// 報價訂閱
        /// </summary>
        public static IQuoteService QuoteService
        {
            get;
            private set;
        }

        /// <summary>
        /// 帳號/期貨子帳號 顯示用
        /// </summary>
        public static Dictionary<string, string> mapDisplayName = new Dictionary<string, string>();

        /// <summary>
        /// Each static service is set only while it is still null, so a later call keeps the first
        /// values. ContainerProvider is assigned before it is used to resolve the log and order
        /// factories. QuoteService comes from CommonServiceLocator rather than from the container
        /// passed in.
        /// </summary>
        public void OnInitialized(IContainerProvider containerProvider)
        {
            if (ContainerProvider == null)
            {
                ContainerProvider = containerProvider;
            }

            if (CommonLogs == null)
            {
                CommonLogs = ContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();
            }

            if (OrderService == null)
            {
                OrderService = ContainerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
            }

            if (QuoteService == null)
            {
                QuoteService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IQuoteServiceFactory>().FetchQuoteService();
            }

            IRegionManager regionManager = containerProvider.Resolve<IRegionManager>();

            // 註冊View
            regionManager.RegisterViewWithRegion("ClosedPositionView", typeof(ClosedPositionView));

            // 中央區域
            IMenuManagerFactory factory = containerProvider.Resolve<IMenuManagerFactory>();
            // Fetches the manager of the menu whose name the factory reports as main. It replaces
            // the entry at group LIST and index LAST_PROFIT_LOSS_LIST with a context that hosts
            // ClosedPositionView in region ContentRegionClosedPosition. The context sets an 800 by
            // 400 size, a 400 by 300 minimum and the top-left position.
            IMenuManager mainMenu = factory.FetchMenuManager(factory.GetMainMenuName());
            mainMenu.UpdateMenuItem(MenuGroup.LIST, (int)MenuGroupItems.LAST_PROFIT_LOSS_LIST, new MenuContext()
            {
                WindowTitle = "ClosedPositionView",
                Group = MenuGroup.LIST,
                WidgetType = MenuGroupItems.LAST_PROFIT_LOSS_LIST,
                MenuGroupItemIndex = (int)MenuGroupItems.LAST_PROFIT_LOSS_LIST,
                ControlName = "ClosedPositionView",
                Width = 800,
                Height = 400,
                MinWidth = 400,
                MinHeight = 300,
                Left = 0,
                Top = 0,
                RegionName = "ContentRegionClosedPosition",
                RegionTypeGroup = "ReportGroup",
                RegionType = typeof(ClosedPositionView)
            });
        }

        /// <summary>
        /// Registers no types and only records this instance's hash code, which WriteLog adds to
        /// each log line.
        /// </summary>
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            m_intHashCode = this.GetHashCode();
        }

        public static int m_intHashCode;

        /// <summary>
        /// Formats the message as [ClosedPositionModule][hash]message and logs it at Fatal level
        /// when bIsException is true, otherwise at Info. CommonLogs is assigned in OnInitialized,
        /// so a call made before that hits a null reference.
        /// </summary>
        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            if (bIsException)
            {
                ClosedPositionModule.CommonLogs.Fatal(string.Format("[ClosedPositionModule][{0}]{1}", ClosedPositionModule.m_intHashCode, strMsg));
            }
            else
            {
                ClosedPositionModule.CommonLogs.Info(string.Format("[ClosedPositionModule][{0}]{1}", ClosedPositionModule.m_intHashCode, strMsg));
            }
        }

        /// <summary>
        /// Fills the two leg symbols from a '^'-joined pair only when the caret is past the first
        /// character and both refs are still empty, so values the caller already holds are kept.
        /// Any exception is swallowed, such as a null symbol or a first part with fewer than three
        /// dot segments. The refs are then left unchanged, or with only _SymbolA set.
        /// </summary>
        public static void GetSymbolAB(string _Symbol, ref string _SymbolA, ref string _SymbolB)
        {
            try
            {
                if (_Symbol.IndexOf("^") > 0)
                {
                    if ((_SymbolA == "") && (_SymbolB == ""))
                    {
                        string[] symbols = _Symbol.Split('^');
                        // Prefixed first parts split by whether they contain .C. or .P.: such a
                        // leg takes the TC.O form and the second leg the TC.F form, otherwise the
                        // reverse. Example: TC.FO.X.C.1^2 gives A = TC.O.X.C.1 and B = TC.F.X.2.
                        if (symbols[0].StartsWith("TC.FO."))
                        {
                            if ((symbols[0].Contains(".C.")) || (symbols[0].Contains(".P.")))
                            {
                                _SymbolA = symbols[0].Replace("TC.FO", "TC.O");
                                string[] lev2S = _SymbolA.Split('.');
                                _SymbolB = "TC.F." + lev2S[2] + "." + symbols[1];
                            }
                            else
                            {
                                _SymbolA = symbols[0].Replace("TC.FO", "TC.F");
                                string[] lev2S = _SymbolA.Split('.');
                                _SymbolB = "TC.O." + lev2S[2] + "." + symbols[1];
                            }
                        }
                        else
                        {
                            // Other symbols map F2 to F and O2 to O, and the second leg reuses the
                            // first three dot segments of the first leg. Example: TC.F2.X.1^2
                            // gives A = TC.F.X.1 and B = TC.F.X.2.
                            _SymbolA = symbols[0].Replace("TC.F2", "TC.F").Replace("TC.O2", "TC.O");
                            string[] lev2S = _SymbolA.Split('.');
                            _SymbolB = lev2S[0] + "." + lev2S[1] + "." + lev2S[2] + "." + symbols[1];
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        ///  取得 Product & Product Name
        /// </summary>
        /// <param name="_Symbol"></param> base symbol
        /// <param name="_SymbolA"></param> base symbol A
        /// <param name="_SymbolB"></param> base symbol B
        /// <param name="_SpreadType"></param> spread type
        /// <param name="_SpreadTypeString"></param> spread type string ，後台提供使用
        /// <param name="_Product"></param> produt
        /// <param name="_ProductName"></param> product name
        public static void GetProductAndProductName(string _Symbol, string _SymbolA, string _SymbolB, string _SpreadType,
        string _SpreadTypeString, ref string _Product, ref string _ProductName)
        {
            // Builds both display texts in order of preference. A spread-type label from resources
            // comes first: keyed with the symbol's third dot segment, overridden by a non-empty
            // _SpreadTypeString, then keyed without the segment. Leg names are used when no label
            // applies, and the raw symbol is the last resort. Any exception, including one from a
            // null _Symbol, is swallowed and leaves the refs with whatever they hold at that
            // point.
            try
            {
                // 以Symbol為優先
                // $"TCoreAPI.SpreadType.k{_SpreadType}.{Lev2}" 內團，外圍，跨月
                string Product7 = "";
                string[] symbolAs = _Symbol.Split('.');
                // Only symbols with at least three dot segments get the segment-specific key; for
                // example, TC.F.X.1 with spread type 3 looks up TCoreAPI.SpreadType.k3.X.
                if (symbolAs.Length >= 3)
                {
                    string Lev2 = symbolAs[2];
                    Product7 = Func.GetResource($"TCoreAPI.SpreadType.k{_SpreadType}.{Lev2}", "").ToString();
                }

                // 後台提供投組化顯示名稱
                if (!string.IsNullOrEmpty(_SpreadTypeString))
                {
                    Product7 = _SpreadTypeString;
                }

                // No label was found with the segment or from the caller, so the plain spread-type
                // key is tried.
                if (Product7 == "")
                {
                    // $"TCoreAPI.SpreadType.k{_SpreadType}" 投資組合自訂
                    // 其他
                    Product7 = Func.GetResource($"TCoreAPI.SpreadType.k{_SpreadType}", "").ToString();
                }

                // An empty or "0" spread type, or no label, means plain naming, even when a label
                // was found. A caret pair with both legs known joins the legs' short names and
                // symbol names with " & ". A pair without legs shows the raw symbol, and a single
                // symbol uses its own names.
                if (string.IsNullOrEmpty(_SpreadType) || (_SpreadType == "0") || string.IsNullOrEmpty(Product7))
                {
                    if (_Symbol.IndexOf("^") > 0)
                    {
                        if ((_SymbolA != "") && (_SymbolB != ""))
                        {
                            // 取得報價簡稱
                            string Product5 = Util.GetProductShowName(_SymbolA);
                            string Product6 = Util.GetProductShowName(_SymbolB);
                            _Product = Product5 + " & " + Product6;

                            // 取得交易商品名稱
                            string ProductName5 = Util.GetSymbolName(_SymbolA);
                            string ProductName6 = Util.GetSymbolName(_SymbolB);
                            _ProductName = ProductName5 + " & " + ProductName6;
                        }
                        else
                        {
                            _Product = _Symbol;
                        }
                    }
                    else
                    {
                        // 取得報價簡稱
                        if (!string.IsNullOrEmpty(_Symbol))
                        {
                            _Product = Util.GetProductShowName(_Symbol);
                            _ProductName = Util.GetSymbolName(_Symbol);
                        }
                    }
                }
                else
                {
                    // 取得投組類型
                    _Product = Product7;
                    // A label applies: both texts start with it, and the leg names are appended
                    // when both legs resolve.
                    _ProductName = Product7;

                    // 取得報價簡稱
                    string Product1 = Util.GetProductShowName(_SymbolA);
                    string Product2 = Util.GetProductShowName(_SymbolB);
                    if (Product1 != "" && Product2 != "")
                    {
                        _Product += " " + Product1 + " & " + Product2;
                    }
                    else
                    {
                        // When a leg short name is missing, the raw pair is shown instead. The
                        // first part loses its first three dot segments if it has more than three.
                        // Example: TC.F.X.1^2 gives the label plus " 1 & 2".
                        string[] arrSymbol = _Symbol.Split('^');
                        if (arrSymbol.Length > 1)
                        {
                            Product1 = arrSymbol[0];

                            string[] arrPos = Product1.Split('.');
                            if (arrPos.Length > 3)
                            {
                                Product1 = "";
                                for (int i = 3; i < arrPos.Length; i++)
                                {
                                    if (Product1.Length > 0)
                                    {
                                        Product1 += ".";
                                    }
                                    Product1 += arrPos[i];
                                }
                            }

                            // An empty remainder, as with a first part ending in a dot right after
                            // its third segment, falls back to the whole first part.
                            if (Product1 == "")
                            {
                                Product1 = arrSymbol[0];
                            }

                            Product2 = arrSymbol[1];
                            _Product += " " + Product1 + " & " + Product2;
                        }
                        else
                        {
                            // Not a pair: the label is replaced entirely by the symbol's short
                            // name, or by the raw symbol when that name is empty.
                            string product = Util.GetProductShowName(_Symbol);
                            if (product != "")
                            {
                                _Product = product;
                            }
                            else
                            {
                                _Product = _Symbol;
                            }
                        }
                    }

                    // 取得交易商品名稱
                    string ProductName1 = Util.GetSymbolName(_SymbolA);
                    string ProductName2 = Util.GetSymbolName(_SymbolB);
                    if (ProductName1 != "" && ProductName2 != "")
                    {
                        _ProductName += " " + ProductName1 + " & " + ProductName2;
                    }
                    else
                    {
                        // Same fallback as for _Product, applied to symbol names instead of short
                        // names.
                        string[] arrSymbol = _Symbol.Split('^');
                        if (arrSymbol.Length > 1)
                        {
                            ProductName1 = arrSymbol[0];

                            string[] arrPos = ProductName1.Split('.');
                            if (arrPos.Length > 3)
                            {
                                ProductName1 = "";
                                for (int i = 3; i < arrPos.Length; i++)
                                {
                                    if (ProductName1.Length > 0)
                                    {
                                        ProductName1 += ".";
                                    }
                                    ProductName1 += arrPos[i];
                                }
                            }

                            if (ProductName1 == "")
                            {
                                ProductName1 = arrSymbol[0];
                            }

                            ProductName2 = arrSymbol[1];
                            _ProductName += " " + ProductName1 + " & " + ProductName2;
                        }
                        else
                        {
                            string productName = Util.GetSymbolName(_Symbol);
                            if (productName != "")
                            {
                                _ProductName = productName;
                            }
                            else
                            {
                                _ProductName = _Symbol;
                            }
                        }
                    }
                }

                // Final defaults: an empty product shows the symbol, and an empty name copies the
                // product.
                if (_Product == "")
                {
                    _Product = _Symbol;
                }

                if (_ProductName == "")
                {
                    _ProductName = _Product;
                }

                // 特殊慘有亂七八糟顯示，Client混亂，修正產品名稱與顯示名稱
                if (_Symbol.StartsWith("TC.S"))
                {
                    // For symbols starting with TC.S, every occurrence of the product text
                    // followed by a space is cut from the name; for example, product P and name "P
                    // Q" give "Q".
                    _ProductName = _ProductName.Replace(_Product + " ", "");
                }
            }
            catch (Exception)
            { 
            }
        }

        /// <summary>
        /// Caches the stored setting. It defaults to "0", so after the first read it is non-empty
        /// and is not read again while the process runs.
        /// </summary>
        static string Master2_RenderModeSoftwareOnly = "";
        public static void SetRenderModeSoftwareOnly(FrameworkElement fe)
        {
            try
            {
                if (string.IsNullOrEmpty(Master2_RenderModeSoftwareOnly))
                {
                    Master2_RenderModeSoftwareOnly = Func.GetAppGlobalPermanentData("Master2_RenderModeSoftwareOnly", "0", false);
                }

                // Only a setting of "1" switches the window hosting fe to software rendering. An
                // element not yet shown in a window has no HwndSource and is left unchanged.
                // Exceptions are logged, not rethrown.
                if (Master2_RenderModeSoftwareOnly == "1")
                {
                    Logger.Debug("Common", "[SetRenderModeSoftwareOnly] " + fe?.ToString());
                    HwndSource hwndSource = PresentationSource.FromVisual(fe) as HwndSource;
                    if (hwndSource != null)
                    {
                        hwndSource.CompositionTarget.RenderMode = RenderMode.SoftwareOnly;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception("Common", ex);
            }
        }
    }
}

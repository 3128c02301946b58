/*
 * Registers the combination report view with Prism and adds it to the main menu. It keeps the
 * container, logger and order service in static properties that the whole module shares, and it
 * provides static helpers that turn a combination symbol into leg symbols and display text. Prism
 * calls RegisterTypes before OnInitialized, and WriteLog needs OnInitialized to have set
 * CommonLogs first. ShowReportData calls GetSymbolAB first and passes its outputs on to
 * GetProductAndProductName. It also reads mapDisplayName to build account display names.
 */
namespace CombReport
{
    using System;
    using System.Collections.Concurrent;
    using Prism.Ioc;
    using Prism.Modularity;
    using Prism.Regions;
    using Views;
    using Puzzle.Predefine.Interfaces.Menu;
    using Puzzle.Predefine.Domains.Menu;
    using Puzzle.Predefine.Enum.Menu;
    using Puzzle.Predefine.Interfaces.Services.Order;
    using Puzzle.Predefine.Interfaces;
    using I4Framework;
    using Puzzle.Predefine.Domains;
    using TCoreAPI;
    using Puzzle.Interfaces.Infrastructure;

    public class CombReportModule : IModule
    {
        public CombReportModule()
        {
            
        }
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Each static handle is filled only while it is still null, so a second module
            // instance keeps the first provider, logger and order service. The region and menu
            // registration below use the parameter instead and run on every call.
            if(ContainerProvider == null)
                ContainerProvider = containerProvider;

            if (CommonLogs == null)
                CommonLogs = ContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();

            if (OrderService == null)
                OrderService = ContainerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();

            // The region name, window title and control name all come from the same enum member,
            // so renaming that member changes all three together.
            containerProvider.Resolve<IRegionManager>().RegisterViewWithRegion(PuzzleModels.CombReportView.ToString(), typeof(Views.CombReportView));
            IMenuManagerFactory mgrmenu = containerProvider.Resolve<IMenuManagerFactory>();
            // Asks the same factory for the manager of the main menu, found by its name.
            var menu = mgrmenu.FetchMenuManager(mgrmenu.GetMainMenuName());
            // Places the report in the report group at the index given by the enum value. The
            // window opens at the top left at 800 by 400 and has a minimum size of 400 by 300.
            menu.UpdateMenuItem(MenuGroup.ReportGroup, (int)MenuGroupItems.CombReportView,
            new MenuContext()
            {
                WindowTitle = PuzzleModels.CombReportView.ToString(),
                Group = MenuGroup.ReportGroup,
                WidgetType = MenuGroupItems.CombReportView,
                MenuGroupItemIndex = (int)MenuGroupItems.CombReportView,
                ControlName = PuzzleModels.CombReportView.ToString(),
                Width = 800,
                Height = 400,
                MinWidth = 400,
                MinHeight = 300,
                Left = 0,
                Top = 0,
                RegionName = RegionNames.ContentRegionCombReport.ToString(),
                RegionTypeGroup = "ReportGroup",
                RegionType = typeof(Views.CombReportView)
            }); ;

        }
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Stores this instance's hash code for the log prefix. The field is static, so every
            // log call uses the code of the most recently registered instance.
            m_intHashCode = this.GetHashCode();
        }

        public static int m_intHashCode = 0;
        public static IContainerProvider ContainerProvider { get; private set; }
        public static ICommonLogs CommonLogs { get; private set; }
        public static IOrderService OrderService { get; private set; }


        /// <summary>
        /// Logs at Fatal level when bIsException is true and at Info otherwise, with a prefix such
        /// as "[CombReportModule][123]" before the message. It needs CommonLogs to have been set by
        /// OnInitialized.
        /// </summary>
        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            if (bIsException)
            {
                CommonLogs.Fatal(string.Format("[CombReportModule][{0}]{1}", m_intHashCode, strMsg));
            }
            else
            {
                CommonLogs.Info(string.Format("[CombReportModule][{0}]{1}", m_intHashCode, strMsg));
            }
        }
        /// <summary>
        /// Maps keys of the form "BrokerID-Account" to the name shown for that account.
        /// ShowReportData.DisplayName reads it while holding a lock on this object.
        /// </summary>
        public static ConcurrentDictionary<string, string> mapDisplayName = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Splits a combination symbol into two leg symbols, passed back through the ref
        /// parameters. The first leg comes from the part before the first caret, and the second leg
        /// is built from the first leg's third dot field plus the part after the caret.
        /// </summary>
        public static void GetSymbolAB(string _Symbol, ref string _SymbolA, ref string _SymbolB)
        {
            // Any exception is swallowed, for example when the first part has fewer than three dot
            // fields. In that case SymbolA may already be set while SymbolB keeps its old value.
            try
            {
                // Legs are derived only when a caret appears after the first character and both
                // outputs are still empty. Once they are set, later calls leave them alone, and
                // any text after a second caret is ignored.
                if (_Symbol.IndexOf("^") > 0 && _SymbolA == "" && _SymbolB == "")
                {
                    string[] spps = _Symbol.Split(new char[] { '^' });
                    if (spps[0].StartsWith("TC.FO."))
                    {
                        // Example for an option first leg: "TC.FO.M.P1.C.50^7" gives SymbolA
                        // "TC.O.M.P1.C.50", and SymbolB is built from field "M" as "TC.F.M.7".
                        if (spps[0].Contains(".C.") || spps[0].Contains(".P."))
                        {
                            _SymbolA = spps[0].Replace("TC.FO", "TC.O");
                            string[] pps = _SymbolA.Split(new char[] { '.' });
                            _SymbolB = "TC.F." + pps[2] + "." + spps[1];
                        }
                        else
                        {
                            // When the first leg has no ".C." or ".P.", the roles swap. For
                            // example, "TC.FO.M.P1.10^7" gives SymbolA "TC.F.M.P1.10" and SymbolB
                            // "TC.O.M.7".
                            _SymbolA = spps[0].Replace("TC.FO", "TC.F");
                            string[] pps = _SymbolA.Split(new char[] { '.' });
                            _SymbolB = "TC.O." + pps[2] + "." + spps[1];
                        }
                    }
                    else
                    {
                        // For symbols that do not start with "TC.FO.", the first three fields of
                        // the cleaned first leg are reused. For example, "TC.F2.M.P1.5^6" gives
                        // SymbolA "TC.F.M.P1.5" and SymbolB "TC.F.M.6".
                        _SymbolA = spps[0].Replace("TC.F2", "TC.F").Replace("TC.O2", "TC.O");
                        string[] pps = _SymbolA.Split(new char[] { '.' });
                        _SymbolB = pps[0] + "." + pps[1] + "." + pps[2] + "." + spps[1];
                    }
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Builds the product text and product name through the ref parameters. Spread combinations
        /// get a spread-type label followed by both legs, and other symbols get their plain names.
        /// Any exception is swallowed, which leaves the outputs as far as they had been written.
        /// </summary>
        public static void GetProductAndProductName(string _Symbol, string _SymbolA, string _SymbolB, string _SpreadType, string _SpreadTypeString, ref string _Product, ref string _ProductName)
        {
            try
            {
                string SpreadTypeStr = "";
                // The market code is the third dot field of the symbol. It picks a market-specific
                // label before the generic label is tried.
                string[] arr = _Symbol.Split(new char[] { '.' });
                if (arr.Length >= 3)
                {
                    string strMarketCode = arr[2];
                    SpreadTypeStr = I4Framework.Func.GetResource("TCoreAPI.SpreadType.k" + _SpreadType + "." + strMarketCode, "").ToString();
                }
                // A spread type string supplied with the report overrides the label looked up by
                // market.
                if (!string.IsNullOrEmpty(_SpreadTypeString))
                {
                    SpreadTypeStr = _SpreadTypeString;
                }
                if (SpreadTypeStr == "")
                {
                    // The generic resource key, without a market code, is the last source tried
                    // for the label.
                    SpreadTypeStr = I4Framework.Func.GetResource("TCoreAPI.SpreadType.k" + _SpreadType, "").ToString();
                }
                // The plain path is taken when there is no spread type, the spread type is "0", or
                // no label was found.
                if (string.IsNullOrEmpty(_SpreadType) || _SpreadType == "0" || string.IsNullOrEmpty(SpreadTypeStr))
                {
                    if (_Symbol.IndexOf("^") > 0)
                    {
                        // When both legs are known, their show names are joined with " & ", and
                        // the same is done for their symbol names.
                        if (_SymbolA != "" && _SymbolB != "")
                        {
                            string _ProductA = TCoreAPI.Util.GetProductShowName(_SymbolA);
                            string _ProductB = TCoreAPI.Util.GetProductShowName(_SymbolB);
                            _Product = _ProductA + " & " + _ProductB;
                            string _ProductNameA = TCoreAPI.Util.GetSymbolName(_SymbolA);
                            string _ProductNameB = TCoreAPI.Util.GetSymbolName(_SymbolB);
                            _ProductName = _ProductNameA + " & " + _ProductNameB;
                        }
                        else
                        {
                            // Only _Product is assigned here. _ProductName keeps its incoming
                            // value, and if that value is empty it is filled from _Product further
                            // down.
                            _Product = _Symbol;
                        }
                    }
                    else
                    {
                        _Product = TCoreAPI.Util.GetProductShowName(_Symbol);
                        _ProductName = TCoreAPI.Util.GetSymbolName(_Symbol);
                    }
                }
                else
                {

                    // The label starts both outputs, and the leg text is appended to it below.
                    _Product = SpreadTypeStr;
                    _ProductName = SpreadTypeStr;


                    string _ProductA = TCoreAPI.Util.GetProductShowName(_SymbolA);
                    string _ProductB = TCoreAPI.Util.GetProductShowName(_SymbolB);


                    // Both leg show names must be non-empty to be used. Otherwise the raw leg text
                    // from the symbol is used instead.
                    if (_ProductA != "" && _ProductB != "")
                    {
                        _Product = _Product + " " + _ProductA + " & " + _ProductB;
                    }
                    else
                    {
                        string[] legs = _Symbol.Split(new char[] { '^' });
                        if (legs.Length > 1)
                        {
                            _ProductA = legs[0];
                            // Drops the first three dot fields of the first leg. For example, legs
                            // "TC.F.M.P1.5" and "6" append "P1.5 & 6" after the label.
                            string[] firstLegFields = _ProductA.Split(new char[] { '.' });
                            if (firstLegFields.Length > 3)
                            {
                                _ProductA = "";
                                for (int ai = 3; ai < firstLegFields.Length; ai++)
                                {
                                    if (_ProductA.Length > 0)
                                        _ProductA += ".";
                                    _ProductA += firstLegFields[ai];
                                }
                            }
                            // If dropping the fields leaves nothing, for example when the leg ends
                            // in a dot, the whole first leg is used.
                            if (_ProductA == "")
                                _ProductA = legs[0];
                            _ProductB = legs[1];
                            _Product = _Product + " " + _ProductA + " & " + _ProductB;
                        }
                        else
                        {
                            // With no caret in the symbol, the symbol's own show name replaces the
                            // label if one exists. Otherwise the raw symbol is used.
                            string _NewProduct2 = TCoreAPI.Util.GetProductShowName(_Symbol);
                            if (_NewProduct2 != "")
                                _Product = _NewProduct2;
                            else
                                _Product = _Symbol;
                        }
                    }

                    // Mirrors the product steps above, using symbol names instead of show names to
                    // build the product name.
                    string _ProductNameA = TCoreAPI.Util.GetSymbolName(_SymbolA);
                    string _ProductNameB = TCoreAPI.Util.GetSymbolName(_SymbolB);

                    if (_ProductNameA != "" && _ProductNameB != "")
                    {
                        _ProductName = _ProductName + " " + _ProductNameA + " & " + _ProductNameB;
                    }
                    else
                    {
                        string[] legs = _Symbol.Split(new char[] { '^' });
                        if (legs.Length > 1)
                        {
                            _ProductNameA = legs[0];
                            string[] firstLegFields = _ProductNameA.Split(new char[] { '.' });
                            if (firstLegFields.Length > 3)
                            {
                                _ProductNameA = "";
                                for (int ai = 3; ai < firstLegFields.Length; ai++)
                                {
                                    if (_ProductNameA.Length > 0)
                                        _ProductNameA += ".";
                                    _ProductNameA += firstLegFields[ai];
                                }
                            }
                            if (_ProductNameA == "")
                                _ProductNameA = legs[0];
                            _ProductNameB = legs[1];
                            _ProductName = _ProductName + " " + _ProductNameA + " & " + _ProductNameB;
                        }
                        else
                        {
                            string _NewProduct2 = TCoreAPI.Util.GetSymbolName(_Symbol);
                            if (_NewProduct2 != "")
                                _ProductName = _NewProduct2;
                            else
                                _ProductName = _Symbol;
                        }
                    }
                }

                // The final fallbacks guarantee non-empty outputs: the product falls back to the
                // symbol, and the name falls back to the product.
                if (_Product == "")
                {
                    _Product = _Symbol;
                }
                if (_ProductName == "")
                {
                    _ProductName = _Product;
                }

                // For symbols starting with "TC.S", every occurrence of the product followed by a
                // space is removed from the name. For example, product "X" and name "X Y" give the
                // name "Y".
                if (_Symbol.StartsWith("TC.S"))
                {
                    _ProductName = _ProductName.Replace(_Product + " ", "");
                }
            }
            catch (System.Exception) { }
        }

    }
}

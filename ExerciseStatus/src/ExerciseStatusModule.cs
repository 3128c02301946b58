/*
 * Registers the exercise-status view with Prism and adds its entry to the main menu, and it holds
 * shared services plus helpers that turn a symbol into leg symbols and display names. Prism calls
 * RegisterTypes first, which stores the module hash used to tag log lines, and OnInitialized
 * second, which fills the static service properties. GetSymbolAB splits a caret-joined symbol into
 * two legs, and GetProductAndProductName then uses the symbol and those legs to build the product
 * and name text. All helpers catch their own exceptions and report them through WriteLog, so
 * WriteLog needs CommonLogs to be set by OnInitialized first.
 */
namespace ExerciseStatus;

using System;
using System.Windows;
using System.Runtime.CompilerServices;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using ExerciseStatus.Views;
using ExerciseStatus.ViewModels;
using TCoreAPI;
using I4Framework;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum.Menu;
using System.Linq;

public class ExerciseStatusModule : IModule
{
    /// <summary>
    /// Set in RegisterTypes and written into every log line, so lines from different module
    /// instances can be told apart.
    /// </summary>
    public static Int32 m_intHashCode = 0;

    /// <summary>
    /// These static properties are shared by every user of the module and are set only while null,
    /// so the first initialization's instances stay in place for the whole process.
    /// </summary>
    public static IContainerProvider ContainerProvider { get; private set; }
    public static ICommonLogs CommonLogs { get; private set; }
    public static IOrderService OrderService { get; private set; }
    public static IQuoteService QuoteService { get; private set; }
    public static IEventPlatformFactory EventPlatformFactory { get; private set; }

    public void OnInitialized(IContainerProvider containerProvider)
    {
        // 取得PrismContainer
        if (ContainerProvider == null)
        {
            ContainerProvider = containerProvider;
        }

        //取得OrderService
        if (OrderService == null)
        {
            OrderService = ContainerProvider.Resolve<IOrderServiceFactory>().FetchOrderService();
        }

        //取得QuoteService
        if (QuoteService == null)
        {
            QuoteService = ContainerProvider.Resolve<IQuoteServiceFactory>().FetchQuoteService();
        }

        //取得Common Log
        if (CommonLogs == null)
        {
            CommonLogs = ContainerProvider.Resolve<ICommonLogsFactory>().GetInstance();
        }

        //取得Event Manager
        if (EventPlatformFactory == null)
        {
            EventPlatformFactory = ContainerProvider.Resolve<IEventPlatformFactory>();
        }

        //註冊主樣板功能項目
        Prism.Ioc.IContainerProvider container = containerProvider;
        // Resolved from the parameter rather than the static ContainerProvider, so it always uses
        // the container Prism passed to this call.
        IRegionManager regionManager = container.Resolve<IRegionManager>();
        // The region name must match RegionName in the MenuContext below, because the menu opens
        // the view through that region.
        regionManager.RegisterViewWithRegion("ContentRegionExerciseStatus", typeof(ExerciseStatusView));

        var menuService = container.Resolve<IMenuManagerFactory>();               //取得MenuManagerService
        var menuManager = menuService.FetchMenuManager(menuService.GetMainMenuName());  //取得MainMenu

        // Replaces the ExerciseStatus slot in the Option group; the menu index and WidgetType come
        // from the same enum value, so they always agree.
        menuManager.UpdateMenuItem(
             MenuGroup.Option
            , (int)MenuGroupItems.ExerciseStatus
            , new MenuContext
            {
                WindowTitle = "ExerciseStatus",
                MenuGroupItemIndex = (int)MenuGroupItems.ExerciseStatus,
                WidgetType = MenuGroupItems.ExerciseStatus,
                Group = MenuGroup.Option,
                RegionName = "ContentRegionExerciseStatus",
                ControlName = "ExerciseStatus",
                Width = 752,
                Height = 400,
                MinWidth = 450,
                MinHeight = 400,
                Left = 0,
                Top = 0,
                RegionType = typeof(ExerciseStatusView)
            });
    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        // 取得屬於Module的HashCode
        m_intHashCode = this.GetHashCode();
    }

    /// <summary>
    /// The legs are filled only when the symbol has a caret after its first character and both refs
    /// are exactly empty strings; null refs or refs that already hold text are left unchanged. For
    /// "TC.FO.ABC.C.100^200", the first part contains ".C.", so _SymbolA becomes "TC.O.ABC.C.100"
    /// and _SymbolB becomes "TC.F.ABC.200". The third dot field of _SymbolA is reused in _SymbolB.
    /// Replace changes every occurrence of the prefix text, not just the leading one.
    /// </summary>
    public static void GetSymbolAB(string _Symbol, ref string _SymbolA, ref string _SymbolB)
    {
        try
        {
            if (_Symbol.IndexOf("^") > 0 && _SymbolA == "" && _SymbolB == "")
            {
                String[] astrSymbol = _Symbol.Split('^');
                if (astrSymbol[0].StartsWith("TC.FO."))
                {
                    //Option
                    if (astrSymbol[0].Contains(".C.") || astrSymbol[0].Contains(".P."))
                    {
                        _SymbolA = astrSymbol[0].Replace("TC.FO", "TC.O");
                        String[] aSymbol = _SymbolA.Split('.');
                        _SymbolB = "TC.F." + aSymbol[2] + "." + astrSymbol[1];
                    }
                    else
                    {
                        _SymbolA = astrSymbol[0].Replace("TC.FO", "TC.F");
                        String[] aSymbol = _SymbolA.Split('.');
                        _SymbolB = "TC.O." + aSymbol[2] + "." + astrSymbol[1];
                    }
                }
                else
                {
                    //Future
                    _SymbolA = astrSymbol[0].Replace("TC.F2", "TC.F").Replace("TC.O2", "TC.O");
                    String[] aSymbol = _SymbolA.Split('.');
                    // Keeps only the first three dot fields of leg A and appends the text after
                    // the caret, so "TC.F2.ABC.X1^Y2" gives "TC.F.ABC.X1" and "TC.F.ABC.Y2".
                    _SymbolB = aSymbol[0] + "." + aSymbol[1] + "." + aSymbol[2] + "." + astrSymbol[1];
                }
            }
        }
        catch (Exception ex)
        {
            WriteLog(string.Format("{0}", ex), true);
        }
    }

    /// <summary>
    /// Text is chosen in this order: a resource keyed by spread type and product ID, then the
    /// explicit _SpreadTypeString, then a resource keyed by spread type alone. With no spread type,
    /// a type of "0" or no text found, leg display names are joined with " &amp; ". Otherwise that
    /// text is prefixed to the leg names. The outputs fall back to the raw symbol when empty.
    /// </summary>
    public static void GetProductAndProductName(string _Symbol, string _SymbolA, string _SymbolB, string _SpreadType, string _SpreadTypeString, ref string _Product, ref string _ProductName)
    {
        try
        {
            String strProduct = "";
            String[] symbolFields = _Symbol.Split('.');
            if (symbolFields.Length >= 3)
            {
                String strProductID = symbolFields[2];
                // The product ID is the third dot field, so "TC.F.ABC.X1" with spread type 5 looks
                // up "TCoreAPI.SpreadType.k5.ABC".
                strProduct = Func.GetResource("TCoreAPI.SpreadType.k" + _SpreadType + "." + strProductID, "").ToString();
            }

            if (!string.IsNullOrEmpty(_SpreadTypeString))
            {
                strProduct = _SpreadTypeString;
            }

            if (strProduct == "")
            {
                strProduct = Func.GetResource("TCoreAPI.SpreadType.k" + _SpreadType, "").ToString();
            }

            if (string.IsNullOrEmpty(_SpreadType) || _SpreadType == "0" || string.IsNullOrEmpty(strProduct))
            {
                if (_Symbol.IndexOf("^") > 0)
                {
                    if (_SymbolA != "" && _SymbolB != "")
                    {
                        String strProduct1 = Util.GetProductShowName(_SymbolA);
                        String strProduct2 = Util.GetProductShowName(_SymbolB);
                        _Product = strProduct1 + " & " + strProduct2;
                        String strSymbol1 = Util.GetSymbolName(_SymbolA);
                        String strSymbol2 = Util.GetSymbolName(_SymbolB);
                        _ProductName = strSymbol1 + " & " + strSymbol2;
                    }
                    else
                    {
                        // _ProductName is left as passed in here; the checks below then copy
                        // _Product into it if it is still empty.
                        _Product = _Symbol;
                    }
                }
                else
                {
                    _Product = Util.GetProductShowName(_Symbol);
                    _ProductName = Util.GetSymbolName(_Symbol);
                }
            }
            else
            {
                _Product = strProduct;
                _ProductName = strProduct;
                String strProduct1 = Util.GetProductShowName(_SymbolA);
                String strProduct2 = Util.GetProductShowName(_SymbolB);
                if (strProduct1 != "" && strProduct2 != "")
                {
                    _Product += " " + strProduct1 + " & " + strProduct2;
                }
                else
                {
                    // When the legs have no display names, the raw legs are used. For
                    // "TC.F.ABC.X1^Y2" the first leg keeps fields from index 3 on ("X1"), the
                    // second leg is kept whole, and _Product becomes the spread text plus " X1 &
                    // Y2".
                    String[] legs = _Symbol.Split('^');
                    if (legs.Length > 1)
                    {
                        strProduct1 = legs[0];
                        String[] firstLegFields = strProduct1.Split('.');
                        if (firstLegFields.Length > 3)
                        {
                            strProduct1 = "";
                            for (int i = 3; i < firstLegFields.Length; i++)
                            {
                                if (strProduct1.Length > 0)
                                    strProduct1 += ".";
                                strProduct1 += firstLegFields[i];
                            }
                        }
                        // A first leg with three or fewer dot fields, or with only empty fields
                        // after the third, falls back to the whole first leg.
                        if (strProduct1 == "")
                            strProduct1 = legs[0];
                        strProduct2 = legs[1];
                        _Product += " " + strProduct1 + " & " + strProduct2;
                    }
                    else
                    {
                        String strProductName = Util.GetProductShowName(_Symbol);
                        if (strProductName != "")
                        {
                            _Product = strProductName;
                        }
                        else
                        {
                            _Product = _Symbol;
                        }
                    }
                }

                // Same leg fallback as for _Product, but built from symbol names instead of
                // product display names.
                String strSymbol1 = Util.GetSymbolName(_SymbolA);
                String strSymbol2 = Util.GetSymbolName(_SymbolB);
                if (strSymbol1 != "" && strSymbol2 != "")
                {
                    _ProductName += " " + strSymbol1 + " & " + strSymbol2;
                }
                else
                {
                    string[] legs = _Symbol.Split('^');
                    if (legs.Length > 1)
                    {
                        strSymbol1 = legs[0];
                        String[] firstLegFields = strSymbol1.Split('.');
                        if (firstLegFields.Length > 3)
                        {
                            strSymbol1 = "";
                            for (int i = 3; i < firstLegFields.Length; i++)
                            {
                                if (strSymbol1.Length > 0)
                                    strSymbol1 += ".";
                                strSymbol1 += firstLegFields[i];
                            }
                        }
                        if (strSymbol1 == "")
                            strSymbol1 = legs[0];
                        strSymbol2 = legs[1];
                        _ProductName += " " + strSymbol1 + " & " + strSymbol2;
                    }
                    else
                    {
                        String strProductName = Util.GetSymbolName(_Symbol);

                        if (strProductName != "")
                        {
                            _ProductName = strProductName;
                        }
                        else
                        {
                            _ProductName = _Symbol;
                        }
                    }
                }
            }

            if (_Product == "")
            {
                _Product = _Symbol;
            }

            if (_ProductName == "")
            {
                _ProductName = _Product;
            }

            // For symbols starting with "TC.S", the product text plus a space is removed from the
            // name so the name does not repeat the product.
            if (_Symbol.StartsWith("TC.S"))
            {
                _ProductName = _ProductName.Replace(_Product + " ", "");
            }
        }
        catch (Exception ex)
        {
            WriteLog(string.Format("{0}", ex), true);
        }
    }

    /// <summary>
    /// 寫Log紀錄
    /// </summary>
    public static void WriteLog(String strMsg,
                                Boolean bIsException = false)
    {
        if (bIsException)
        {
            CommonLogs.Fatal(string.Format("[ExerciseStatusModule][{0}]{1}", m_intHashCode, strMsg));
        }
        else
        {
            CommonLogs.Info(string.Format("[ExerciseStatusModule][{0}]{1}", m_intHashCode, strMsg));
        }
    }
}

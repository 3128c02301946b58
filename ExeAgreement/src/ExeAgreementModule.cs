/*
 * Sets up a Prism module that, when initialized, resolves the order, quote, log and event-platform
 * services into static properties that the whole module shares. It then registers the view with
 * its content region and updates the Option menu entry that opens that view. RegisterTypes stores
 * the instance hash code, which WriteLog puts as a tag on each log line. WriteLog works only after
 * OnInitialized has set CommonLogs. Static helpers check typed text against allowed character sets
 * and map a price to a color code using its reference and limit prices.
 */
using System;
using System.Text.RegularExpressions;

using System.Windows;
using Prism.Modularity;
using Prism.Ioc;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Enum.Menu;
using Puzzle.Predefine.Domains.Menu;

using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Quote;
using ExeAgreement.Views;
using I4Framework;

namespace ExeAgreement
{
    public class ExeAgreementModule : IModule
    {
        /// <summary>
        /// Stays 0 until RegisterTypes runs, so any log line written before then carries the tag
        /// [0].
        /// </summary>
        public static int m_intHashCode = 0;
        public static IContainerProvider ContainerProvider { get; private set; }
        /// <summary>
        /// Read once during static initialization, with "0" returned when the setting is absent.
        /// </summary>
        public static string isDecimal = Func.GetAppGlobalPermanentData("MarginIsInteger", "0");

        public static ICommonLogs CommonLogs { get; private set; }
        public static IOrderService OrderService { get; private set; }
        public static IQuoteService QuoteService { get; private set; }
        public static IEventPlatformFactory EventPlatformFactory { get; private set; }
        public void OnInitialized(IContainerProvider containerProvider)
        {
            // Each service is resolved only while its static is still null, so a repeated
            // OnInitialized call keeps the first instances.
            if (ContainerProvider == null)
            {
                ContainerProvider = containerProvider;
            }

            if (OrderService == null)
            {
                var orderServiceFactory = ContainerProvider.Resolve<IOrderServiceFactory>();

                OrderService = orderServiceFactory.FetchOrderService();
            }

            if (QuoteService == null)
            {
                var quoteServiceFactory = ContainerProvider.Resolve<IQuoteServiceFactory>();

                QuoteService = quoteServiceFactory.FetchQuoteService();
            }

            if (CommonLogs == null)
            {
                var logFactory = ContainerProvider.Resolve<ICommonLogsFactory>();

                CommonLogs = logFactory.GetInstance();
            }

            if (EventPlatformFactory == null)
            {
                EventPlatformFactory = ContainerProvider.Resolve<IEventPlatformFactory>();
            }

            /**
             * Menu
             */
            var containerRegistry = containerProvider.Resolve<IRegionManager>();
            // The region name matches RegionName in the MenuContext below, where RegionType names
            // the same view type.
            containerRegistry.RegisterViewWithRegion("ContentRegionExeAgreement", typeof(ExeAgreementView));

            var menuManagerFactory = containerProvider.Resolve<IMenuManagerFactory>();
            var menu = menuManagerFactory.FetchMenuManager(menuManagerFactory.GetMainMenuName());

            menu.UpdateMenuItem(MenuGroup.Option, (int)MenuGroupItems.ExeAgreementVW, new MenuContext
            {
                WindowTitle = "ExeAgreement",
                MenuGroupItemIndex = 90042,
                WidgetType = MenuGroupItems.ExeAgreementVW,
                Group = MenuGroup.Option,
                RegionName = "ContentRegionExeAgreement",
                ControlName = "ExeAgreement",
                Width = 972,
                Height = 400,
                MinWidth = 450,
                MinHeight = 400,
                Left = 0,
                Top = 0,
                RegionType = typeof(ExeAgreementView)
            });
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            ExeAgreementModule.m_intHashCode = this.GetHashCode();
        }

        /// <summary>
        /// CommonLogs is used without a null check, so calling this before OnInitialized throws.
        /// The flag picks Fatal over Info, giving lines such as "[ExeAgreementModule][12345]msg".
        /// </summary>
        public static void WriteLog(string strMsg, bool bIsException = false)
        {
            if (bIsException)
            {
                CommonLogs.Fatal(string.Format("[ExeAgreementModule][{0}]{1}", m_intHashCode, strMsg));
            }
            else
            {
                CommonLogs.Info(string.Format("[ExeAgreementModule][{0}]{1}", m_intHashCode, strMsg));
            }
        }

        public static bool IsTextAllowed_PosInt(string text)
        {
            // Returns true when no character lies outside 0-9, so "12" passes, "1.5" and "-1"
            // fail, and an empty string passes.
            Regex regex = new Regex("[^0-9]+");
            return !regex.IsMatch(text);
        }

        public static bool IsTextAllowed_PosNum(string text) //只能输入小数
        {
            // Only the character set is checked: "1.5" passes and "-2" fails.
            Regex regex = new Regex("[^0-9.]+");
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Returns 0 for neutral or missing, 1 for above reference, 2 for below, 3 for at or over
        /// the upper limit and 4 for at or under the lower limit. Worked cases with type 1,
        /// reference 100, upper 110 and lower 90: 105 gives 1, 110 gives 3 and 88 gives 4. If upper
        /// is 0, type 0 is forced and 110 gives 1.
        /// </summary>
        public static int getColorType(int type, Int64 value, Int64 reference, Int64 upper, Int64 lower)
        {
            int colorType = 0;
            int t = type;

            if (value == Int64.MinValue)
            {
                return colorType;
            }

            // A limit of 0 or Int64.MinValue counts as absent, and the comparison then falls back
            // to the reference price alone.
            if (upper == 0 || lower == 0 || upper == Int64.MinValue || lower == Int64.MinValue)//如果没有上下限值，则按参考价显示
            {
                t = 0;
            }

            if (t == 0)
            {
                if (value == 0)
                {
                    colorType = 0;
                }
                else if (value == reference)
                {
                    colorType = 0;
                }
                else if (value > reference)//价格在参考价上方
                {
                    colorType = 1;
                }
                else if (value < reference)//价格在参考价下方
                {
                    colorType = 2;
                }
            }
            else if (t == 1)
            {
                if (value == 0)
                {
                    colorType = 0;
                }
                else if (value == reference)
                {
                    colorType = 0;
                }
                else if (value >= upper)  //涨停
                {
                    colorType = 3;
                }
                else if (value <= lower) //跌停
                {
                    colorType = 4;
                }
                else if (value > reference) //价格在参考价上方
                {
                    colorType = 1;
                }
                else if (value < reference)//价格在参考价下方
                {
                    colorType = 2;
                }
            }
            else if (t == 2)
            {
                colorType = 0;
            }
            else
            {
                colorType = 0;
            }

            return colorType;
        }
    }
}

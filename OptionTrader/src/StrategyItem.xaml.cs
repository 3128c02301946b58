/*
 * Turns a clicked strategy tile into a set of order legs and shows which tile is selected. Each
 * tile gets its strategy code from its Tag when it first loads, picks a button style and a themed
 * image, and listens for broadcast messages that move the selection border and the highlight
 * border between tiles. A click broadcasts the new selection and notifies the parent container. It
 * then calls the static SetStrategy, which builds legs from the shared strike list and option
 * tables in Common and sends them on as a list of OrderData for the strategy panel to receive.
 */
namespace OptionTrader
{
    using CommonControl;
    using I4Framework;
    using System;
    using System.Collections.Generic;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using TCoreAPI;

    public partial class StrategyItem : UserControl
    {
        /// <summary>
        /// Containing panel; its Tag is sent with "OptionTrader_SelectScenarioContainer" when this
        /// tile becomes selected, and a null parent or a null parent Tag just skips that notice.
        /// </summary>
        public StrategyItemContainer parent;
        /// <summary>
        /// Strategy code taken from Tag on first load; while it is still empty, clicks do nothing.
        /// </summary>
        private string type = "";
        /// <summary>
        /// Tooltip shell whose content is strategyToolTip; the constructor strips its background,
        /// border and shadow so only that content shows.
        /// </summary>
        public ToolTip toolTip = new ToolTip();
        public StrategyItemToolTip strategyToolTip = new StrategyItemToolTip();
        /// <summary>
        /// Loaded can fire again when the control is re-added to the visual tree, so this flag
        /// keeps the style and image setup to a single run.
        /// </summary>
        private bool isFirstLoaded = true;

        /// <summary>
        /// Wires events and message groups before any Tag is read, because the strategy code and
        /// image are only set up later in StrategyItem_Loaded.
        /// </summary>
        public StrategyItem()
        {
            this.InitializeComponent();
            base.Loaded += new RoutedEventHandler(this.StrategyItem_Loaded);
            base.MouseMove += new MouseEventHandler(this.ScenarioItem_MouseMove);
            base.MouseLeave += new MouseEventHandler(this.ScenarioItem_MouseLeave);
            this.btn.PreviewMouseDown += new MouseButtonEventHandler(this.btn_PreviewMouseDown);
            // Subscribes this instance to the four message groups that OnFrameworkMessageEx
            // handles; other groups never reach it.
            Func.RegisterMessage(this, "OptionTrader_DisableSelectScenario");
            Func.RegisterMessage(this, "OptionTrader_SelectScenario");
            Func.RegisterMessage(this, "OptionTrader_ShowHighlight");
            Func.RegisterMessage(this, "OptionTrader_HideHighlight");
            // Places the tooltip to the right of the tile itself rather than at the mouse
            // position.
            this.toolTip.Placement = PlacementMode.Right;
            this.toolTip.PlacementTarget = this;
            this.toolTip.Content = this.strategyToolTip;
            this.toolTip.Background = Brushes.Transparent;
            this.toolTip.BorderThickness = new Thickness(0.0);
            // A zero initial delay shows the tooltip as soon as the pointer enters the tile.
            ToolTipService.SetInitialShowDelay(this, 0);
            ToolTipService.SetHasDropShadow(this.toolTip, false);
            base.ToolTip = this.toolTip;
        }
        /// <summary>
        /// Uses PreviewMouseDown, so selection and leg building start on the press, before any
        /// click handling on the button. The steps are: clear the other tiles' borders, reset HV,
        /// record the selection, show this border, tell the container, then build the legs.
        /// </summary>
        private void btn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Tag was never set or Loaded has not run yet, so there is no code to act on.
                if (this.type != "")
                {
                    // Broadcasts the clear-selection message before this tile sets its own border
                    // visible, so the border shown at the end belongs to the tile just pressed.
                    Func.SendMessage(this, Define.MessageType.Normal, this.type, "OptionTrader_DisableSelectScenario");
                    // Sends a null payload; only the group name carries meaning here.
                    Func.SendMessage(this, Define.MessageType.Normal, null, "OptionTrader_ChangeDefaultHV");
                    // The value is set to 1 just before it is checked, so the selection block
                    // below always runs.
                    Common.scenarioType = 1;
                    if (Common.scenarioType == 1)
                    {
                        // The selection is kept in two static places, Common and StrategyOrder,
                        // and both must match this tile's code.
                        Common.scenarioSelect = this.type;
                        StrategyOrder.scenarioSelect = Common.scenarioSelect;
                        this.border.Visibility = Visibility.Visible;
                        if ((this.parent != null) && (this.parent.Tag != null))
                        {
                            Func.SendMessage(this, Define.MessageType.Normal, this.parent.Tag.ToString(), "OptionTrader_SelectScenarioContainer");
                        }
                    }
                    // A price of -1 tells SetStrategy to use the default strikes in Common
                    // (price_H, price_L, price_S) and not a clicked strike.
                    SetStrategy(this.type, -1);
                }
            }
            catch (Exception exception)
            {
                // Any failure is only logged; no legs are sent and the border state may be left
                // part-way changed.
                Func.SystemLogger(Define.LogStatus.ERR, null, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }
        private void ScenarioItem_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void ScenarioItem_MouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Runs its setup once. It stores the Tag as the strategy code, chooses one of two button
        /// styles, then loads the tile image from the theme folder and falls back to the default
        /// folder.
        /// </summary>
        private void StrategyItem_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!this.isFirstLoaded)
                {
                    return;
                }
                this.isFirstLoaded = false;
                if (base.Tag != null)
                {
                    // The Tag text becomes the code passed to SetStrategy and also names the image
                    // file, e.g. Tag "7" loads "Strategy7.png".
                    this.type = base.Tag.ToString();
                  
                    Style style;
                    // When the app-wide "Strategys" property contains "2:101", every tile uses the
                    // second style with a 15-point font; otherwise it uses the first style and
                    // keeps the template's font size.
                    if (Func.GetAppCommonProperty("Strategys", "").ToString().Contains("2:101"))
                    {
                        style = Func.GetResource("ScenarioStyle2", null) as Style;
                        btn.FontSize = 15;
                    }
                    else
                    {
                        style = Func.GetResource("ScenarioStyle1", null) as Style;
                    }
                    this.btn.Style = style;
                    
                    // The template must be applied before FindName can find "NormalImage" inside
                    // it; without this call the lookup can return null and no image is set.
                    this.btn.ApplyTemplate();
                    Image img = btn.Template.FindName("NormalImage", btn) as Image;
                    // Templates without an element named "NormalImage" simply keep their own
                    // image.
                    if (img != null)
                    {
                        // Any theme name other than "Dark" uses the default image folder directly.
                        if (Common.strAppExtendedResources != "Dark")
                        {
                            // The base path is expected to end with a separator, since "Images/"
                            // is appended with none added.
                            string path = Prop.AppDictionariesAPath + "Images/Strategy" + type + ".png";
                            if (File.Exists(path))
                            {
                                // If this loader returns null, a second loader is tried later
                                // instead of giving up.
                                BitmapImage imageFromFile = Func.GetImageFromFile(this, path, ImageFormat.Png, true);
                                if (imageFromFile != null)
                                {
                                    img.Source = imageFromFile;
                                }
                                else
                                {
                                    // Retries with Common's loader at ContextIdle priority, after
                                    // pending layout and input work; the lambda captures img and
                                    // path, and failures there are logged, not thrown.
                                    base.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                                    {
                                        try
                                        {
                                            img.Source = Common.GetImageFromFile(path, ImageFormat.Png);
                                        }
                                        catch (Exception exception)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERR, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                                        }
                                    }));
                                }
                            }
                            else
                            {
                                // A missing file leaves the template's own image and only writes a
                                // warning.
                                Func.SystemLogger(Define.LogStatus.WARN, this, new string[] { "image file not found!! " + path });
                            }
                        }
                        else
                        {
                            // Drops the last character of the base path and appends the theme
                            // name. For example a base "R/DictA/" gives "R/DictA" + "Dark" +
                            // "/Images/Strategy3.png" = "R/DictADark/Images/Strategy3.png".
                            string filePath = Prop.AppDictionariesAPath.Substring(0, Prop.AppDictionariesAPath.Length - 1) + Common.strAppExtendedResources +
                                              "/Images/Strategy" + type + ".png";
                            if (File.Exists(filePath))
                            {
                                BitmapImage imageFromFile = Func.GetImageFromFile(this, filePath, ImageFormat.Png, true);
                                if (imageFromFile != null)
                                {
                                    img.Source = imageFromFile;
                                }
                                else
                                {
                                    base.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                                    {
                                        try
                                        {
                                            img.Source = Common.GetImageFromFile(filePath, ImageFormat.Png);
                                        }
                                        catch (Exception exception)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERR, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                                        }
                                    }));
                                }
                            }
                            else
                            {
                                Func.SystemLogger(Define.LogStatus.WARN, this, new string[] { "image file not found!! " + filePath });
                                // The themed image is missing, so it tries the same file in the
                                // default folder, the path the non-dark branch uses.
                                filePath = Prop.AppDictionariesAPath + "Images/Strategy" + type + ".png";
                                if (File.Exists(filePath))
                                {
                                    BitmapImage imageFromFile = Func.GetImageFromFile(this, filePath, ImageFormat.Png, true);
                                    if (imageFromFile != null)
                                    {
                                        img.Source = imageFromFile;
                                    }
                                    else
                                    {
                                        base.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                                        {
                                            try
                                            {
                                                img.Source = Common.GetImageFromFile(filePath, ImageFormat.Png);
                                            }
                                            catch (Exception exception)
                                            {
                                                Func.SystemLogger(Define.LogStatus.ERR, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                                            }
                                        }));
                                    }
                                }
                                else
                                {
                                    Func.SystemLogger(Define.LogStatus.WARN, this, new string[] { "image file not found!! " + filePath });
                                }
                            }
                        }
                    }                   
                }
            }
            catch (Exception exception)
            {
                // Logs without a sender, unlike the image-loading errors above, which pass this.
                Func.SystemLogger(Define.LogStatus.ERR, null, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Handles the four groups registered in the constructor. Border shows the selection and
        /// border2 shows the highlight. A null MsgData or Tag in the compared cases throws, and the
        /// exception is caught and logged.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // The group name, not MsgData, picks the action; any group other than the four is
                // ignored.
                string str = Group.ToString();
                if (str == "OptionTrader_DisableSelectScenario")
                {
                    // Every tile hides its selection border. The clicking tile sends this first
                    // and then shows its own border.
                    this.border.Visibility = Visibility.Hidden;
                }
                else if (str == "OptionTrader_SelectScenario")
                {
                    // Only the tile whose Tag text equals the sent code shows its border, so
                    // selection can be driven by message without a click. Unlike a click, it does
                    // not build any legs.
                    if (MsgData.ToString() == base.Tag.ToString())
                    {
                        this.border.Visibility = Visibility.Visible;
                        if ((this.parent != null) && (this.parent.Tag != null))
                        {
                            Func.SendMessage(this, Define.MessageType.Normal, this.parent.Tag.ToString(), "OptionTrader_SelectScenarioContainer");
                        }
                    }
                }
                else if (str == "OptionTrader_ShowHighlight")
                {
                    // The highlight is shown by code match, but the hide below clears it on every
                    // tile at once.
                    if (MsgData.ToString() == base.Tag.ToString())
                    {
                        this.border2.Visibility = Visibility.Visible;
                    }
                }
                else if (str == "OptionTrader_HideHighlight")
                {
                    this.border2.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(Define.LogStatus.ERR, null, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
            }
        }

        /// <summary>
        /// Builds a list of leg strings, "side,kind,value", with side b or s. Kind c or p means a
        /// call or put and value is the strike; kind u means the underlying and value is a share
        /// count. Each leg is then turned into an OrderData using Common's option tables, and the
        /// list is sent as "OptionTrader_AddStrategy". A negative _price selects Common's default
        /// strikes; otherwise the given strike anchors the legs. Codes 101 and above ignore _price
        /// and place legs around the at-the-money strike instead.
        /// </summary>
        public static void SetStrategy(string type, decimal _price = -1M)
        {
            try
            {
                // Logs the code at WARN level on every call, not only on failure.
                Func.SystemLogger(Define.LogStatus.WARN, null, new string[] { " SetStrategy type=" + type });

                // These two adjacent strikes are used by the two-strike codes (6 to 11) when a
                // price is given. deep_out is always the lower-indexed strike and deep_in the
                // higher.
                decimal price_deep_in = 0;
                decimal price_deep_out = 0;
                int atm_price_close_index = 0;

                // With the default -1 the price is not in the list, so index is -1.
                int index = Common.list_price.IndexOf(_price);
                // Example with list_price [100,105,110]: _price 105 gives index 1, so in=105 and
                // out=100. _price 100 gives index 0, so in=105 and out=100. With index -1 the
                // second branch sets in=list_price[0] and out=-1, values the negative-price
                // branches never use.
                if (index - 1 >= 0)
                {
                    price_deep_in = _price;
                    price_deep_out = Common.list_price[index - 1];
                }
                else if (index + 1 <= Common.list_price.Count - 1)
                {
                    price_deep_in = Common.list_price[index + 1];
                    price_deep_out = _price;
                }

                // Every strike offset for the codes 101 and above counts from this index. If the
                // ATM close price is not in the list, no legs are built and nothing is sent.
                atm_price_close_index = Common.list_price.IndexOf(Common.atm_price_close);
                if (atm_price_close_index < 0) //找不到ATM序列,結束執行
                    return;

                // Each entry is one leg; an entry whose strike is not found in the call or put
                // table is dropped when orders are built.
                List<string> strategyList = new List<string>();
                // An unknown code adds no legs, so nothing is sent.
                switch (type)
                {
                    case "1": //1買CALL
                        // Cases 1 to 4 give one leg, using price_H for calls and price_L for puts
                        // unless a strike was given.
                        if (_price < 0)
                            strategyList.Add("b,c," + Common.price_H.ToString());
                        else
                            strategyList.Add("b,c," + _price.ToString());
                        break;

                    case "2": //2買PUT
                        if (_price < 0)
                            strategyList.Add("b,p," + Common.price_L.ToString());
                        else
                            strategyList.Add("b,p," + _price.ToString());
                        break;

                    case "3": //3賣CALL
                        if (_price < 0)
                            strategyList.Add("s,c," + Common.price_H.ToString());
                        else
                            strategyList.Add("s,c," + _price.ToString());
                        break;

                    case "4": //4賣PUT
                        if (_price < 0)
                            strategyList.Add("s,p," + Common.price_L.ToString());
                        else
                            strategyList.Add("s,p," + _price.ToString());
                        break;

                    // Both legs share one strike, price_S by default or the given price, as case
                    // 12 does with both sold.
                    case "5": //5買跨式
                        if (_price < 0)
                        {
                            strategyList.Add("b,c," + Common.price_S.ToString());
                            strategyList.Add("b,p," + Common.price_S.ToString());
                        }
                        else
                        {
                            strategyList.Add("b,c," + _price.ToString());
                            strategyList.Add("b,p," + _price.ToString());
                        }
                        break;
                    // Both legs are sold; the call takes the higher-indexed strike of the adjacent
                    // pair and the put the lower.
                    case "6": //6賣勒式
                        if (_price < 0)
                        {
                            strategyList.Add("s,c," + Common.price_H.ToString());
                            strategyList.Add("s,p," + Common.price_L.ToString());
                        }
                        else
                        {
                            strategyList.Add("s,c," + price_deep_in.ToString());
                            strategyList.Add("s,p," + price_deep_out.ToString());
                        }
                        break;

                    // Buys the lower strike call and sells the higher; with a price, the pair
                    // comes from the adjacent strikes found above.
                    case "7": //7多頭式
                        if (_price < 0)
                        {
                            strategyList.Add("b,c," + Common.price_L.ToString());
                            strategyList.Add("s,c," + Common.price_H.ToString());
                        }
                        else
                        {
                            strategyList.Add("b,c," + price_deep_out.ToString());
                            strategyList.Add("s,c," + price_deep_in.ToString());
                        }
                        break;

                    case "8": //8空頭式
                        if (_price < 0)
                        {
                            strategyList.Add("s,p," + Common.price_L.ToString());
                            strategyList.Add("b,p," + Common.price_H.ToString());
                        }
                        else
                        {
                            strategyList.Add("s,p," + price_deep_out.ToString());
                            strategyList.Add("b,p," + price_deep_in.ToString());
                        }
                        break;

                    // Same strike layout as case 7 but with puts: buy the lower, sell the higher.
                    case "9": //9多頭式
                        if (_price < 0)
                        {
                            strategyList.Add("b,p," + Common.price_L.ToString());
                            strategyList.Add("s,p," + Common.price_H.ToString());
                        }
                        else
                        {
                            strategyList.Add("b,p," + price_deep_out.ToString());
                            strategyList.Add("s,p," + price_deep_in.ToString());
                        }
                        break;

                    // Mirror of case 7: sells the lower call and buys the higher.
                    case "10": //10空頭式
                        if (_price < 0)
                        {
                            strategyList.Add("s,c," + Common.price_L.ToString());
                            strategyList.Add("b,c," + Common.price_H.ToString());
                        }
                        else
                        {
                            strategyList.Add("s,c," + price_deep_out.ToString());
                            strategyList.Add("b,c," + price_deep_in.ToString());
                        }
                        break;

                    // Buys a call at the higher strike and a put at the lower, the reverse side of
                    // case 6.
                    case "11": //11買勒式
                        if (_price < 0)
                        {
                            strategyList.Add("b,c," + Common.price_H.ToString());
                            strategyList.Add("b,p," + Common.price_L.ToString());
                        }
                        else
                        {
                            strategyList.Add("b,c," + price_deep_in.ToString());
                            strategyList.Add("b,p," + price_deep_out.ToString());
                        }
                        break;
                    case "12":
                        if (_price < 0)
                        {
                            strategyList.Add("s,c," + Common.price_S.ToString());
                            strategyList.Add("s,p," + Common.price_S.ToString());
                        }
                        else
                        {
                            strategyList.Add("s,c," + _price.ToString());
                            strategyList.Add("s,p," + _price.ToString());
                        }
                        break;
                    // Buys one call 3 strikes above ATM when left_day_option is at least 20,
                    // otherwise 2 above.
                    case "101":
                        if (Common.left_day_option >= 20)
                        {
                            // The offset is capped at the last strike. Example with 10 strikes and
                            // ATM index 5: 8 < 9 gives list_price[8]; ATM index 6 gives 9 < 9
                            // false, so list_price[9].
                            if (atm_price_close_index + 3 < Common.list_price.Count() - 1)
                                strategyList.Add("b,c," + Common.list_price[atm_price_close_index + 3].ToString());
                            else
                                strategyList.Add("b,c," + Common.list_price[Common.list_price.Count() - 1].ToString());
                        }
                        else
                        {
                            if (atm_price_close_index + 2 < Common.list_price.Count() - 1)
                                strategyList.Add("b,c," + Common.list_price[atm_price_close_index + 2].ToString());
                            else
                                strategyList.Add("b,c," + Common.list_price[Common.list_price.Count() - 1].ToString());
                        }
                        break;

                    // Buys a call 1 strike above ATM at 20 or more days, otherwise at ATM. Unlike
                    // 101 its cap falls back to ATM, not to the last strike.
                    case "102":
                        if (Common.left_day_option >= 20)
                        {
                            if (atm_price_close_index + 1 < Common.list_price.Count() - 1)
                                strategyList.Add("b,c," + Common.list_price[atm_price_close_index + 1].ToString());
                            else
                                strategyList.Add("b,c," + Common.list_price[atm_price_close_index].ToString());
                        }
                        else
                        {
                            strategyList.Add("b,c," + Common.list_price[atm_price_close_index].ToString());
                        }
                        break;

                    // Sells one put 3 strikes below ATM at 20 or more days, otherwise 1 below. It
                    // is clamped to the first strike.
                    case "103":
                        if (Common.left_day_option >= 20)
                        {
                            if (atm_price_close_index - 3 >= 0)
                                strategyList.Add("s,p," + Common.list_price[atm_price_close_index - 3].ToString());
                            else
                                strategyList.Add("s,p," + Common.list_price[0].ToString());
                        }
                        else
                        {
                            if (atm_price_close_index - 1 >= 0)
                                strategyList.Add("s,p," + Common.list_price[atm_price_close_index - 1].ToString());
                            else
                                strategyList.Add("s,p," + Common.list_price[0].ToString());
                        }
                        break;

                    // Both legs sit exactly at the ATM index and need no bounds check.
                    case "104": //104 買跨式
                        strategyList.Add("b,c," + Common.list_price[atm_price_close_index].ToString());
                        strategyList.Add("b,p," + Common.list_price[atm_price_close_index].ToString());
                        break;
                    // Sells a call and a put at symmetric offsets, 4 strikes either side at 20 or
                    // more days, otherwise 3. Each side is clamped separately to the last or first
                    // strike.
                    case "105":
                        if (Common.left_day_option >= 20)
                        {
                            if (atm_price_close_index + 4 < Common.list_price.Count() - 1)
                                strategyList.Add("s,c," + Common.list_price[atm_price_close_index + 4].ToString());
                            else
                                strategyList.Add("s,c," + Common.list_price[Common.list_price.Count() - 1].ToString());
                            if (atm_price_close_index - 4 >= 0)
                                strategyList.Add("s,p," + Common.list_price[atm_price_close_index - 4].ToString());
                            else
                                strategyList.Add("s,p," + Common.list_price[0].ToString());
                        }
                        else
                        {
                            if (atm_price_close_index + 3 < Common.list_price.Count() - 1)
                                strategyList.Add("s,c," + Common.list_price[atm_price_close_index + 3].ToString());
                            else
                                strategyList.Add("s,c," + Common.list_price[Common.list_price.Count() - 1].ToString());
                            if (atm_price_close_index - 3 >= 0)
                                strategyList.Add("s,p," + Common.list_price[atm_price_close_index - 3].ToString());
                            else
                                strategyList.Add("s,p," + Common.list_price[0].ToString());
                        }
                        break;

                    // Same shape as 105 with offsets of 2, otherwise 1.
                    case "106":
                        if (Common.left_day_option >= 20)
                        {
                            if (atm_price_close_index + 2 < Common.list_price.Count() - 1)
                                strategyList.Add("s,c," + Common.list_price[atm_price_close_index + 2].ToString());
                            else
                                strategyList.Add("s,c," + Common.list_price[Common.list_price.Count() - 1].ToString());
                            if (atm_price_close_index - 2 >= 0)
                                strategyList.Add("s,p," + Common.list_price[atm_price_close_index - 2].ToString());
                            else
                                strategyList.Add("s,p," + Common.list_price[0].ToString());
                        }
                        else
                        {
                            if (atm_price_close_index + 1 < Common.list_price.Count() - 1)
                                strategyList.Add("s,c," + Common.list_price[atm_price_close_index + 1].ToString());
                            else
                                strategyList.Add("s,c," + Common.list_price[Common.list_price.Count() - 1].ToString());
                            if (atm_price_close_index - 1 >= 0)
                                strategyList.Add("s,p," + Common.list_price[atm_price_close_index - 1].ToString());
                            else
                                strategyList.Add("s,p," + Common.list_price[0].ToString());
                        }
                        break;

                    // Buys one put 3 strikes below ATM at 20 or more days, otherwise 2, clamped to
                    // the first strike.
                    case "107":
                        if (Common.left_day_option >= 20)
                        {
                            if (atm_price_close_index - 3 >= 0)
                                strategyList.Add("b,p," + Common.list_price[atm_price_close_index - 3].ToString());
                            else
                                strategyList.Add("b,p," + Common.list_price[0].ToString());
                        }
                        else
                        {
                            if (atm_price_close_index - 2 >= 0)
                                strategyList.Add("b,p," + Common.list_price[atm_price_close_index - 2].ToString());
                            else
                                strategyList.Add("b,p," + Common.list_price[0].ToString());
                        }
                        break;

                    // Buys one put 1 strike below ATM at 20 or more days, otherwise at ATM.
                    case "108":
                        if (Common.left_day_option >= 20)
                        {
                            if (atm_price_close_index - 1 >= 0)
                                strategyList.Add("b,p," + Common.list_price[atm_price_close_index - 1].ToString());
                            else
                                strategyList.Add("b,p," + Common.list_price[0].ToString());
                        }
                        else
                        {
                            strategyList.Add("b,p," + Common.list_price[atm_price_close_index].ToString());
                        }
                        break;

                    // Sells one call 3 strikes above ATM at 20 or more days, otherwise 1, capped
                    // at the last strike.
                    case "109":
                        if (Common.left_day_option >= 20)
                        {
                            if (atm_price_close_index + 3 < Common.list_price.Count() - 1)
                                strategyList.Add("s,c," + Common.list_price[atm_price_close_index + 3].ToString());
                            else
                                strategyList.Add("s,c," + Common.list_price[Common.list_price.Count() - 1].ToString());
                        }
                        else
                        {
                            if (atm_price_close_index + 1 < Common.list_price.Count() - 1)
                                strategyList.Add("s,c," + Common.list_price[atm_price_close_index + 1].ToString());
                            else
                                strategyList.Add("s,c," + Common.list_price[Common.list_price.Count() - 1].ToString());
                        }
                        break;

                    // A fixed 10000 shares of the underlying and no option leg.
                    case "201": //201 買股票
                        strategyList.Add("b,u,10000");
                        break;

                    case "202": //202 賣股票
                        strategyList.Add("s,u,10000");
                        break;
                    // Buys underlying shares and a put one strike below ATM, clamped to the first
                    // strike. The share count comes from the point value of that put's instrument.
                    case "203":
                        {
                            // The same clamped index is used again for the put leg below, so the
                            // share count and the put refer to one strike.
                            decimal atm_price  = Common.list_price[(atm_price_close_index - 1) >= 0 ? (atm_price_close_index - 1)  : 0];
                            OptionData od = null;
                            // Only the put table is searched; if the strike is missing, od stays
                            // null and the Symbol access below throws. The catch then logs and
                            // sends DeleteAllStrategy.
                            if (Common.dict_optionDatas_put.ContainsKey(atm_price))
                            {
                                od = Common.dict_optionDatas_put[atm_price];
                            }

                            string sPointValue = TCoreAPI.Util.GetInstrumentInfo(od.Symbol).PointValue;
                            Func.SystemLogger(Define.LogStatus.WARN, null, new string[] { " 203 Symbol=" + od.Symbol + " PointValue=" + sPointValue });
                            decimal pointValue = 0;
                            // A failed parse leaves pointValue at 0.
                            decimal.TryParse(sPointValue, out pointValue);
                            if (pointValue % 100 != 0)
                            {
                                // Rounds up to the next multiple of 100. For example 150 gives
                                // (1+1)*100 = 200, and 99.5 truncates to 99, giving (0+1)*100 =
                                // 100. Exact multiples and a zero from a failed parse stay
                                // unchanged; a zero later becomes 1 share in the order loop.
                                pointValue = (((long)pointValue / 100) + 1) * 100;
                            }
                            int show_shares = (int)pointValue;
                            strategyList.Add("b,u," + show_shares.ToString());
                            strategyList.Add("b,p," + Common.list_price[(atm_price_close_index - 1) >= 0 ? (atm_price_close_index - 1) : 0].ToString());
                        }
                        break;

                    // Indexes ATM+1 with no bounds check. If ATM is the last strike, the exception
                    // reaches the catch, which logs and sends DeleteAllStrategy. Cases 205, 208
                    // and 209 behave the same.
                    case "204": //204 買CALL
                        strategyList.Add("b,c," + Common.list_price[atm_price_close_index + 1].ToString());
                        break;

                    // Buys shares sized from the put at ATM+1 and sells the call at that same
                    // strike.
                    case "205":
                        {
                            decimal atm_price = Common.list_price[atm_price_close_index + 1];
                            OptionData od = null;
                            if (Common.dict_optionDatas_put.ContainsKey(atm_price))
                            {
                                od = Common.dict_optionDatas_put[atm_price];
                            }

                            string sPointValue = TCoreAPI.Util.GetInstrumentInfo(od.Symbol).PointValue;
                            Func.SystemLogger(Define.LogStatus.WARN, null, new string[] { " 205 Symbol=" + od.Symbol + " PointValue=" + sPointValue });
                            decimal pointValue = 0;
                            decimal.TryParse(sPointValue, out pointValue);
                            if (pointValue % 100 != 0)
                            {
                                pointValue = (((long)pointValue / 100) + 1) * 100;
                            }
                            int show_shares = (int)pointValue;
                            strategyList.Add("b,u," + show_shares.ToString());
                            strategyList.Add("s,c," + Common.list_price[atm_price_close_index + 1].ToString());
                        }
                        break;

                    // Both 206 and 207 use the strike one below ATM, clamped to index 0.
                    case "206": //206 賣PUT
                        strategyList.Add("s,p," + Common.list_price[(atm_price_close_index - 1) >= 0 ? (atm_price_close_index - 1): 0].ToString());
                        break;

                    case "207": //207 買PUT
                        strategyList.Add("b,p," + Common.list_price[(atm_price_close_index - 1) >= 0 ? (atm_price_close_index - 1) : 0].ToString());
                        break;
                    // Sells shares sized from the put at ATM+1 and buys the call at that strike.
                    case "208": //208 保護性CALL
                        {
                            decimal atm_price = Common.list_price[atm_price_close_index + 1];
                            OptionData od = null;
                            if (Common.dict_optionDatas_put.ContainsKey(atm_price))
                            {
                                od = Common.dict_optionDatas_put[atm_price];
                            }

                            string sPointValue = TCoreAPI.Util.GetInstrumentInfo(od.Symbol).PointValue;
                            Func.SystemLogger(Define.LogStatus.WARN, null, new string[] { " 208 Symbol=" + od.Symbol + " PointValue=" + sPointValue });
                            decimal pointValue = 0;
                            decimal.TryParse(sPointValue, out pointValue);
                            if (pointValue % 100 != 0)
                            {
                                pointValue = (((long)pointValue / 100) + 1) * 100;
                            }
                            int show_shares = (int)pointValue;
                            strategyList.Add("s,u," + show_shares.ToString());
                            strategyList.Add("b,c," + Common.list_price[atm_price_close_index + 1].ToString());
                        }
                        break;

                    case "209": //209 賣CALL
                        strategyList.Add("s,c," + Common.list_price[atm_price_close_index + 1].ToString());
                        break;

                    // Sells shares sized from the put one strike below ATM, clamped to index 0,
                    // and sells that same put.
                    case "210":
                        {
                            decimal atm_price = Common.list_price[(atm_price_close_index - 1) >= 0 ? (atm_price_close_index - 1) : 0];
                            OptionData od = null;
                            if (Common.dict_optionDatas_put.ContainsKey(atm_price))
                            {
                                od = Common.dict_optionDatas_put[atm_price];
                            }

                            string sPointValue = TCoreAPI.Util.GetInstrumentInfo(od.Symbol).PointValue;
                            Func.SystemLogger(Define.LogStatus.WARN, null, new string[] { " 210 Symbol=" + od.Symbol + " PointValue=" + sPointValue });
                            decimal pointValue = 0;
                            decimal.TryParse(sPointValue, out pointValue);
                            if (pointValue % 100 != 0)
                            {
                                pointValue = (((long)pointValue / 100) + 1) * 100;
                            }
                            int show_shares = (int)pointValue;
                            strategyList.Add("s,u," + show_shares.ToString());
                            strategyList.Add("s,p," + Common.list_price[(atm_price_close_index - 1) >= 0 ? (atm_price_close_index - 1) : 0].ToString());
                        }
                        break;
                }

                // Legs become orders in list order; the pairing step below relies on positions 0
                // and 1.
                List<OrderData> od_tmp_list = new List<OrderData>();
                // Codes that turn on spread ordering when one of their legs is a CZCE option.
                string[] strategyArray = new string[] { "5", "11", "12", "6", "104", "105", "106" };
                // Reset on every call, so a flag set by an earlier strategy does not carry over.
                Common.enable_spread_order = false;
                foreach (string str_od in strategyList)
                {
                    // Every built leg has three fields, so indexes 0 to 2 are always present.
                    string[] od_array = str_od.Split(',');
                    string str_bs = od_array[0];
                    string str_type = od_array[1];
                    // An underlying leg is built from Common's target fields, not from the option
                    // tables, and is never dropped.
                    if (str_type == "u")
                    {
                        // Defaults to 1 and stays at least 1, so a 0 from a failed point-value
                        // parse becomes a 1-share order.
                        int shares = 1;
                        if (od_array.Length > 2)
                            int.TryParse(od_array[2], out shares);
                        if (shares <= 0)
                            shares = 1;
                       
                        // Only "b" maps to 1; every other side value maps to 2.
                        int buysell = (str_bs.ToLower() == "b") ? 1 : 2;
                        // Greeks are shown as dashes for the underlying, and strike, call/put and
                        // end date are left empty because they do not apply.
                        OrderData od = new OrderData(
                                    /*string symbol */Common.target_symbol_underlying, /*string showname */TCoreAPI.Util.GetProductShowName(Common.target_symbol_underlying), /*string name */Common.target.SecurityName_Underlying, /*string buysell */ buysell
                                   , /*string showPrice =></order price>*/ Common.target_price_underlying.ToString(), /*string tradingday */"",/*decimal strikeprice */ 0M, /*string cp */"", /*string enddate */"", /*string contractsize */""
                                   , /*string IV */Common.target.IV_Underlying, /*string BIV */Common.target.BIV_Underlying, /*string SIV */Common.target.SIV_Underlying, /*string Delta */"－", /*string Gamma */"－", /*string Theta*/"－"
                            /*string Vega */, "－", /*string Bid */Common.target.BestBuyPrice_Underlying, /*string Ask */Common.target.BestSellPrice_Underlying/*string TradePrice*/, Common.target_price_underlying.ToString()
                            /*string BidVol */, Common.target.BuyVolume_Underlying,  /*string AskVol*/ Common.target.SellVolume_Underlying, /*TotalVolume */ 0
                            /*string ReferPrice */, Common.target.ReferencePrice_Underlying, /*bool FixWidthWhenZero */ true, /*string stratagy=>str_strategy Arbitrage */ type
                            /*string HV */, Common.target.HV20_Underlying, /*string PreIV */Common.target.PIV_Underlying, /*decimal rho */0);
                        // The order refers to itself through dataobj.
                        od.dataobj = od;
                        od.Qty = shares;
                        // The increment equals the starting quantity, e.g. 200 shares steps by
                        // 200.
                        od.QtyIncrement = shares;
                        od.ChangeOrderTypeByOrderType2();
                        // Every order built here, stock or option, is set to immediate-or-cancel.
                        od.TimeInForce = (int)Define.ORDTYPE.IOC;
                        // The per-symbol price preference sets OrderType2 last, after
                        // ChangeOrderTypeByOrderType2 has run.
                        string ss = Util.GetTradePreferenceSetting(od.Symbol).PRICE;///TPrice
                        // A preference value other than "0" to "3" leaves OrderType2 as the
                        // constructor and the earlier call set it.
                        switch (ss)
                        {
                            case "1":
                                od.OrderType2 = (int)Define.PRC.P_CLOSE;
                                break;
                            case "2":
                                od.OrderType2 = (int)Define.PRC.LIMIT;
                                break;
                            case "3":
                                od.OrderType2 = (int)Define.PRC.P_LIMIT;
                                break;
                            case "0":
                                od.OrderType2 = (int)Define.PRC.MARKET;
                                break;
                        }
                        od_tmp_list.Add(od);
                    }
                    else//選擇權
                    {
                        // decimal.Parse throws on a malformed strike; the catch then logs and
                        // sends DeleteAllStrategy, and no partial list is sent.
                        decimal price = decimal.Parse(od_array[2]);
                        OptionData od_temp = null;
                        // Strikes are looked up by exact decimal key; a strike missing from the
                        // table yields null.
                        if (str_type.ToLower() == "c")
                        {
                            if (Common.dict_optionDatas_call.ContainsKey(price))
                                od_temp = Common.dict_optionDatas_call[price];
                        }
                        else if (str_type.ToLower() == "p")
                        {
                            if (Common.dict_optionDatas_put.ContainsKey(price))
                                od_temp = Common.dict_optionDatas_put[price];
                        }

                        // A missing option leg is skipped without logging, so the final order
                        // count can be lower than the leg count.
                        if (od_temp != null)
                        {
                            int buysell = (str_bs.ToLower() == "b") ? 1 : 2;

                            string delta = "";
                            string gamma = "";
                            // On "GALAXY" the Greeks pass through as text; elsewhere they are
                            // rescaled by the ratio of point values.
                            if (Common.TCSystemName == "GALAXY") {
                                delta = od_temp.Delta;
                                gamma = od_temp.Gamma;
                            }
                            else {
                                double dDelta = 0;
                                double dGamma = 0;
                                double.TryParse(od_temp.Delta, out dDelta);
                                if (Common.point_value > 0)
                                {
                                    // Example: target_point_value 50 and point_value 10 divide
                                    // delta by 5, so 0.5 becomes 0.1. When point_value is not
                                    // positive the parsed value is kept, and an unparsable value
                                    // becomes 0.
                                    dDelta = dDelta / (double)(Common.target_point_value / Common.point_value);
                                }
                                double.TryParse(od_temp.Gamma, out dGamma);
                                if (Common.point_value > 0)
                                {
                                    dGamma = dGamma / (double)(Common.target_point_value / Common.point_value);
                                }
                                delta = dDelta.ToString();
                                gamma = dGamma.ToString();
                            }
                            string str_strikeprice = "";
                            // An absent mapping leaves str_strikeprice null, and that is what the
                            // order receives.
                            Common.strike_strikePrice_map.TryGetValue(od_temp.StrikePrice, out str_strikeprice);
                            string pirAdjMark = "";
                            // The symbol needs at least four dot-separated segments, since segment
                            // 3 is tested below. In the loop, the first mark in SetPRIADJ that
                            // ends that segment wins.
                            string[] SegItemList = od_temp.Symbol.Split('.');
                            foreach (string mark in Common.SetPRIADJ) {
                                if (SegItemList[3].EndsWith(mark)) {
                                    pirAdjMark = mark;
                                    break;
                                }
                            }
                            // The option's traded price fills both the show price and the trade
                            // price.
                            OrderData od = new OrderData(
                                /*string symbol */od_temp.Symbol, /*string showname */TCoreAPI.Util.GetProductShowNameWithSetPRIADJ(od_temp.Symbol,pirAdjMark), /*string name */od_temp.SecurityName, /*string buysell */ buysell
                               , /*string showPrice =></order price>*/ od_temp.TradingPrice, /*string tradingday */"",/*decimal strikeprice */ od_temp.StrikePrice, str_strikeprice, od_temp.CallPut, od_temp.EndDate
                               , /*string IV */od_temp.IV, /*string BIV */od_temp.BIV, /*string SIV */od_temp.SIV, /*string Delta */delta, /*string Gamma */gamma, /*string Theta*/od_temp.Theta
                               , /*string Vega */ od_temp.Vega, /*string Bid */od_temp.Bid, /*string Ask */od_temp.Ask/*string TradePrice*/, od_temp.TradingPrice
                               , /*string BidVol */ od_temp.BidVolume,  /*string AskVol*/ od_temp.AskVolume, /*TotalVolume */ 0
                               , /*string ReferPrice */ od_temp.ReferencePrice, /*bool FixWidthWhenZero */ true, /*string stratagy=>str_strategy Arbitrage */ type
                               , /*string HV */ od_temp.HV20, /*string PreIV */ od_temp.PreIV, /*decimal rho */0);
                            od.dataobj = od;
                            od.ChangeOrderTypeByOrderType2();
                            od.TimeInForce = (int)Define.ORDTYPE.IOC;                          
                            // Code 205 legs on symbols starting "TC.O.SSE." get PositionIndex 3;
                            // other codes and exchanges keep the default.
                            if (type == "205" && od_temp.Symbol.StartsWith("TC.O.SSE."))
                                od.PositionIndex = 3;
                            od_tmp_list.Add(od);

                            // Any one qualifying leg turns the flag on for the whole strategy.
                            if (od_temp.Symbol.StartsWith("TC.O.CZCE") && strategyArray.Contains(type))
                            {
                                Common.enable_spread_order = true;
                            }
                            // Same preference mapping as for the underlying leg, applied after the
                            // order is already in the list.
                            string ss = Util.GetTradePreferenceSetting(od.Symbol).PRICE;///TPrice
                            switch (ss)
                            {
                                case "1":
                                    od.OrderType2 = (int)Define.PRC.P_CLOSE;
                                    break;
                                case "2":
                                    od.OrderType2 = (int)Define.PRC.LIMIT;
                                    break;
                                case "3":
                                    od.OrderType2 = (int)Define.PRC.P_LIMIT;
                                    break;
                                case "0":
                                    od.OrderType2 = (int)Define.PRC.MARKET;
                                    break;
                            }
                        }
                    }
                }

                //指定配對下單
                if (od_tmp_list.Count == 2) {
                    // Exactly two orders are cross-linked, each getting a one-item list that holds
                    // the other. Strategies with one or three or more orders get no link.
                    List<OrderData> odlist_tmp = new List<OrderData>();
                    odlist_tmp.Add(od_tmp_list[1]);
                    List<OrderData> odlist_tmp2 = new List<OrderData>();
                    odlist_tmp2.Add(od_tmp_list[0]);
                    od_tmp_list[0].dataobj2 = odlist_tmp;
                    od_tmp_list[1].dataobj2 = odlist_tmp2;
                }

                // An empty list, from an unknown code or from all legs being dropped, sends
                // nothing.
                if (od_tmp_list.Count > 0)
                {
                    // Sent with a null sender, since this method is static and has no tile to
                    // pass.
                    Func.SendMessage(null, Define.MessageType.Normal, od_tmp_list, "OptionTrader_AddStrategy");
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(Define.LogStatus.ERR, null, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                // Any failure while building clears all strategy legs, so a partial set is never
                // left in place.
                Func.SendMessage(null, Define.MessageType.Normal, null, "OptionTrader_DeleteAllStrategy");
            }
        }
    }
}

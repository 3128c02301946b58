// Handlers of the Setting page's options that Setting.xaml.cs wires. Each writes the value
// the page reads back when it loads (Setting.TradeAdvAPI.xaml.cs, Setting.LoadedAndLock.xaml.cs, Setting.xaml.cs); a row (grid_*) toggles its check box.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;
using TCoreAPI;

namespace APPManager.SystemManager
{
    public partial class Setting
    {
        // The history downloader found running (its exe path) and the user settings INI, set by the constructor.
        private string tick_downloader_exe_path = "";
        private string user_setting_file = "";

        // Order status alerts: the common property of the same name, then the engine's alert set.
        private static string Flag(CheckBox cb) => cb.IsChecked == true ? "1" : "0";

        /// <summary>
        /// Stores the box's flag in the caller's field through ref before saving it under key and
        /// calling SetOrderStatusAlert, so the field already holds the new value when that call
        /// runs. Any exception from the save or the call is logged as an error and not rethrown,
        /// and the field and the box keep the clicked state.
        /// </summary>
        private void SaveAlert(string key, CheckBox cb, ref string field)
        {
            try
            {
                field = Flag(cb);
                Func.SetAppCommonProperty(key, field, false);
                SetOrderStatusAlert();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Each handler pairs a box with the common property key and the field of the same name;
        /// the sound boxes have their own keys, such as AlertAllCumSound, and fields separate from
        /// the alert itself.
        /// </summary>
        private void checkBox_allCum_Click(object sender, RoutedEventArgs e) => SaveAlert("AlertAllCum", checkBox_allCum, ref AlertAllCum);
        private void CheckBox_allCum_sound_Click(object sender, RoutedEventArgs e) => SaveAlert("AlertAllCumSound", checkBox_allCum_sound, ref AlertAllCumSound);
        private void checkBox_partCum_Click(object sender, RoutedEventArgs e) => SaveAlert("AlertPartCum", checkBox_partCum, ref AlertPartCum);
        private void checkBox_orderFail_Click(object sender, RoutedEventArgs e) => SaveAlert("AlertOrderFail", checkBox_orderFail, ref AlertOrderFail);
        private void CheckBox_orderFail_sound_Click(object sender, RoutedEventArgs e) => SaveAlert("AlertOrderFailSound", checkBox_orderFail_sound, ref AlertOrderFailSound);
        private void checkBox_orderSuccess_Click(object sender, RoutedEventArgs e) => SaveAlert("AlertOrderSuccess", checkBox_orderSuccess, ref AlertOrderSuccess);
        private void CheckBox_orderSuccess_sound_Click(object sender, RoutedEventArgs e) => SaveAlert("AlertOrderSuccessSound", checkBox_orderSuccess_sound, ref AlertOrderSuccessSound);
        private void checkBox_orderNoResponse_Click(object sender, RoutedEventArgs e) => SaveAlert("AlertOrderNoResponse", checkBox_orderNoResponse, ref AlertOrderNoResponse);
        private void checkBox_marketNoResponse_Click(object sender, RoutedEventArgs e) => SaveAlert("AlertMarketNoResponse", checkBox_marketNoResponse, ref AlertMarketNoResponse);

        /// <summary>
        /// A cleared box gives a null Value, which is ignored so the stored time is kept. Otherwise
        /// the number goes to the field, then to the AlertOrderNoResponseTime common property as
        /// text, then to SetOrderStatusAlert, in the same order SaveAlert uses.
        /// </summary>
        private void int_orderNoRespose_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (int_orderNoRespose.Value == null)
                return;
            AlertOrderNoResponseTime = int_orderNoRespose.Value.Value;
            Func.SetAppCommonProperty("AlertOrderNoResponseTime", AlertOrderNoResponseTime.ToString(), false);
            SetOrderStatusAlert();
        }

        /// <summary>
        /// Same steps as the order timeout above, for the market data timeout and its own key.
        /// </summary>
        private void int_marketNoRespose_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (int_marketNoRespose.Value == null)
                return;
            AlertMarketNoResponseTime = int_marketNoRespose.Value.Value;
            Func.SetAppCommonProperty("AlertMarketNoResponseTime", AlertMarketNoResponseTime.ToString(), false);
            SetOrderStatusAlert();
        }

        // A row click toggles its check box and runs the box's handler.
        private static void Toggle(CheckBox cb, RoutedEventHandler handler)
        {
            // Null or false becomes true, and true becomes false. Setting IsChecked from code does
            // not raise Click, so the box's handler is called directly with the box as sender to
            // save the new value.
            cb.IsChecked = cb.IsChecked != true;
            handler(cb, new RoutedEventArgs());
        }

        /// <summary>
        /// Only these rows toggle. The close option, language, font and theme rows below select a
        /// fixed value instead, because each of those groups keeps exactly one box checked.
        /// </summary>
        private void grid_allCum_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => Toggle(checkBox_allCum, checkBox_allCum_Click);
        private void grid_partCum_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => Toggle(checkBox_partCum, checkBox_partCum_Click);
        private void grid_orderFail_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => Toggle(checkBox_orderFail, checkBox_orderFail_Click);
        private void grid_orderSuccess_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => Toggle(checkBox_orderSuccess, checkBox_orderSuccess_Click);
        private void grid_orderNoRespose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => Toggle(checkBox_orderNoResponse, checkBox_orderNoResponse_Click);
        private void grid_marketNoRespose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => Toggle(checkBox_marketNoResponse, checkBox_marketNoResponse_Click);
        private void Grid_lockWorkStation_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => Toggle(checkBox_lockWorkStation, checkBox_lockWorkStation_Click);
        private void Grid_tradeReconnect_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => Toggle(checkBox_tradeReconnect, CheckBox_tradeReconnect_Click);

        // Close option, kept in UserSetting.ini [AppManager] CloseOption: "1" hide, "2" close, "" ask.
        private void SaveCloseOption(string value)
        {
            // Exactly one of the three boxes ends up checked. Clicking a box that is already
            // checked lets WPF uncheck it first, and these lines check it again, so the group
            // never goes empty. For example, SaveCloseOption("2") checks only the close box and
            // writes CloseOption=2 under AppManager.
            checkBox_closeOption_hide.IsChecked = value == "1";
            checkBox_closeOption_close.IsChecked = value == "2";
            checkBox_closeOption_ask.IsChecked = value == "";
            Util.WriteString("AppManager", "CloseOption", value, Prop.AppRootPath + "UserSetting.ini");
        }

        private void checkBox_closeOption_hide_Click(object sender, RoutedEventArgs e) => SaveCloseOption("1");
        private void checkBox_closeOption_close_Click(object sender, RoutedEventArgs e) => SaveCloseOption("2");
        private void checkBox_closeOption_ask_Click(object sender, RoutedEventArgs e) => SaveCloseOption("");
        /// <summary>
        /// A row click sets the choice directly rather than toggling, so clicking the row of the
        /// current choice just rewrites the same value.
        /// </summary>
        private void grid_closeOption_hide_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => SaveCloseOption("1");
        private void grid_closeOption_close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => SaveCloseOption("2");
        private void grid_closeOption_ask_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => SaveCloseOption("");

        // Language, kept as AppCulture in the permanent data; it applies from the next start.
        private void SaveCulture(string culture)
        {
            // A culture other than the three listed leaves every box unchecked, and the stored
            // value is written as given.
            checkBox_chs.IsChecked = culture == "zh-CHS";
            checkBox_cht.IsChecked = culture == "zh-CHT";
            checkBox_us.IsChecked = culture == "en-US";
            Func.SetAppGlobalPermanentData("AppCulture", culture);
        }

        private void checkBox_chs_Click(object sender, RoutedEventArgs e) => SaveCulture("zh-CHS");
        private void checkBox_cht_Click(object sender, RoutedEventArgs e) => SaveCulture("zh-CHT");
        private void checkBox_us_Click(object sender, RoutedEventArgs e) => SaveCulture("en-US");
        private void grid_chs_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => SaveCulture("zh-CHS");
        private void grid_cht_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => SaveCulture("zh-CHT");
        private void grid_us_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => SaveCulture("en-US");

        // Font size, kept as FontSize "1" small, "2" medium, "3" big in the permanent data.
        private void SaveFontSize(string size)
        {
            // Same single-choice pattern as the close option; a size outside "1" to "3" checks no
            // box.
            checkBox_fontSmall.IsChecked = size == "1";
            checkBox_fontMedium.IsChecked = size == "2";
            checkBox_fontBig.IsChecked = size == "3";
            Func.SetAppGlobalPermanentData("FontSize", size);
        }

        private void CheckBox_fontSmall_Click(object sender, RoutedEventArgs e) => SaveFontSize("1");
        private void CheckBox_fontMedium_Click(object sender, RoutedEventArgs e) => SaveFontSize("2");
        private void CheckBox_fontBig_Click(object sender, RoutedEventArgs e) => SaveFontSize("3");
        private void Grid_fontSmall_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => SaveFontSize("1");
        private void Grid_fontMedium_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => SaveFontSize("2");
        private void Grid_fontBig_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => SaveFontSize("3");

        // Colour theme, kept as AppExtendedResources ("Dark" or "") in the common properties.
        private void SaveTheme(string theme)
        {
            // Any theme other than "Dark", including "", checks the white box, so exactly one box
            // is checked. MainContent.AppExtendedResources is set before the common property is
            // saved.
            checkBox_black.IsChecked = theme == "Dark";
            checkBox_white.IsChecked = theme != "Dark";
            MainContent.AppExtendedResources = theme;
            Func.SetAppCommonProperty("AppExtendedResources", theme, false);
        }

        private void CheckBox_black_Click(object sender, RoutedEventArgs e) => SaveTheme("Dark");
        private void CheckBox_white_Click(object sender, RoutedEventArgs e) => SaveTheme("");
        private void Grid_black_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => SaveTheme("Dark");
        private void Grid_white_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => SaveTheme("");
    
        /// <summary>
        /// Win32 call that tells the system what the calling thread needs kept on; the previous
        /// state it returns is not used here.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE esFlags);

        /// <summary>
        /// Applies the NoScreenSaver and NoSuspend settings: keeps the display (no screen saver) and the system (no
        /// sleep) awake while the app manager runs, or releases both when neither is set.
        /// </summary>
        public static void SetNoSystemSuspend()
        {
            // ES_CONTINUOUS makes the request last until the next call instead of only resetting
            // the idle timer once. With NoScreenSaver "1" and NoSuspend "0" the call passes
            // ES_CONTINUOUS | ES_DISPLAY_REQUIRED; with both "0" it passes ES_CONTINUOUS alone,
            // which clears any earlier request.
            EXECUTION_STATE state = EXECUTION_STATE.ES_CONTINUOUS;
            if (Func.GetAppCommonProperty("NoScreenSaver", "0").ToString() == "1")
                state |= EXECUTION_STATE.ES_DISPLAY_REQUIRED;
            if (Func.GetAppCommonProperty("NoSuspend", "0").ToString() == "1")
                state |= EXECUTION_STATE.ES_SYSTEM_REQUIRED;
            SetThreadExecutionState(state);
        }

        /// <summary>Releases what SetNoSystemSuspend asked for (on logout and close).</summary>
        public static void DisableNoSystemSuspend()
        {
            // ES_CONTINUOUS alone clears the display and system flags. The request belongs to the
            // thread that made it, so this clears it when run on the thread that called
            // SetNoSystemSuspend.
            SetThreadExecutionState(EXECUTION_STATE.ES_CONTINUOUS);
        }

        // The trading password row (shown for NeedTradePassword): opens the trading password window of that account.
        private void Grid_tradePwd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MainContent.ShowTradePasswordWindow(MainContent.NeedTradePassword_BrokerAcc, true);
        }
    }
}

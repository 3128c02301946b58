/*
 * Edits the option Greeks parameters of one source, month by month, for the product picked in a
 * classification tree, and saves reusable parameter templates to an INI file. The Loaded handler
 * creates the shared static quote connection, and its classification event fills the tree. Picking
 * a product runs ChangeProduct to map months to product keys, and GetGreeksSetting then reads each
 * month's GreeksParameters from MainContent.QuoteAdvAPI into dict_product_greeksParam and into
 * grid rows. Grid and dialog handlers change those cached objects in place and enable Apply.
 * btn_apply_Click sends the month entries back through SetGreeksSetting threads and then publishes
 * an update topic. Static fields such as QuoteAPI, the ready flag and optionType are shared by
 * every instance of the window.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using TCMemberLoginAPILib;
using TCoreAPI;
using TCQuoteAdvAPILib;
using TCQuoteWrapperAPILib;
using Xceed.Wpf.Toolkit;

namespace APPManager.SystemManager
{
    public partial class GreeksSettingWindow2 : Window
    {
        /// <summary>
        /// Assigned by the Loaded handler when it finds this null. Later instances that find it set
        /// reuse the same connection instead of opening another one.
        /// </summary>
        public static TCQuoteAPIEx QuoteAPI = null;
        /// <summary>
        /// Set true by QuoteAPI_OnSymbolClassificationsUpdate and never reset in this file, so
        /// later windows fill their tree directly on Loaded. RadioBtn_Click reloads the grid only
        /// when it is true.
        /// </summary>
        public static bool symbolClassisifationsReady = false;
        /// <summary>
        /// Set by ChangeProduct from the exchange prefix of a month's first usable call symbol. Its
        /// integer value is the type argument of every GetGreeksOptions and SetGreeksOptions call
        /// here. Its name keys the product-level entry in dict_product_greeksParam.
        /// </summary>
        public static OptionType optionType = OptionType.None;
        /// <summary>
        /// Read once when the type is first used. The value "1" lets the template panel appear for
        /// sources other than DCore.
        /// </summary>
        public static string EnableGreeksSettingTemplate = Func.GetAppGlobalPermanentData("EnableGreeksSettingTemplate", "0");
        /// <summary>
        /// The value "0" makes the Loaded handler cut comboBox_setting_model down to its first two
        /// items.
        /// </summary>
        public static string EnableGreeksSettingModel = Func.GetAppGlobalPermanentData("EnableGreeksSettingModel", "0");
        /// <summary>
        /// Cleared in the constructor when resource APPM.k30025 is empty and never set back to true
        /// here, so single-model mode stays for later windows in the same process. When false,
        /// GetGreeksSetting forces Model 1, and btn_save_Click skips model edits, the row refresh
        /// and closing the dialog.
        /// </summary>
        public static bool bModel_Add_5_6_7 = true;

        /// <summary>
        /// Rows bound to dataGrid, one per month of the selected product. They are cleared on the
        /// UI thread and added through the Dispatcher, because a bound collection has to change on
        /// the UI thread.
        /// </summary>
        public ObservableCollection<GreeksSettingData> settingDatas = new ObservableCollection<GreeksSettingData>();
        List<string> list_month = new List<string>();
        /// <summary>
        /// Maps a month key to a product key and is filled by ChangeProduct. For a call symbol
        /// P0.P1.P2.P3.P4 and beyond, the product key is P2.P3.P4. btn_apply_Click, btn_save_Click
        /// and the template combo iterate these months.
        /// </summary>
        Dictionary<string, string> dict_month_product = new Dictionary<string, string>();
        /// <summary>
        /// Maps a product key to the GreeksParameters object last read from the engine, plus one
        /// product-level entry keyed by the option type name. Handlers edit these objects in place,
        /// and Apply sends the month entries as they stand.
        /// </summary>
        Dictionary<string, GreeksParameters> dict_product_greeksParam = new Dictionary<string, GreeksParameters>();
        /// <summary>
        /// Product keys gathered by the GetAllSymbolClassifications threads under a lock, used as
        /// the targets of Apply to all. The scan has no completion signal, so the list may still be
        /// growing when it is read.
        /// </summary>
        List<string> list_all_product = new List<string>();
        /// <summary>
        /// Root classification key for every QuoteAPI query. It becomes "OPTIONS" when Common.IsTW
        /// is true, and an empty value stops both tree loaders.
        /// </summary>
        private string m_param1 = "OPT";
        /// <summary>
        /// Second-level key saved by GetChildItem, so ChangeProduct queries months under the node
        /// last expanded or selected.
        /// </summary>
        private string m_param2 = "";
        /// <summary>
        /// These seven constants index the fields of ExtCommands. HolidayParam + 1 = 7 is the field
        /// count SetExtCommands pads to, and btn_modelSetting_Click reads fields by the same
        /// indexes.
        /// </summary>
        private const int AutoRate = 0;
        private const int Freq = 1;
        private const int DateType = 2;
        private const int Days = 3;
        private const int Discount = 4;
        private const int DiscountLimit = 5;
        private const int HolidayParam = 6;
        /// <summary>
        /// Source whose parameters are shown. It prefixes every engine key: greeksID alone for the
        /// product level and greeksID:productKey for a month.
        /// </summary>
        public string greeksID = "";
        private string m_type = "";
        private string m_product = "";
        /// <summary>
        /// Last call symbol ChangeProduct inspected. It is reset to empty whenever the list box
        /// selection changes.
        /// </summary>
        string m_symbol = "";
        /// <summary>
        /// Template store. Each section is a GUID holding Name, Product and one JSON entry per
        /// month key.
        /// </summary>
        public static string greeksFile = Prop.AppRootPath + "GreeksParameters.ini";
        /// <summary>
        /// Per-user display choices under section Common, read in the constructor and written by
        /// the four display combos.
        /// </summary>
        string file = Prop.AppRootPath + "UserSetting.ini";
        /// <summary>
        /// Exchange prefixes are the first three dot segments of a symbol, in the same form
        /// ChangeProduct builds before looking them up.
        /// </summary>
        string[] symbolTypeClass1 = new string[] { "TC.O.DCE", "TC.O.CZCE", "TC.O.SHFE", "TC.O.INE", "TC.O.GFEX" };
        string[] symbolTypeClass2 = new string[] { "TC.O.SSE", "TC.O.SZSE" };
        string[] symbolTypeClass3 = new string[] { "TC.O.CFFEX" };
        Dictionary<string, int> dict_symbol_type = new Dictionary<string, int>();
        /// <summary>
        /// Trading and calendar day counts, used here only in the day-type combo labels, for
        /// example "(244)".
        /// </summary>
        private int TDays = 244;
        private int CDays = 365;
        /// <summary>
        /// GreeksParameters of the row whose model dialog is open. It is the same object held in
        /// dict_product_greeksParam, so dialog handlers that write into it change the cache at
        /// once. Closing with Cancel keeps those writes.
        /// </summary>
        private GreeksParameters temp_greeksParam;
        /// <summary>
        /// Button that opened the dialog. Reset keeps it to reopen the dialog for the same row.
        /// </summary>
        private Button temp_button;
        /// <summary>
        /// True when the selected source differs from the running engine, as computed by
        /// GetGreeksStatus. Apply then broadcasts an empty product and switches the engine.
        /// </summary>
        private bool greeksIDChanged;

        /// <summary>
        /// Builds the source radios, restores display choices and the update interval, and sets
        /// localized labels. Change handlers are attached only after the values are restored, so
        /// restoring them does not write them back. An empty _greeksID falls back to the default
        /// source.
        /// </summary>
        public GreeksSettingWindow2(string _greeksID = "")
        {
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);
            // When Common.IsTW is true, the root key becomes "OPTIONS" and the settings button is
            // hidden.
            if (Common.IsTW)
            {
                m_param1 = "OPTIONS";
                grid_setting_button.Visibility = Visibility.Hidden;
            }

            // These maps turn an exchange prefix into 1, 2 or 3, which ChangeProduct maps to
            // OptionType Future, Stock or Index.
            foreach (var item in symbolTypeClass1)
            {
                dict_symbol_type[item] = 1;
            }
            foreach (var item in symbolTypeClass2)
            {
                dict_symbol_type[item] = 2;
            }
            foreach (var item in symbolTypeClass3)
            {
                dict_symbol_type[item] = 3;
            }

            greeksID = _greeksID;
            // Reading the default ID may throw. The exception is ignored, and the check below then
            // picks a source.
            try
            {
                if (string.IsNullOrEmpty(greeksID))
                    greeksID = QuoteAccountEX.default_greeksID;
            }
            catch (Exception) { }
            if (string.IsNullOrEmpty(greeksID))
            {
                // With no default ID, the first configured source is used.
                greeksID = QuoteAccountEX.dict_brokerGroupName_greeksID.Values.ToList()[0];
            }
            // With more than one source the radio panel is shown. With exactly one, its display
            // name is appended to the title instead.
            string[] arr_greeksList = QuoteAccountEX.GreeksList.Split(';');
            if (arr_greeksList.Length > 1)
            {
                stackPanel_source2.Visibility = Visibility.Visible;
            }
            else
            {
                string displayName2 = "";
                // Both sides are upper-cased, so this prefix test ignores case. A source matching
                // neither prefix leaves the title unchanged.
                if (greeksID.ToUpper().StartsWith("DCore".ToUpper()))
                {
                    displayName2 = Func.GetResource("GreeksIdDisplayName.OG", "服务器拟合").ToString();
                }
                else if (greeksID.ToUpper().StartsWith("GreeksAdapterIce".ToUpper()))
                {
                    displayName2 = Func.GetResource("GreeksIdDisplayName.TG", "本机自定义实时拟合").ToString();
                }
                if (!string.IsNullOrEmpty(displayName2))
                {
                    Title = Func.GetResource("APPM.k2901", "") + " - " + displayName2;
                }
            }

            // The engine status is read before the radios are built, because with several sources
            // it decides which radio is checked.
            QuoteInfoPageEX.GreekEngineStatus = MainContent.QuoteAdvAPI.GreekEngineStatus();
            foreach (string key in QuoteAccountEX.dict_brokerGroupName_greeksID.Values)
            {
                // Each configured source gets a radio whose Tag is its greeksID. RadioBtn_Click
                // reads the ID back from that Tag.
                RadioButton rb = new RadioButton();
                rb.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                rb.Tag = key;
                rb.Click += new RoutedEventHandler(RadioBtn_Click);
                rb.VerticalAlignment = VerticalAlignment.Center;
                rb.Margin = new Thickness(10, 0, 10, 0);

                if (key.ToUpper().StartsWith("DCore".ToUpper()))
                {
                    rb.Content = (Func.GetResource("GreeksIdDisplayName.OG", "服务器拟合")).ToString();
                }
                else if (key.ToUpper().StartsWith("GreeksAdapterIce".ToUpper()))
                {
                    rb.Content = (Func.GetResource("GreeksIdDisplayName.TG", "本机自定义实时拟合")).ToString();
                }

                // With more than one source, the radio shown as checked follows the running engine
                // status rather than the requested greeksID. DCore is checked unless the status is
                // 1.
                if (arr_greeksList.Length > 1)
                {
                    if (key.ToUpper().StartsWith("DCore".ToUpper()))
                    {
                        if (QuoteInfoPageEX.GreekEngineStatus != 1)
                        {
                            rb.IsChecked = true;
                            greeksID = key;
                        }
                    }
                    else
                    {
                        if (QuoteInfoPageEX.GreekEngineStatus == 1)
                        {
                            rb.IsChecked = true;
                            greeksID = key;
                        }
                    }
                }
                else if (key == greeksID)
                {
                    rb.IsChecked = true;
                }
                stackPanel_source2.Children.Add(rb);
            }

            // The main window's icon is reused. The bundled AppLogo.ico is loaded only when no
            // icon is available that way.
            if (Prop.MainWindow != null)
                this.Icon = Prop.MainWindow.Icon;
            if (this.Icon == null)
            {
                Uri iconUri = new Uri(Prop.AppDictionariesAPath + "Images\\AppLogo.ico", UriKind.RelativeOrAbsolute);
                this.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(iconUri);
            }

            // Called directly so the template's close button and title-bar drag are wired as soon
            // as the window is built.
            OnApplyTemplate();
            dataGrid.ItemsSource = settingDatas;
            // The grid is bound to settingDatas before any rows arrive, so rows added later by
            // GetGreeksSetting appear without rebinding.
            this.KeyDown += new KeyEventHandler(GreeksSettingWindow2_KeyDown);
            this.Loaded += new RoutedEventHandler(GreeksSettingWindow2_Loaded);
            listBox.SelectionChanged += new SelectionChangedEventHandler(ListBox_SelectionChanged);

            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as System.Windows.Style;
                line.Stroke = new System.Windows.Media.BrushConverter().ConvertFromString("#3F3F46") as System.Windows.Media.SolidColorBrush;
                btn_setting_close.Style = this.FindResource("CloseButtonStyle_White") as Style;
                btn_setting_close2.Style = this.FindResource("CloseButtonStyle_White") as Style;
            }
            else
            {
                path.Fill = Func.GetResource("DataGridFG", null) as SolidColorBrush;
            }

            // DCore sources cannot be edited here: model settings are disabled, and Restore and
            // the template panel are hidden. Unlike the label tests above, this prefix test is
            // case-sensitive.
            if (greeksID.StartsWith("DCore"))
            {
                btn_restore.Visibility = Visibility.Hidden;
                grid_modelSetting.IsEnabled = false;
                stackPanel_template.Visibility = Visibility.Hidden;
            }
            else
            {
                dataGrid.IsEnabled = true;
                btn_restore.Visibility = Visibility.Visible;
                grid_modelSetting.IsEnabled = true;
                if (EnableGreeksSettingTemplate == "1")
                {
                    stackPanel_template.Visibility = Visibility.Visible;
                }
            }
            // Optional columns and fields are turned on by global flags that default to "0".
            if (Func.GetAppGlobalPermanentData("EnableAveragedVolatility", "0", false) == "1")
            {
                column_AveragedVolatility.Visibility = Visibility.Visible;
            }

            if (Func.GetAppGlobalPermanentData("EnableAvgHolidayDays", "0", false) == "1")
            {
                textBlock_avgHolidayDays.Visibility = Visibility.Visible;
                grid_avgHolidayDays.Visibility = Visibility.Visible;
            }
            else
            {
                textBlock_avgHolidayDays.Visibility = Visibility.Hidden;
                grid_avgHolidayDays.Visibility = Visibility.Hidden;
            }

            //register message
            Func.RegisterMessage(this, "DCOREGREEKS.RSP");

            // Global defaults come first: "2" for LeftDayType and "0" for the other three.
            string leftDayType = Func.GetAppGlobalPermanentData("LeftDayType", "2");
            string ivDisplayType = Func.GetAppGlobalPermanentData("IVDisplayType", "0");
            string deltaDisplayType = Func.GetAppGlobalPermanentData("DeltaDisplayType", "0");
            string atmStraddleDisplayType = Func.GetAppGlobalPermanentData("ATMStraddleDisplayType", "0");
            // The INI values override the global defaults only when present and non-empty.
            if (File.Exists(file))
            {
                string leftDayType2 = Util.ReadString("Common", "LeftDayType", null, file);
                string ivDisplayType2 = Util.ReadString("Common", "IVDisplayType", null, file);
                string deltaDisplayType2 = Util.ReadString("Common", "DeltaDisplayType", null, file);
                string atmStraddleDisplayType2 = Util.ReadString("Common", "ATMStraddleDisplayType", null, file);
                if (!string.IsNullOrEmpty(leftDayType2))
                {
                    leftDayType = leftDayType2;
                }
                if (!string.IsNullOrEmpty(ivDisplayType2))
                {
                    ivDisplayType = ivDisplayType2;
                }
                if (!string.IsNullOrEmpty(deltaDisplayType2))
                {
                    deltaDisplayType = deltaDisplayType2;
                }
                if (!string.IsNullOrEmpty(atmStraddleDisplayType2))
                {
                    atmStraddleDisplayType = atmStraddleDisplayType2;
                }
            }
            // int.TryParse sets the out value to 0 on failure, so a non-numeric stored value
            // selects index 0. For example, "abc" gives index 0, while "2" gives index 2.
            int idx_leftDayType = 0;
            int.TryParse(leftDayType, out idx_leftDayType);
            int idx_ivDisplayType = 0;
            int.TryParse(ivDisplayType, out idx_ivDisplayType);
            int idx_deltaDisplayType = 0;
            int.TryParse(deltaDisplayType, out idx_deltaDisplayType);
            int idx_atmStraddleDisplayType = 0;
            int.TryParse(atmStraddleDisplayType, out idx_atmStraddleDisplayType);
            comboBox_leftDay.SelectedIndex = idx_leftDayType;
            comboBox_ivDisplay.SelectedIndex = idx_ivDisplayType;
            comboBox_deltaDisplay.SelectedIndex = idx_deltaDisplayType;
            comboBox_atmStraddleDisplay.SelectedIndex = idx_atmStraddleDisplayType;

            // These handlers are attached after the indexes are restored, so startup does not
            // rewrite the INI or publish.
            comboBox_leftDay.SelectionChanged += new SelectionChangedEventHandler(ComboBox_leftDay_SelectionChanged);
            comboBox_ivDisplay.SelectionChanged += new SelectionChangedEventHandler(ComboBox_ivDisplay_SelectionChanged);
            comboBox_deltaDisplay.SelectionChanged += new SelectionChangedEventHandler(ComboBox_deltaDisplay_SelectionChanged);
            comboBox_atmStraddleDisplay.SelectionChanged += new SelectionChangedEventHandler(ComboBox_atmStraddleDisplay_SelectionChanged);

            // A read with an empty ID and type 5 returns the update-interval settings in
            // ExtCommands. This call runs on the UI thread.
            GreeksParameters greeksParam = Common.Get_TCQuoteAdvAPILib_GreeksParameters();
            MainContent.QuoteAdvAPI.GetGreeksOptions("", 5, greeksParam);
            if (greeksParam != null && !string.IsNullOrEmpty(greeksParam.ExtCommands))
            {
                Logger.Debug(this, "QuoteAdvAPI.GetGreeksOptions 5 ExtCommands=" + greeksParam.ExtCommands);
                // The update interval options are ';'-separated: part 0 is the interval in ms
                // (default 300) and part 2 is the on/off flag.
                string[] arr_extCommands = greeksParam.ExtCommands.Split(';');
                // Part 1 is skipped because SetGreeksUpdateInterval fills it from
                // GreeksUpdateProductNumber rather than from a control. For example, "500;100;1"
                // shows 500 ms and checks the box.
                for (int i = 0; i < arr_extCommands.Length; i++)
                {
                    if (i == 0)
                    {
                        // A non-numeric interval falls back to 300, because TryParse would
                        // otherwise leave 0.
                        int updateInterval = 300;
                        if (!int.TryParse(arr_extCommands[i], out updateInterval))
                        {
                            updateInterval = 300;
                        }
                        intUpDown_updateInterval.Value = updateInterval;
                    }
                    else if (i == 2)
                    {
                        if (arr_extCommands[i] == "1")
                        {
                            checkBox_updateInterval.IsChecked = true;
                        }
                        else
                        {
                            checkBox_updateInterval.IsChecked = false;
                        }
                    }
                }
            }
            // The handler is attached after the initial value is set, so loading does not push the
            // setting back.
            intUpDown_updateInterval.ValueChanged += new RoutedPropertyChangedEventHandler<object>(IntUpDown_updateInterval_ValueChanged);

            // An empty APPM.k30025 resource switches the window to single-model mode. The disabled
            // one-item combo then covers the full model list.
            if (((Func.GetResource("APPM.k30025", "")).ToString()) == "")
            {
                bModel_Add_5_6_7 = false;
                comboBox_setting_model_only_one_option.Visibility = Visibility.Visible;
            }
            // Labels come from resources, and the given text is used when a key is missing.
            text_rate.Text = Func.GetResource("APPM.k3006", "利率").ToString();
            checkBox_weekend.Content = Func.GetResource("APPM.k3021", "周末交易时间抵扣").ToString();
            checkBox_holiday.Content = Func.GetResource("APPM.k3022", "长假交易时间抵扣").ToString();
            checkBox_updateInterval.Content = Func.GetResource("APPM.k3023", "更新间隔").ToString();
            text_ms.Text = Func.GetResource("APPM.k3024", "毫秒").ToString();
            text_needRestart.Text = Func.GetResource("APPM.k3030", "(调整后须重启APP才会生效)").ToString();
            text_needRestart2.Text = Func.GetResource("APPM.k3030", "(调整后须重启APP才会生效)").ToString();
            text_needRestart3.Text = Func.GetResource("APPM.k3030", "(调整后须重启APP才会生效)").ToString();

            textBlock_avgHolidayDays.Text = Func.GetResource("APPM.k3031", "平均长假天数").ToString();
            btn_save.Content = Func.GetResource("APPM.k3032", "确定").ToString();
            btn_cancel.Content = Func.GetResource("APPM.k3033", "取消").ToString();
            btn_reset.Content = Func.GetResource("APPM.k3034", "重置").ToString();
            checkBox_all_month.Content = Func.GetResource("APPM.k3035", "套用所有月份").ToString();
            cbItem_dayType3.Content = Func.GetResource("APPM.k3026.3", "交易日/日历日").ToString();
            cbItem_TDays.Content = Func.GetResource("APPM.k3011.1", "交易日").ToString() + " (" + TDays + ")";
            cbItem_CDays.Content = Func.GetResource("APPM.k3011.2", "日历日").ToString() + " (" + CDays + ")";

            comboBotItem_template.Content = Func.GetResource("APPM.k3036", "模板").ToString();
            comboBotItem_save.Content = Func.GetResource("APPM.k3037", "另存模板").ToString();
            btn_templateApplyAll.Content = Func.GetResource("APPM.k3038", "应用至全部").ToString();
            text_templateName.Text = Func.GetResource("APPM.k3040", "模板名称").ToString();
            btn_template_ok.Content = Func.GetResource("APPM.k3041", "确定").ToString();
            btn_template_cancel.Content = Func.GetResource("APPM.k3042", "取消").ToString();

        }

        /// <summary>
        /// Writes the chosen index to UserSetting.ini at once. Unlike the day-count combo, it
        /// publishes nothing.
        /// </summary>
        private void ComboBox_atmStraddleDisplay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Util.WriteString("Common", "ATMStraddleDisplayType", comboBox_atmStraddleDisplay.SelectedIndex.ToString(), file);
        }

        private void ComboBox_deltaDisplay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Util.WriteString("Common", "DeltaDisplayType", comboBox_deltaDisplay.SelectedIndex.ToString(), file);
        }

        private void ComboBox_ivDisplay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Util.WriteString("Common", "IVDisplayType", comboBox_ivDisplay.SelectedIndex.ToString(), file);
        }

        private void ComboBox_leftDay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Util.WriteString("Common", "LeftDayType", comboBox_leftDay.SelectedIndex.ToString(), file);
            // TopicPublish sends "LeftDayType" on App_UpdateGreeksSetting2 through the shared
            // member API. The reply lands in retmsg and is not read.
            MemberLoginAPI api = MainContent.memberAPI;
            object retmsg = "";
            // Other windows are told the day-count display changed. The label says it takes effect
            // after a restart.
            api.TopicPublish("App_UpdateGreeksSetting2", 0, "LeftDayType", ref retmsg);
        }

        /// <summary>
        /// Switching source only changes this window's view. The engine itself is switched later by
        /// Apply, once GetGreeksStatus finds that the choice differs from what is running.
        /// </summary>
        private void RadioBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var rb = sender as RadioButton;
                // The Tag holds the greeksID the constructor assigned to this radio.
                greeksID = rb.Tag.ToString();
                if (greeksID.StartsWith("DCore"))
                {
                    btn_restore.Visibility = Visibility.Hidden;
                    grid_modelSetting.IsEnabled = false;
                    stackPanel_template.Visibility = Visibility.Hidden;
                }
                else
                {
                    dataGrid.IsEnabled = true;
                    btn_restore.Visibility = Visibility.Visible;
                    grid_modelSetting.IsEnabled = true;
                    if (EnableGreeksSettingTemplate == "1")
                    {
                        stackPanel_template.Visibility = Visibility.Visible;
                    }
                }

                // Before classifications arrive there is no month list, so no reload happens.
                // GetGreeksSetting ends by calling GetGreeksStatus, which recomputes
                // greeksIDChanged for the new source.
                if (symbolClassisifationsReady)
                    GetGreeksSetting();
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Handles DCOREGREEKS.RSP framework messages, whose data is JSON with the symbol in "s". A
        /// matching message reloads the grid through btn_restore_Click, which drops edits not yet
        /// applied.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "DCOREGREEKS.RSP")
                {
                    if (MsgData != null)
                    {
                        // A payload that is not a JSON object is ignored, and a parse error is
                        // logged by the catch.
                        var json_obj = JsonConvert.DeserializeObject(MsgData.ToString());
                        if (json_obj != null)
                        {
                            var jobject = json_obj as JObject;
                            if (jobject != null)
                            {
                                if (jobject["s"] != null)
                                {
                                    string symbol = jobject["s"].ToString();
                                    // The symbol reported by DCore reloads the grid only when it
                                    // is contained in the current m_symbol.
                                    if (m_symbol.Contains(symbol))
                                    {
                                        btn_restore_Click(null, null);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Escape and Enter are handled the same way, so Enter never confirms an overlay from here;
        /// it only closes it.
        /// </summary>
        private void GreeksSettingWindow2_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Esc or Enter closes only the topmost overlay. The window closes when no overlay
                // is open.
                if (e.Key == Key.Escape || e.Key == Key.Return)
                {
                    border_mask.Visibility = Visibility.Hidden;
                    if (border_modelSetting.Visibility == Visibility.Visible)
                    {
                        border_modelSetting.Visibility = Visibility.Hidden;
                    }
                    else if (border_setting.Visibility == Visibility.Visible)
                    {
                        border_setting.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        Close();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// This walks the five classification levels recursively, starting a new thread per call,
        /// to fill list_all_product. Only a call with empty param1 clears the list, so a restart
        /// begins from scratch.
        /// </summary>
        private void GetAllSymbolClassifications(string param1 = "", string param2 = "", string param3 = "", string param4 = "", string param5 = "")
        {
            // Each call runs on its own thread, and each child key starts another recursive call,
            // so one root call spawns one thread per node visited.
            new Thread(() =>
            {
                if (param1 == "")
                {
                    lock (list_all_product)
                    {
                        list_all_product.Clear();
                    }
                }

                if (param1 == "")
                {
                    if (m_param1 == "")
                    {
                        return;
                    }
                    param1 = m_param1;
                }

                // The query blocks this worker thread. Its result is a '|'-separated list of
                // entries, and the first ','-separated field of each is the key passed to the next
                // level.
                string s = QuoteAPI.GetSymbolClassifications(param1, param2, param3, param4, param5);
                if (param2 == "")
                {
                    string[] a = s.Split('|');
                    foreach (var item in a)
                    {
                        string[] fields = item.Split(',');
                        string key = fields[0];
                        GetAllSymbolClassifications(param1, key, param3, param4, param5);
                    }
                    return;
                }
                else if (param3 == "")
                {
                    string[] a = s.Split('|');
                    foreach (var item in a)
                    {
                        string[] fields = item.Split(',');
                        string key = fields[0];
                        GetAllSymbolClassifications(param1, param2, key, param4, param5);
                    }
                    return;
                }
                else if (param4 == "")
                {
                    string[] a = s.Split('|');
                    foreach (var item in a)
                    {
                        // Entries containing "HOT" are skipped at the month level, so they never
                        // contribute a product.
                        if (!item.Contains("HOT"))
                        {
                            string[] fields = item.Split(',');
                            string key = fields[0];
                            GetAllSymbolClassifications(param1, param2, param3, key, param5);
                        }
                    }
                    return;
                }
                else if (param5 == "")
                {
                    string[] a = s.Split('|');
                    foreach (var item in a)
                    {
                        string[] fields = item.Split(',');
                        string key = fields[0];
                        GetAllSymbolClassifications(param1, param2, param3, param4, key);
                    }
                    return;
                }
                else
                {
                    string[] a = s.Split('|');
                    foreach (var item in a)
                    {
                        string[] arr = item.Split(',');
                        string key = arr[0];
                        // Only call symbols (".C.") are used to derive a product. The product key
                        // is segments 2 to 4 of the symbol, with any SetPRIADJ suffix stripped
                        // from segment 3 so adjusted and plain contracts share a key.
                        if (key.Contains(".C."))
                        {
                            string[] symbolParts = key.Split('.');
                            if (symbolParts.Length > 4)
                            {
                                string product = symbolParts[2] + "." + symbolParts[3] + "." + symbolParts[4];
                                string post_string = TCoreAPI.Util.GetInstrumentInfo(key).SetPRIADJ;
                                if (post_string != "" && symbolParts[3].EndsWith(post_string))
                                {
                                    product = symbolParts[2] + "." + symbolParts[3].Replace(post_string, "") + "." + symbolParts[4];
                                }
                                // Each leaf contributes at most its first new product. Once a
                                // product is already known, the loop stops scanning that leaf.
                                lock (list_all_product)
                                {
                                    if (!list_all_product.Contains(product))
                                    {
                                        list_all_product.Add(product);
                                        return;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    return;
                }
            }).Start();
        }

        /// <summary>
        /// Unlike GetAllSymbolClassifications, this runs on the UI thread through the Dispatcher,
        /// so the QuoteAPI query blocks the UI while it runs. The level that is built depends on
        /// the first empty parameter, matching the tag split done by GetChildItem.
        /// </summary>
        private void GetSymbolClassifications2(string param1 = "", string param2 = "", string param3 = "", string param4 = "", string param5 = "")
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                try
                {
                    if (param1 == "")
                    {
                        if (m_param1 == "")
                        {
                            return;
                        }
                        param1 = m_param1;
                    }

                    string s = QuoteAPI.GetSymbolClassifications(param1, param2, param3, param4, param5);

                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[GetSymbolClassifications2] m_param1=" + param1 + " s=" + s);

                    // An empty answer leaves the tree and the grid as they are.
                    if (s == "")
                    {
                        return;
                    }

                    string[] a = s.Split('|');
                    // A query with only param1 rebuilds the root level and resets m_treeViewItem.
                    // A query with param2 fills the node being expanded. A query with param3 loads
                    // that product's months.
                    if (string.IsNullOrEmpty(param2))
                    {
                        this.treeView.Items.Clear();
                        m_treeViewItem = null;
                        foreach (var item in a)
                        {
                            string[] fields = item.Split(',');
                            string key = fields[0];
                            // The option markers "(權)" and "(权)" are removed from the root labels.
                            string value = fields[1].Replace("(權)", "").Replace("(权)", "");

                            TreeViewItem tvi = new TreeViewItem();
                            tvi.Header = value;
                            // Tags accumulate keys: a root holds "param1,key" and each child
                            // appends ",key". For example, root "OPT,A" gives child "OPT,A,B", and
                            // GetChildItem turns that three-part tag into a product-level query.
                            tvi.Tag = param1 + "," + key;

                            // A placeholder child with an empty Tag makes the expander visible
                            // before children are loaded. GetChildItem removes it on first
                            // expansion.
                            TreeViewItem tvi2 = new TreeViewItem();
                            tvi2.Tag = "";
                            tvi2.Header = "";
                            tvi.Items.Add(tvi2);

                            this.treeView.Items.Add(tvi);
                        }
                    }
                    else if (string.IsNullOrEmpty(param3))
                    {
                        // m_treeViewItem must be the node being expanded, as set by Expander_Click
                        // or treeView_SelectedItemChanged. With no such node, the answer is
                        // dropped.
                        if (m_treeViewItem == null)
                            return;
                        m_treeViewItem.Items.Clear();
                        foreach (var item in a)
                        {
                            string[] fields = item.Split(',');
                            string key = fields[0];
                            string value = fields[1];

                            TreeViewItem tvi = new TreeViewItem();
                            tvi.Header = value;
                            // Second-level children get no placeholder, so they show no expander
                            // and load only when selected.
                            tvi.Tag = m_treeViewItem.Tag.ToString() + "," + key;
                            m_treeViewItem.Items.Add(tvi);

                            //expand
                            m_treeViewItem.IsExpanded = true;
                        }
                    }
                    else if (string.IsNullOrEmpty(param4))
                    {
                        // At the product level the grid is emptied first. ChangeProduct then reads
                        // months using m_param2, which GetChildItem has just set to this param2.
                        settingDatas.Clear();
                        ChangeProduct(param3);

                        // This runs at ContextIdle so the new child items exist before the first
                        // one is selected and expanded.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                        {
                            try
                            {
                                //select the first item
                                if (m_treeViewItem != null && m_treeViewItem.Items.Count > 0)
                                {
                                    var tvi = m_treeViewItem.Items[0] as TreeViewItem;
                                    m_treeViewItem = tvi;
                                    tvi.IsSelected = true;
                                    GetChildItem(m_treeViewItem);
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Exception(this, ex);
                            }
                        }));
                    }
                }
                catch (Exception e)
                {
                    Logger.Exception(this, e);
                }
            }));
        }

        /// <summary>
        /// Selecting a list item takes the product key from the item's Tag and reloads the months
        /// for it.
        /// </summary>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // m_symbol is cleared first, so DCOREGREEKS.RSP messages for the previous product
                // stop matching while the new months load.
                m_symbol = "";
                if (listBox.SelectedItem == null)
                {
                    return;
                }
                var item = listBox.SelectedItem as ListBoxItem;
                m_product = item.Tag.ToString();
                ChangeProduct(m_product);
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// This fills dict_month_product with month to product key, one per non-"HOT" month, using
        /// the first call symbol found. It also sets the static optionType from that symbol's
        /// exchange prefix.
        /// </summary>
        private void ChangeProduct(string product)
        {
            //get month
            string s = QuoteAPI.GetSymbolClassifications(m_param1, m_param2, product, "", "");

            // Cleared before the empty check, so an empty month list returns with no months and
            // without reloading parameters.
            dict_month_product.Clear();
            if (s == "")
            {
                return;
            }

            // Each entry must have at least two comma-separated fields, because fields[1] is read
            // even though only the key is used.
            string[] a = s.Split('|');
            foreach (var item in a)
            {
                string[] fields = item.Split(',');
                string key = fields[0];
                string value = fields[1];
                if (!key.Contains("HOT"))
                {
                    string monthKey = key;
                    // Passing "Call" as the fifth level lists the month's call symbols, and one of
                    // them is enough to derive the product key.
                    string callClassifications = QuoteAPI.GetSymbolClassifications(m_param1, m_param2, product, key, "Call");
                    if (callClassifications != "")
                    {
                        string[] callEntries = callClassifications.Split('|');
                        foreach (var callEntry in callEntries)
                        {
                            string[] callFields = callEntry.Split(',');
                            string callSymbol = callFields[0];
                            // m_symbol ends as the last call symbol inspected. The DCOREGREEKS.RSP
                            // handler matches incoming symbols against it.
                            m_symbol = callSymbol;
                            string[] arr = callSymbol.Split('.');
                            if (arr.Length > 4)
                            {
                                // For a symbol P0.P1.P2.P3.P4, the key is P2.P3.P4. If SetPRIADJ
                                // is X and P3 is MX, the key becomes P2.M.P4, because Replace
                                // removes every X in P3, not only the suffix.
                                string product2 = arr[2] + "." + arr[3] + "." + arr[4];
                                string post_string = TCoreAPI.Util.GetInstrumentInfo(callSymbol).SetPRIADJ;
                                if (post_string != "" && arr[3].EndsWith(post_string))
                                {
                                    product2 = arr[2] + "." + arr[3].Replace(post_string, "") + "." + arr[4];
                                }
                                // Later symbols of the same month are never reached, because the
                                // break below stops after this one.
                                dict_month_product[monthKey] = product2;

                                // The exchange class is the first three segments, such as
                                // "TC.O.DCE". It is looked up in the tables filled in the
                                // constructor, and an unknown class yields OptionType.None.
                                string symbolClass = arr[0] + "." + arr[1] + "." + arr[2];
                                int type = 0;
                                dict_symbol_type.TryGetValue(symbolClass, out type);
                                switch (type)
                                {
                                    case 1:
                                        optionType = OptionType.Future;
                                        break;
                                    case 2:
                                        optionType = OptionType.Stock;
                                        break;
                                    case 3:
                                        optionType = OptionType.Index;
                                        break;
                                    default:
                                        optionType = OptionType.None;
                                        break;
                                }
                                // One matching call symbol per month is enough, so the scan stops
                                // at the first symbol with at least five segments.
                                break;
                            }
                        }
                    }
                }
            }

            // Runs even when no month produced a product. GetGreeksSetting then reads only the
            // product-level entry and re-enables the controls in its final callback.
            GetGreeksSetting();
        }

        private void GetAllGreeksSetting()
        {
            new Thread(() =>
            {

            }).Start();
        }

        /// <summary>
        /// This reloads the product-level and per-month parameters from the engine on a worker
        /// thread. It clears both caches first, so edits made before this call that were not
        /// applied are lost.
        /// </summary>
        void GetGreeksSetting()
        {
            // The list, tree and stackPanel stay locked until the reload finishes, so a second
            // selection cannot start another reload over the caches cleared here.
            stackPanel.IsEnabled = false;
            listBox.IsHitTestVisible = false;
            dict_product_greeksParam.Clear();
            settingDatas.Clear();

            treeView.IsEnabled = false;
            // Reads go to the engine off the UI thread. Everything touching controls is marshalled
            // back through the Dispatcher.
            new Thread(() =>
            {
                try
                {
                    // The product-level entry is read with greeksID alone. An empty GreeksName is
                    // filled in with the ID.
                    GreeksParameters greeksParam = Common.Get_TCQuoteAdvAPILib_GreeksParameters();
                    MainContent.QuoteAdvAPI.GetGreeksOptions(greeksID, (int)optionType, greeksParam);
                    if (string.IsNullOrEmpty(greeksParam.GreeksName))
                    {
                        greeksParam.GreeksName = greeksID;
                    }

                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "===========GetGreeksOptions " + greeksID + " Model=" + greeksParam.Model + " UnderlyingType=" + greeksParam.UnderlyingType + " AveragedVolatility=" + greeksParam.AveragedVolatility + " VolatilityForCalculation=" + greeksParam.VolatilityForCalculation + " InterestRate=" + greeksParam.InterestRate + " ExtCommands=" + greeksParam.ExtCommands);

                    // The product-level entry is keyed by the option type name, such as "Future",
                    // so it cannot collide with month keys, which contain dots. SaveTemplate skips
                    // it for the same reason.
                    dict_product_greeksParam[optionType.ToString()] = greeksParam;
                    bool needChangeModel = false;
                    foreach (var key in dict_month_product.Keys)
                    {
                        string value = dict_month_product[key];

                        GreeksParameters greeksParam2 = Common.Get_TCQuoteAdvAPILib_GreeksParameters();
                        // Month reads use greeksID:productKey with the same option type, matching
                        // the key SetGreeksSetting writes.
                        MainContent.QuoteAdvAPI.GetGreeksOptions(greeksID + ":" + value, (int)optionType, greeksParam2);
                        if (string.IsNullOrEmpty(greeksParam2.GreeksName))
                        {
                            greeksParam2.GreeksName = greeksID;
                        }
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "===========GetGreeksOptions " + greeksID + ":" + value + " Model=" + greeksParam2.Model + " UnderlyingType=" + greeksParam2.UnderlyingType + " AveragedVolatility=" + greeksParam2.AveragedVolatility + " VolatilityForCalculation=" + greeksParam2.VolatilityForCalculation + " InterestRate=" + greeksParam2.InterestRate + " ExtCommands=" + greeksParam2.ExtCommands);

                        // The object is stored before the fallback below, so the values copied
                        // into it also appear in the cache that Apply sends.
                        dict_product_greeksParam[value] = greeksParam2;
                        {
                            // If any of the four indexes is 0, the month takes the whole
                            // product-level set, including rate and ExtCommands. It does not mix
                            // values field by field.
                            if (greeksParam2.Model == 0 || greeksParam2.UnderlyingType == 0 || greeksParam2.AveragedVolatility == 0 || greeksParam2.VolatilityForCalculation == 0)
                            {
                                // For example, a month read with Model 0 and its own rate takes
                                // the product-level Model, both types, AveragedVolatility, rate
                                // and ExtCommands, replacing its own rate.
                                greeksParam2.Model = dict_product_greeksParam[optionType.ToString()].Model;
                                greeksParam2.UnderlyingType = dict_product_greeksParam[optionType.ToString()].UnderlyingType;
                                greeksParam2.AveragedVolatility = dict_product_greeksParam[optionType.ToString()].AveragedVolatility;
                                greeksParam2.VolatilityForCalculation = dict_product_greeksParam[optionType.ToString()].VolatilityForCalculation;
                                greeksParam2.InterestRate = dict_product_greeksParam[optionType.ToString()].InterestRate;
                                greeksParam2.ExtCommands = dict_product_greeksParam[optionType.ToString()].ExtCommands;
                            }
                        }

                        // The row keeps the month key, the product key and the source ID. The grid
                        // handlers use its Product to find this cached object.
                        GreeksSettingData d = new GreeksSettingData(key, dict_month_product[key], greeksID);
                        d.Model = greeksParam2.Model;
                        d.UnderlyingType = greeksParam2.UnderlyingType;
                        d.AveragedVolatility = greeksParam2.AveragedVolatility;
                        // Only 2, 9, 10, 11 and 12 are kept as averaged-volatility choices. Any
                        // other stored value is shown and later saved as 10.
                        if (d.AveragedVolatility != 2 && d.AveragedVolatility != 9 && d.AveragedVolatility != 10 && d.AveragedVolatility != 11 && d.AveragedVolatility != 12)
                        {
                            d.AveragedVolatility = 10;
                        }
                        d.VolatilityForCalculation = greeksParam2.VolatilityForCalculation;
                        // InterestRate is a long scaled by 10^10, so this row shows a fraction.
                        // For example, 500000000 / 10^10 = 0.05.
                        d.InterestRate = (double)greeksParam2.InterestRate / 10000000000;
                        // Only the first character of ExtCommands is tested, so an AutoRate field
                        // of "1" checks the row's box.
                        if (greeksParam2.ExtCommands.StartsWith("1"))
                        {
                            d.AutoRate = 1;
                        }
                        else
                        {
                            d.AutoRate = 0;
                        }
                        // Field 1 of ExtCommands is the update frequency. A missing, non-numeric
                        // or non-positive value becomes 1, so the UpdateFreq combo never binds to
                        // index 0 from here.
                        var arr = greeksParam2.ExtCommands.Replace("||", "|").Split('|');
                        // For example, "0||3||1" becomes "0|3|1" and gives frequency 3, while "1"
                        // alone has no field 1 and gives 1.
                        int updateFreq = 0;
                        if (arr.Length > 1)
                        {
                            int.TryParse(arr[1], out updateFreq);
                        }
                        if (updateFreq <= 0)
                        {
                            updateFreq = 1;
                        }
                        d.UpdateFreq = updateFreq;

                        // Rows are added on the UI thread because settingDatas is bound to the
                        // grid. This callback runs on a worker thread.
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                        {
                            try
                            {
                                settingDatas.Add(d);
                                // Controls disabled at the start of GetGreeksSetting are
                                // re-enabled when the last month row arrives. If no months
                                // exist, the final callback below re-enables them.
                                if (settingDatas.Count == dict_month_product.Keys.Count)
                                {
                                    treeView.IsEnabled = true;
                                    // A fresh load has no edits, so Apply and Restore are
                                    // disabled. The final callback may still enable Apply through
                                    // GetGreeksStatus.
                                    btn_apply.IsEnabled = false;
                                    btn_restore.IsEnabled = false;

                                    stackPanel.IsEnabled = true;
                                    listBox.IsHitTestVisible = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Exception(this, ex);
                            }
                        }));

                        // Outside DCore, a missing model list forces every month to Model 1. The
                        // apply that follows pushes the change to the engine without the user
                        // clicking Apply.
                        if (greeksID.StartsWith("DCore") == false)
                        {
                            // The forced model is set after the row was queued. The queued object
                            // is the same instance, so the grid still shows Model 1.
                            if (bModel_Add_5_6_7 == false && d.Model != 1)
                            {
                                needChangeModel = true;
                                d.Model = 1;
                            }
                        }
                    }
                    // Queued at the same ContextIdle priority after every row, so it runs once all
                    // rows are in the grid.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        try
                        {
                            if (dict_month_product.Count == 0)
                            {
                                treeView.IsEnabled = true;
                                stackPanel.IsEnabled = true;
                                listBox.IsHitTestVisible = true;
                            }
                            // The forced Model 1 changes go to the engine at once, through the
                            // same Apply path the button uses.
                            if (bModel_Add_5_6_7 == false)
                            {
                                if (needChangeModel)
                                {
                                    btn_apply_Click(null, null);
                                }
                            }

                            GetGreeksStatus();
                        }
                        catch (Exception ex)
                        {
                            Logger.Exception(this, ex);
                        }
                    }));
                }
                catch (Exception e)
                {
                    Logger.Exception(this, e);
                }
            }).Start();
        }

        /// <summary>
        /// Reads the engine status for the radio labels. It then either opens the shared quote
        /// connection or, when classifications are already known, fills the tree directly.
        /// </summary>
        private void GreeksSettingWindow2_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                GetGreeksStatus();
                // QuoteAPI is static and created once. The tree loads only after
                // OnSymbolClassificationsUpdate sets the ready flag.
                if (QuoteAPI == null)
                {
                    // The connection is created off the UI thread. Its classification event later
                    // drives the tree load.
                    new Thread(() =>
                    {
                        // When GreeksSettingWindow.GetGreeksSource returns no account, no
                        // connection is made and the tree stays empty.
                        GreeksSettingWindow.QuoteWrapperAccount account2 = GreeksSettingWindow.GetGreeksSource();
                        if (account2 == null)
                        {
                            return;
                        }
                        QuoteAPI = new TCQuoteAPIEx();
                        QuoteAPI.SourceIndex = account2.SourceIndex;

                        // The handler is attached before Create and Start, so it is in place
                        // before the connection runs. It stays bound to this window instance.
                        QuoteAPI.OnSymbolClassificationsUpdate += new _ITCQuoteWrapperAPIExEvents_OnSymbolClassificationsUpdateEventHandler(QuoteAPI_OnSymbolClassificationsUpdate);
                        QuoteAPI.Create(account2.Server, account2.Port, account2.Account, account2.Password, 4);
                        QuoteAPI.SetOption(TCQuoteWrapperAPILib.EnumTCQuoteOption.PermanentConnection, "1");
                        QuoteAPI.SetOption(TCQuoteWrapperAPILib.EnumTCQuoteOption.CheckHeartBeat, "1");
                        QuoteAPI.Start();
                    }).Start();

                }
                else if (symbolClassisifationsReady)
                {
                    // Classifications were already loaded by an earlier window instance through
                    // the static QuoteAPI, so the tree is filled directly.
                    GetSymbolClassifications2("", "", "", "", "");
                    // The background product scan restarts, clearing list_all_product first, so
                    // Apply to all targets this root's products.
                    GetAllSymbolClassifications();
                    //expand and select first item

                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        try
                        {
                            //select the first item
                            if (treeView.Items.Count > 0)
                            {
                                var tvi = treeView.Items[0] as TreeViewItem;
                                tvi.IsExpanded = true;
                                m_treeViewItem = tvi;
                                tvi.IsSelected = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Exception(this, ex);
                        }
                    }));
                }

                // Without the model feature, only "-" and "Model 1" remain. The index is
                // recomputed after each removal, so items are removed from the copy in order until
                // only those two are left.
                if (EnableGreeksSettingModel == "0")
                {
                    foreach (var item in comboBox_setting_model.Items.Cast<ComboBoxItem>().ToList())
                    {
                        int idx = comboBox_setting_model.Items.IndexOf(item);
                        if (idx > 1)
                        {
                            comboBox_setting_model.Items.Remove(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Sets the shared ready flag, then moves the tree load onto the UI thread through the
        /// Dispatcher.
        /// </summary>
        private void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QuoteAPI_OnSymbolClassificationsUpdate]");
                symbolClassisifationsReady = true;
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    // This guard keeps repeated classification updates from rebuilding a tree that
                    // is already filled.
                    if (treeView.Items.Count == 0)
                    {
                        GetSymbolClassifications2("", "", "", "", "");
                        GetAllSymbolClassifications();

                        //expand and select first item

                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                        {
                            try
                            {
                                //select the first item
                                if (treeView.Items.Count > 0)
                                {
                                    var tvi = treeView.Items[0] as TreeViewItem;
                                    tvi.IsExpanded = true;
                                    m_treeViewItem = tvi;
                                    tvi.IsSelected = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Exception(this, ex);
                            }
                        }));
                    }
                }));
            }
            catch (Exception e)
            {
                Logger.Exception(this, e);
            }
        }

        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
        }

        /// <summary>
        /// Wires the window template's close button and title bar. A part that the template lacks
        /// is skipped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            var btn_Close = this.GetTemplateChild("PART_Close") as Button;
            if (btn_Close != null)
            {
                btn_Close.Click += new RoutedEventHandler(btn_close_Click);
            }
            var bdr_headerbar = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr_headerbar != null)
            {
                bdr_headerbar.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }

        void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed, and the exception is
                // logged.
                DragMove();
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        void btn_close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Writes one product's parameters on its own thread. greeksID and optionType are read when
        /// the thread runs, and separate calls are not ordered against each other.
        /// </summary>
        private void SetGreeksSetting(GreeksParameters greeksParam, string product)
        {
            new Thread(() =>
            {
                try
                {
                    // The key matches the month form read in GetGreeksSetting, so a later reload
                    // reads back what was written here.
                    MainContent.QuoteAdvAPI.SetGreeksOptions(greeksID + ":" + product, (int)optionType, greeksParam);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "===========SetGreeksOptions " + greeksID + ":" + product + " Model=" + greeksParam.Model + " UnderlyingType=" + greeksParam.UnderlyingType + " AveragedVolatility=" + greeksParam.AveragedVolatility + " VolatilityForCalculation=" + greeksParam.VolatilityForCalculation + " InterestRate=" + greeksParam.InterestRate + " ExtCommands=" + greeksParam.ExtCommands);
                    return;
                }
                catch (Exception ex)
                {
                    Logger.Exception(this, ex);
                }
            }).Start();
        }

        /// <summary>
        /// The combo's selected index is stored as the Model value, so the item order must match
        /// the engine's model numbers. For example, index 2 writes Model 2.
        /// </summary>
        private void comboBox_model_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Tag must hold the row's GreeksSettingData. Without it, or without a cache entry
                // for its product, nothing changes.
                ComboBox cb = sender as ComboBox;
                if (cb.Tag == null)
                    return;
                GreeksSettingData d = cb.Tag as GreeksSettingData;
                if (!dict_product_greeksParam.ContainsKey(d.Product))
                    return;
                var greeksParam = dict_product_greeksParam[d.Product];

                // Only a different value marks the window dirty, so reselecting the stored value
                // does not enable Apply.
                if (greeksParam.Model != cb.SelectedIndex)
                {
                    greeksParam.Model = cb.SelectedIndex;
                    btn_apply.IsEnabled = true;
                    btn_restore.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Follows the same index-to-value rule as the model combo, and also copies a tooltip from
        /// the selected item.
        /// </summary>
        private void comboBox_underlyingType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox cb = sender as ComboBox;
                if (cb.Tag == null)
                    return;
                GreeksSettingData d = cb.Tag as GreeksSettingData;
                if (!dict_product_greeksParam.ContainsKey(d.Product))
                    return;
                var greeksParam = dict_product_greeksParam[d.Product];

                if (greeksParam.UnderlyingType != cb.SelectedIndex)
                {
                    greeksParam.UnderlyingType = cb.SelectedIndex;
                    btn_apply.IsEnabled = true;
                    btn_restore.IsEnabled = true;
                }

                //tooltip
                ComboBoxItem selectedItem = cb.SelectedItem as ComboBoxItem;
                // A selected item without tooltip text clears the combo's tooltip.
                if (selectedItem.ToolTip != null && !string.IsNullOrEmpty(selectedItem.ToolTip.ToString()))
                {
                    cb.ToolTip = selectedItem.ToolTip.ToString();
                }
                else
                {
                    cb.ToolTip = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Stores the index as AveragedVolatility. GetGreeksSetting maps stored values other than 2
        /// and 9 to 12 onto 10 before rows are shown.
        /// </summary>
        private void comboBox_averagedVolatility_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox cb = sender as ComboBox;
                if (cb.Tag == null)
                    return;
                GreeksSettingData d = cb.Tag as GreeksSettingData;
                if (!dict_product_greeksParam.ContainsKey(d.Product))
                    return;
                var greeksParam = dict_product_greeksParam[d.Product];

                if (greeksParam.AveragedVolatility != cb.SelectedIndex)
                {
                    greeksParam.AveragedVolatility = cb.SelectedIndex;
                    btn_apply.IsEnabled = true;
                    btn_restore.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Stores the index as VolatilityForCalculation. Value 3 also gets an explanatory tooltip.
        /// </summary>
        private void comboBox_volatilityForCalculation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox cb = sender as ComboBox;
                if (cb.Tag == null)
                    return;
                GreeksSettingData d = cb.Tag as GreeksSettingData;
                if (!dict_product_greeksParam.ContainsKey(d.Product))
                    return;
                var greeksParam = dict_product_greeksParam[d.Product];

                if (greeksParam.VolatilityForCalculation != cb.SelectedIndex)
                {
                    greeksParam.VolatilityForCalculation = cb.SelectedIndex;
                    btn_apply.IsEnabled = true;
                    btn_restore.IsEnabled = true;
                }

                //tooltip
                if (greeksParam.VolatilityForCalculation == 3)
                {
                    cb.ToolTip = (Func.GetResource("APPM.k30053.ToolTip", "理论价使用ATM Vol.")).ToString();
                }
                else
                {
                    cb.ToolTip = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Grid rate edits are fractions, not percents. For example, 0.05678 becomes 0.0567 and is
        /// stored as 567000000.
        /// </summary>
        private void doubleUpDown_rate_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                DecimalUpDown cb = sender as DecimalUpDown;
                if (cb.Tag == null)
                    return;
                GreeksSettingData d = cb.Tag as GreeksSettingData;
                var greeksParam = dict_product_greeksParam[d.Product];

                decimal d2 = (decimal)cb.Value;
                d2 = decimal.Truncate(d2 * 10000);
                d2 = d2 / 10000;
                // The fraction is truncated to four decimals (two decimals of percent), then
                // multiplied by 10^10 without the /100 used in the dialog handlers.
                long v = (long)(d2 * 10000000000);
                if (greeksParam.InterestRate != v)
                {
                    greeksParam.InterestRate = v;
                    btn_apply.IsEnabled = true;
                    btn_restore.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Writes the box as "1" or "0" into ExtCommands field 0. SetExtCommands enables Apply when
        /// the value changes or padding was added.
        /// </summary>
        private void checkBox_autoRate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CheckBox cb = sender as CheckBox;
                if (cb.Tag == null)
                    return;
                GreeksSettingData d = cb.Tag as GreeksSettingData;
                var greeksParam = dict_product_greeksParam[d.Product];

                string v = cb.IsChecked.GetValueOrDefault() ? "1" : "0";
                SetExtCommands(greeksParam, AutoRate, v);
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Restore drops cached edits by reading every month again from the engine.
        /// </summary>
        private void btn_restore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btn_apply.IsEnabled = false;
                btn_restore.IsEnabled = false;
                GetGreeksSetting();
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Only month entries are sent. The product-level entry keyed by the option type name is
        /// never written back.
        /// </summary>
        private void btn_apply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btn_apply.IsEnabled = false;
                btn_restore.IsEnabled = false;

                // For example, month key K with product key X.Y.K leaves _product as X.Y.
                string _product = "";
                foreach (var key in dict_month_product.Keys)
                {
                    var value = dict_month_product[key];
                    {
                        // _product holds the value from the last month iterated, with ".month"
                        // removed. The broadcast therefore names a single product.
                        _product = value.Replace("." + key, "");
                        if (dict_product_greeksParam.ContainsKey(value))
                        {
                            SetGreeksSetting(dict_product_greeksParam[value], value);
                        }
                    }
                }

                // When the source changes, the broadcast has an empty product so every product
                // refreshes. Otherwise it names only _product.
                if (greeksIDChanged)
                {
                    new Thread(() =>
                    {
                        // The 2 s wait gives the SetGreeksOptions threads started above time to
                        // run before other listeners are told to reload. The threads are not
                        // awaited.
                        Thread.Sleep(2000);
                        MemberLoginAPI api = MainContent.memberAPI;
                        object retmsg = "";
                        api.TopicPublish("App_UpdateGreeksSetting", 0, "", ref retmsg);
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[btn_apply_Click] App_UpdateGreeksSetting");
                    }).Start();
                }
                else
                {
                    new Thread(() =>
                    {
                        Thread.Sleep(2000);
                        MemberLoginAPI api = MainContent.memberAPI;
                        object retmsg = "";
                        api.TopicPublish("App_UpdateGreeksSetting", 0, _product, ref retmsg);
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[btn_apply_Click] App_UpdateGreeksSetting " + _product);
                    }).Start();
                }
                // This switches the engine after the settings writes were queued, then refreshes
                // the status labels.
                if (greeksIDChanged)
                {
                    btn_enableGreeks_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Clearing the selection keeps rows unselected. The nested SelectionChanged this raises
        /// sets -1 again and changes nothing further.
        /// </summary>
        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //clear all select
            dataGrid.SelectedIndex = -1;
        }

        /// <summary>
        /// The index is written as text into ExtCommands field 1; for example, index 3 writes "3".
        /// GetGreeksSetting reads a value of 0 or less back as 1.
        /// </summary>
        private void comboBox_updateFreq_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox cb = sender as ComboBox;
                if (cb.Tag == null)
                    return;
                GreeksSettingData d = cb.Tag as GreeksSettingData;
                if (!dict_product_greeksParam.ContainsKey(d.Product))
                    return;
                var greeksParam = dict_product_greeksParam[d.Product];

                SetExtCommands(greeksParam, Freq, cb.SelectedIndex.ToString());
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Opens the model dialog for one row. temp_greeksParam is set before the controls are
        /// filled, so any of this class's change handlers that fire while filling write the shown
        /// values into that cached object.
        /// </summary>
        private void btn_modelSetting_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Button btn = sender as Button;
                temp_button = btn;
                GreeksSettingData d = btn.Tag as GreeksSettingData;
                // The row's product must already be in the cache, which GetGreeksSetting fills
                // before the row appears.
                temp_greeksParam = dict_product_greeksParam[d.Product];
                Logger.Debug(this, "[btn_modelSetting_Click] Product=" + d.Product + " ExtCommands=" + temp_greeksParam.ExtCommands);

                // This padded copy is local, and the cached ExtCommands is not changed here. For
                // example, "0||1" gains "1", "0", "0", "25" and "0.1,0.3,0,0".
                List<string> arr_extCommands = temp_greeksParam.ExtCommands.Replace("||", "|").Split('|').ToList();
                string[] extDefaults = { "0", "1", "1", "0", "0", "25", "0.1,0.3,0,0" };
                while (arr_extCommands.Count < extDefaults.Length)
                {
                    arr_extCommands.Add(extDefaults[arr_extCommands.Count]);
                }
                // An unparsable day type shows index 1.
                int dayType2 = 0;
                if (int.TryParse(arr_extCommands[DateType], out dayType2))
                {
                    comboBox_setting_dayType.SelectedIndex = dayType2;
                }
                else
                {
                    comboBox_setting_dayType.SelectedIndex = 1;
                }
                int Days2 = 0;
                //Days=0 => calculate trade days
                if (int.TryParse(arr_extCommands[Days], out Days2))
                {
                    // Days = 0 means the trading days of the current calendar year are counted for
                    // this product, from yyyy0101 to yyyy1231.
                    if (Days2 == 0)
                    {
                        string year = DateTime.Now.ToString("yyyy", System.Globalization.CultureInfo.InvariantCulture);
                        int d1 = 0;
                        int.TryParse(year + "0101", out d1);
                        int d2 = 0;
                        int.TryParse(year + "1231", out d2);
                        int days = TCoreAPI.Quote.GetTradeingDays(MainContent.QuoteAPI, "TC.O." + d.Product, d1, d2);

                        textBox_setting_day.Text = days.ToString();
                    }
                    else
                    {
                        textBox_setting_day.Text = Days2.ToString();
                    }
                }
                else
                {
                    // An unparsable Days field is treated like 0 and also shows this year's
                    // trading-day count for the product.
                    string year = DateTime.Now.ToString("yyyy", System.Globalization.CultureInfo.InvariantCulture);
                    int d1 = 0;
                    int.TryParse(year + "0101", out d1);
                    int d2 = 0;
                    int.TryParse(year + "1231", out d2);
                    int days = TCoreAPI.Quote.GetTradeingDays(MainContent.QuoteAPI, "TC.O." + d.Product, d1, d2);
                    textBox_setting_day.Text = days.ToString();
                }
                if (bModel_Add_5_6_7)
                {
                    //model
                    if (temp_greeksParam.Model >= 0 && temp_greeksParam.Model <= comboBox_setting_model.Items.Count)
                    {
                        // Model values from 0 up to the item count are shown. Other values leave
                        // the previous selection in place.
                        comboBox_setting_model.SelectedIndex = temp_greeksParam.Model;
                    }
                }
                // Any Discount value other than "0", including an empty one, checks the box.
                if (arr_extCommands[Discount] == "0")
                {
                    checkBox_discount.IsChecked = false;
                }
                else
                {
                    checkBox_discount.IsChecked = true;
                }
                int discountLimit = 0;
                // An unparsable limit in field 5 shows 25, matching the padding default.
                if (int.TryParse(arr_extCommands[5], out discountLimit))
                {
                    intUpDown_setting_day2.Value = discountLimit;
                }
                else
                {
                    intUpDown_setting_day2.Value = 25;
                }
                // The dialog and its mask are shown before the remaining fields are filled.
                border_modelSetting.Visibility = Visibility.Visible;
                border_mask.Visibility = Visibility.Visible;

                // These defaults of 10%, 30% and 10 days show when field 6 is empty or partial.
                // Parsed parts below override them.
                intUpDown_weekend.Value = 10;
                intUpDown_holiday.Value = 30;
                intUpDown_avgHoliday.Value = 10;
                checkBox_weekend.IsChecked = false;
                checkBox_holiday.IsChecked = false;
                checkBox_all_month.IsChecked = false;
                // Field 6 is split on ',' and each part present overrides its default. Parts
                // beyond the fifth are ignored.
                if (arr_extCommands[HolidayParam] != "")
                {
                    var arr_str = arr_extCommands[HolidayParam].Split(',');
                    for (int i = 0; i < arr_str.Length; i++)
                    {
                        if (i == 0)
                        {
                            double d2;
                            if (double.TryParse(arr_str[i], out d2))
                            {
                                // Stored fractions become percents. For example, "0.1,0.3,1,0,12"
                                // shows 10%, 30%, weekend on, holiday off and 12 days.
                                intUpDown_weekend.Value = (int)(d2 * 100);
                            }
                        }
                        else if (i == 1)
                        {
                            double d2;
                            if (double.TryParse(arr_str[i], out d2))
                            {
                                intUpDown_holiday.Value = (int)(d2 * 100);
                            }
                        }
                        else if (i == 2)
                        {
                            if (arr_str[i] == "1")
                            {
                                checkBox_weekend.IsChecked = true;
                            }
                            else
                            {
                                checkBox_weekend.IsChecked = false;
                            }
                        }
                        else if (i == 3)
                        {
                            if (arr_str[i] == "1")
                            {
                                checkBox_holiday.IsChecked = true;
                            }
                            else
                            {
                                checkBox_holiday.IsChecked = false;
                            }
                        }
                        else if (i == 4)
                        {
                            int i2;
                            if (int.TryParse(arr_str[i], out i2))
                            {
                                intUpDown_avgHoliday.Value = i2;
                            }
                        }
                    }
                }
                // The dialog shows the rate as a percent truncated to two decimals. For example,
                // 500000000 * 100 / 10^10 = 5.00, and a stored value giving 5.678 shows as 5.67.
                decimal rate = (decimal)temp_greeksParam.InterestRate * 100 / 10000000000;
                rate = decimal.Truncate(rate * 100);
                rate = rate / 100;
                doubleUpDown_rate.Value = rate;

                // Only the Custom day type (index 3) allows discounts. For other types, the flags
                // are cleared and written back into ExtCommands at once.
                if (comboBox_setting_dayType.SelectedIndex != 3)
                {
                    checkBox_discount.IsEnabled = false;
                    checkBox_weekend.IsEnabled = false;
                    checkBox_holiday.IsEnabled = false;
                    checkBox_discount.IsChecked = false;
                    checkBox_weekend.IsChecked = false;
                    checkBox_holiday.IsChecked = false;

                    // Writing the cleared flags back turns off any discounts stored for a
                    // non-custom day type.
                    if (temp_greeksParam != null)
                    {
                        string discount = "0";
                        if (checkBox_discount.IsChecked == true)
                        {
                            discount = "1";//Discount
                        }
                        SetExtCommands(temp_greeksParam, Discount, discount);

                        // This write has only four parts and omits the average holiday days that
                        // btn_save_Click appends as a fifth.
                        string weekendDiscount = (((double)intUpDown_weekend.Value / 100)).ToString();
                        string holidayDiscount = (((double)intUpDown_holiday.Value / 100)).ToString();
                        int weekend = checkBox_weekend.IsChecked == true ? 1 : 0;
                        int holiday = checkBox_holiday.IsChecked == true ? 1 : 0;
                        SetExtCommands(temp_greeksParam, HolidayParam, weekendDiscount + "," + holidayDiscount + "," + weekend + "," + holiday);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// ExtCommands is a "||"-joined list indexed by AutoRate, Freq, DateType, Days, Discount,
        /// DiscountLimit and HolidayParam. A list shorter than seven fields is padded with defaults
        /// before the write, so later index reads stay in range.
        /// </summary>
        private void SetExtCommands(GreeksParameters greeksParam, int type, string val)
        {
            // This check always passes because AutoRate is 0 and every type passed in is at least
            // 0.
            if (type >= AutoRate)
            {
                // An empty ExtCommands splits into one empty field, so it takes the one-field
                // branch below and field 0 stays empty.
                var arr_temp = greeksParam.ExtCommands.Replace("||", "|").Split('|').ToList();
                bool changed = false;
                if (arr_temp.Count < HolidayParam + 1)
                {
                    changed = true;
                    // Default fields are "0", "1", "1", "0", "0", "25" and "0.1,0.3,0,0". Each
                    // branch below appends only the tail that is missing. For example, a two-field
                    // list gains "1", "0", "0", "25" and "0.1,0.3,0,0".
                    if (arr_temp.Count == 0)
                    {
                        arr_temp.Add("0");
                        arr_temp.Add("1");
                        arr_temp.Add("1");
                        arr_temp.Add("0");
                        arr_temp.Add("0");
                        arr_temp.Add("25");
                        arr_temp.Add("0.1,0.3,0,0");

                    }
                    else if (arr_temp.Count == 1)
                    {
                        arr_temp.Add("1");
                        arr_temp.Add("1");
                        arr_temp.Add("0");
                        arr_temp.Add("0");
                        arr_temp.Add("25");
                        arr_temp.Add("0.1,0.3,0,0");

                    }
                    else if (arr_temp.Count == 2)
                    {
                        arr_temp.Add("1");
                        arr_temp.Add("0");
                        arr_temp.Add("0");
                        arr_temp.Add("25");
                        arr_temp.Add("0.1,0.3,0,0");
                    }
                    else if (arr_temp.Count == 3)
                    {
                        arr_temp.Add("0");
                        arr_temp.Add("0");
                        arr_temp.Add("25");
                        arr_temp.Add("0.1,0.3,0,0");
                    }
                    else if (arr_temp.Count == 4)
                    {
                        arr_temp.Add("0");
                        arr_temp.Add("25");
                        arr_temp.Add("0.1,0.3,0,0");
                    }
                    else if (arr_temp.Count == 5)
                    {
                        arr_temp.Add("25");
                        arr_temp.Add("0.1,0.3,0,0");
                    }
                    else if (arr_temp.Count == 6)
                    {
                        arr_temp.Add("0.1,0.3,0,0");
                    }
                }
                // A value equal to the current one does not mark the window dirty unless padding
                // happened. Padding alone still rewrites ExtCommands and enables Apply and
                // Restore.
                if (type < arr_temp.Count && arr_temp[type] != val)
                {
                    changed = true;
                    arr_temp[type] = val;
                }
                if (changed)
                {
                    // The list is rejoined with "||". Readers collapse "||" to "|" before
                    // splitting, so both separators parse the same way.
                    greeksParam.ExtCommands = string.Join("||", arr_temp);
                    btn_apply.IsEnabled = true;
                    btn_restore.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// The null check covers the call made while the XAML is still loading, before
        /// textBox_setting_day exists. Only the custom type, index 3, shows the day count and
        /// enables discounts.
        /// </summary>
        private void comboBox_setting_dayType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (textBox_setting_day != null)
            {
                if (comboBox_setting_dayType.SelectedIndex == 3)
                {
                    textBox_setting_day.Visibility = Visibility.Visible;
                    checkBox_discount.IsEnabled = true;
                    checkBox_weekend.IsEnabled = true;
                    checkBox_holiday.IsEnabled = true;
                }
                else
                {
                    textBox_setting_day.Visibility = Visibility.Hidden;
                    checkBox_discount.IsEnabled = false;
                    checkBox_weekend.IsEnabled = false;
                    checkBox_holiday.IsEnabled = false;
                    checkBox_discount.IsChecked = false;
                    checkBox_weekend.IsChecked = false;
                    checkBox_holiday.IsChecked = false;
                    // With a row loaded, the cleared flags are written at once, as
                    // btn_modelSetting_Click does on opening.
                    if (temp_greeksParam != null)
                    {
                        string discount = "0";
                        if (checkBox_discount.IsChecked == true)
                        {
                            discount = "1";//Discount
                        }
                        SetExtCommands(temp_greeksParam, Discount, discount);

                        string weekendDiscount = (((double)intUpDown_weekend.Value / 100)).ToString();
                        string holidayDiscount = (((double)intUpDown_holiday.Value / 100)).ToString();
                        int weekend = checkBox_weekend.IsChecked == true ? 1 : 0;
                        int holiday = checkBox_holiday.IsChecked == true ? 1 : 0;
                        SetExtCommands(temp_greeksParam, HolidayParam, weekendDiscount + "," + holidayDiscount + "," + weekend + "," + holiday);
                    }
                }
            }
        }

        /// <summary>
        /// The discount flag is written only when a day type other than index 0 is selected.
        /// </summary>
        private void checkBox_discount_Click(object sender, RoutedEventArgs e)
        {
            if (temp_greeksParam != null)
            {
                if (comboBox_setting_dayType.SelectedIndex >= 1)
                {
                    string discount = "0";
                    if (checkBox_discount.IsChecked == true)
                    {
                        discount = "1";//Discount
                    }
                    SetExtCommands(temp_greeksParam, Discount, discount);
                }
            }
        }

        private void intUpDown_setting_day2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (temp_greeksParam != null)
            {
                if (comboBox_setting_dayType.SelectedIndex >= 1)
                {
                    // The limit is written only when a day type is selected (index 1 or higher).
                    var discountLimit = intUpDown_setting_day2.Value.ToString();//25
                    SetExtCommands(temp_greeksParam, DiscountLimit, discountLimit);
                }
            }
        }

        /// <summary>
        /// Every parsable edit writes field 3 at once. For example, typing 250 writes 2, then 25,
        /// then 250.
        /// </summary>
        private void textBox_setting_day_TextChanged(object sender, TextChangedEventArgs e)
        {
            int day;
            if (temp_greeksParam != null)
            {
                if (int.TryParse(textBox_setting_day.Text, out day))
                {
                    SetExtCommands(temp_greeksParam, Days, day.ToString());
                }
            }
        }

        private void textBox_setting_day_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only positive-integer text may be typed into the custom day count.
            e.Handled = !TCoreAPI.Util.IsTextAllowed_PosInt(e.Text);
        }

        /// <summary>
        /// Selecting DCore stops the engine through QuoteAccountEX, and any other source starts it.
        /// The status is then read again to refresh the labels and greeksIDChanged.
        /// </summary>
        private void btn_enableGreeks_Click(object sender, RoutedEventArgs e)
        {
            if (greeksID.StartsWith("DCore"))
            {
                QuoteAccountEX.self.StopGreekEngine();
            }
            else
            {
                QuoteAccountEX.self.StartGreekEngine();
            }

            GetGreeksStatus();
        }

        /// <summary>
        /// Reads the engine status and marks the running source's radio with the enabled suffix.
        /// For example, status 0 with greeksID starting "GreeksAdapterIce" sets greeksIDChanged,
        /// enables Apply and labels the DCore radio as enabled.
        /// </summary>
        private void GetGreeksStatus()
        {
            try
            {
                QuoteInfoPageEX.GreekEngineStatus = MainContent.QuoteAdvAPI.GreekEngineStatus();
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[GetGreeksStatus] QuoteAdvAPI.GreekEngineStatus = " + QuoteInfoPageEX.GreekEngineStatus);
                // Status 0 marks DCore as the running source. greeksIDChanged is true when the
                // selected source differs from the running one, which lets Apply switch engines.
                if (QuoteInfoPageEX.GreekEngineStatus == 0)
                {
                    if (greeksID.StartsWith("DCore"))
                    {
                        greeksIDChanged = false;
                        btn_apply.IsEnabled = false;
                    }
                    else
                    {
                        greeksIDChanged = true;
                        btn_apply.IsEnabled = true;
                    }

                    foreach (RadioButton rb in stackPanel_source2.Children)
                    {
                        if (rb.Tag.ToString().StartsWith("DCore"))
                        {
                            rb.Content = (Func.GetResource("GreeksIdDisplayName.OG", "服务器拟合")).ToString() + " (✔" + (Func.GetResource("APPM.k30011", "已启用"))?.ToString() + ")";
                        }
                        else
                        {
                            rb.Content = (Func.GetResource("GreeksIdDisplayName.TG", "本机自定义实时拟合")).ToString();
                        }
                    }
                }
                else
                {
                    // Any status other than 0 counts as the non-DCore engine running.
                    if (greeksID.StartsWith("DCore"))
                    {
                        greeksIDChanged = true;
                        btn_apply.IsEnabled = true;
                    }
                    else
                    {
                        greeksIDChanged = false;
                        btn_apply.IsEnabled = false;
                    }

                    foreach (RadioButton rb in stackPanel_source2.Children)
                    {
                        if (rb.Tag.ToString().StartsWith("DCore"))
                        {
                            rb.Content = (Func.GetResource("GreeksIdDisplayName.OG", "服务器拟合")).ToString();
                        }
                        else
                        {
                            rb.Content = (Func.GetResource("GreeksIdDisplayName.TG", "本机自定义实时拟合")).ToString() + " (✔" + (Func.GetResource("APPM.k30011", "已启用"))?.ToString() + ")";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Unsubscribes from framework messages, so DCOREGREEKS.RSP no longer reaches a closed
        /// window.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Func.UnRegisterAllMessage(this);
        }

        /// <summary>
        /// Truncates the dialog percent to two decimals and writes it back to the control. A nested
        /// call this may raise finds the same value and changes nothing. For example, 5.678 becomes
        /// 5.67 and is stored as 567000000.
        /// </summary>
        private void doubleUpDown_rate_ValueChanged2(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            try
            {
                if (temp_greeksParam != null)
                {
                    decimal d2 = (decimal)doubleUpDown_rate.Value;
                    d2 = decimal.Truncate(d2 * 100);
                    d2 = d2 / 100;
                    doubleUpDown_rate.Value = d2;
                    // This converts the dialog percent back to the scaled long. For example, 5.00
                    // * 10^10 / 100 = 500000000.
                    long v = (long)(d2 * 10000000000 / 100);

                    if (temp_greeksParam.InterestRate != v)
                    {
                        temp_greeksParam.InterestRate = v;
                        btn_apply.IsEnabled = true;
                        btn_restore.IsEnabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// The weekend, holiday and two checkbox handlers each rebuild field 6 from all four
        /// controls. For example, 15, 30, weekend on and holiday off give "0.15,0.3,1,0".
        /// </summary>
        private void intUpDown_weekend_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (temp_greeksParam != null)
            {
                string weekendDiscount = (((double)intUpDown_weekend.Value / 100)).ToString();
                string holidayDiscount = (((double)intUpDown_holiday.Value / 100)).ToString();
                int weekend = checkBox_weekend.IsChecked == true ? 1 : 0;
                int holiday = checkBox_holiday.IsChecked == true ? 1 : 0;
                SetExtCommands(temp_greeksParam, HolidayParam, weekendDiscount + "," + holidayDiscount + "," + weekend + "," + holiday);
            }
        }

        /// <summary>
        /// Does the same four-part rebuild as the weekend handler, triggered by the holiday
        /// percent.
        /// </summary>
        private void intUpDown_holiday_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (temp_greeksParam != null)
            {
                string weekendDiscount = (((double)intUpDown_weekend.Value / 100)).ToString();
                string holidayDiscount = (((double)intUpDown_holiday.Value / 100)).ToString();
                int weekend = checkBox_weekend.IsChecked == true ? 1 : 0;
                int holiday = checkBox_holiday.IsChecked == true ? 1 : 0;
                SetExtCommands(temp_greeksParam, HolidayParam, weekendDiscount + "," + holidayDiscount + "," + weekend + "," + holiday);
            }
        }

        /// <summary>
        /// Does the same four-part rebuild, triggered by the weekend checkbox.
        /// </summary>
        private void checkBox_weekend_Click(object sender, RoutedEventArgs e)
        {
            if (temp_greeksParam != null)
            {
                string weekendDiscount = (((double)intUpDown_weekend.Value / 100)).ToString();
                string holidayDiscount = (((double)intUpDown_holiday.Value / 100)).ToString();
                int weekend = checkBox_weekend.IsChecked == true ? 1 : 0;
                int holiday = checkBox_holiday.IsChecked == true ? 1 : 0;
                SetExtCommands(temp_greeksParam, HolidayParam, weekendDiscount + "," + holidayDiscount + "," + weekend + "," + holiday);
            }
        }

        /// <summary>
        /// Does the same four-part rebuild, triggered by the holiday checkbox.
        /// </summary>
        private void checkBox_holiday_Click(object sender, RoutedEventArgs e)
        {
            if (temp_greeksParam != null)
            {
                string weekendDiscount = (((double)intUpDown_weekend.Value / 100)).ToString();
                string holidayDiscount = (((double)intUpDown_holiday.Value / 100)).ToString();
                int weekend = checkBox_weekend.IsChecked == true ? 1 : 0;
                int holiday = checkBox_holiday.IsChecked == true ? 1 : 0;
                SetExtCommands(temp_greeksParam, HolidayParam, weekendDiscount + "," + holidayDiscount + "," + weekend + "," + holiday);
            }
        }

        /// <summary>
        /// The checkbox and the interval control both push the whole interval string, so either
        /// change sends the current values of both.
        /// </summary>
        private void checkBox_updateInterval_Click(object sender, RoutedEventArgs e)
        {
            SetGreeksUpdateInterval();
        }

        private void IntUpDown_updateInterval_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SetGreeksUpdateInterval();
        }

        private void SetGreeksUpdateInterval()
        {
            // The product count has no control here. It comes from global data with a default of
            // "100".
            string productNumber = Func.GetAppGlobalPermanentData("GreeksUpdateProductNumber", "100");
            // Example setting string: "Greeks.Interval,300;100;1", meaning interval, product count
            // and enabled flag.
            string CustomGreeksSetting = string.Format("Greeks.Interval,{0};{1};{2}", intUpDown_updateInterval.Value, productNumber, checkBox_updateInterval.IsChecked == true ? "1" : "0");
            // Sent to the engine immediately, without waiting for Apply.
            MainContent.QuoteAdvAPI.SetCustomGreeksSetting(CustomGreeksSetting);
            Logger.Debug(this, "[SetGreeksUpdateInterval] QuoteAdvAPI.SetCustomGreeksSetting " + CustomGreeksSetting);
        }

        /// <summary>
        /// Opens the settings overlay. Escape, Enter or the overlay's close button hide it again.
        /// </summary>
        private void grid_setting_button_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            border_setting.Visibility = Visibility.Visible;
            border_mask.Visibility = Visibility.Visible;
        }
        private void Expander_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Collapsing only clears m_treeViewItem, and children already loaded stay in the
                // tree.
                m_treeViewItem = null;
                ToggleButton btn = sender as ToggleButton;
                // Selection is changed inside this handler. Detaching first stops
                // treeView_SelectedItemChanged from loading the same node a second time.
                treeView.SelectedItemChanged -= treeView_SelectedItemChanged;
                if (btn.IsChecked == true)
                {
                    TreeViewItem tvi = btn.TemplatedParent as TreeViewItem;
                    if (tvi != null)
                    {
                        m_treeViewItem = tvi;
                        if (tvi.Tag != null)
                            GetChildItem(tvi);
                        m_treeViewItem.IsSelected = true;
                    }
                }
                treeView.SelectedItemChanged += treeView_SelectedItemChanged;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM, this, ex.StackTrace);
            }
        }

        /// <summary>
        /// Node whose children the next classification answer fills. It is set by expansion, by
        /// selection and by the deferred first-child selections.
        /// </summary>
        private TreeViewItem m_treeViewItem = null;

        private void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            m_treeViewItem = null;
            // GetChildItem can change selection, so the handler is detached to avoid re-entering
            // itself.
            treeView.SelectedItemChanged -= treeView_SelectedItemChanged;
            TreeViewItem tvi = treeView.SelectedItem as TreeViewItem;
            if (tvi != null)
            {
                m_treeViewItem = tvi;
                if (tvi.Tag != null)
                    GetChildItem(tvi);
            }
            treeView.SelectedItemChanged += treeView_SelectedItemChanged;
        }

        /// <summary>
        /// Key and label of the last node chosen that had no children. Both are cleared when a node
        /// with children is loaded.
        /// </summary>
        public string select_key = "";
        public string select_name = "";
        /// <summary>
        /// Turns a node's tag into query parameters and loads that level. A tag of one to five
        /// parts fills param1 onward; for example, "OPT,A,B" queries the months of product B.
        /// </summary>
        private void GetChildItem(TreeViewItem tvItem)
        {
            try
            {
                if (tvItem != null && tvItem.Tag != null)
                {
                    var tag = tvItem.Tag.ToString();
                    // A node with children keeps them unless the first one is the placeholder,
                    // whose empty Tag marks a node not yet loaded.
                    if (tvItem.Items.Count > 0)
                    {
                        TreeViewItem tvi = tvItem.Items[0] as TreeViewItem;
                        // Only the placeholder is cleared here. Real children are replaced by
                        // GetSymbolClassifications2 when it rebuilds this level.
                        if (tvi.Tag.ToString() == "")
                        {
                            tvItem.Items.Clear();
                        }
                        select_key = "";
                        select_name = "";
                    }
                    else
                    {
                        select_key = tvItem.Tag.ToString();
                        select_name = tvItem.Header.ToString();
                    }

                    if (tag != null && tag != "")
                    {
                        string[] arr_tag = tag.Split(',');
                        string param1 = "";
                        string param2 = "";
                        string param3 = "";
                        string param4 = "";
                        string param5 = "";
                        //option product month type price
                        if (arr_tag.Length <= 1)
                        {
                            param1 = arr_tag[0];
                        }
                        else if (arr_tag.Length <= 2)
                        {
                            param1 = arr_tag[0];
                            param2 = arr_tag[1];
                        }
                        else if (arr_tag.Length <= 3)
                        {
                            param1 = arr_tag[0];
                            param2 = arr_tag[1];
                            param3 = arr_tag[2];
                        }
                        else if (arr_tag.Length <= 4)
                        {
                            param1 = arr_tag[0];
                            param2 = arr_tag[1];
                            param3 = arr_tag[2];
                            param4 = arr_tag[3];
                        }
                        else if (arr_tag.Length <= 5)
                        {
                            param1 = arr_tag[0];
                            param2 = arr_tag[1];
                            param3 = arr_tag[2];
                            param4 = arr_tag[3];
                            param5 = arr_tag[4];
                        }

                        // m_param2 is remembered so ChangeProduct queries months under the same
                        // second level.
                        m_param2 = param2;

                        // The query is queued on the Dispatcher at Normal priority, so its results
                        // exist before the ContextIdle callback below runs.
                        GetSymbolClassifications2(param1, param2, param3, param4, param5);

                        if (!string.IsNullOrEmpty(param2) && string.IsNullOrEmpty(param3))
                        {
                            // This runs after the selection handlers have reattached
                            // treeView_SelectedItemChanged, so selecting the first child loads
                            // that product's months.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                            {
                                //select the first item
                                if (m_treeViewItem != null && m_treeViewItem.Items.Count > 0)
                                {
                                    var tvi = m_treeViewItem.Items[0] as TreeViewItem;
                                    tvi.IsExpanded = true;
                                    m_treeViewItem = tvi;
                                    tvi.IsSelected = true;
                                }
                            }));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Save copies the dialog values into the cached objects only. Nothing reaches the
                // engine until Apply.
                List<GreeksParameters> l = new List<GreeksParameters>();
                // When the all-months box is checked, every loaded month gets the dialog values.
                // When unchecked, only the month whose "..." button opened the dialog does.
                if (checkBox_all_month.IsChecked == false)
                {
                    if (temp_greeksParam != null)
                    {
                        l.Add(temp_greeksParam);
                    }
                }
                else
                {
                    foreach (var key in dict_month_product.Keys.ToList())
                    {
                        string value = "";
                        GreeksParameters greeksParam;
                        if (dict_month_product.TryGetValue(key, out value))
                        {
                            if (dict_product_greeksParam.TryGetValue(value, out greeksParam))
                            {
                                l.Add(greeksParam);
                            }
                        }
                    }
                }

                //save
                foreach (var item in l)
                {
                    // Index 0 ("-") leaves DateType, Discount and DiscountLimit untouched.
                    if (comboBox_setting_dayType.SelectedIndex >= 1)
                    {
                        // The day type is written as its index; for example, index 3 writes "3".
                        SetExtCommands(item, DateType, comboBox_setting_dayType.SelectedIndex.ToString());
                    }
                    int day;
                    if (int.TryParse(textBox_setting_day.Text, out day))
                    {
                        SetExtCommands(item, Days, day.ToString());
                    }
                    // The rate is truncated to two decimals once per target; for example, 5.678
                    // becomes 5.67.
                    decimal rate = (decimal)doubleUpDown_rate.Value;
                    rate = decimal.Truncate(rate * 100);
                    rate = rate / 100;
                    doubleUpDown_rate.Value = rate;
                    // This uses the same percent-to-long scaling as the rate handler: 5.00 becomes
                    // 500000000. It is compared per item, so only templates whose rate differs
                    // mark the window dirty.
                    long scaledRate = (long)(rate * 10000000000 / 100);
                    if (item.InterestRate != scaledRate)
                    {
                        item.InterestRate = scaledRate;
                        btn_apply.IsEnabled = true;
                        btn_restore.IsEnabled = true;
                    }
                    if (comboBox_setting_dayType.SelectedIndex >= 1)
                    {
                        string discount = "0";
                        if (checkBox_discount.IsChecked == true)
                        {
                            discount = "1";//Discount
                        }
                        SetExtCommands(item, Discount, discount);
                    }
                    if (comboBox_setting_dayType.SelectedIndex >= 1)
                    {
                        var discountLimit = intUpDown_setting_day2.Value.ToString();//25
                        SetExtCommands(item, DiscountLimit, discountLimit);
                    }
                    // Here field 6 gets five parts, adding the average holiday days. For example,
                    // 10, 30, both boxes off and 10 days give "0.1,0.3,0,0,10".
                    string weekendDiscount = (((double)intUpDown_weekend.Value / 100)).ToString();
                    string holidayDiscount = (((double)intUpDown_holiday.Value / 100)).ToString();
                    string avgHolidayDays = intUpDown_avgHoliday.Value.ToString();
                    int weekend = checkBox_weekend.IsChecked == true ? 1 : 0;
                    int holiday = checkBox_holiday.IsChecked == true ? 1 : 0;
                    SetExtCommands(item, HolidayParam, weekendDiscount + "," + holidayDiscount + "," + weekend + "," + holiday + "," + avgHolidayDays);

                    //model
                    if (bModel_Add_5_6_7)
                    {
                        // Model 0 ("-") is never written, so it cannot clear a model.
                        if (comboBox_setting_model.SelectedIndex > 0 && item.Model != comboBox_setting_model.SelectedIndex)
                        {
                            item.Model = comboBox_setting_model.SelectedIndex;
                            btn_apply.IsEnabled = true;
                            btn_restore.IsEnabled = true;
                        }
                    }
                }

                // In single-model mode the rows are not refreshed and the dialog stays open.
                if (bModel_Add_5_6_7)
                {
                    //the list UI
                    foreach (var key in dict_month_product.Keys.ToList())
                    {
                        string value = "";
                        GreeksParameters greeksParam;
                        if (dict_month_product.TryGetValue(key, out value))
                        {
                            if (dict_product_greeksParam.TryGetValue(value, out greeksParam))
                            {
                                // Only each row's Model is refreshed from the cache. The other
                                // columns keep their row values.
                                foreach (var item in settingDatas)
                                {
                                    if (item.Product == value)
                                    {
                                        item.Model = greeksParam.Model;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    border_modelSetting.Visibility = Visibility.Hidden;
                    border_mask.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Cancel only hides the dialog. Values its handlers already wrote into the cached object
        /// stay, and Apply sends them.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            border_modelSetting.Visibility = Visibility.Hidden;
            border_mask.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Reset re-reads the cached parameters for the same row. Edits already written into
        /// temp_greeksParam by the change handlers are kept.
        /// </summary>
        private void btn_reset_Click(object sender, RoutedEventArgs e)
        {
            // Reset needs the button that opened the dialog, so before any dialog has been opened
            // it does nothing.
            if (temp_button != null)
            {
                btn_modelSetting_Click(temp_button, null);
            }
        }

        private void btn_setting_close2_Click(object sender, RoutedEventArgs e)
        {
            border_setting.Visibility = Visibility.Hidden;
            border_mask.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Closes the model dialog the same way Cancel does.
        /// </summary>
        private void btn_setting_close_Click(object sender, RoutedEventArgs e)
        {
            border_modelSetting.Visibility = Visibility.Hidden;
            border_mask.Visibility = Visibility.Hidden;
        }

        private void comboBox_template_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 1 is "Save template". Index 0 is the title item and does nothing.
            if (comboBox_template.SelectedIndex == 1)
            {
                // An empty name box is shown over the mask, and btn_template_ok_Click saves from
                // it.
                textBox_templateName.Text = "";
                border_templateName.Visibility = Visibility.Visible;
                border_mask.Visibility = Visibility.Visible;
            }
            else
            {
                var item = comboBox_template.SelectedItem as TemplateItem;
                if (item != null)
                {
                    bool anyApplied = false;
                    foreach (var key in dict_month_product.Keys.ToList())
                    {
                        // The chosen template is remembered for "Apply to all".
                        selected_guid = item.Tag.ToString();

                        // Each month's product key is tried in turn, and months the template lacks
                        // are skipped.
                        string value = dict_month_product[key];
                        // With bFilterProduct false, the template applies to the current product's
                        // months even if it was saved for another product.
                        var applied = ApplyTemplate(item.Tag.ToString(), value, false);
                        if (applied)
                        {
                            anyApplied = applied;
                        }
                    }
                    if (anyApplied)
                    {
                        ShowApplyTemplateMessage();
                    }
                    // The grid is reloaded from the engine. The SetGreeksSetting threads may not
                    // have run yet.
                    btn_restore_Click(null, null);
                }
            }
            // The combo works as a menu. It always returns to the first item, so choosing the same
            // template again fires SelectionChanged again.
            comboBox_template.SelectedIndex = 0;
        }

        /// <summary>
        /// Shows the applied template's name, read from greeksFile by selected_guid, then fades it
        /// out. Any error is ignored.
        /// </summary>
        private void ShowApplyTemplateMessage()
        {
            try
            {
                string tempName = TCoreAPI.Util.ReadString(selected_guid, "Name", "", greeksFile);
                textBlock_applyTemplate.Text = (Func.GetResource("APPM.k3043", "已应用模板:")).ToString() + tempName.TrimEnd('.');
                textBlock_applyTemplate.Visibility = Visibility.Visible;
                textBlock_applyTemplate.Opacity = 1;
                DoubleAnimation doubleAnimation = new DoubleAnimation();
                doubleAnimation.From = 1;
                doubleAnimation.To = 0;
                doubleAnimation.FillBehavior = FillBehavior.Stop;
                // The message fades after 1 s over 0.1 s. FillBehavior.Stop restores opacity, and
                // Completed hides the text.
                doubleAnimation.BeginTime = new TimeSpan?(TimeSpan.FromSeconds(1.0));
                doubleAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.1));
                Storyboard storyboard = new Storyboard();
                Storyboard.SetTarget(doubleAnimation, textBlock_applyTemplate);
                Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(UIElement.OpacityProperty));
                storyboard.Children.Add(doubleAnimation);
                storyboard.Completed += delegate (object s, EventArgs e)
                {
                    textBlock_applyTemplate.Visibility = Visibility.Hidden;
                };
                storyboard.Begin();
            }
            catch
            {

            }
        }

        /// <summary>
        /// An empty name is ignored. The overlay stays open when SaveTemplate returns false, for
        /// example when overwrite is declined.
        /// </summary>
        private void btn_template_ok_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(textBox_templateName.Text))
                return;

            if (SaveTemplate())
            {
                border_templateName.Visibility = Visibility.Hidden;
                border_mask.Visibility = Visibility.Hidden;
            }
        }

        private void btn_template_cancel_Click(object sender, RoutedEventArgs e)
        {
            border_templateName.Visibility = Visibility.Hidden;
            border_mask.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Template names are stored with a trailing "." and trimmed for display. The trailing dot
        /// is part of the stored name, so the duplicate check compares names with the dot included.
        /// </summary>
        private bool SaveTemplate()
        {
            try
            {
                // For example, typing "Base" stores "Base.", and the list shows "Base" after
                // TrimEnd('.').
                string name = textBox_templateName.Text;
                name = name + ".";
                // Every section of greeksFile is treated as a template and compared by its Name
                // value.
                var arr_rtemplate = TCoreAPI.Util.ReadSections(greeksFile);
                bool bhas = false;
                string guid_exist = "";
                if (arr_rtemplate != null)
                {
                    foreach (var item in arr_rtemplate)
                    {
                        string value = TCoreAPI.Util.ReadString(item, "Name", "", greeksFile);
                        if (value == name)
                        {
                            bhas = true;
                            guid_exist = item;
                            break;
                        }
                    }
                }
                if (bhas)
                {
                    // Overwriting asks first. Closing or declining the dialog keeps the old
                    // template and returns false.
                    DialogWindow overwriteDialog = new DialogWindow(false);
                    overwriteDialog.txtBlock1.Text = (Func.GetResource("APPM.k3039", "模板名称已存在，是否覆盖？")).ToString();
                    overwriteDialog.Owner = this;
                    overwriteDialog.ShowDialog();
                    if (overwriteDialog.DialogResult == null || overwriteDialog.DialogResult == false)
                    {
                        return false;
                    }
                }
                // When overwriting, the existing template's section is written with a null key and
                // value before the new section is written under a fresh GUID.
                if (!string.IsNullOrEmpty(guid_exist))
                {
                    TCoreAPI.Util.WriteString(guid_exist, null, null, greeksFile);
                }
                // Each save uses a new GUID, so an overwritten template gets a new section name. A
                // selected_guid that still names the old section then finds no Product.
                string guid_new = Guid.NewGuid().ToString();
                TCoreAPI.Util.WriteString(guid_new, "Name", name, greeksFile);
                string product = "";
                foreach (var key in dict_product_greeksParam.Keys)
                {
                    // Month entries are taken from the cache as they stand, including edits not
                    // yet applied and values copied by the fallback.
                    GreeksParameters value = dict_product_greeksParam[key];
                    // Only keys with at least three dot-separated parts are saved. Part 0 is
                    // stored as the template product and part 2 as the month key.
                    var arr = key.Split('.');
                    if (arr.Length > 2)
                    {
                        product = arr[0];
                        string product2 = arr[2];

                        // Each month entry is stored as one-line JSON with the six parameter
                        // fields, and the rate keeps its 10^10 scaling.
                        JObject jobj = new JObject();
                        jobj["Model"] = value.Model;
                        jobj["UnderlyingType"] = value.UnderlyingType;
                        jobj["AveragedVolatility"] = value.AveragedVolatility;
                        jobj["VolatilityForCalculation"] = value.VolatilityForCalculation;
                        jobj["InterestRate"] = value.InterestRate;
                        jobj["ExtCommands"] = value.ExtCommands;
                        TCoreAPI.Util.WriteString(guid_new, product2, jobj.ToString(Newtonsoft.Json.Formatting.None), greeksFile);
                    }
                }
                // Product comes from the last saved key, so a template belongs to one product.
                TCoreAPI.Util.WriteString(guid_new, "Product", product, greeksFile);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
                return false;
            }
        }

        /// <summary>
        /// Applies the last chosen template to every product in list_all_product whose key starts
        /// with the template's product, then reloads the grid.
        /// </summary>
        private void btn_templateApplyAll_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(selected_guid))
            {
                //全部产品                
                bool anyApplied = false;
                // Each ApplyTemplate call reads the engine synchronously on the UI thread before
                // queueing its write.
                foreach (var key in list_all_product)
                {
                    var applied = ApplyTemplate(selected_guid, key, true);
                    if (applied)
                    {
                        anyApplied = applied;
                    }
                }
                if (anyApplied)
                {
                    ShowApplyTemplateMessage();
                }
                btn_restore_Click(null, null);
            }
        }

        /// <summary>
        /// GUID of the template last chosen from the combo. Apply to all does nothing while it is
        /// empty.
        /// </summary>
        private string selected_guid = "";
        /// <summary>
        /// This loads the engine's parameters for product key p, overlays the template's month
        /// entry and writes the result back on a worker thread. It returns false when the template
        /// has no product or no entry for p's month.
        /// </summary>
        private bool ApplyTemplate(string guid, string p, bool bFilterProduct)
        {
            try
            {
                // The current engine values are read first, so GreeksName and, for futures,
                // UnderlyingType keep the engine's values.
                GreeksParameters greeksParam = Common.Get_TCQuoteAdvAPILib_GreeksParameters();
                MainContent.QuoteAdvAPI.GetGreeksOptions(greeksID + ":" + p, (int)optionType, greeksParam);
                if (string.IsNullOrEmpty(greeksParam.GreeksName))
                {
                    greeksParam.GreeksName = greeksID;
                }

                string product = TCoreAPI.Util.ReadString(guid, "Product", "", greeksFile);
                string tempName = TCoreAPI.Util.ReadString(guid, "Name", "", greeksFile);
                if (string.IsNullOrEmpty(product))
                {
                    return false;
                }
                //比对产品
                if (bFilterProduct)
                {
                    // "Apply to all" filters product keys by prefix, so a template only reaches
                    // products matching its saved product.
                    if (!p.StartsWith(product + "."))
                        return false;
                }

                // The month is segment 2 of the product key. A key with fewer than three parts
                // throws, and the catch returns false.
                var arr = p.Split('.');
                string month = arr[2];

                string jsonStr = TCoreAPI.Util.ReadString(guid, month, "", greeksFile);

                if (string.IsNullOrEmpty(jsonStr))
                {
                    return false;
                }
                // A field that does not parse becomes -1 and is sent as -1.
                JObject jsonObj = JsonConvert.DeserializeObject(jsonStr) as JObject;
                // A missing field makes ToString throw on null, and the catch returns false before
                // anything is sent.
                string Model = jsonObj["Model"].ToString();
                string UnderlyingType = jsonObj["UnderlyingType"].ToString();
                string AveragedVolatility = jsonObj["AveragedVolatility"].ToString();
                string VolatilityForCalculation = jsonObj["VolatilityForCalculation"].ToString();
                string InterestRate = jsonObj["InterestRate"].ToString();
                string ExtCommands = jsonObj["ExtCommands"].ToString();

                int Model2 = -1;
                int UnderlyingType2 = -1;
                int AveragedVolatility2 = -1;
                int VolatilityForCalculation2 = -1;
                decimal InterestRate2 = -1;
                if (!int.TryParse(Model, out Model2))
                {
                    Model2 = -1;
                }
                if (!int.TryParse(UnderlyingType, out UnderlyingType2))
                {
                    UnderlyingType2 = -1;
                }
                if (!int.TryParse(AveragedVolatility, out AveragedVolatility2))
                {
                    AveragedVolatility2 = -1;
                }
                if (!int.TryParse(VolatilityForCalculation, out VolatilityForCalculation2))
                {
                    VolatilityForCalculation2 = -1;
                }
                if (!decimal.TryParse(InterestRate, out InterestRate2))
                {
                    InterestRate2 = -1;
                }
                greeksParam.Model = Model2;
                // For futures options the template's underlying type is not applied, and the
                // engine's value stays.
                if (optionType != OptionType.Future)
                {
                    greeksParam.UnderlyingType = UnderlyingType2;
                }
                greeksParam.AveragedVolatility = AveragedVolatility2;
                greeksParam.VolatilityForCalculation = VolatilityForCalculation2;

                // For example, a stored 500000000 becomes 50000000000 after multiplying by 100, is
                // unchanged by truncation and is divided back to 500000000.
                decimal d2 = (decimal)InterestRate2;
                d2 = decimal.Truncate(d2 * 100);
                d2 = d2 / 100;
                // The template rate is already scaled by 10^10 and is used as read. A rate that
                // failed to parse is -1 here and is sent as -1.
                greeksParam.InterestRate = (long)d2;

                greeksParam.ExtCommands = ExtCommands;

                // The write runs on its own thread, so this returns true before the engine is
                // updated.
                SetGreeksSetting(greeksParam, p);

                return true;
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the template entries each time the drop-down opens, so newly saved templates
        /// appear.
        /// </summary>
        private void comboBox_template_DropDownOpened(object sender, EventArgs e)
        {
            try
            {
                // Only TemplateItem entries are removed. The fixed title, save and separator items
                // stay.
                foreach (var item in comboBox_template.Items.Cast<Object>().ToList())
                {
                    if (item is TemplateItem)
                        comboBox_template.Items.Remove(item);
                }
                separator.Visibility = Visibility.Hidden;

                Dictionary<string, string> dict_temp = new Dictionary<string, string>();
                List<string> list_key = new List<string>();
                var arr_temp = TCoreAPI.Util.ReadSections(greeksFile);
                if (arr_temp != null)
                {
                    List<string> list_guid = arr_temp.ToList();
                    // Sorting the GUIDs first makes the choice among duplicate names below stable
                    // between openings.
                    list_guid.Sort();
                    List<string> list_name = new List<string>();
                    foreach (var item in list_guid)
                    {
                        string value = TCoreAPI.Util.ReadString(item, "Name", "", greeksFile);
                        // The map is keyed by name, so among templates with the same name the last
                        // GUID in sorted order is listed.
                        dict_temp[value] = item;
                        list_name.Add(value);
                    }
                    list_name.Sort();
                    foreach (var item in list_name)
                    {
                        // Sections without a Name give an empty string and are not listed.
                        if (!string.IsNullOrEmpty(item))
                        {
                            string value = dict_temp[item];

                            // The item's Tag is its GUID, which comboBox_template_SelectionChanged
                            // passes to ApplyTemplate.
                            TemplateItem i = new TemplateItem(comboBox_template, value);
                            i.Tag = value;
                            i.textBlock_name.Text = item.TrimEnd('.');
                            comboBox_template.Items.Add(i);
                        }
                    }
                }
                // The combo has three fixed entries (title, save, separator), so a count above
                // three means at least one template was listed.
                if (comboBox_template.Items.Count > 3)
                {
                    separator.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// These values are passed as integers to the engine's option calls. ChangeProduct picks 1
        /// to 3 from dict_symbol_type and uses None for any unknown prefix.
        /// </summary>
        public enum OptionType
        {
            None = 0,
            Future = 1,
            Stock = 2,
            Index = 3
        }
    }
}

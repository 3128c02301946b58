/*
 * Edits per-product trade preferences in a WPF panel and keeps three stores in step: a default INI
 * file, a user INI file, and the JSON "trade custom" string that MainContent.TradeAdvAPI holds for
 * account "ALL" and each product key. ReadDefaultINI and ReadINI parse the files into two section
 * dictionaries, fill the product list once, and can push five of the keys into that JSON. Picking
 * a product runs listBox_productType_SelectionChanged, which sets quantity ranges and visibility
 * and then copies values into the controls with the change handlers detached. A later edit runs
 * SaveSetting, which sends every value of the current product through ConfirmChange to the JSON
 * and the user file and then re-reads the files.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TCoreAPI;
using APPManager.SystemManager;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Controls.Primitives;

namespace APPManager
{
    /// <summary>
    /// TradePreference.xaml 的互動邏輯
    /// </summary>
    public partial class TradePreference : UserControl
    {
        /// <summary>
        /// User overrides read from TradePreference.ini. The outer key is an INI section, which is
        /// a product key such as "FUTURE" or "TC.F.CFFEX". The inner key is a setting name such as
        /// "PRICE" or "ORDER_QTY", and the value is the raw text from the file. ReadINI replaces a
        /// whole section each time it reads it but never removes one. The selection handler prefers
        /// this dictionary over the defaults whenever it holds the selected key.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> dict_product_setting = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Defaults read from TradePreference_default.ini, in the same shape as
        /// dict_product_setting. They are filled only on the first ReadDefaultINI call. The keys
        /// also decide which product items the list box gets. LoadDefaultSetting reads this
        /// dictionary only when the user dictionary has no section for the selected product.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> dict_product_setting_default = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// Product key of the current selection, taken from the Tag of the selected list item.
        /// SaveSetting, ConfirmChange, LoadSetting and LoadDefaultSetting all read this field and
        /// take no key parameter, so it must name the intended product before any of them runs. For
        /// the same reason SetDefaultTradeCustom assigns it inside its loop before each load.
        /// </summary>
        string select_product_type = "";

        /// <summary>
        /// Only "1" turns the feature on. The constructor then makes the flat price controls
        /// visible, and SaveSetting stores FLAT_PRICE, FLAT_TICK and FLAT_TICK_ENABLE. Any other
        /// value makes SaveSetting pass null for those three keys. The field initializer is
        /// replaced by a fresh read in the constructor, and EnableTradePreferenceReverse works the
        /// same way for the REVERSE_ keys.
        /// </summary>
        private string EnableTradePreferenceFlat = "0";
        private string EnableTradePreferenceReverse = "0";
        /// <summary>
        /// These four flags are read from application-wide stored data when the instance is
        /// created, with "1" as the fallback. EnableMarketProtectPrice controls the market-price
        /// tick row, its load and save, and the MarketPriceTick JSON field. The other three are
        /// checked only in the constructor, where they collapse grid rows.
        /// </summary>
        private string EnableMarketProtectPrice = I4Framework.Func.GetAppGlobalPermanentData("EnableMarketProtectPrice", "1");
        private string EnableTheoryPLPriceType = I4Framework.Func.GetAppGlobalPermanentData("EnableTheoryPLPriceType", "1");
        private string EnableYPLPriceType = I4Framework.Func.GetAppGlobalPermanentData("EnableYPLPriceType", "1");
        private string EnableNightTradingPL = I4Framework.Func.GetAppGlobalPermanentData("EnableNightTradingPL", "1");

        /// <summary>
        /// Makes TradePreference_Loaded do its work on the first Loaded event only. WPF can raise
        /// Loaded again whenever the control re-enters the visual tree, and repeating the reload
        /// there would reset the controls each time.
        /// </summary>
        bool fistLoaded = true;
        /// <summary>
        /// Lets ReadDefaultINI parse the default file and add list items only once. Every later
        /// call only clears the flag again, so the list box is not filled twice. ConfirmChange also
        /// calls ReadDefaultINI, so whichever call comes first does the one real read.
        /// </summary>
        bool firstReadDefaultINI = true;


        /// <summary>
        /// Sets visibility from the system name and the stored flags, hooks the handlers, and
        /// applies label texts. It reads no INI file, so both dictionaries stay empty until the
        /// Loaded event or RestoreTradeCustom reads them.
        /// </summary>
        public TradePreference()
        {
            InitializeComponent();

            // The first file read happens in TradePreference_Loaded, after the control is in a
            // visual tree, and not in this constructor.
            this.Loaded += TradePreference_Loaded;
            

            // The strategy order price row is shown only when the system name starts with "Algo"
            // and Common.IsM2 is false. The selection handler checks this again for each product
            // and hides the row for bond-type keys.
            if (MainContent.TCSystemName.StartsWith("Algo") && Common.IsM2 == false)
            {
                this.text_strategyOrderPrice.Visibility = Visibility.Visible;
                this.comboBox_strategyOrderPrice.Visibility = Visibility.Visible;
            }
            else
            {
                this.text_strategyOrderPrice.Visibility = Visibility.Hidden;
                this.comboBox_strategyOrderPrice.Visibility = Visibility.Hidden;
            }

            // The flat and reverse controls are only ever made visible here. When a flag is not
            // "1", this code leaves their visibility as it already was.
            EnableTradePreferenceFlat = I4Framework.Func.GetAppGlobalPermanentData("EnableTradePreferenceFlat", "0");
            if (EnableTradePreferenceFlat == "1")
            {
                this.text_flatPrice.Visibility = Visibility.Visible;
                this.comboBox_flatPrice.Visibility = Visibility.Visible;
                this.checkbox_tick1.Visibility = Visibility.Visible;
                this.intUpDown_tick1.Visibility = Visibility.Visible;
            }

            EnableTradePreferenceReverse = I4Framework.Func.GetAppGlobalPermanentData("EnableTradePreferenceReverse", "0");
            if (EnableTradePreferenceReverse == "1")
            {
                this.text_reversePrice.Visibility = Visibility.Visible;
                this.comboBox_reversePrice.Visibility = Visibility.Visible;
                this.checkbox_tick2.Visibility = Visibility.Visible;
                this.intUpDown_tick2.Visibility = Visibility.Visible;
            }

            // Both the theory P&L flag and the yesterday P&L flag collapse the same grid row,
            // index 12, by setting its height to 0. The row stays in the grid, so later rows keep
            // their indexes. Adding or removing rows above it in the layout changes which row this
            // index collapses.
            if (EnableTheoryPLPriceType == "0")
            {
                this.myGrid.RowDefinitions[12].Height = new GridLength(0);
            }

            if (EnableYPLPriceType == "0")
            {
                this.myGrid.RowDefinitions[12].Height = new GridLength(0);
            }

            // Collapses the night trading row and hides its panel. LoadSetting and SaveSetting
            // still read and write the checkbox, so the stored NightTradingPL value keeps moving
            // through the INI file and the JSON.
            if (EnableNightTradingPL == "0")
            {
                this.row_nightTradingPL.Height = new GridLength(0);
                stackPanel_nightTradingPL.Visibility = Visibility.Hidden;
            }

            // Hooked only here and not included in SetEvent or UnSetEvent. Picking a product
            // therefore always reloads the controls, even while the setting handlers are detached.
            this.listBox_productType.SelectionChanged += listBox_productType_SelectionChanged;

            // Attaches the setting handlers once at construction. After this, each load detaches
            // and reattaches them around its control assignments.
            SetEvent();

            // This has an effect only if the list already holds items. ReadDefaultINI adds the
            // product items later, and the Loaded handler selects again afterwards.
            this.listBox_productType.SelectedIndex = 0;

            try
            {
                // Applies a white panel with a grey border and rounded corners only when
                // MainWindowPostfix is "4" and the theme is not "Dark". Any exception here is
                // swallowed, so a styling failure cannot stop construction.
                if (MainContent.MainWindowPostfix == "4" && MainContent.AppExtendedResources != "Dark")
                {
                    border_right.Background = System.Windows.Media.Brushes.White;
                    border_right.BorderBrush = new System.Windows.Media.BrushConverter().ConvertFromString("#888888") as System.Windows.Media.SolidColorBrush;
                    border_right.CornerRadius = new System.Windows.CornerRadius(3);
                }
            }
            catch (Exception) { }
            
            // Label and item texts come from resources by key, and the second argument is passed
            // as the fallback text.
            text_yPlPriceType.Text = Func.GetResource("TradePreference.k16", "昨仓盈亏计算比较价格").ToString();
            comboBoxItem_yplPriceType1.Content = Func.GetResource("TradePreference.k17", "昨收").ToString();
            comboBoxItem_yplPriceType2.Content = Func.GetResource("TradePreference.k18", "昨结").ToString();
            text_marketPrice.Text = Func.GetResource("TradePreference.MarketProtectPrice", "市价保护限价价格超价(跳)").ToString();
            text_nightTradingPL.Text = Func.GetResource("TradePreference.NightTradingPL", "无夜盘交易品种不计算盈亏").ToString();
            checkBox_nightTradingPL.Content = Func.GetResource("TradePreference.NightTradingPL.Enable", "不计算").ToString();

            // The selection handler later shows or hides these position effect items for each
            // product. Their order in the combo is what a stored POSITION_EFFECT index refers to,
            // so reordering them changes the meaning of saved values.
            comboBoxItem_auto3.Content = Func.GetResource("TradePreference.PositionEffect.3", "自动(先平昨再开仓)").ToString();
            comboBoxItem_open.Content = Func.GetResource("TradePreference.PositionEffect.4", "开仓").ToString();
            comboBoxItem_close.Content = Func.GetResource("TradePreference.PositionEffect.5", "平仓").ToString();
            comboBoxItem_rolled.Content = Func.GetResource("TradePreference.PositionEffect.6", "平今").ToString();
            comboBoxItem_dayTradeOpen.Content = Func.GetResource("TradePreference.PositionEffect.7", "平昨").ToString();

            comboBoxItem_price_mid.Content = Func.GetResource("TradePreference.k05.5", "中间价").ToString();
        }

        /// <summary>
        /// Loads each of twelve fixed product keys into the controls in turn. It uses the user
        /// dictionary when that has the key, otherwise the defaults, and skips keys found in
        /// neither. Each load detaches the handlers, so nothing is saved, and each pass overwrites
        /// what the one before left in the controls. What stays on screen is decided only by the
        /// reselect after the loop.
        /// </summary>
        public void SetDefaultTradeCustom()
        {
            try
            {
                // Keys in this array need not appear as list items. For example, "FUTURE" is still
                // loaded here when ReadDefaultINI left it out of the list because sub-product keys
                // exist.
                string[] productKeyArr = new string[] { "FUTURE", "OPTION", "STOCK", "BOND", "TC.S.SSE.204", "TC.S.SZSE.131", "TC.O.SSE", "TC.S.SSE", "TC.O.SZSE", "TC.S.SZSE", "TC.O.CFFEX", "TC.F.CFFEX" };
                foreach (string product in productKeyArr)
                {
                    // Must be set before the load call, because LoadSetting and LoadDefaultSetting
                    // read the field rather than taking an argument.
                    select_product_type = product;

                    if (dict_product_setting.ContainsKey(select_product_type))
                    {
                        LoadSetting();

                    }
                    else if (dict_product_setting_default.ContainsKey(select_product_type))
                    {
                        LoadDefaultSetting();

                    }
                }

                // Setting -1 and then 0 forces a SelectionChanged even when item 0 was already
                // selected. This resets select_product_type and the controls to the first list
                // item after the loop left them on the last key it loaded. For example, if the
                // loop ends on "TC.F.CFFEX", the reselect brings back item 0's values.
                listBox_productType.SelectedIndex = -1;

                listBox_productType.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, (object)this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        ~TradePreference()
        {

        }

        /// <summary>
        /// Rebuilds every store in a fixed order. Defaults come first, so ReadDefaultINI fills the
        /// list and merges the default values into each product's JSON. ReadINI then merges user
        /// values on top for the same keys, so the user value wins: default FUTURE YPL_PRICE_TYPE=0
        /// with user FUTURE YPL_PRICE_TYPE=1 leaves YPLPriceType "1". Once firstReadDefaultINI has
        /// been cleared, the first step pushes nothing.
        /// </summary>
        public void RestoreTradeCustom()
        {
            try
            {
                TCoreAPI.Logger.Debug(this, "ReadDefaultINI from RestoreTradeCustom");
                // Runs with the default argument true, so the merged default JSON is sent to
                // TradeAdvAPI for every section of the default file.
                ReadDefaultINI();

                TCoreAPI.Logger.Debug(this, "ReadINI from RestoreTradeCustom");
                // Also pushes, overwriting the default values just sent for any of the five JSON
                // keys that the user file sets.
                ReadINI();

                // Refreshes the controls from the rebuilt dictionaries and then reselects item 0.
                SetDefaultTradeCustom();

                // When a user file exists and the system name does not start with "Algo",
                // STRATEGY_PRICE is written with a null value for the product selected at this
                // point, which is item 0 after the reselect. ConfirmChange has no JSON branch for
                // this key, so only its INI write and no re-read takes place.
                if (File.Exists(I4Framework.Prop.AppRootPath + "TradePreference.ini")) {

                    if (!(MainContent.TCSystemName.StartsWith("Algo")))
                    {
                        ConfirmChange("STRATEGY_PRICE", null);
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, (object)this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        ////////////////////////////////////////////////////////////////////////
        // Event
        ////////////////////////////////////////////////////////////////////////

        private void TradePreference_Loaded(object sender, RoutedEventArgs e)
        {
            // Does its work only on the first Loaded event. It re-reads the user file without
            // pushing JSON, reselects to load the controls, and collapses the position effect row
            // when Common.IsM2 is false.
            try
            {
                if(fistLoaded)
                {
                    fistLoaded = false;

                    // Reload passes false, so the TradeAdvAPI JSON is not touched here. Only
                    // dict_product_setting is refreshed before the controls are loaded.
                    Reload();

                    // Same -1 then 0 sequence as in SetDefaultTradeCustom. It forces the selection
                    // handler to run even when item 0 is already selected.
                    this.listBox_productType.SelectedIndex = -1;

                    this.listBox_productType.SelectedIndex = 0;

                    if(Common.IsM2 == false)
                    {
                        this.row_position_effect.Height = new GridLength(0);
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, (object)this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the product selection window modally. It reuses the instance in
        /// RiskSettingProductSelectWindow.self when one exists, otherwise it creates one with
        /// argument 1. m_type is set to 2 on both paths before showing.
        /// </summary>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RiskSettingProductSelectWindow riskWin = null;
                if (RiskSettingProductSelectWindow.self == null)
                { riskWin = new RiskSettingProductSelectWindow(1); }
                else
                { riskWin = RiskSettingProductSelectWindow.self; }

                riskWin.m_type = 2;

                // Window.GetWindow returns null when this control is not hosted in a window, and
                // then parent_win and Owner are set to null. ShowDialog blocks this handler until
                // the dialog closes.
                Window wnd = Window.GetWindow(this);

                riskWin.parent_win = wnd;
                riskWin.Owner = wnd;

                riskWin.ShowDialog();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, (object)this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Public entry that refreshes only the user dictionary. It pushes no JSON and does not
        /// touch the controls, so a caller that needs the new values on screen must reselect a
        /// product afterwards.
        /// </summary>
        public void Reload()
        {
            try
            {
                TCoreAPI.Logger.Debug(this, "ReadINI from Reload");
                ReadINI(false);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, (object)this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        ////////////////////////////////////////////////////////////////////////
        // Private function
        ////////////////////////////////////////////////////////////////////////

        void SaveSetting()
        {
            // Writes every preference of select_product_type, not just the one that changed, so
            // each handler saves the whole screen for the current product. Four of the five JSON
            // keys re-read the INI files inside ConfirmChange. An up-down control with no value
            // throws at .Value.Value, and the catch only logs it, so the keys after that point are
            // not written in this call.
            try
            {
                // There is one theory combo per category, and the same prefix test used by the
                // visibility code picks the one that is shown. For example, "TC.O.SSE" saves the
                // option combo, "TC.F.CFFEX" saves the futures combo, and "TC.S.SSE" or "BOND"
                // falls through to the stock combo.
                if (select_product_type == "OPTION" || select_product_type.StartsWith("TC.O"))
                {
                    ConfirmChange("THEORY_PL_PRICE_TYPE", comboBox_theoryPLPrice_opt.SelectedIndex.ToString());
                }
                else if (select_product_type == "FUTURE" || select_product_type.StartsWith("TC.F"))
                {
                    ConfirmChange("THEORY_PL_PRICE_TYPE", comboBox_theoryPLPrice_fut.SelectedIndex.ToString());
                }
                else
                {
                    ConfirmChange("THEORY_PL_PRICE_TYPE", comboBox_theoryPLPrice_stk.SelectedIndex.ToString());
                }

                // With Common.IsTW set, the PL price combo is neither saved here nor loaded by
                // LoadSetting or LoadDefaultSetting.
                if (Common.IsTW == false)
                {
                    ConfirmChange("PL_PRICE_TYPE", comboBox_plPriceType.SelectedIndex.ToString());
                }
                
                ConfirmChange("YPL_PRICE_TYPE", comboBox_yPlPriceType.SelectedIndex.ToString());
                ConfirmChange("MARKET_PRICE_TYPE", comboBox_yPlPriceType.SelectedIndex.ToString());
                ConfirmChange("NightTradingPL", checkBox_nightTradingPL.IsChecked == true ? "1" : "0");
                ConfirmChange("STRATEGY_PRICE", comboBox_strategyOrderPrice.SelectedIndex.ToString());
                ConfirmChange("PRICE", comboBox_price.SelectedIndex.ToString());
                // Quantities are stored as plain integer text. Example: an order quantity of 200
                // is written as "200".
                ConfirmChange("ORDER_QTY", intUpDown_orderQty.Value.Value.ToString());

                ConfirmChange("CHANGE_QTY", intUpDown_changeQty.Value.Value.ToString());

                // With the flat feature off, the three FLAT_ keys are passed null, and
                // ConfirmChange writes that null to the user INI section.
                if (this.EnableTradePreferenceFlat == "1")
                {
                    ConfirmChange("FLAT_PRICE", comboBox_flatPrice.SelectedIndex.ToString());
                    ConfirmChange("FLAT_TICK", intUpDown_tick1.Value.Value.ToString());
                    ConfirmChange("FLAT_TICK_ENABLE", checkbox_tick1.IsChecked == true ? "1" : "0");
                }
                else
                {
                    ConfirmChange("FLAT_PRICE", null);
                    ConfirmChange("FLAT_TICK", null);
                    ConfirmChange("FLAT_TICK_ENABLE", null);
                }

                if (this.EnableTradePreferenceReverse == "1")
                {
                    ConfirmChange("REVERSE_PRICE", comboBox_reversePrice.SelectedIndex.ToString());
                    ConfirmChange("REVERSE_TICK", intUpDown_tick2.Value.Value.ToString());
                    ConfirmChange("REVERSE_TICK_ENABLE", checkbox_tick2.IsChecked == true ? "1" : "0");
                }
                else
                {
                    ConfirmChange("REVERSE_PRICE", null );
                    ConfirmChange("REVERSE_TICK", null );
                    ConfirmChange("REVERSE_TICK_ENABLE", null );
                }

                // MARKET_PRICE_TICK gets a real value only when the flag is "1" and the key starts
                // with "TC.S.SSE" or "STOCK", which is the same test that shows
                // row_marketProtectPrice1. "TC.S.SSE.204" also matches that prefix. Every other
                // case passes null.
                if (this.EnableMarketProtectPrice == "1")
                {
                    if (select_product_type.StartsWith("TC.S.SSE") || select_product_type.StartsWith("STOCK"))
                    {
                        ConfirmChange("MARKET_PRICE_TICK", intUpDown_tick_marketPrice.Value.Value.ToString());
                    }
                    else
                    {
                        ConfirmChange("MARKET_PRICE_TICK", null);
                    }
                }
                else
                {
                    ConfirmChange("MARKET_PRICE_TICK", null);
                }

                // Stock categories pass null because the selection handler hides the position
                // effect combo for "STOCK" and all "TC.S" keys.
                if (select_product_type == "STOCK" || select_product_type.StartsWith("TC.S"))
                {
                    ConfirmChange("POSITION_EFFECT", null);
                }
                else
                {
                    ConfirmChange("POSITION_EFFECT", comboBox_position_effect.SelectedIndex.ToString());
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, (object)this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Saves one key for select_product_type. For THEORY_PL_PRICE_TYPE, PL_PRICE_TYPE,
        /// YPL_PRICE_TYPE, MARKET_PRICE_TICK and NightTradingPL it first merges the value into the
        /// product's JSON. These become TheoryPLPriceType, MiddlePrice, YPLPriceType,
        /// MarketPriceTick and NightTradingPL. Every key, including those five, is then written to
        /// the user INI section named by the product key, and four of the five then trigger a
        /// re-read of both files.
        /// </summary>
        void ConfirmChange(string key, string value)
        {
            try
            {
                // The user file sits in the application root. Its sections are product keys and
                // its entries are the setting names that LoadSetting reads back.
                string iniPath = I4Framework.Prop.AppRootPath + "TradePreference.ini";


                if (key == "THEORY_PL_PRICE_TYPE")
                {
                    // Get, modify and set all happen under MainContent.TradeCustomLockObj, the
                    // same lock ReadINI and ReadDefaultINI use. Calls from this file therefore
                    // cannot interleave in the middle of an update. Fields other than the one
                    // being changed are kept, but a string that fails to parse is replaced by an
                    // empty object, which drops whatever was stored before.
                    lock (MainContent.TradeCustomLockObj)
                    {
                        string preStr = MainContent.TradeAdvAPI.GetTradeCustom("ALL", select_product_type, "");
                        JObject json2 = null;
                        try
                        {
                            json2 = JObject.Parse(preStr);
                        }
                        catch (Exception ex)
                        {
                        }
                        if (json2 == null)
                        {
                            json2 = new JObject();
                        }

                        // SetTradeCustom is called only when the stored value is missing or
                        // differs. Example: stored {"TheoryPLPriceType":"2","MiddlePrice":"0"}
                        // with value "3" pushes {"TheoryPLPriceType":"3","MiddlePrice":"0"}, while
                        // value "2" pushes nothing.
                        if (json2["TheoryPLPriceType"] == null || json2["TheoryPLPriceType"].ToString() != value)
                        {
                            json2["TheoryPLPriceType"] = value;
                            string strParam = json2.ToString(Formatting.None);
                            MainContent.TradeAdvAPI.SetTradeCustom("ALL", select_product_type, strParam);
                            Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[ConfirmChange] SetTradeCustom Account=" + "ALL" + " Symbol=" + select_product_type + " strParam=" + strParam + " TheoryPLPriceType=" + value);
                        }
                    }
                }
                else if (key == "PL_PRICE_TYPE")
                {
                    // With Common.IsTW set, the JSON update is skipped, but the INI write further
                    // down still runs for this key.
                    if (Common.IsTW == false)
                    {
                        lock (MainContent.TradeCustomLockObj)
                        {
                            string preStr = MainContent.TradeAdvAPI.GetTradeCustom("ALL", select_product_type, "");
                            JObject json2 = null;
                            try
                            {
                                json2 = JObject.Parse(preStr);
                            }
                            catch (Exception ex)
                            {
                            }
                            if (json2 == null)
                            {
                                json2 = new JObject();
                            }


                            // PL_PRICE_TYPE is stored in the JSON under the name MiddlePrice, and
                            // ReadINI and ReadDefaultINI use the same mapping. Example: combo
                            // index 2 pushes "MiddlePrice":"2".
                            if (json2["MiddlePrice"] == null || json2["MiddlePrice"].ToString() != value)
                            {
                                json2["MiddlePrice"] = value;
                                string strParam = json2.ToString(Formatting.None);
                                MainContent.TradeAdvAPI.SetTradeCustom("ALL", select_product_type, strParam);
                                Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[ConfirmChange] SetTradeCustom Account=" + "ALL" + " Symbol=" + select_product_type + " strPamar=" + strParam + " MiddlePrice=" + value);
                            }
                        }
                    }
                }
                else if (key == "YPL_PRICE_TYPE")
                {
                    // Same read-modify-write pattern as the theory branch, for the YPLPriceType
                    // field.
                    lock (MainContent.TradeCustomLockObj)
                    {
                        string preStr = MainContent.TradeAdvAPI.GetTradeCustom("ALL", select_product_type, "");
                        JObject json2 = null;
                        try
                        {
                            json2 = JObject.Parse(preStr);
                        }
                        catch (Exception ex)
                        {
                        }
                        if (json2 == null)
                        {
                            json2 = new JObject();
                        }

                        if (json2["YPLPriceType"] == null || json2["YPLPriceType"].ToString() != value)
                        {
                            json2["YPLPriceType"] = value;
                            string strParam = json2.ToString(Formatting.None);
                            MainContent.TradeAdvAPI.SetTradeCustom("ALL", select_product_type, strParam);
                            Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[ConfirmChange] SetTradeCustom Account=" + "ALL" + " Symbol=" + select_product_type + " strPamar=" + strParam + " YPLPriceType=" + value);
                        }
                    }
                }
                else if (key == "MARKET_PRICE_TICK")
                {
                    // When market protect is off, the JSON is left unchanged, but the INI write
                    // below still records the value, which SaveSetting passes as null in that
                    // case.
                    if (this.EnableMarketProtectPrice == "1")
                    {

                        lock (MainContent.TradeCustomLockObj)
                        {
                            string preStr = MainContent.TradeAdvAPI.GetTradeCustom("ALL", select_product_type, "");
                            JObject json2 = null;
                            try
                            {
                                json2 = JObject.Parse(preStr);
                            }
                            catch (Exception ex)
                            {
                            }
                            if (json2 == null)
                            {
                                json2 = new JObject();
                            }

                            // Skips the update when there is neither a stored MarketPriceTick nor
                            // a new value, so clearing the tick for a product that never had one
                            // does not add a field. When a stored tick exists and the value is
                            // null, the inner test sees a difference and sets the field from null.
                            if (json2["MarketPriceTick"] != null || value != null)
                            {

                                if (json2["MarketPriceTick"] == null || json2["MarketPriceTick"].ToString() != value)
                                {
                                    json2["MarketPriceTick"] = value;
                                    string strParam = json2.ToString(Formatting.None);
                                    MainContent.TradeAdvAPI.SetTradeCustom("ALL", select_product_type, strParam);
                                    Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[ConfirmChange] SetTradeCustom Account=" + "ALL" + " Symbol=" + select_product_type + " strPamar=" + strParam + " MarketPriceTick=" + value);
                                }
                            }
                        }
                    }
                }
                else if (key == "NightTradingPL")
                {
                    // Same pattern for NightTradingPL. The checkbox is saved as "1" when checked
                    // and "0" otherwise.
                    lock (MainContent.TradeCustomLockObj)
                    {
                        string preStr = MainContent.TradeAdvAPI.GetTradeCustom("ALL", select_product_type, "");
                        JObject json2 = null;
                        try
                        {
                            json2 = JObject.Parse(preStr);
                        }
                        catch (Exception ex)
                        {
                        }
                        if (json2 == null)
                        {
                            json2 = new JObject();
                        }

                        if (json2["NightTradingPL"] == null || json2["NightTradingPL"].ToString() != value)
                        {
                            json2["NightTradingPL"] = value;
                            string strParam = json2.ToString(Formatting.None);
                            MainContent.TradeAdvAPI.SetTradeCustom("ALL", select_product_type, strParam);
                            Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[ConfirmChange] SetTradeCustom Account=" + "ALL" + " Symbol=" + select_product_type + " strPamar=" + strParam + " NightTradingPL=" + value);
                        }
                    }
                }

                // Runs for every key after any JSON step. The section is the current product key,
                // so a wrong select_product_type writes into another product's section.
                Common.WriteString(select_product_type, key, value, iniPath, "utf-8");

                // Re-reads with false so the JSON is not pushed a second time, while
                // dict_product_setting picks up the value just written and the next LoadSetting
                // for this product shows it. A key that does not trigger a re-read reaches the
                // dictionary at the next re-read. In SaveSetting, POSITION_EFFECT is written after
                // the last re-read, so it reaches the dictionary on the following save.
                if (key == "THEORY_PL_PRICE_TYPE" || key == "PL_PRICE_TYPE" || key == "YPL_PRICE_TYPE" || key == "MARKET_PRICE_TICK" || key == "NightTradingPL")
                {
                    ReadDefaultINI(false);
                    ReadINI(false);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, (object)this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Attaches every control handler that ends in SaveSetting. It must stay paired with
        /// UnSetEvent. A control added here but not there would save during loads, and attaching
        /// twice would make one user change save twice.
        /// </summary>
        void SetEvent()
        {
            this.comboBox_theoryPLPrice_opt.SelectionChanged += ComboBox_theoryPLPrice_opt_SelectionChanged;
            this.comboBox_theoryPLPrice_fut.SelectionChanged += ComboBox_theoryPLPrice_fut_SelectionChanged;
            this.comboBox_theoryPLPrice_stk.SelectionChanged += ComboBox_theoryPLPrice_stk_SelectionChanged;
            this.comboBox_plPriceType.SelectionChanged += comboBox_plPriceType_SelectionChanged;
            this.comboBox_yPlPriceType.SelectionChanged += ComboBox_yPlPriceType_SelectionChanged;
            // This checkbox saves on Click, which WPF raises for user clicks and not for IsChecked
            // set in code, so loads cannot trigger it in any case.
            this.checkBox_nightTradingPL.Click += CheckBox_nightTradingPL_Click;
            
            this.comboBox_strategyOrderPrice.SelectionChanged += comboBox_strategyOrderPrice_SelectionChanged;
            this.comboBox_price.SelectionChanged += comboBox_price_SelectionChanged;
            this.intUpDown_orderQty.ValueChanged += intUpDown_orderQty_ValueChanged;
            this.intUpDown_changeQty.ValueChanged += intUpDown_changeQty_ValueChanged;
            this.comboBox_flatPrice.SelectionChanged += ComboBox_flatPrice_SelectionChanged;
            this.comboBox_reversePrice.SelectionChanged += ComboBox_reversePrice_SelectionChanged;
            this.intUpDown_tick1.ValueChanged += IntUpDown_tick1_ValueChanged;
            this.intUpDown_tick2.ValueChanged += IntUpDown_tick2_ValueChanged;
            this.checkbox_tick1.Click += Checkbox_tick1_Click;
            this.checkbox_tick2.Click += Checkbox_tick2_Click;

            this.comboBox_position_effect.SelectionChanged += ComboBox_position_effect_SelectionChanged;

            this.intUpDown_tick_marketPrice.ValueChanged += IntUpDown_tick_marketPrice_ValueChanged;
        }

        private void CheckBox_nightTradingPL_Click(object sender, RoutedEventArgs e)
        {
            SaveSetting();
        }

        /// <summary>
        /// Mirror of SetEvent. Removing a handler that is not attached does nothing in C#, so
        /// calling this twice in a row is harmless. LoadSetting, LoadDefaultSetting and the
        /// selection handler call it before changing controls in code.
        /// </summary>
        void UnSetEvent()
        {
            this.comboBox_theoryPLPrice_opt.SelectionChanged -= ComboBox_theoryPLPrice_opt_SelectionChanged;
            this.comboBox_theoryPLPrice_fut.SelectionChanged -= ComboBox_theoryPLPrice_fut_SelectionChanged;
            this.comboBox_theoryPLPrice_stk.SelectionChanged -= ComboBox_theoryPLPrice_stk_SelectionChanged;
            this.comboBox_plPriceType.SelectionChanged -= comboBox_plPriceType_SelectionChanged;
            this.comboBox_yPlPriceType.SelectionChanged -= ComboBox_yPlPriceType_SelectionChanged;
            this.checkBox_nightTradingPL.Click -= CheckBox_nightTradingPL_Click;
            
            this.comboBox_strategyOrderPrice.SelectionChanged -= comboBox_strategyOrderPrice_SelectionChanged;
            this.comboBox_price.SelectionChanged -= comboBox_price_SelectionChanged;
            this.intUpDown_orderQty.ValueChanged -= intUpDown_orderQty_ValueChanged;
            this.intUpDown_changeQty.ValueChanged -= intUpDown_changeQty_ValueChanged;
            this.comboBox_flatPrice.SelectionChanged -= ComboBox_flatPrice_SelectionChanged;
            this.comboBox_reversePrice.SelectionChanged -= ComboBox_reversePrice_SelectionChanged;

            this.intUpDown_tick1.ValueChanged -= IntUpDown_tick1_ValueChanged;
            this.intUpDown_tick2.ValueChanged -= IntUpDown_tick2_ValueChanged;
            this.checkbox_tick1.Click -= Checkbox_tick1_Click;
            this.checkbox_tick2.Click -= Checkbox_tick2_Click;

            this.comboBox_position_effect.SelectionChanged -= ComboBox_position_effect_SelectionChanged;

            this.intUpDown_tick_marketPrice.ValueChanged -= IntUpDown_tick_marketPrice_ValueChanged;
        }

        /// <summary>
        /// Copies dict_product_setting_default[select_product_type] into the controls. With no such
        /// section it changes no control but still detaches and reattaches the handlers. The
        /// handlers are detached first so that the assignments below do not call SaveSetting and
        /// write a half-loaded screen back to the files and the JSON.
        /// </summary>
        private void LoadDefaultSetting()
        {
            try
            {
                UnSetEvent();

                if (dict_product_setting_default.ContainsKey(select_product_type))
                {
                    Dictionary<string, string> dict = dict_product_setting_default[select_product_type];

                    string temp_value = "";
                    // Only the combo for the product's category is set. Options accept "0" to "4",
                    // while futures and all other keys accept "0" to "3", and anything else
                    // selects index 0. Example: "4" for "FUTURE" selects index 0, while "4" for
                    // "OPTION" selects index 4.
                    if (dict.TryGetValue("THEORY_PL_PRICE_TYPE", out temp_value))
                    {
                        if (select_product_type == "OPTION" || select_product_type.StartsWith("TC.O"))
                        {
                            if (temp_value == "0")
                            {
                                comboBox_theoryPLPrice_opt.SelectedIndex = 0;
                            }
                            else if (temp_value == "1")
                            {
                                comboBox_theoryPLPrice_opt.SelectedIndex = 1;
                            }
                            else if (temp_value == "2")
                            {
                                comboBox_theoryPLPrice_opt.SelectedIndex = 2;
                            }
                            else if (temp_value == "3")
                            {
                                comboBox_theoryPLPrice_opt.SelectedIndex = 3;
                            }
                            else if (temp_value == "4")
                            {
                                comboBox_theoryPLPrice_opt.SelectedIndex = 4;
                            }
                            else
                            {
                                comboBox_theoryPLPrice_opt.SelectedIndex = 0;
                            }
                        }
                        else if (select_product_type == "FUTURE" || select_product_type.StartsWith("TC.F"))
                        {
                            if (temp_value == "0")
                            {
                                comboBox_theoryPLPrice_fut.SelectedIndex = 0;
                            }
                            else if (temp_value == "1")
                            {
                                comboBox_theoryPLPrice_fut.SelectedIndex = 1;
                            }
                            else if (temp_value == "2")
                            {
                                comboBox_theoryPLPrice_fut.SelectedIndex = 2;
                            }
                            else if (temp_value == "3")
                            {
                                comboBox_theoryPLPrice_fut.SelectedIndex = 3;
                            }
                            else
                            {
                                comboBox_theoryPLPrice_fut.SelectedIndex = 0;
                            }
                        }
                        else
                        {
                            if (temp_value == "0")
                            {
                                comboBox_theoryPLPrice_stk.SelectedIndex = 0;
                            }
                            else if (temp_value == "1")
                            {
                                comboBox_theoryPLPrice_stk.SelectedIndex = 1;
                            }
                            else if (temp_value == "2")
                            {
                                comboBox_theoryPLPrice_stk.SelectedIndex = 2;
                            }
                            else if (temp_value == "3")
                            {
                                comboBox_theoryPLPrice_stk.SelectedIndex = 3;
                            }
                            else
                            {
                                comboBox_theoryPLPrice_stk.SelectedIndex = 0;
                            }
                        }
                    }
                    else
                    {
                        // A missing THEORY_PL_PRICE_TYPE also selects index 0, again in the
                        // category's own combo only.
                        if (select_product_type == "OPTION" || select_product_type.StartsWith("TC.O"))
                        {
                            comboBox_theoryPLPrice_opt.SelectedIndex = 0;
                        }
                        else if (select_product_type == "FUTURE" || select_product_type.StartsWith("TC.F"))
                        {
                            comboBox_theoryPLPrice_fut.SelectedIndex = 0;
                        }
                        else
                        {
                            comboBox_theoryPLPrice_stk.SelectedIndex = 0;
                        }
                    }

                    // With Common.IsTW set, the PL combo keeps its previous selection. Otherwise
                    // "0", "1" or "2" select that index, and a missing or other value gives 1 for
                    // options and 0 for everything else.
                    if (Common.IsTW == false)
                    {
                        if (dict.TryGetValue("PL_PRICE_TYPE", out temp_value))
                        {
                            if (temp_value == "0")
                            {
                                comboBox_plPriceType.SelectedIndex = 0;
                            }
                            else if (temp_value == "1")
                            {
                                comboBox_plPriceType.SelectedIndex = 1;
                            }
                            else if (temp_value == "2")
                            {
                                comboBox_plPriceType.SelectedIndex = 2;
                            }
                            else
                            {
                                if (select_product_type == "OPTION" || select_product_type.StartsWith("TC.O"))
                                    comboBox_plPriceType.SelectedIndex = 1;
                                else
                                    comboBox_plPriceType.SelectedIndex = 0;
                            }
                        }
                        else
                        {
                            if (select_product_type == "OPTION" || select_product_type.StartsWith("TC.O"))
                                comboBox_plPriceType.SelectedIndex = 1;
                            else
                                comboBox_plPriceType.SelectedIndex = 0;
                        }
                    }

                    // Accepts "0" or "1". Any other or missing value gives 1 for option keys and 0
                    // for the rest. Example: "TC.O.SZSE" with no entry selects index 1.
                    if (dict.TryGetValue("YPL_PRICE_TYPE", out temp_value))
                    {
                        if (temp_value == "0")
                        {
                            comboBox_yPlPriceType.SelectedIndex = 0;
                        }
                        else if (temp_value == "1")
                        {
                            comboBox_yPlPriceType.SelectedIndex = 1;
                        }
                        else
                        {
                            if (select_product_type == "OPTION" || select_product_type.StartsWith("TC.O"))
                                comboBox_yPlPriceType.SelectedIndex = 1;
                            else
                                comboBox_yPlPriceType.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        if (select_product_type == "OPTION" || select_product_type.StartsWith("TC.O"))
                            comboBox_yPlPriceType.SelectedIndex = 1;
                        else
                            comboBox_yPlPriceType.SelectedIndex = 0;
                    }

                    // Only the exact text "1" checks the box. Any other text, or no entry, clears
                    // it.
                    if (dict.TryGetValue("NightTradingPL", out temp_value))
                    {
                        if (temp_value == "1")
                        {
                            checkBox_nightTradingPL.IsChecked = true;
                        }
                        else
                        {
                            checkBox_nightTradingPL.IsChecked = false;
                        }
                    }
                    else
                    {
                        checkBox_nightTradingPL.IsChecked = false;
                    }

                    // A missing POSITION_EFFECT leaves the combo on whatever was selected before,
                    // unlike most keys, which reset to a fallback. A parsed index that is not
                    // below Items.Count falls back to 0. Example: "7" with five items selects
                    // index 0.
                    if (dict.TryGetValue("POSITION_EFFECT", out temp_value))
                    {
                        int i_temp_value = 0;

                        if (int.TryParse(temp_value, out i_temp_value))
                        {
                            if (comboBox_position_effect.Items.Count > i_temp_value)
                            {
                                comboBox_position_effect.SelectedIndex = i_temp_value;
                            }
                            else
                            {
                                comboBox_position_effect.SelectedIndex = 0;
                            }
                        }
                        else
                        {
                            comboBox_position_effect.SelectedIndex = 0;
                        }
                    }

                    // Strategy price is loaded only when the system name starts with "Algo". It
                    // accepts "0" to "4", and anything else selects 0.
                    if (MainContent.TCSystemName.StartsWith("Algo"))
                    {
                        if (dict.TryGetValue("STRATEGY_PRICE", out temp_value))
                        {
                            if (temp_value == "0")
                            {
                                comboBox_strategyOrderPrice.SelectedIndex = 0;
                            }
                            else if (temp_value == "1")
                            {
                                comboBox_strategyOrderPrice.SelectedIndex = 1;
                            }
                            else if (temp_value == "2")
                            {
                                comboBox_strategyOrderPrice.SelectedIndex = 2;
                            }
                            else if (temp_value == "3")
                            {
                                comboBox_strategyOrderPrice.SelectedIndex = 3;
                            }
                            else if (temp_value == "4")
                            {
                                comboBox_strategyOrderPrice.SelectedIndex = 4;
                            }
                            else
                            {
                                comboBox_strategyOrderPrice.SelectedIndex = 0;
                            }
                        }
                        else
                        {
                            comboBox_strategyOrderPrice.SelectedIndex = 0;
                        }
                    }

                    // PRICE is checked against the combo's item count. An out-of-range,
                    // unparseable or missing value selects index 0.
                    if (dict.TryGetValue("PRICE", out temp_value))
                    {
                        int i_temp_value = 0;
                        if (int.TryParse(temp_value, out i_temp_value))
                        {
                            if (comboBox_price.Items.Count > i_temp_value)
                            {
                                comboBox_price.SelectedIndex = i_temp_value;
                            }
                            else
                            {
                                comboBox_price.SelectedIndex = 0;
                            }
                        }
                        else
                        {
                            comboBox_price.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        comboBox_price.SelectedIndex = 0;
                    }
                    // A parsed ORDER_QTY is used as is. Otherwise the fallback depends on the
                    // product key: futures and options give 1, "STOCK" and "TC.S" keys give 100,
                    // and "BOND" gives 10. The tests run in order and the first match wins. Keys
                    // matching no test leave the previous value in place.
                    if (dict.TryGetValue("ORDER_QTY", out temp_value))
                    {
                        int i_temp_value = 0;

                        if (int.TryParse(temp_value, out i_temp_value))
                        {
                            intUpDown_orderQty.Value = i_temp_value;
                        }
                        else
                        {
                            if (select_product_type == "FUTURE" || select_product_type.StartsWith("TC.F"))
                            {
                                intUpDown_orderQty.Value = 1;
                            }
                            else if (select_product_type == "OPTION" || select_product_type.StartsWith("TC.O"))
                            {
                                intUpDown_orderQty.Value = 1;
                            }
                            else if (select_product_type == "STOCK" || select_product_type.StartsWith("TC.S"))
                            {
                                intUpDown_orderQty.Value = 100;
                            }
                            else if (select_product_type == "BOND")
                            {
                                intUpDown_orderQty.Value = 10;
                            }
                            else if (select_product_type.StartsWith("TC.S.SSE.204"))
                            {
                                intUpDown_orderQty.Value = 1000;
                            }
                            else if (select_product_type.StartsWith("TC.S.SZSE.131"))
                            {
                                intUpDown_orderQty.Value = 10;
                            }
                        }
                    }
                    else
                    {
                        if (select_product_type == "FUTURE" || select_product_type.StartsWith("TC.F"))
                        {
                            intUpDown_orderQty.Value = 1;
                        }
                        else if (select_product_type == "OPTION" || select_product_type.StartsWith("TC.O"))
                        {
                            intUpDown_orderQty.Value = 1;
                        }
                        else if (select_product_type == "STOCK" || select_product_type.StartsWith("TC.S"))
                        {
                            intUpDown_orderQty.Value = 100;
                        }
                        else if (select_product_type == "BOND")
                        {
                            intUpDown_orderQty.Value = 10;
                        }
                        else if (select_product_type.StartsWith("TC.S.SSE.204"))
                        {
                            intUpDown_orderQty.Value = 1000;
                        }
                        else if (select_product_type.StartsWith("TC.S.SZSE.131"))
                        {
                            intUpDown_orderQty.Value = 10;
                        }
                    }

                    // CHANGE_QTY uses the same parse-then-fallback rules and the same per-product
                    // amounts as ORDER_QTY above.
                    if (dict.TryGetValue("CHANGE_QTY", out temp_value))
                    {
                        int i_temp_value = 0;

                        if (int.TryParse(temp_value, out i_temp_value))
                        {
                            intUpDown_changeQty.Value = i_temp_value;
                        }
                        else
                        {
                            if (select_product_type == "FUTURE" || select_product_type.StartsWith("TC.F"))
                            {
                                intUpDown_changeQty.Value = 1;
                            }
                            else if (select_product_type == "OPTION" || select_product_type.StartsWith("TC.O"))
                            {
                                intUpDown_changeQty.Value = 1;
                            }
                            else if (select_product_type == "STOCK" || select_product_type.StartsWith("TC.S"))
                            {
                                intUpDown_changeQty.Value = 100;
                            }
                            else if (select_product_type == "BOND")
                            {
                                intUpDown_changeQty.Value = 10;
                            }
                            else if (select_product_type.StartsWith("TC.S.SSE.204"))
                            {
                                intUpDown_changeQty.Value = 1000;
                            }
                            else if (select_product_type.StartsWith("TC.S.SZSE.131"))
                            {
                                intUpDown_changeQty.Value = 10;
                            }
                        }
                    }
                    else
                    {
                        if (select_product_type == "FUTURE" || select_product_type.StartsWith("TC.F"))
                        {
                            intUpDown_changeQty.Value = 1;
                        }
                        else if (select_product_type == "OPTION" || select_product_type.StartsWith("TC.O"))
                        {
                            intUpDown_changeQty.Value = 1;
                        }
                        else if (select_product_type == "STOCK" || select_product_type.StartsWith("TC.S"))
                        {
                            intUpDown_changeQty.Value = 100;
                        }
                        else if (select_product_type == "BOND")
                        {
                            intUpDown_changeQty.Value = 10;
                        }
                        else if (select_product_type.StartsWith("TC.S.SSE.204"))
                        {
                            intUpDown_changeQty.Value = 1000;
                        }
                        else if (select_product_type.StartsWith("TC.S.SZSE.131"))
                        {
                            intUpDown_changeQty.Value = 10;
                        }
                    }

                    // The parsed FLAT_PRICE index is assigned directly. Unparseable or missing
                    // text selects index 0.
                    if (dict.TryGetValue("FLAT_PRICE", out temp_value))
                    {
                        int i_temp_value = 0;

                        if (int.TryParse(temp_value, out i_temp_value))
                        {
                            comboBox_flatPrice.SelectedIndex = i_temp_value;
                        }
                        else
                        {
                            comboBox_flatPrice.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        comboBox_flatPrice.SelectedIndex = 0;
                    }

                    // Tick counts fall back to 1 when missing or unparseable, and the enable
                    // checkbox is checked only for "1".
                    if (dict.TryGetValue("FLAT_TICK", out temp_value))
                    {
                        int i_temp_value = 0;

                        if (int.TryParse(temp_value, out i_temp_value))
                        {
                            intUpDown_tick1.Value = i_temp_value;
                        }
                        else
                        {
                            intUpDown_tick1.Value = 1;
                        }
                    }
                    else
                    {
                        intUpDown_tick1.Value = 1;
                    }

                    if (dict.TryGetValue("FLAT_TICK_ENABLE", out temp_value))
                    {
                        if (temp_value == "1")
                        {
                            checkbox_tick1.IsChecked = true;
                        }
                        else
                        {
                            checkbox_tick1.IsChecked = false;
                        }
                    }
                    else
                    {
                        checkbox_tick1.IsChecked = false;
                    }

                    // Reverse price, tick and enable follow the same rules as the flat ones.
                    if (dict.TryGetValue("REVERSE_PRICE", out temp_value))
                    {
                        int i_temp_value = 0;

                        if (int.TryParse(temp_value, out i_temp_value))
                        {
                            comboBox_reversePrice.SelectedIndex = i_temp_value;
                        }
                        else
                        {
                            comboBox_reversePrice.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        comboBox_reversePrice.SelectedIndex = 0;
                    }

                    if (dict.TryGetValue("REVERSE_TICK", out temp_value))
                    {
                        int i_temp_value = 0;

                        if (int.TryParse(temp_value, out i_temp_value))
                        {
                            intUpDown_tick2.Value = i_temp_value;
                        }
                        else
                        {
                            intUpDown_tick2.Value = 1;
                        }
                    }
                    else
                    {
                        intUpDown_tick2.Value = 1;
                    }

                    if (dict.TryGetValue("REVERSE_TICK_ENABLE", out temp_value))
                    {
                        if (temp_value == "1")
                        {
                            checkbox_tick2.IsChecked = true;
                        }
                        else
                        {
                            checkbox_tick2.IsChecked = false;
                        }
                    }
                    else
                    {
                        checkbox_tick2.IsChecked = false;
                    }

                    // The market tick is loaded only when the feature flag is "1". Otherwise the
                    // control keeps its previous value, and SaveSetting ignores it anyway.
                    if (this.EnableMarketProtectPrice == "1")
                    {
                        if (dict.TryGetValue("MARKET_PRICE_TICK", out temp_value))
                        {
                            int i_temp_value = 0;

                            if (int.TryParse(temp_value, out i_temp_value))
                            {
                                intUpDown_tick_marketPrice.Value = i_temp_value;
                            }
                            else
                            {
                                intUpDown_tick_marketPrice.Value = 1;
                            }
                        }
                        else
                        {
                            intUpDown_tick_marketPrice.Value = 1;
                        }
                    }
                }

                // Handlers are reattached only after every control holds the new product's values.
                SetEvent();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, (object)this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies the same mapping as LoadDefaultSetting, but from the user dictionary. The
        /// selection handler picks it whenever the user file has a section for the product. The
        /// default file is then not consulted for keys that section lacks, so those keys get the
        /// hard-coded fallback. Example: default FUTURE PRICE=2 and a user FUTURE section holding
        /// only ORDER_QTY=5 leave the price combo at index 0.
        /// </summary>
        private void LoadSetting()
        {
            try
            {
                UnSetEvent();

                if (dict_product_setting.ContainsKey(select_product_type))
                {
                    Dictionary<string, string> dict = dict_product_setting[select_product_type];

                    string temp_value = "";

                    // Same category split as the default loader: one combo per category, with
                    // values above each range falling back to index 0.
                    if (dict.TryGetValue("THEORY_PL_PRICE_TYPE", out temp_value))
                    {
                        if (select_product_type == "OPTION" || select_product_type.StartsWith("TC.O"))
                        {
                            if (temp_value == "0")
                            {
                                comboBox_theoryPLPrice_opt.SelectedIndex = 0;
                            }
                            else if (temp_value == "1")
                            {
                                comboBox_theoryPLPrice_opt.SelectedIndex = 1;
                            }
                            else if (temp_value == "2")
                            {
                                comboBox_theoryPLPrice_opt.SelectedIndex = 2;
                            }
                            else if (temp_value == "3")
                            {
                                comboBox_theoryPLPrice_opt.SelectedIndex = 3;
                            }
                            else if (temp_value == "4")
                            {
                                comboBox_theoryPLPrice_opt.SelectedIndex = 4;
                            }
                            else
                            {
                                comboBox_theoryPLPrice_opt.SelectedIndex = 0;
                            }
                        }
                        else if (select_product_type == "FUTURE" || select_product_type.StartsWith("TC.F"))
                        {
                            if (temp_value == "0")
                            {
                                comboBox_theoryPLPrice_fut.SelectedIndex = 0;
                            }
                            else if (temp_value == "1")
                            {
                                comboBox_theoryPLPrice_fut.SelectedIndex = 1;
                            }
                            else if (temp_value == "2")
                            {
                                comboBox_theoryPLPrice_fut.SelectedIndex = 2;
                            }
                            else if (temp_value == "3")
                            {
                                comboBox_theoryPLPrice_fut.SelectedIndex = 3;
                            }
                            else
                            {
                                comboBox_theoryPLPrice_fut.SelectedIndex = 0;
                            }
                        }
                        else
                        {
                            if (temp_value == "0")
                            {
                                comboBox_theoryPLPrice_stk.SelectedIndex = 0;
                            }
                            else if (temp_value == "1")
                            {
                                comboBox_theoryPLPrice_stk.SelectedIndex = 1;
                            }
                            else if (temp_value == "2")
                            {
                                comboBox_theoryPLPrice_stk.SelectedIndex = 2;
                            }
                            else if (temp_value == "3")
                            {
                                comboBox_theoryPLPrice_stk.SelectedIndex = 3;
                            }
                            else
                            {
                                comboBox_theoryPLPrice_stk.SelectedIndex = 0;
                            }
                        }
                    }
                    else
                    {
                        if (select_product_type == "OPTION" || select_product_type.StartsWith("TC.O"))
                        {
                            comboBox_theoryPLPrice_opt.SelectedIndex = 0;
                        }
                        else if (select_product_type == "FUTURE" || select_product_type.StartsWith("TC.F"))
                        {
                            comboBox_theoryPLPrice_fut.SelectedIndex = 0;
                        }
                        else
                        {
                            comboBox_theoryPLPrice_stk.SelectedIndex = 0;
                        }
                    }

                    // PL combo rules match LoadDefaultSetting. It is skipped under Common.IsTW,
                    // and fallbacks are 1 for options and 0 otherwise.
                    if(Common.IsTW == false)
                    {
                        if (dict.TryGetValue("PL_PRICE_TYPE", out temp_value))
                        {
                            if (temp_value == "0")
                            {
                                comboBox_plPriceType.SelectedIndex = 0;
                            }
                            else if (temp_value == "1")
                            {
                                comboBox_plPriceType.SelectedIndex = 1;
                            }
                            else if (temp_value == "2")
                            {
                                comboBox_plPriceType.SelectedIndex = 2;
                            }
                            else
                            {
                                if (select_product_type == "OPTION" || select_product_type.StartsWith("TC.O"))
                                    comboBox_plPriceType.SelectedIndex = 1;
                                else
                                    comboBox_plPriceType.SelectedIndex = 0;
                            }
                        }
                        else
                        {
                            if (select_product_type == "OPTION" || select_product_type.StartsWith("TC.O"))
                                comboBox_plPriceType.SelectedIndex = 1;
                            else
                                comboBox_plPriceType.SelectedIndex = 0;
                        }
                    }

                    if (dict.TryGetValue("YPL_PRICE_TYPE", out temp_value))
                    {
                        if (temp_value == "0")
                        {
                            comboBox_yPlPriceType.SelectedIndex = 0;
                        }
                        else if (temp_value == "1")
                        {
                            comboBox_yPlPriceType.SelectedIndex = 1;
                        }
                        else
                        {
                            if (select_product_type == "OPTION" || select_product_type.StartsWith("TC.O"))
                                comboBox_yPlPriceType.SelectedIndex = 1;
                            else
                                comboBox_yPlPriceType.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        if (select_product_type == "OPTION" || select_product_type.StartsWith("TC.O"))
                            comboBox_yPlPriceType.SelectedIndex = 1;
                        else
                            comboBox_yPlPriceType.SelectedIndex = 0;
                    }

                    if (dict.TryGetValue("NightTradingPL", out temp_value))
                    {
                        if (temp_value == "1")
                        {
                            checkBox_nightTradingPL.IsChecked = true;
                        }
                        else
                        {
                            checkBox_nightTradingPL.IsChecked = false;
                        }
                    }
                    else
                    {
                        checkBox_nightTradingPL.IsChecked = false;
                    }

                    // As in the default loader, a missing POSITION_EFFECT keeps the current
                    // selection instead of resetting it.
                    if (dict.TryGetValue("POSITION_EFFECT", out temp_value))
                    {
                        int i_temp_value = 0;

                        if (int.TryParse(temp_value, out i_temp_value))
                        {
                            if (comboBox_position_effect.Items.Count > i_temp_value)
                            {
                                comboBox_position_effect.SelectedIndex = i_temp_value;
                            }
                            else
                            {
                                comboBox_position_effect.SelectedIndex = 0;
                            }
                        }
                        else
                        {
                            comboBox_position_effect.SelectedIndex = 0;
                        }
                    }

                    // Strategy price is again applied only for "Algo" system names.
                    if (MainContent.TCSystemName.StartsWith("Algo"))
                    {
                        if (dict.TryGetValue("STRATEGY_PRICE", out temp_value))
                        {
                            if (temp_value == "0")
                            {
                                comboBox_strategyOrderPrice.SelectedIndex = 0;
                            }
                            else if (temp_value == "1")
                            {
                                comboBox_strategyOrderPrice.SelectedIndex = 1;
                            }
                            else if (temp_value == "2")
                            {
                                comboBox_strategyOrderPrice.SelectedIndex = 2;
                            }
                            else if (temp_value == "3")
                            {
                                comboBox_strategyOrderPrice.SelectedIndex = 3;
                            }
                            else if (temp_value == "4")
                            {
                                comboBox_strategyOrderPrice.SelectedIndex = 4;
                            }
                            else
                            {
                                comboBox_strategyOrderPrice.SelectedIndex = 0;
                            }
                        }
                        else
                        {
                            comboBox_strategyOrderPrice.SelectedIndex = 0;
                        }
                    }

                    if (dict.TryGetValue("PRICE", out temp_value))
                    {
                        int i_temp_value = 0;
                        if (int.TryParse(temp_value, out i_temp_value))
                        {
                            if (comboBox_price.Items.Count > i_temp_value)
                            {
                                comboBox_price.SelectedIndex = i_temp_value;
                            }
                            else
                            {
                                comboBox_price.SelectedIndex = 0;
                            }
                        }
                        else
                        {
                            comboBox_price.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        comboBox_price.SelectedIndex = 0;
                    }

                    // The quantity fallbacks here compare "TC.S.SSE.204" and "TC.S.SZSE.131" with
                    // equality, where LoadDefaultSetting uses StartsWith. Both are tested after
                    // the "TC.S" prefix test, and the first matching branch sets the value.
                    if (dict.TryGetValue("ORDER_QTY", out temp_value))
                    {
                        int i_temp_value = 0;

                        if (int.TryParse(temp_value, out i_temp_value))
                        {
                            intUpDown_orderQty.Value = i_temp_value;
                        }
                        else
                        {
                            if (select_product_type == "FUTURE" || select_product_type.StartsWith("TC.F"))
                            {
                                intUpDown_orderQty.Value = 1;
                            }
                            else if (select_product_type == "OPTION" || select_product_type.StartsWith("TC.O"))
                            {
                                intUpDown_orderQty.Value = 1;
                            }
                            else if (select_product_type == "STOCK" || select_product_type.StartsWith("TC.S"))
                            {
                                intUpDown_orderQty.Value = 100;
                            }
                            else if (select_product_type == "BOND")
                            {
                                intUpDown_orderQty.Value = 10;
                            }
                            else if (select_product_type == "TC.S.SSE.204")
                            {
                                intUpDown_orderQty.Value = 1000;
                            }
                            else if (select_product_type == "TC.S.SZSE.131")
                            {
                                intUpDown_orderQty.Value = 10;
                            }
                        }
                    }
                    else
                    {
                        if (select_product_type == "FUTURE" || select_product_type.StartsWith("TC.F"))
                        {
                            intUpDown_orderQty.Value = 1;
                        }
                        else if (select_product_type == "OPTION" || select_product_type.StartsWith("TC.O"))
                        {
                            intUpDown_orderQty.Value = 1;
                        }
                        else if (select_product_type == "STOCK" || select_product_type.StartsWith("TC.S"))
                        {
                            intUpDown_orderQty.Value = 100;
                        }
                        else if (select_product_type == "BOND")
                        {
                            intUpDown_orderQty.Value = 10;
                        }
                        else if (select_product_type == "TC.S.SSE.204")
                        {
                            intUpDown_orderQty.Value = 1000;
                        }
                        else if (select_product_type == "TC.S.SZSE.131")
                        {
                            intUpDown_orderQty.Value = 10;
                        }
                    }

                    if (dict.TryGetValue("CHANGE_QTY", out temp_value))
                    {
                        int i_temp_value = 0;

                        if (int.TryParse(temp_value, out i_temp_value))
                        {
                            intUpDown_changeQty.Value = i_temp_value;
                        }
                        else
                        {
                            if (select_product_type == "FUTURE" || select_product_type.StartsWith("TC.F"))
                            {
                                intUpDown_changeQty.Value = 1;
                            }
                            else if (select_product_type == "OPTION" || select_product_type.StartsWith("TC.O"))
                            {
                                intUpDown_changeQty.Value = 1;
                            }
                            else if (select_product_type == "STOCK" || select_product_type.StartsWith("TC.S"))
                            {
                                intUpDown_changeQty.Value = 100;
                            }
                            else if (select_product_type == "BOND")
                            {
                                intUpDown_changeQty.Value = 10;
                            }
                            else if (select_product_type == "TC.S.SSE.204")
                            {
                                intUpDown_changeQty.Value = 1000;
                            }
                            else if (select_product_type == "TC.S.SZSE.131")
                            {
                                intUpDown_changeQty.Value = 10;
                            }
                        }
                    }
                    else
                    {
                        if (select_product_type == "FUTURE" || select_product_type.StartsWith("TC.F"))
                        {
                            intUpDown_changeQty.Value = 1;
                        }
                        else if (select_product_type == "OPTION" || select_product_type.StartsWith("TC.O"))
                        {
                            intUpDown_changeQty.Value = 1;
                        }
                        else if (select_product_type == "STOCK" || select_product_type.StartsWith("TC.S"))
                        {
                            intUpDown_changeQty.Value = 100;
                        }
                        else if (select_product_type == "BOND")
                        {
                            intUpDown_changeQty.Value = 10;
                        }
                        else if (select_product_type == "TC.S.SSE.204")
                        {
                            intUpDown_changeQty.Value = 1000;
                        }
                        else if (select_product_type == "TC.S.SZSE.131")
                        {
                            intUpDown_changeQty.Value = 10;
                        }
                    }

                    // Flat and reverse keys load as in the default loader: indexes fall back to 0,
                    // ticks fall back to 1, and enable is checked only for "1".
                    if (dict.TryGetValue("FLAT_PRICE", out temp_value))
                    {
                        int i_temp_value = 0;

                        if (int.TryParse(temp_value, out i_temp_value))
                        {
                            comboBox_flatPrice.SelectedIndex = i_temp_value;
                        }
                        else
                        {
                            comboBox_flatPrice.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        comboBox_flatPrice.SelectedIndex = 0;
                    }

                    if (dict.TryGetValue("FLAT_TICK", out temp_value))
                    {
                        int i_temp_value = 0;

                        if (int.TryParse(temp_value, out i_temp_value))
                        {
                            intUpDown_tick1.Value = i_temp_value;
                        }
                        else
                        {
                            intUpDown_tick1.Value = 1;
                        }
                    }
                    else
                    {
                        intUpDown_tick1.Value = 1;
                    }

                    if (dict.TryGetValue("FLAT_TICK_ENABLE", out temp_value))
                    {
                        if (temp_value == "1")
                        {
                            checkbox_tick1.IsChecked = true;
                        }
                        else
                        {
                            checkbox_tick1.IsChecked = false;
                        }
                    }
                    else
                    {
                        checkbox_tick1.IsChecked = false;
                    }

                    if (dict.TryGetValue("REVERSE_PRICE", out temp_value))
                    {
                        int i_temp_value = 0;

                        if (int.TryParse(temp_value, out i_temp_value))
                        {
                            comboBox_reversePrice.SelectedIndex = i_temp_value;
                        }
                        else
                        {
                            comboBox_reversePrice.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        comboBox_reversePrice.SelectedIndex = 0;
                    }

                    if (dict.TryGetValue("REVERSE_TICK", out temp_value))
                    {
                        int i_temp_value = 0;

                        if (int.TryParse(temp_value, out i_temp_value))
                        {
                            intUpDown_tick2.Value = i_temp_value;
                        }
                        else
                        {
                            intUpDown_tick2.Value = 1;
                        }
                    }
                    else
                    {
                        intUpDown_tick2.Value = 1;
                    }

                    if (dict.TryGetValue("REVERSE_TICK_ENABLE", out temp_value))
                    {
                        if (temp_value == "1")
                        {
                            checkbox_tick2.IsChecked = true;
                        }
                        else
                        {
                            checkbox_tick2.IsChecked = false;
                        }
                    }
                    else
                    {
                        checkbox_tick2.IsChecked = false;
                    }

                    // The market tick is loaded only while EnableMarketProtectPrice is "1".
                    if (this.EnableMarketProtectPrice == "1")
                    {
                        if (dict.TryGetValue("MARKET_PRICE_TICK", out temp_value))
                        {
                            int i_temp_value = 0;

                            if (int.TryParse(temp_value, out i_temp_value))
                            {
                                intUpDown_tick_marketPrice.Value = i_temp_value;
                            }
                            else
                            {
                                intUpDown_tick_marketPrice.Value = 1;
                            }
                        }
                        else
                        {
                            intUpDown_tick_marketPrice.Value = 1;
                        }
                    }
                }

                // Reattaching here is why a reload never saves. Any return added above this line
                // must also reattach.
                SetEvent();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, (object)this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Parses the default file on the first call only. For each section it reads the pairs,
        /// merges the five JSON keys into that product's stored JSON, optionally pushes it, and
        /// keeps the pairs in dict_product_setting_default. It then adds one list item per default
        /// key, so the product list exists only after this method has run once.
        /// </summary>
        private void ReadDefaultINI(bool bNeedSetTradeCustom = true)
        {
            try
            {
                // When the file does not exist, the flag is still cleared at the end, so a file
                // created later is not read by this instance.
                if (this.firstReadDefaultINI)
                {
                    string iniPath = I4Framework.Prop.AppRootPath + "TradePreference_default.ini";
                    if (File.Exists(iniPath))
                    {
                        string[] keys = Common.ReadSections(iniPath);

                        // A null section list returns before the flag is cleared, so the next call
                        // tries again.
                        if (keys == null)
                            return;

                        for (int i = 0; i < keys.Length; i++)
                        {
                            string key = keys[i];

                            Dictionary<string, string> _setting = new Dictionary<string, string>();

                            // Each pair is split on '='. kv[0] is the name and kv[1] is the value,
                            // for example "PRICE=2" gives PRICE and "2". A value that itself
                            // contains '=' keeps only the text before its second '='. A pair with
                            // no '=' throws, and the outer catch logs it, which abandons the
                            // remaining sections, the list fill and the clearing of the flag.
                            string[] keyValuePairs = Common.ReadKeyValuePairs(key, iniPath);

                            if (keyValuePairs != null)
                            {
                                lock (MainContent.TradeCustomLockObj)
                                {
                                    string preStr = MainContent.TradeAdvAPI.GetTradeCustom("ALL", key, "");
                                    JObject json2 = null;
                                    try
                                    {
                                        // An empty stored string is not parsed, a parse error is
                                        // ignored, and either case starts from an empty object.
                                        // Other keys in an existing JSON are carried into the
                                        // merged result.
                                        if (!string.IsNullOrEmpty(preStr))
                                        {
                                            json2 = JObject.Parse(preStr);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                    if (json2 == null)
                                    {
                                        json2 = new JObject();
                                    }

                                    foreach (string keyValuePair in keyValuePairs)
                                    {
                                        string[] kv = keyValuePair.Split('=');
                                        string _key = kv[0];
                                        string _value = kv[1];

                                        // Every pair goes into the dictionary, but only the five
                                        // names below are copied into the JSON. PL_PRICE_TYPE is
                                        // skipped under Common.IsTW, and MARKET_PRICE_TICK is
                                        // skipped when market protect is off.
                                        _setting[_key] = _value;

                                        if (_key == "THEORY_PL_PRICE_TYPE")
                                        {
                                            json2["TheoryPLPriceType"] = _value;
                                        }
                                        else if (_key == "PL_PRICE_TYPE")
                                        {
                                            if (Common.IsTW == false)
                                            {
                                                json2["MiddlePrice"] = _value;
                                            }
                                        }
                                        else if (_key == "YPL_PRICE_TYPE")
                                        {
                                            json2["YPLPriceType"] = _value;
                                        }
                                        else if (_key == "MARKET_PRICE_TICK")
                                        {
                                            if (this.EnableMarketProtectPrice == "1")
                                            {
                                                json2["MarketPriceTick"] = _value;
                                            }
                                        }
                                        else if (_key == "NightTradingPL")
                                        {
                                            json2["NightTradingPL"] = _value;
                                        }
                                    }

                                    // With false, the merged JSON is built and then discarded, so
                                    // only the dictionary changes.
                                    if (bNeedSetTradeCustom)
                                    {
                                        string strParam = json2.ToString(Formatting.None);
                                        MainContent.TradeAdvAPI.SetTradeCustom("ALL", key, strParam);
                                        Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[ReadDefaultINI] SetTradeCustom Account=" + "ALL" + " Symbol=" + key + " strPamar=" + strParam);
                                    }
                                }
                                // Assignment by key replaces an earlier entry for the same
                                // section. A section whose pairs could not be read is left out.
                                dict_product_setting_default[key] = _setting;
                            }
                        }

                        // If any default key starts with "TC.S", "TC.F" or "TC.O", the generic
                        // FUTURE, OPTION and STOCK items are left out of the list. Their
                        // dictionary entries stay. Example: sections FUTURE, BOND and TC.F.CFFEX
                        // list only BOND and TC.F.CFFEX.
                        bool bHasSubProd = false;
                        foreach (string key in dict_product_setting_default.Keys)
                        {
                            if (key.StartsWith("TC.S") || key.StartsWith("TC.F") || key.StartsWith("TC.O"))
                            {
                                bHasSubProd = true;
                                break;
                            }
                        }


                        foreach (string key in dict_product_setting_default.Keys)
                        {
                            if (bHasSubProd == true && (key == "FUTURE" || key == "OPTION" || key == "STOCK"))
                                continue;

                            ListBoxItem item = new ListBoxItem();
                            // The display text comes from the resource "TradePreference." plus the
                            // key, with the key itself as fallback. The Tag keeps the raw key,
                            // which the selection handler reads into select_product_type.
                            string resStr = Func.GetResource("TradePreference." + key, key).ToString();
                            item.Content = resStr;
                            item.Tag = key;

                            this.listBox_productType.Items.Add(item);
                        }
                    }
                }
                firstReadDefaultINI = false;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, (object)this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Parses the user file on every call, with no once-flag and no list changes. It is called
        /// from Reload, RestoreTradeCustom and after ConfirmChange. With the default true it also
        /// pushes the merged JSON for each section. A missing file leaves dict_product_setting
        /// unchanged.
        /// </summary>
        private void ReadINI(bool bNeedSetTradeCustom = true)
        {
            try
            {
                string iniPath = I4Framework.Prop.AppRootPath + "TradePreference.ini";
                if (File.Exists(iniPath))
                {
                    string[] keys = Common.ReadSections(iniPath);

                    if (keys == null)
                        return;

                    for (int i = 0; i < keys.Length; i++)
                    {
                        string key = keys[i];

                        Dictionary<string, string> _setting = new Dictionary<string, string>();

                        string[] keyValuePairs = Common.ReadKeyValuePairs(key, iniPath);

                        if (keyValuePairs != null)
                        {
                            lock (MainContent.TradeCustomLockObj)
                            {
                                // The user values are merged on top of whatever JSON is already
                                // stored. Example: section FUTURE with THEORY_PL_PRICE_TYPE=2 and
                                // PRICE=1 over stored {"MiddlePrice":"0"} gives
                                // {"MiddlePrice":"0","TheoryPLPriceType":"2"}, while PRICE stays
                                // only in the dictionary.
                                string preStr = MainContent.TradeAdvAPI.GetTradeCustom("ALL", key, "");
                                JObject json2 = null;
                                try
                                {
                                    if (!string.IsNullOrEmpty(preStr))
                                    {
                                        json2 = JObject.Parse(preStr);
                                    }
                                }
                                catch (Exception ex)
                                {
                                }
                                if (json2 == null)
                                {
                                    json2 = new JObject();
                                }
                                foreach (string keyValuePair in keyValuePairs)
                                {
                                    // Same '=' split as ReadDefaultINI. A pair without '=' throws,
                                    // and the outer catch stops the loop, so later sections keep
                                    // their older dictionary entries.
                                    string[] kv = keyValuePair.Split('=');
                                    string _key = kv[0];
                                    string _value = kv[1];

                                    _setting[_key] = _value;

                                    if (_key == "THEORY_PL_PRICE_TYPE")
                                    {
                                        json2["TheoryPLPriceType"] = _value;
                                    }
                                    else if (_key == "PL_PRICE_TYPE")
                                    {
                                        if (Common.IsTW == false)
                                        {
                                            json2["MiddlePrice"] = _value;
                                        }
                                    }
                                    else if (_key == "YPL_PRICE_TYPE")
                                    {
                                        json2["YPLPriceType"] = _value;
                                    }
                                    else if (_key == "MARKET_PRICE_TICK")
                                    {
                                        if (this.EnableMarketProtectPrice == "1")
                                        {
                                            json2["MarketPriceTick"] = _value;
                                        }
                                    }
                                    else if (_key == "NightTradingPL")
                                    {
                                        json2["NightTradingPL"] = _value;
                                    }
                                }

                                if (bNeedSetTradeCustom)
                                {
                                    string strParam = json2.ToString(Formatting.None);
                                    MainContent.TradeAdvAPI.SetTradeCustom("ALL", key, strParam);
                                    Func.SystemLogger(I4Framework.Define.LogStatus.Debug, this, "[ReadINI] SetTradeCustom Account=" + "ALL" + " Symbol=" + key + " strParam=" + strParam);
                                }
                            }
                            // Replaces the whole section. A section deleted from the file stays in
                            // the dictionary until the instance is recreated.
                            dict_product_setting[key] = _setting;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, (object)this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Takes no action for any message type.
        /// </summary>
        public void OnFrameworkMessageEx(Object sender, I4Framework.Define.MessageType MsgType, Object MsgData, Object Group)
        {

        }

        ////////////////////////////////////////////////////////////////////////
        // UI Event
        ////////////////////////////////////////////////////////////////////////

        private void listBox_productType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reacts to a product pick. It stores the key, sets the quantity ranges and visibility
            // with the handlers detached, loads the values, and adjusts the position effect items.
            // The SelectedItem check skips the -1 step of the reselect sequence, because nothing
            // is selected then.
            try
            {
                if (this.listBox_productType.SelectedItem != null)
                {
                    ListBoxItem item = this.listBox_productType.SelectedItem as ListBoxItem;

                    // Every item added by ReadDefaultINI has its key as Tag. An item with a null
                    // Tag throws here, and the catch only logs it.
                    select_product_type = item.Tag.ToString();

                    // Detached because select_product_type already names the new product while the
                    // controls still hold the old product's values. A ValueChanged raised while
                    // the ranges change would otherwise save those old values under the new key.
                    UnSetEvent();

                    // Exact matches set the ranges for the generic keys, and the prefix tests
                    // below cover "TC." keys. Example: "TC.S.SSE.204" gets 1000 from the switch
                    // and again from the prefix test, while "TC.S.SSE" hits the default case and
                    // gets 100 from the "TC.S" test.
                    switch(select_product_type)
                    {
                        case "FUTURE":
                            this.intUpDown_orderQty.Minimum = 1;
                            this.intUpDown_orderQty.Increment = 1;
                            this.intUpDown_changeQty.Minimum = 1;
                            this.intUpDown_changeQty.Increment = 1;
                            break;
                        case "OPTION":
                            this.intUpDown_orderQty.Minimum = 1;
                            this.intUpDown_orderQty.Increment = 1;
                            this.intUpDown_changeQty.Minimum = 1;
                            this.intUpDown_changeQty.Increment = 1;
                            break;
                        case "STOCK":
                            this.intUpDown_orderQty.Minimum = 100;
                            this.intUpDown_orderQty.Increment = 100;
                            this.intUpDown_changeQty.Minimum = 100;
                            this.intUpDown_changeQty.Increment = 100;
                            break;
                        case "BOND":
                            this.intUpDown_orderQty.Minimum = 10;
                            this.intUpDown_orderQty.Increment = 10;
                            this.intUpDown_changeQty.Minimum = 10;
                            this.intUpDown_changeQty.Increment = 10;
                            break;
                        case "TC.S.SSE.204":
                            this.intUpDown_orderQty.Minimum = 1000;
                            this.intUpDown_orderQty.Increment = 1000;
                            this.intUpDown_changeQty.Minimum = 1000;
                            this.intUpDown_changeQty.Increment = 1000;
                            break;
                        case "TC.S.SZSE.131":
                            this.intUpDown_orderQty.Minimum = 10;
                            this.intUpDown_orderQty.Increment = 10;
                            this.intUpDown_changeQty.Minimum = 10;
                            this.intUpDown_changeQty.Increment = 10;
                            break;
                        default:
                            break;
                    }

                    // The label is reset for every product, and only the "TC.S" branch below
                    // replaces it with the all-sell text.
                    this.text_flatPrice.Text = Func.GetResource("TradePreference.FlatButtonPrice", "平仓快捷按钮价格").ToString();

                    if (select_product_type.StartsWith("TC.S.SSE.204"))
                    {
                        this.intUpDown_orderQty.Minimum = 1000;
                        this.intUpDown_orderQty.Increment = 1000;
                        this.intUpDown_changeQty.Minimum = 1000;
                        this.intUpDown_changeQty.Increment = 1000;
                    }
                    else if (select_product_type.StartsWith("TC.S.SZSE.131"))
                    {
                        this.intUpDown_orderQty.Minimum = 10;
                        this.intUpDown_orderQty.Increment = 10;
                        this.intUpDown_changeQty.Minimum = 10;
                        this.intUpDown_changeQty.Increment = 10;
                    }
                    else if (select_product_type.StartsWith("TC.O"))
                    {
                        this.intUpDown_orderQty.Minimum = 1;
                        this.intUpDown_orderQty.Increment = 1;
                        this.intUpDown_changeQty.Minimum = 1;
                        this.intUpDown_changeQty.Increment = 1;
                    }
                    else if (select_product_type.StartsWith("TC.F"))
                    {
                        this.intUpDown_orderQty.Minimum = 1;
                        this.intUpDown_orderQty.Increment = 1;
                        this.intUpDown_changeQty.Minimum = 1;
                        this.intUpDown_changeQty.Increment = 1;
                    }
                    else if (select_product_type.StartsWith("TC.S"))
                    {
                        this.intUpDown_orderQty.Minimum = 100;
                        this.intUpDown_orderQty.Increment = 100;
                        this.intUpDown_changeQty.Minimum = 100;
                        this.intUpDown_changeQty.Increment = 100;

                        this.text_flatPrice.Text = Func.GetResource("TradePreference.AllSellButtonPrice", "全卖快捷按钮价格").ToString();
                    }

                    ///////////////////////////

                    if (select_product_type == "BOND" || select_product_type.StartsWith("TC.S.SSE.204") || select_product_type.StartsWith("TC.S.SZSE.131"))
                    {
                        // Bond-type keys hide the strategy price row. For other keys it is shown
                        // again under the constructor's condition, and otherwise the current
                        // visibility is kept.
                        this.text_strategyOrderPrice.Visibility = Visibility.Hidden;
                        this.comboBox_strategyOrderPrice.Visibility = Visibility.Hidden;
                    }
                    else if (MainContent.TCSystemName.StartsWith("Algo") && Common.IsM2 == false)
                    {
                        this.text_strategyOrderPrice.Visibility = Visibility.Visible;
                        this.comboBox_strategyOrderPrice.Visibility = Visibility.Visible;
                    }

                    // Reattached before loading, but LoadSetting and LoadDefaultSetting detach
                    // again themselves. The visibility changes in between raise none of these
                    // handlers.
                    SetEvent();

                    // All three theory combos are hidden first, then the one for the product's
                    // category is shown. This matches the combo that SaveSetting reads.
                    this.comboBox_theoryPLPrice_opt.Visibility = Visibility.Hidden;
                    this.comboBox_theoryPLPrice_fut.Visibility = Visibility.Hidden;
                    this.comboBox_theoryPLPrice_stk.Visibility = Visibility.Hidden;

                    if (select_product_type == "OPTION" || select_product_type.StartsWith("TC.O"))
                    {
                        this.comboBox_theoryPLPrice_opt.Visibility = Visibility.Visible;
                    }
                    else if (select_product_type == "FUTURE" || select_product_type.StartsWith("TC.F"))
                    {
                        this.comboBox_theoryPLPrice_fut.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.comboBox_theoryPLPrice_stk.Visibility = Visibility.Visible;
                    }
                    



                    if (select_product_type == "STOCK" || select_product_type.StartsWith("TC.S"))
                    {
                        this.textBlock_position_effect.Visibility = Visibility.Hidden;
                        this.comboBox_position_effect.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        this.textBlock_position_effect.Visibility = Visibility.Visible;
                        this.comboBox_position_effect.Visibility = Visibility.Visible;
                    }


                    // The market tick row gets automatic height only when the flag is "1" and the
                    // key starts with "TC.S.SSE" or "STOCK". Every other case collapses it to 0.
                    if (this.EnableMarketProtectPrice == "1")
                    {
                        if (select_product_type.StartsWith("TC.S.SSE") || select_product_type.StartsWith("STOCK"))
                        {
                            this.row_marketProtectPrice1.Height = new GridLength(1, GridUnitType.Auto);
                        }
                        else
                        {
                            this.row_marketProtectPrice1.Height = new GridLength(0);
                        }
                    }
                    else
                    {
                        this.row_marketProtectPrice1.Height = new GridLength(0);
                    }

                    // A user section takes priority over the default one. When the key is in
                    // neither dictionary, LoadDefaultSetting changes no control, so the previous
                    // product's values stay on screen, and the next user edit saves them under
                    // this key.
                    if (dict_product_setting.ContainsKey(select_product_type))
                    {
                        LoadSetting();

                    }
                    else
                    {
                        LoadDefaultSetting();

                    }

                    // Keys containing ".SHFE" or ".INE" hide the plain close item and show the
                    // auto, close-today and close-yesterday items. All other keys do the reverse.
                    // This runs after loading, so the stored index has already been applied.
                    if (select_product_type.Contains(".SHFE") || select_product_type.Contains(".INE"))
                    {
                        this.comboBoxItem_close.Visibility = Visibility.Hidden;
                        this.comboBoxItem_auto3.Visibility = Visibility.Visible;
                        this.comboBoxItem_rolled.Visibility = Visibility.Visible;
                        this.comboBoxItem_dayTradeOpen.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.comboBoxItem_close.Visibility = Visibility.Visible;
                        this.comboBoxItem_auto3.Visibility = Visibility.Hidden;
                        this.comboBoxItem_rolled.Visibility = Visibility.Hidden;
                        this.comboBoxItem_dayTradeOpen.Visibility = Visibility.Hidden;
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, (object)this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Each handler from here on saves the whole screen for the current product through
        /// SaveSetting. Because loads detach the handlers first, these run only for changes made
        /// while the handlers are attached.
        /// </summary>
        private void ComboBox_theoryPLPrice_stk_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SaveSetting();
        }

        private void ComboBox_theoryPLPrice_fut_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SaveSetting();
        }

        private void ComboBox_theoryPLPrice_opt_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SaveSetting();
        }

        // 持倉盈虧指標價格
        private void comboBox_plPriceType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The PL choice is written to the JSON as MiddlePrice unless Common.IsTW is set.
            SaveSetting();
        }

        // 昨倉盈虧指標價格
        private void ComboBox_yPlPriceType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SaveSetting();
        }

        // 策略下單
        private void comboBox_strategyOrderPrice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SaveSetting();
        }

        private void comboBox_price_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The price index is saved for every product, and LoadSetting later checks it against
            // the item count.
            SaveSetting();
        }

        // 策略快捷下單欄
        private void intUpDown_strategyOrder_orderQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SaveSetting();
        }

        private void intUpDown_strategyOrder_changeQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SaveSetting();
        }

        // 交易下單欄
        private void intUpDown_orderQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Quantity changes save as integer text. A control left without a value makes
            // SaveSetting throw partway through, and the catch logs it.
            SaveSetting();
        }

        private void intUpDown_changeQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SaveSetting();
        }

        // 快捷下單欄
        private void intUpDown_fastOrderBox_orderQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SaveSetting();
        }

        private void intUpDown_fastOrderBox_changeQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SaveSetting();
        }

        // 平倉取價
        private void Checkbox_tick2_Click(object sender, RoutedEventArgs e)
        {
            // The tick checkboxes save on Click only, so IsChecked set in code by a load does not
            // reach this handler.
            SaveSetting();
        }

        private void Checkbox_tick1_Click(object sender, RoutedEventArgs e)
        {
            SaveSetting();
        }

        private void IntUpDown_tick2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SaveSetting();
        }

        private void IntUpDown_tick1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SaveSetting();
        }

        private void ComboBox_reversePrice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SaveSetting();
        }

        private void ComboBox_flatPrice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SaveSetting();
        }

        private void ComboBox_position_effect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // For stock keys this combo is hidden, and SaveSetting passes null for POSITION_EFFECT
            // whatever is selected.
            SaveSetting();
        }

        private void IntUpDown_tick_marketPrice_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The tick is stored only for keys that pass the market row test and only while the
            // flag is "1". In every other case SaveSetting sends null.
            SaveSetting();
        }


    }
}

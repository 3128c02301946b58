/*
 * Lets the user choose, per product type, how price change and implied volatility change are
 * defined, and stores the choice in QuotePreference.ini under the application root. Product types
 * come from the section names of QuotePreference_default.ini, which also supplies defaults;
 * QuotePreference.ini holds the user's values and wins when it has the selected type. Picking a
 * type in the list loads its values into the two combo boxes, with the change handlers unhooked so
 * that loading does not save. Changing either combo box writes both indices to the file and to
 * memory, pushes them to TCore and publishes an update topic.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;

namespace APPManager
{
    /// <summary>
    /// QuotePreference.xaml 的互動邏輯
    /// </summary>
    public partial class QuotePreference : UserControl
    {
        #region Data
        /// <summary>
        /// User settings read from QuotePreference.ini, keyed by section name and then by IV_CHANGE
        /// or CHANGE, with combo box indices stored as text; SaveSetting also writes into it.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> dict_product_setting = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Defaults read from QuotePreference_default.ini, in the same shape; filled only while
        /// firstReadDefaultINI is set.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> dict_product_setting_default = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Tag of the selected list item, which is the part of a default-file section name before
        /// the first '-'; every save writes to the INI section of this name.
        /// </summary>
        private string select_product_type = "";
        private string EnableQuotePreferenceFlat = "0";
        private string EnableQuotePreferenceReverse = "0";
        private string EnableMarketProtectPrice = Func.GetAppGlobalPermanentData("EnableMarketProtectPrice", "1", false);
        /// <summary>
        /// Lets the Loaded handler act only once, since Loaded can fire again whenever the control
        /// re-enters a visual tree.
        /// </summary>
        private bool fistLoaded = true;
        #endregion
        /// <summary>
        /// Stays true until a ReadDefaultINI call with needAddItem true finishes without an early
        /// return or exception, so list items are added only once.
        /// </summary>
        private bool firstReadDefaultINI = true;

        public QuotePreference()
        {
            InitializeComponent();
            this.Loaded += QuotePreference_Loaded;
            listBox_productType.SelectionChanged += listBox_productType_SelectionChanged;
            // Hooks the combo box handlers before any setting is loaded; the loaders unhook them
            // while they change the selection.
            this.SetEvent();

            try
            {
                // Layout variant "4" in the light theme gets a white right panel with a grey
                // rounded border; any failure here is ignored.
                if (MainContent.MainWindowPostfix == "4" && MainContent.AppExtendedResources != "Dark")
                {
                    border_right.Background = System.Windows.Media.Brushes.White;
                    border_right.BorderBrush = new System.Windows.Media.BrushConverter().ConvertFromString("#888888") as System.Windows.Media.SolidColorBrush;
                    border_right.CornerRadius = new System.Windows.CornerRadius(3);
                }
            }
            catch (Exception)
            {
            }

            // Labels come from resources, with the given text as the fallback.
            textBlock_iv_change.Text = Func.GetResource("QuotePreference.IVChangeDefine", "IV 涨跌(幅)定义").ToString();
            textBlock_change.Text = Func.GetResource("QuotePreference.ChangeDefine", "价格涨跌(幅)定义").ToString();
            comboBoxItem_iv_change_1.Content = Func.GetResource("QuotePreference.IVChangeDefine.1", "与昨收 IV 比较").ToString();
            comboBoxItem_iv_change_2.Content = Func.GetResource("QuotePreference.IVChangeDefine.2", "与昨结 IV 比较").ToString();
            comboBoxItem_change_1.Content = Func.GetResource("QuotePreference.ChangeDefine.1", "与昨收盘价比较").ToString();
            comboBoxItem_change_2.Content = Func.GetResource("QuotePreference.ChangeDefine.2", "与昨结算价比较").ToString();
            comboBoxItem_change_3.Content = Func.GetResource("QuotePreference.ChangeDefine.3", "与今开盘价比较").ToString();
        }
        ~QuotePreference()
        {
        }
        private void QuotePreference_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // On first load, reads both INI files, then sets the index to -1 and back to 0 so
                // that SelectionChanged fires and loads the first product type even when index 0
                // was already selected.
                if (fistLoaded)
                {
                    fistLoaded = false;
                    this.Reload();
                    listBox_productType.SelectedIndex = -1;
                    listBox_productType.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Reads defaults before user values. With needAddItem false, the default file is reread on
        /// each call while the first-read flag is still set, without adding list items. User values
        /// are reread every time: sections present in the file replace the in-memory ones, and
        /// sections no longer in the file stay in memory.
        /// </summary>
        public void Reload(bool needAddItem = true)
        {
            try
            {
                TCoreAPI.Logger.Debug(this, "ReadDefaultINI from Reload");
                ReadDefaultINI(needAddItem);
                TCoreAPI.Logger.Debug(this, "ReadINI from Reload");
                ReadINI();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #region Function
        /// <summary>
        /// Runs on every combo box change for the selected type. Writes both indices to the INI and
        /// mirrors them in dict_product_setting, so a later reselect loads them from memory. Then
        /// it calls TCore and, when memberAPI exists, publishes App_UpdateQuotePreference with the
        /// product type. An index of -1 is written as "-1", which the loaders later treat as no
        /// change.
        /// </summary>
        private void SaveSetting()
        {
            try
            {
                ConfirmChange("IV_CHANGE", comboBox_iv_change.SelectedIndex.ToString());
                ConfirmChange("CHANGE", comboBox_change.SelectedIndex.ToString());
                if (!dict_product_setting.ContainsKey(select_product_type))
                {
                    dict_product_setting[select_product_type] = new Dictionary<string, string>();
                }
                dict_product_setting[select_product_type]["IV_CHANGE"] = comboBox_iv_change.SelectedIndex.ToString();
                dict_product_setting[select_product_type]["CHANGE"] = comboBox_change.SelectedIndex.ToString();
                Common.SetIVPriceChangeTypeToTCore();
                if (MainContent.memberAPI != null)
                {
                    Func.SystemLogger(Define.LogStatus.Debug, null,
                        "send topic App_UpdateQuotePreference " + select_product_type);
                    object topicData = "";
                    MainContent.memberAPI.TopicPublish("App_UpdateQuotePreference", 0, select_product_type, ref topicData);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void ConfirmChange(string key, string value)
        {
            try
            {
                // The section is always the currently selected product type; write failures are
                // logged here and swallowed, so SaveSetting still updates memory and publishes.
                string iniPath = Prop.AppRootPath + "QuotePreference.ini";
                Common.WriteString(select_product_type, key, value, iniPath, "utf-8");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void SetEvent()
        {
            comboBox_iv_change.SelectionChanged += ComboBox_iv_change_SelectionChanged;
            comboBox_change.SelectionChanged += ComboBox_change_SelectionChanged;
        }

        private void ComboBox_change_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.SaveSetting();
        }

        private void ComboBox_iv_change_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.SaveSetting();
        }

        private void UnSetEvent()
        {
            comboBox_iv_change.SelectionChanged -= ComboBox_iv_change_SelectionChanged;
            comboBox_change.SelectionChanged -= ComboBox_change_SelectionChanged;
        }
        /// <summary>
        /// Copies the selected type's defaults into the combo boxes with the handlers unhooked, so
        /// nothing is saved. A missing key selects index 1, and an unknown value leaves the current
        /// index as it is. Does nothing when the type has no defaults.
        /// </summary>
        private void LoadDefaultSetting()
        {
            try
            {
                UnSetEvent();
                if (dict_product_setting_default.ContainsKey(select_product_type))
                {
                    Dictionary<string, string> dict = dict_product_setting_default[select_product_type];
                    string outValue = "";
                    if (dict.TryGetValue("IV_CHANGE", out outValue))
                    {
                        switch (outValue)
                        {
                            case "0":
                                comboBox_iv_change.SelectedIndex = 0;
                                break;
                            case "1":
                                comboBox_iv_change.SelectedIndex = 1;
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        comboBox_iv_change.SelectedIndex = 1;
                    }

                    if (dict.TryGetValue("CHANGE", out outValue))
                    {
                        switch (outValue)
                        {
                            case "0":
                                comboBox_change.SelectedIndex = 0;
                                break;
                            case "1":
                                comboBox_change.SelectedIndex = 1;
                                break;
                            case "2":
                                comboBox_change.SelectedIndex = 2;
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        comboBox_change.SelectedIndex = 1;
                    }

                    // For TC.S types the selection handler hides the second change option, so
                    // index 1 is moved to 0.
                    if (select_product_type.StartsWith("TC.S") && comboBox_change.SelectedIndex == 1)
                    {
                        comboBox_change.SelectedIndex = 0;
                    }
                }
                SetEvent();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Same mapping and fallbacks as LoadDefaultSetting, but taken from the user's settings.
        /// </summary>
        private void LoadSetting()
        {
            try
            {
                UnSetEvent();
                if (dict_product_setting.ContainsKey(select_product_type))
                {
                    var dict = dict_product_setting[select_product_type];
                    string outValue = "";
                    if (dict.TryGetValue("IV_CHANGE", out outValue))
                    {
                        switch (outValue)
                        {
                            case "0":
                                comboBox_iv_change.SelectedIndex = 0;
                                break;
                            case "1":
                                comboBox_iv_change.SelectedIndex = 1;
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        comboBox_iv_change.SelectedIndex = 1;
                    }

                    if (dict.TryGetValue("CHANGE", out outValue))
                    {
                        switch (outValue)
                        {
                            case "0":
                                comboBox_change.SelectedIndex = 0;
                                break;
                            case "1":
                                comboBox_change.SelectedIndex = 1;
                                break;
                            case "2":
                                comboBox_change.SelectedIndex = 2;
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        comboBox_change.SelectedIndex = 1;
                    }

                    if (select_product_type.StartsWith("TC.S") && comboBox_change.SelectedIndex == 1)
                    {
                        comboBox_change.SelectedIndex = 0;
                    }
                }
                SetEvent();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Parses each section's key=value lines into dict_product_setting_default. When
        /// needAddItem is true, it also adds one list item per stored section, using the part
        /// before '-' as both the tag and the resource key suffix.
        /// </summary>
        private void ReadDefaultINI(bool needAddItem = true)
        {
            try
            {
                if (firstReadDefaultINI)
                {
                    if (File.Exists(Prop.AppRootPath + "QuotePreference_default.ini"))
                    {
                        string[] sections = Common.ReadSections(Prop.AppRootPath + "QuotePreference_default.ini");
                        if (sections == null)
                        {
                            // Returning here skips clearing firstReadDefaultINI, so a later call
                            // tries again.
                            return;
                        }
                        for (int i = 0; i < sections.Length; i++)
                        {
                            string section = sections[i];
                            Dictionary<string, string> dic = new Dictionary<string, string>();
                            string[] keyValuePairs = Common.ReadKeyValuePairs(section, Prop.AppRootPath + "QuotePreference_default.ini");
                            if (keyValuePairs != null)
                            {
                                foreach (string keyValuePair in keyValuePairs)
                                {
                                    // Only the text between the first and second '=' becomes the
                                    // value, e.g. "CHANGE=2=x" stores "2". A line with no '='
                                    // throws; the catch logs it, and the remaining sections are
                                    // not read.
                                    string[] pair = keyValuePair.Split('=');
                                    string key = pair[0];
                                    string value = pair[1];

                                    dic[key] = value;
                                }
                                // Sections whose pair list is null are not stored, so they get no
                                // list item either.
                                dict_product_setting_default[section] = dic;
                            }
                        }
                        if (needAddItem)
                        {
                            foreach (string ptype in dict_product_setting_default.Keys)
                            {
                                System.Windows.Controls.ListBoxItem item = new System.Windows.Controls.ListBoxItem();
                                string itemTag = ptype.Split('-')[0];
                                string itemText = Func.GetResource("TradePreference." + itemTag, itemTag).ToString();
                                item.Content = itemText;
                                item.Tag = itemTag;
                                listBox_productType.Items.Add(item);
                            }
                        }
                    }
                }
                // Also cleared when the default file does not exist, so that case is not retried.
                if (needAddItem)
                {
                    firstReadDefaultINI = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Same parsing as the default file, but into dict_product_setting; runs on every Reload,
        /// and each section found in the file replaces the in-memory one as a whole.
        /// </summary>
        private void ReadINI()
        {
            try
            {
                if (File.Exists(Prop.AppRootPath + "QuotePreference.ini"))
                {
                    string[] sections = Common.ReadSections(Prop.AppRootPath + "QuotePreference.ini");
                    if (sections == null)
                    {
                        return;
                    }
                    for (int i = 0; i < sections.Length; i++)
                    {
                        string section = sections[i];

                        Dictionary<string, string> dic = new Dictionary<string, string>();
                        string[] keyValuePairs = Common.ReadKeyValuePairs(section, Prop.AppRootPath + "QuotePreference.ini");
                        if (keyValuePairs != null)
                        {
                            foreach (string keyValuePair in keyValuePairs)
                            {
                                string[] pair = keyValuePair.Split('=');
                                string key = pair[0];
                                string value = pair[1];

                                dic[key] = value;
                            }
                            dict_product_setting[section] = dic;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        /// <summary>
        /// Sets select_product_type from the item's tag, shows the IV row only for TC.O types and
        /// hides the second change option for TC.S types. It then loads user values if there are
        /// any, otherwise defaults; with neither, the combo boxes keep their previous indices.
        /// </summary>
        private void listBox_productType_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (listBox_productType.SelectedItem != null)
                {
                    ListBoxItem item = listBox_productType.SelectedItem as ListBoxItem;
                    select_product_type = item.Tag.ToString();
                    // Unhooked so that the layout and loading steps below do not save into the
                    // newly selected type.
                    UnSetEvent();
                    if (select_product_type.StartsWith("TC.O"))
                    {
                        row_iv_change.Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto);
                    }
                    else
                    {
                        row_iv_change.Height = new System.Windows.GridLength(0);
                    }
                    if (select_product_type.StartsWith("TC.S"))
                    {
                        comboBoxItem_change_2.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else
                    {
                        comboBoxItem_change_2.Visibility = System.Windows.Visibility.Visible;
                    }
                    if (dict_product_setting.ContainsKey(select_product_type))
                    {
                        this.LoadSetting();
                    }
                    else if (dict_product_setting_default.ContainsKey(select_product_type))
                    {
                        this.LoadDefaultSetting();
                    }
                    SetEvent();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}

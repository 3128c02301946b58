/*
 * Edits chart trading-session templates and the assignment of templates to products for this
 * window. Templates come from two JSON arrays held on MainControl: built-in ones
 * (m_jarray_default), which are listed first and are never overwritten here, and user ones
 * (m_jarray), which the save and delete paths edit in place and write back to the template file.
 * Choosing a template rebuilds the TimeItem rows through LoadTemplate, and saving turns those rows
 * back into a session array. Product assignments live in MainControl.m_jarray_setting, are
 * mirrored by the data grid rows and are written to the setting file. Saving a template or
 * changing an assignment publishes the JSON through QuoteAPI.TopicPublish and Func.SendMessage so
 * other windows can reapply it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using I4Framework;
using Define = I4Framework.Define;
using TCoreAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Threading;
using System.Collections.ObjectModel;

namespace ChartSetting
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Captured in the constructor on the UI thread. The Set*List methods post through it with
        /// Send, which runs the work on that thread and blocks the caller until the work finishes.
        /// </summary>
        private SynchronizationContext sync;
        /// <summary>
        /// Rows of the applied-products grid, one per product assignment. LoadProductSetting fills
        /// it, and btn_ApplyProduct_Click and btn_delete_Click edit it, keeping
        /// MainControl.m_jarray_setting in step by hand.
        /// </summary>
        private ObservableCollection<ChartSettingData> chartSettingDatas = new ObservableCollection<ChartSettingData>(); 

        string file_template_default = Prop.AppRootPath + "TimeTemplate_default.json";
        /// <summary>
        /// User template file. SaveTemplate and btn_deleteTemplate_Click overwrite it completely
        /// with MainControl.m_jobj.
        /// </summary>
        string file_template = Prop.AppRootPath + "TimeTemplate.json";
        /// <summary>
        /// Product assignment file. It is overwritten completely with MainControl.m_jobj_setting
        /// whenever a row is added or removed.
        /// </summary>
        string file_setting = Prop.AppRootPath + "TimeTemplateSetting.json";
        /// <summary>
        /// INI file that cb_FilterIVOut_Click writes the IV filter flag to.
        /// </summary>
        string user_setting_path = Prop.AppRootPath + "UserSetting.ini";
        /// <summary>
        /// Set as the DataContext, so the view reads several values through this object: the
        /// template, exchange, security and product lists, their selected indexes, the save-as name
        /// and the save panel visibility.
        /// </summary>
        public ChartSettingWindowData windowData = new ChartSettingWindowData();
        /// <summary>
        /// Names of the built-in templates, refilled by LoadTemplateList_default. LoadTemplate uses
        /// it to pick which JSON array holds the selected template, and btn_save_ok_Click uses it
        /// to refuse saving under a built-in name.
        /// </summary>
        List<string> list_template_default = new List<string>();

        /// <summary>
        /// Set from the selected index in LoadTemplate. While it is empty, LoadTemplate shows one
        /// blank session, and delete and apply do nothing.
        /// </summary>
        string m_template = ""; //目前模板

        public MainWindow()
        {
            InitializeComponent();
            Closed += MainWindow_Closed;
            // Read here, while running on the UI thread, so later calls from other threads can
            // marshal back through it.
            sync = SynchronizationContext.Current;
            this.DataContext = windowData;

            // Swaps in the BlackWindow style when the shared AppExtendedResources property is
            // "Dark". Any other value keeps the default style.
            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }

            // Called directly after the style is chosen. OnApplyTemplate checks each template part
            // for null, so a template without those parts simply leaves the hooks off.
            OnApplyTemplate();

            dataGrid.ItemsSource = chartSettingDatas;

            // Each label reads a localized resource by key, with a Chinese string passed as the
            // second argument.
            Title = Func.GetResource("ChartSetting.Title", "图表设定").ToString();
            txt_DefineTradeTime.Text = Func.GetResource("ChartSetting.DefineTradeTime", "自定义交易时段").ToString();
            txt_FilterIndicatorOutliers.Text = Func.GetResource("ChartSetting.FilterIndicatorOutliers", "过滤指标异常值").ToString();
            txt_Template.Text = Func.GetResource("ChartSetting.Template", "模板名称").ToString();
            txt_TradeTime.Text = Func.GetResource("ChartSetting.TradeTime", "交易時段").ToString();
            btn_save.Content = Func.GetResource("ChartSetting.SaveTemplate", "储存").ToString();
            btn_saveAs.Content = Func.GetResource("ChartSetting.SaveAsTemplate", "另存模板").ToString();
            btn_deleteTemplate.Content = Func.GetResource("ChartSetting.DeleteTemplate", "删除模板").ToString();
            txt_ChooseProduct.Text = Func.GetResource("ChartSetting.ChooseProduct", "选择商品").ToString();
            btn_ApplyProduct.Content = Func.GetResource("ChartSetting.ApplyProduct", "套用到所选商品").ToString();
            btn_save_ok.Content = Func.GetResource("ChartSetting.OK", "确定").ToString();
            btn_save_cancel.Content = Func.GetResource("ChartSetting.Cancel", "取消").ToString();
            txt_ProductList.Text = Func.GetResource("ChartSetting.ProductList", "已套用商品列表").ToString();
            col_Product.Header = Func.GetResource("ChartSetting.Product", "商品").ToString();
            col_TimeTemplate.Header = Func.GetResource("ChartSetting.TimeTemplate", "时段模板").ToString();
            cb_FilterIVOut.Content = Func.GetResource("ChartSetting.FilterIVOut", "启用IV异常值过滤").ToString();

            // The initial checkbox state comes from MainControl. Later clicks are handled by
            // cb_FilterIVOut_Click.
            cb_FilterIVOut.IsChecked = MainControl.GetFilterIvOut();

            // The outlier-filter label is shown only when BDMode is 1. MainControl_OnBDModeChanged
            // reapplies the same rule whenever the mode changes.
            txt_FilterIndicatorOutliers.Visibility = MainControl.BDMode == 1 ? Visibility.Visible : Visibility.Collapsed;

            // Static event on MainControl. It is removed in MainWindow_Closed so the subscription
            // does not keep the closed window alive.
            MainControl.OnBDModeChanged += MainControl_OnBDModeChanged;
        }

        private void MainControl_OnBDModeChanged(int bdMode)
        {
            // Same rule as in the constructor, driven by the new mode value; for example, bdMode 0
            // collapses the label.
            txt_FilterIndicatorOutliers.Visibility = bdMode == 1 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // Detaches both handlers that the constructor attached.
            Closed -= MainWindow_Closed;
            MainControl.OnBDModeChanged -= MainControl_OnBDModeChanged;
        }


        public override void OnApplyTemplate()
        {
            // Template parts are looked up by name and may be missing, so each hook is attached
            // only when its part exists.
            var close = this.GetTemplateChild("PART_Close") as Button;
            if (close != null)
            {
                close.Click += btn_close_Click;
            }

            var bdr_title = this.GetTemplateChild("PART_TITLEBAR") as System.Windows.Controls.Border;
            if (bdr_title != null)
            {
                // Pressing on the template's own title bar starts a window drag.
                bdr_title.MouseLeftButtonDown += Bdr_MouseLeftButtonDown;
            }            
        }
        private void Bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException when the left button is not down. Any
                // exception is logged instead of being rethrown.
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.STATUS_ERROR, this,
                    ex.Message + Environment.NewLine +
                    ex.StackTrace);
            }
        }
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            // The delete button sits in a grid row and carries that row's ChartSettingData in Tag.
            // A null Tag, or a Tag of another type, does nothing.
            var btn = sender as Button;
            if (btn.Tag != null)
            {
                var data = btn.Tag as ChartSettingData;
                if (data != null)
                {
                    // Removes the grid row first, then the matching JSON entry, so both the grid
                    // and the JSON drop the assignment.
                    chartSettingDatas.Remove(data);

                    //更新設定檔
                    JObject jObj = null;

                    // Matches on the "product" display text, not on the symbol, and removes only
                    // the first match.
                    foreach (JObject item in MainControl.m_jarray_setting)
                    {
                        var product = item["product"].ToString();

                        if (product == data.Product)
                        {
                            jObj = item;
                            break;
                        }
                    }

                    if (jObj != null)
                    {
                        int index = MainControl.m_jarray_setting.IndexOf(jObj);
                        MainControl.m_jarray_setting.Remove(jObj);
                    }
                    

                    //存檔
                    using (StreamWriter file = new StreamWriter(file_setting))
                    {
                        // Serializes the whole setting object and replaces the file's contents
                        // with it.
                        file.WriteLine(MainControl.m_jobj_setting.ToString(Formatting.Indented));
                        file.Close();
                    }

                    // Listeners receive compact JSON of the full setting object, both on the
                    // QuoteAPI topic and as a local message.
                    var strParam = MainControl.m_jobj_setting.ToString(Newtonsoft.Json.Formatting.None);
                    object outValue = null;
                    MainControl.QuoteAPI.TopicPublish("UpdateTimeTemplateProduct", 0, strParam, ref outValue);

                    Logger.Debug(this, "[btn_delete_Click] TopicPublish topic=UpdateTimeTemplateProduct strParam=" + strParam);

                    //通知其他視窗套用模版
                    Func.SendMessage(this, Define.MessageType.MESSAGEBOX, strParam, "UpdateTimeTemplateProduct");

                }
            }
        }

        //讓datagrid不會有選擇到任一筆
        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting -1 while -1 is already set raises no further change, so this handler does
            // not loop.
            dataGrid.SelectedIndex = -1;
        }
               
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Order matters here. The default loader clears TemplateList and must run before
            // LoadTemplateList, which only appends, so built-in names always come before user
            // names. LoadSetting likewise clears the grid before LoadProductSetting refills it.
            LoadTemplateList_default();
            LoadTemplateList();
            LoadTemplate();
            LoadSetting();
            LoadProductSetting();
        }

        private void LoadSetting()
        {
            // Only empties the grid; LoadProductSetting supplies the rows.
            chartSettingDatas.Clear();
        }
        private void LoadTemplateList_default()
        {
            try
            {
                // Clears both name lists so a reload after a save or delete does not duplicate
                // entries.
                windowData.TemplateList.Clear();
                list_template_default.Clear();
                foreach (JObject jItem in MainControl.m_jarray_default)
                {
                    var name = jItem["name"].ToString();
                    var type = jItem["type"].ToString();
                    windowData.TemplateList.Add(name);
                    list_template_default.Add(name);

                    // Restores the selection when a template was already chosen. For example, if
                    // m_template is the third built-in name, TemplateIndex becomes 2.
                    if (!string.IsNullOrEmpty(m_template))
                    {
                        if (name == m_template)
                        {
                            windowData.TemplateIndex = windowData.TemplateList.IndexOf(name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A template without "name" or "type" throws on ToString of null and is logged.
                // Names read before it stay in the lists.
                Logger.Exception(this, ex);
            }
        }
        private void LoadTemplateList()
        {
            try
            {
                // User templates are appended after the built-in ones, so their positions in
                // TemplateList are offset by the default count. With 2 defaults, the first user
                // template sits at index 2.
                foreach (JObject jItem in MainControl.m_jarray)
                {
                    var name = jItem["name"].ToString();
                    var type = jItem["type"].ToString();
                    windowData.TemplateList.Add(name);

                    if (!string.IsNullOrEmpty(m_template))
                    {
                        if (name == m_template)
                        {
                            windowData.TemplateIndex = windowData.TemplateList.IndexOf(name);
                        }
                    }
                }
                // If templates exist but none is selected, the first entry is selected. Otherwise
                // the current selection, or the empty state, is rebuilt right away through
                // LoadTemplate.
                if (windowData.TemplateList.Count > 0 && windowData.TemplateIndex < 0)
                {
                    windowData.TemplateIndex = 0;
                }
                else
                {
                    LoadTemplate();
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// 載入目前模板
        /// </summary>
        private void LoadTemplate()
        {
            try
            {
                // The session rows are always rebuilt from scratch, so any unsaved edits are
                // dropped when the template is reloaded.
                stackPanel_timeItem.Children.Clear();
                if (windowData.TemplateIndex >= 0)
                {
                    // TemplateIndex drives m_template. A negative index leaves the previous name
                    // in place.
                    m_template = windowData.TemplateList[windowData.TemplateIndex];
                }
                   
                // With nothing to load, a single blank session named with the label plus 1 is
                // shown, so the user can start a new template.
                if (string.IsNullOrEmpty(m_template) || windowData.TemplateList.Count == 0)
                {
                    TimeItem item = new TimeItem(this);
                    item.data.Name = Func.GetResource("ChartSetting.TradeTime", "交易时段").ToString() + (stackPanel_timeItem.Children.Count + 1).ToString();
                    stackPanel_timeItem.Children.Add(item);
                }
                else
                {
                    // list_template_default decides which array to search, and built-in names are
                    // checked first.
                    if (list_template_default.Contains(m_template))
                    {
                        foreach (JObject jTemplate in MainControl.m_jarray_default)
                        {
                            if (jTemplate["name"].ToString() == m_template)
                            {
                                // Each session becomes one TimeItem. For example,
                                // {"name":"Day","checked":true,"from":{"hour":8,"minute":45,"second":0},"to":{"hour":13,"minute":45,"second":0}}
                                // gives Hour1 8, Min1 45, Sec1 0, Hour2 13, Min2 45 and Sec2 0.
                                foreach(JObject jSession in jTemplate["sessions"])
                                {
                                    var name = jSession["name"].ToString();
                                    var ck = (bool)jSession["checked"];
                                    JObject jfrom = jSession["from"] as JObject;
                                    JObject jto = jSession["to"] as JObject;

                                    // TryParse leaves a field at 0 when its text is not an
                                    // integer. A missing key instead throws on ToString of null;
                                    // the exception is caught below, and the rows added so far
                                    // stay.
                                    int hour1 = 0, min1 = 0, sec1 = 0, hour2 = 0, min2 = 0, sec2 = 0;
                                    int.TryParse(jfrom["hour"].ToString(), out hour1);
                                    int.TryParse(jfrom["minute"].ToString(), out min1);
                                    int.TryParse(jfrom["second"].ToString(), out sec1);
                                    int.TryParse(jto["hour"].ToString(), out hour2);
                                    int.TryParse(jto["minute"].ToString(), out min2);
                                    int.TryParse(jto["second"].ToString(), out sec2);

                                    TimeItem item = new TimeItem(this);
                                    item.data.Name = name;
                                    item.data.IsChecked = ck;
                                    item.data.Hour1 = hour1;
                                    item.data.Min1 = min1;
                                    item.data.Sec1 = sec1;
                                    item.data.Hour2 = hour2;
                                    item.data.Min2 = min2;
                                    item.data.Sec2 = sec2;

                                    stackPanel_timeItem.Children.Add(item);

                                }

                                break;
                            }
                        }

                        // Built-in templates cannot be overwritten with Save; they can only be
                        // copied with Save As.
                        btn_save.IsEnabled = false;
                    }
                    else
                    {
                        foreach (JObject jTemplate in MainControl.m_jarray)
                        {
                            if (jTemplate["name"].ToString() == m_template)
                            {
                                foreach (JObject jSession in jTemplate["sessions"])
                                {
                                    var name = jSession["name"].ToString();
                                    var ck = (bool)jSession["checked"];
                                    JObject jfrom = jSession["from"] as JObject;
                                    JObject jto = jSession["to"] as JObject;

                                    int hour1 = 0, min1 = 0, sec1 = 0, hour2 = 0, min2 = 0, sec2 = 0;
                                    int.TryParse(jfrom["hour"].ToString(), out hour1);
                                    int.TryParse(jfrom["minute"].ToString(), out min1);
                                    int.TryParse(jfrom["second"].ToString(), out sec1);
                                    int.TryParse(jto["hour"].ToString(), out hour2);
                                    int.TryParse(jto["minute"].ToString(), out min2);
                                    int.TryParse(jto["second"].ToString(), out sec2);

                                    TimeItem item = new TimeItem(this);
                                    item.data.Name = name;
                                    item.data.IsChecked = ck;
                                    item.data.Hour1 = hour1;
                                    item.data.Min1 = min1;
                                    item.data.Sec1 = sec1;
                                    item.data.Hour2 = hour2;
                                    item.data.Min2 = min2;
                                    item.data.Sec2 = sec2;

                                    stackPanel_timeItem.Children.Add(item);

                                }

                                break;
                            }
                        }

                        // User templates can be saved back under their own name.
                        btn_save.IsEnabled = true;
                    }
                }
                
                // Renumbers the rows after loading so each TimeItem knows its position.
                UpdateTimeItemOrder();
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        public void AddTimeItem()
        {
            // At most six sessions can be added; any further call is ignored.
            if (stackPanel_timeItem.Children.Count >= 6)
                return;

            TimeItem item = new TimeItem(this);
            // The name uses the count before adding; for example, with two rows the new one is the
            // label plus 3.
            item.data.Name = Func.GetResource("ChartSetting.TradeTime", "交易时段").ToString() + (stackPanel_timeItem.Children.Count + 1).ToString();
            stackPanel_timeItem.Children.Add(item);

            UpdateTimeItemOrder();
        }

        public void DeleteTimeItem(TimeItem item)
        {
            stackPanel_timeItem.Children.Remove(item);
            // Keeps the Index values contiguous after a removal; for example, deleting the first
            // of three rows leaves indexes 0 and 1.
            UpdateTimeItemOrder();
        }

        public void UpdateTimeItemOrder()
        {
            foreach (TimeItem item in stackPanel_timeItem.Children)
            {
                // IndexOf gives the row's current position in the panel, which is also the order
                // SaveTemplate writes sessions in.
                item.data.Index = stackPanel_timeItem.Children.IndexOf(item);
            }
        }

        private void btn_save_Click(object sender, RoutedEventArgs e)
        {
            // With no template selected there is nothing to overwrite, so the save-as panel opens
            // instead.
            if (string.IsNullOrEmpty(m_template) || windowData.TemplateList.Count == 0)
            {
                //以新模板開啟
                btn_saveAs_Click(null, null);
            }
            else
            {
                // Overwrites the selected user template in place. Built-in templates do not reach
                // here because LoadTemplate disables the Save button for them.
                SaveTemplate(m_template);
            }


        }

        private void btn_saveAs_Click(object sender, RoutedEventArgs e)
        {
            // Suggests a name built from the list size; for example, with 3 templates the
            // suggestion is the label plus 4. The user can edit it before confirming.
            windowData.TemplateName = Func.GetResource("ChartSetting.TimeTemplate", "时段模板").ToString() + (windowData.TemplateList.Count() + 1).ToString();
            // Shows the in-window name panel. btn_save_ok_Click or btn_save_cancel_Click hides it
            // again.
            windowData.SaveDialogVisibility = Visibility.Visible;
        }

        private void btn_save_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An empty name or a built-in name is rejected without a message, and the panel
                // stays open.
                if (string.IsNullOrEmpty(windowData.TemplateName)) return;
                if (list_template_default.Contains(windowData.TemplateName)) return;

                //頁面上有相同模版名稱，選擇是否覆蓋                
                if (windowData.TemplateList.Contains(windowData.TemplateName))
                {
                    DialogWindow dia = new DialogWindow(false);
                    dia.txtBlock1.Text = Func.GetResource("ChartSetting.TemplateDuplicate", "模板名称重复，是否覆盖?").ToString();
                    dia.btn_ok.Content = Func.GetResource("ChartSetting.OK", "确定").ToString();
                    dia.btn_no.Content = Func.GetResource("ChartSetting.Cancel", "取消").ToString();
                    dia.Owner = Window.GetWindow(this);
                    // ShowDialog blocks until the confirm box closes. Only an explicit true result
                    // leads to the overwrite.
                    dia.ShowDialog();

                    if (dia.DialogResult != null && (bool)dia.DialogResult == true)
                    {
                        // On overwrite the typed name stays in TemplateName, unlike the
                        // new-template branch, which clears it.
                        SaveTemplate(windowData.TemplateName);
                        windowData.SaveDialogVisibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    SaveTemplate(windowData.TemplateName);
                    windowData.SaveDialogVisibility = Visibility.Collapsed;
                    windowData.TemplateName = "";
                }
            }
            catch(Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        private void SaveTemplate(string template_name)
        {
            try
            {
                // Looks for an existing user template with the same name; only m_jarray is
                // searched.
                JObject jObjFind = null;
                foreach (JObject jItem in MainControl.m_jarray)
                {
                    var name = jItem["name"].ToString();
                    if (name == template_name)
                    {
                        jObjFind = jItem;
                        break;
                    }
                }

                //先刪除舊的
                int insert_index = -1;
                if (jObjFind != null)
                {
                    // Removing and reinserting at the same index keeps the template's position, so
                    // an edited template does not move to the end of the list.
                    insert_index = MainControl.m_jarray.IndexOf(jObjFind);
                    MainControl.m_jarray.Remove(jObjFind);
                }

                //替換新的
                JObject jObj = new JObject();
                if (insert_index >= 0)
                {
                    //編輯模板
                    MainControl.m_jarray.Insert(insert_index, jObj);
                }
                else
                {
                    //新增模板
                    MainControl.m_jarray.Add(jObj);
                }

                // The fields are filled after insertion, into the same object instance that now
                // sits in m_jarray.
                jObj["name"] = template_name;
                jObj["type"] = "user"; //default=系統預設，user=使用者設訂

                JArray jSessions = new JArray();
                jObj["sessions"] = jSessions;

                // Sessions are written in panel order, one object per TimeItem, with "from" and
                // "to" each split into hour, minute and second.
                foreach (TimeItem item in stackPanel_timeItem.Children)
                {
                    JObject session = new JObject();
                    jSessions.Add(session);

                    session["name"] = item.data.Name;
                    // The checked flag is stored here, and when loading it is put back on the
                    // item together with the times and name.
                    session["checked"] = item.data.IsChecked;

                    //time1
                    JObject jt1 = new JObject();
                    session["from"] = jt1;
                    jt1["hour"] = item.data.Hour1;
                    jt1["minute"] = item.data.Min1;
                    jt1["second"] = item.data.Sec1;

                    //time2
                    JObject jt2 = new JObject();
                    session["to"] = jt2;
                    jt2["hour"] = item.data.Hour2;
                    jt2["minute"] = item.data.Min2;
                    jt2["second"] = item.data.Sec2;
                }

                //存檔
                using (StreamWriter file = new StreamWriter(file_template))
                {
                    // Serializes MainControl.m_jobj with indentation and replaces the file's
                    // contents with it.
                    file.WriteLine(MainControl.m_jobj.ToString(Formatting.Indented));
                    file.Close();
                }

                // Rebuilds the combo list so a newly added name appears. The default loader must
                // come first because it clears the list.
                LoadTemplateList_default();
                LoadTemplateList();

                //通知其他視窗套用模版
                JObject jSend = new JObject();
                // Newtonsoft adds a copy of any token that already has a parent, so building this
                // array leaves m_jarray_default and m_jarray unchanged.
                JArray jAll = new JArray();
                foreach (JObject item in MainControl.m_jarray_default)
                {
                    jAll.Add(item);
                }

                foreach (JObject item in MainControl.m_jarray)
                {
                    jAll.Add(item);
                }

                // Listeners get every template under "templates", built-in first and then user.
                jSend["templates"] = jAll;

                var strParam = jSend.ToString(Newtonsoft.Json.Formatting.None);

                object outValue = null;
                // The same text is published on the quote API topic and also sent as a local
                // message.
                MainControl.QuoteAPI.TopicPublish("UpdateTimeTemplate", 0, strParam, ref outValue);
                Logger.Debug(this, "[SaveTemplate] TopicPublish topic=UpdateTimeTemplate strParam=" + strParam);

                //應該也要加到訊息清單
                Func.SendMessage(this, Define.MessageType.MESSAGEBOX, strParam, "UpdateTimeTemplate");

            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        private void btn_save_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Hides the name panel and clears the name, so the next Save As starts from a fresh
            // suggestion.
            windowData.SaveDialogVisibility = Visibility.Collapsed;
            windowData.TemplateName = "";
        }

        private void comboBox_template_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // LoadTemplate reads the selection from windowData.TemplateIndex, not from the event
            // arguments.
            LoadTemplate();
        }

        public void SetExchangeList()
        {
            // Can be called from any thread. Send runs the update on the UI thread and returns
            // only after it completes, since collections shown by WPF must be changed on that
            // thread.
            sync.Send(_ =>
            {
                try
                {
                    // The displayed list copies MainControl.list_exchange_name in the same order.
                    // btn_ApplyProduct_Click relies on this when it indexes that list with
                    // ExchangeIndex.
                    windowData.ExchangeList.Clear();
                    foreach (string name in MainControl.list_exchange_name)
                    {
                        windowData.ExchangeList.Add(name);
                    }
                    if (windowData.ExchangeList.Count > 0)
                    {
                        // Selects the first exchange when any exist. An empty list leaves the
                        // index as it was.
                        windowData.ExchangeIndex = 0;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Exception(this, ex);
                }

            }, null);

        }

        public void SetSecurityList()
        {
            sync.Send(_ =>
            {
                try
                {
                    // With no exchange selected there is nothing to list, and the security list is
                    // left as it was.
                    if (windowData.ExchangeIndex < 0) return;

                    windowData.SecurityList.Clear();

                    // Copied in the same order as MainControl.list_security_name, so SecurityIndex
                    // can index that list directly.
                    foreach (string name in MainControl.list_security_name)
                    {
                        windowData.SecurityList.Add(name);
                    }
                    if (windowData.SecurityList.Count > 0)
                    {
                        windowData.SecurityIndex = 0;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Exception(this, ex);
                }
            }, null);

        }

        public void SetProductList()
        {
            sync.Send(_ =>
            {
                // With no security selected, the product list is left unchanged.
                if (windowData.SecurityIndex < 0) return;

                windowData.ProductList.Clear();

                // ProductIndex later indexes both list_product_name and list_product, so those two
                // lists are read as parallel.
                foreach (string name in MainControl.list_product_name)
                {
                    windowData.ProductList.Add(name);
                }
                if (windowData.ProductList.Count > 0)
                {
                    windowData.ProductIndex = 0;
                }
            }, null);

        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes the window, the same as the close button.
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        private void btn_deleteTemplate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no template selected there is nothing to delete.
                if (string.IsNullOrEmpty(m_template))
                {
                    return;
                }

                DialogWindow dia = new DialogWindow(false);
                dia.txtBlock1.Text = Func.GetResource("ChartSetting.ConfirmDelte", "确定删除此模板?").ToString();
                dia.btn_ok.Content = Func.GetResource("ChartSetting.OK", "确定").ToString();
                dia.btn_no.Content = Func.GetResource("ChartSetting.Cancel", "取消").ToString();
                dia.Owner = Window.GetWindow(this);
                dia.ShowDialog();

                // Only an explicit OK deletes; closing the box or pressing cancel leaves the
                // template in place.
                if (dia.DialogResult != null && (bool)dia.DialogResult == true)
                {
                    JObject jObjFind = null;
                    // Only user templates are searched, so confirming on a built-in template
                    // removes nothing and leaves the file untouched.
                    foreach (JObject jItem in MainControl.m_jarray)
                    {
                        var name = jItem["name"].ToString();
                        if (name == m_template)
                        {
                            jObjFind = jItem;
                            break;
                        }
                    }
                    if (jObjFind != null)
                    {
                        int index = MainControl.m_jarray.IndexOf(jObjFind);
                        MainControl.m_jarray.Remove(jObjFind);

                        //存檔
                        using (StreamWriter file = new StreamWriter(file_template))
                        {
                            // Same whole-file rewrite as SaveTemplate; the combo list is then
                            // rebuilt without the removed name.
                            file.WriteLine(MainControl.m_jobj.ToString(Formatting.Indented));
                            file.Close();
                        }
                        LoadTemplateList_default();
                        LoadTemplateList();
                    }

                }



            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// 套用到所選商品
        /// </summary>
        private void btn_ApplyProduct_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Needs a selected template and a selection in each of the three lists. If any of
                // them is missing, the click does nothing.
                if (string.IsNullOrEmpty(m_template))
                {
                    return;
                }

                if (windowData.ExchangeIndex < 0)
                {
                    return;
                }

                if (windowData.SecurityIndex < 0)
                {
                    return;
                }

                if (windowData.ProductIndex < 0)
                {
                    return;
                }

                // The window's indexes are used against MainControl's lists directly. This works
                // because SetExchangeList, SetSecurityList and SetProductList copy those lists in
                // order.
                string exchange = MainControl.list_exchange_name[windowData.ExchangeIndex];
                string security = MainControl.list_security_name[windowData.SecurityIndex];
                string product = MainControl.list_product_name[windowData.ProductIndex];
                // The symbol comes from list_product at the same index as the product name, and it
                // is what the duplicate check compares.
                string symbol = MainControl.list_product[windowData.ProductIndex];

                //商品->選擇商品，有重複商品設定 => 顯示一般訊息視窗並返回
                foreach (var item in chartSettingDatas)
                {
                    // A product already in the grid, compared by symbol, is refused with a message
                    // box that has only an OK button.
                    if (item.Symbol == symbol)
                    {
                        DialogWindow dia = new DialogWindow(false);
                        dia.txtBlock1.Text = Func.GetResource("ChartSetting.DuplicateProduct", "商品重複設定").ToString();
                        dia.btn_ok.Content = Func.GetResource("ChartSetting.OK", "确定").ToString();
                        dia.btn_no.Visibility = Visibility.Collapsed;
                        dia.Owner = Window.GetWindow(this);
                        dia.ShowDialog();
                        return;
                    }
                }
                
                ChartSettingData data = new ChartSettingData();
                // The display text joins the three names; for example, exchange "A", security "B"
                // and product "C" give "A - B - C". SaveProductSetting and btn_delete_Click match
                // JSON entries by this text.
                data.Product = exchange + " - " + security + " - " + product;
                data.Symbol = symbol;
                data.TemplateName = m_template;
                chartSettingDatas.Add(data);


                // Writes every grid row back, not only the new one.
                SaveProductSetting();

            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }

        }

        private void LoadProductSetting()
        {
            try
            {
                foreach (JObject jItem in MainControl.m_jarray_setting)
                {
                    var product = jItem["product"].ToString();
                    var template = jItem["template"].ToString();
                    var symbol = jItem["symbol"].ToString();
                    // Entries with an empty symbol or template are skipped; they remain in the
                    // JSON but get no grid row.
                    if (string.IsNullOrEmpty(symbol) || string.IsNullOrEmpty(template))
                    {
                        continue;
                    }

                    ChartSettingData data = new ChartSettingData();
                    data.Product = product;
                    data.Symbol = symbol;
                    data.TemplateName = template;
                    chartSettingDatas.Add(data);
                }
            }
            catch (Exception ex)
            {
                // A missing key throws on ToString of null, and the entries after it are not
                // loaded.
                Logger.Exception(this, ex);
            }
        }

        private void SaveProductSetting()
        {
            try
            {
                // Each row is matched to a JSON entry by its product text and replaced at the same
                // position, or appended if it is new.
                foreach (ChartSettingData data in chartSettingDatas)
                {
                    JObject jObjFind = null;
                    foreach (JObject jItem in MainControl.m_jarray_setting)
                    {
                        var product = jItem["product"].ToString();

                        if (product == data.Product)
                        {
                            jObjFind = jItem;
                            break;
                        }
                    }

                    //先刪除舊的
                    int insert_index = -1;
                    if (jObjFind != null)
                    {
                        insert_index = MainControl.m_jarray_setting.IndexOf(jObjFind);
                        MainControl.m_jarray_setting.Remove(jObjFind);
                    }

                    //替換新的
                    JObject jObj = new JObject();
                    if (insert_index >= 0)
                    {
                        //編輯模板
                        MainControl.m_jarray_setting.Insert(insert_index, jObj);
                    }
                    else
                    {
                        //新增模板
                        MainControl.m_jarray_setting.Add(jObj);
                    }

                    jObj["product"] = data.Product;
                    jObj["template"] = data.TemplateName;
                    jObj["symbol"] = data.Symbol;

                    //存檔
                    using (StreamWriter file = new StreamWriter(file_setting))
                    {
                        // The file write and the publish run once per row. With three rows the
                        // file is written three times and three notices are sent, each carrying
                        // the whole setting object at that point.
                        file.WriteLine(MainControl.m_jobj_setting.ToString(Formatting.Indented));
                        file.Close();
                    }

                    //通知其他視窗套用模版
                    var strParam = MainControl.m_jobj_setting.ToString(Newtonsoft.Json.Formatting.None);

                    object outValue = null;
                    MainControl.QuoteAPI.TopicPublish("UpdateTimeTemplateProduct", 0, strParam, ref outValue);
                    Logger.Debug(this, "[SaveProductSetting] TopicPublish topic=UpdateTimeTemplateProduct strParam=" + strParam);

                    //應該也要加到訊息清單
                    Func.SendMessage(this, Define.MessageType.MESSAGEBOX, strParam, "UpdateTimeTemplateProduct");

                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }

        }

        //IV異常值過濾(不用按儲存)
        private void cb_FilterIVOut_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so the stored text is "True" or "False", or empty for
            // null. It is written under ChartSetting / FilterIVOut in the user INI file as soon as
            // the box is clicked.
            Util.WriteString("ChartSetting", "FilterIVOut", cb_FilterIVOut.IsChecked.ToString(), user_setting_path, "utf-8");
        }
    }
}

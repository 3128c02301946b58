/*
 * Manages a set of tabbed option portfolios, each shown as an OpenLotteryView and persisted as an
 * INI section named "OptionLottery_<tab>" in UserSetting.ini. On the first Loaded it reads the
 * SaveLayout key and queues every listed tab that still has a section to a background add worker.
 * Pressing the MDI close button writes the open tab names back to SaveLayout, blocks the close
 * while any tab is running, compares each tab with its saved section, and offers to save
 * everything. Menu handlers add, open, open the last, save, import and export portfolios; import
 * rebuilds a tab from a chosen INI file through ReadTabByFile, and marshals UI changes through the
 * Dispatcher. m_listIsSaveTabName caches which tab names have a section in the file, and
 * SetIsSaveTabName refreshes it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;
using static I4Framework.Define;
using OptionLottery.ViewModels;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;
using TCoreAPI;

namespace OptionLottery.Views
{
    /// <summary>
    /// OptionLotteryView.xaml 的互動邏輯
    /// </summary>
    public partial class OptionLotteryView : Widget
    {
        /// <summary>
        /// INI file holding the layout section, the column settings and one section per saved
        /// portfolio; every read and write here uses it except import and export, which take a path
        /// picked in a file dialog.
        /// </summary>
        public string m_strFile = Prop.AppRootPath + "UserSetting.ini";
        public IEventPlatformFactory eventPlatformFactory;
        public IGobalSetting gobalSetting;
        public OptionLotteryViewModel ViewModel;
        private Worker_SaveAndDelete worker_SaveAndDelete;
        public string m_strSelectStratyType;
        /// <summary>
        /// Names that have a portfolio section in m_strFile. SetIsSaveTabName rebuilds it under a
        /// lock, and ReadTabByFile adds to it; on close, a tab whose Header is missing here counts
        /// as unsaved.
        /// </summary>
        public List<string> m_listIsSaveTabName = new List<string>();
        /// <summary>
        /// WPF can raise Loaded again, for example after the control is re-parented, so restoring
        /// the layout and hooking the close button happen only on the first pass.
        /// </summary>
        private bool m_bIsFirstLoaded = true;
        private Worker_Add worker_Add;
        ConcurrentQueue<string> SaveAndDeleteQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// Tab names waiting for worker_Add to open; Widget_Loaded and the open-last menu fill it.
        /// </summary>
        ConcurrentQueue<string> AddQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// Sections that start with "OptionLottery" but are not portfolios: the layout list and the
        /// column settings. Every scan of sections for tab names excludes them.
        /// </summary>
        private List<string> m_listSpeSection = new List<string>(){
         "OptionLottery_SaveLayout","OptionLotteryColumnSetting"
        };

        /// <summary>
        /// Relies on the XAML setting an OptionLotteryViewModel as DataContext during
        /// InitializeComponent; the view model gets a back-reference to this view before the
        /// add-combination combo box is filled and its first item selected.
        /// </summary>
        public OptionLotteryView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting)
        {
            try
            {
                InitializeComponent();
                this.eventPlatformFactory = eventPlatformFactory;
                this.gobalSetting = gobalSetting;
                // The "as" cast gives null for any other DataContext type, and the next line would
                // then throw into the catch, which logs the exception instead of failing
                // construction.
                ViewModel = this.DataContext as OptionLotteryViewModel;
                ViewModel.parent = this;
                SetAddCombinationComboBoxItem();
                ComboBox_AddCombination.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                // Construction errors are logged only, so the view can exist partly initialised.
                WriteLog(string.Format("{0}", ex),true);
            }
        }

        /// <summary>
        /// Restores the tabs that were open when the view last closed, then refreshes the
        /// saved-name cache on every Loaded.
        /// </summary>
        private void Widget_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_bIsFirstLoaded)
                {
                    // Preview handler so the layout can be saved, and the close cancelled, before
                    // the MDI window handles the press itself.
                    if (this.mdiWindow != null && this.mdiWindow.CloseButton != null)
                    {
                        this.mdiWindow.CloseButton.PreviewMouseDown += CloseButton_PreviewMouseDown;
                    }
                    int iReadcount = 0;

                    string strFile = m_strFile;

                    // SaveLayout holds the open tab names joined by '_', for example "Alpha_Beta",
                    // read with a 10 KB buffer; an empty value means there is nothing to restore.
                    string strTempString = TCoreAPI.Util.ReadString(
                       "OptionLottery_SaveLayout",
                       "SaveLayout",
                       "", strFile,
                       "utf-8",
                       10 * 1024);
                    WriteLog("[Read_SaveLayout]" + strTempString, false);
                    if (!string.IsNullOrEmpty(strTempString))
                    {
                        // "Alpha_Beta" becomes ["Alpha", "Beta"]; a name only round-trips if it
                        // contains no '_'.
                        List<string> listSaveLayout = strTempString.Split('_').ToList<string>();
                        // Tabs are queued in the order their sections appear in the file, not in
                        // the order of the layout string.
                        foreach (string section in TCoreAPI.Util.ReadSections(strFile))
                        {
                            // StartsWith also matches "OptionLotteryColumnSetting", which has no
                            // '_', so the exclusion list has to be checked here.
                            if (section.StartsWith("OptionLottery") && !m_listSpeSection.Contains(section))
                            {
                                // "OptionLottery_Alpha" gives "Alpha", which must also be in the
                                // layout list to be reopened.
                                string strSaveTabName = section.Split('_')[1];
                                if (listSaveLayout.Contains(strSaveTabName))
                                {
                                    iReadcount++;
                                    AddQueue.Enqueue(strSaveTabName);

                                    // The worker is created and started once, for the first queued
                                    // name; later names reuse it through Resume.
                                    if (worker_Add == null)
                                    {
                                        worker_Add = new Worker_Add(this);
                                        worker_Add.Start();
                                    }
                                    else
                                    {
                                        worker_Add.Resume();
                                    }
                                }
                            }
                        }
                    }
                   
                    // When no tab was queued, the add button is shown so the empty view offers a
                    // way to create a portfolio.
                    if (iReadcount == 0)
                    {
                        AddButton.Visibility = Visibility.Visible;
                    }
                }

                // Cleared after the first pass, even on an empty layout, so a later Loaded skips
                // the restore.
                m_bIsFirstLoaded = false;
                SetIsSaveTabName();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex),true);
            }
        }

        /// <summary>
        /// Saves the layout first, so it is written even when the close is then refused. Next it
        /// refuses while a tab is running, and otherwise asks to save when any tab is unsaved or
        /// differs from its saved section. The window is closed whatever the answer.
        /// </summary>
        private void CloseButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string strFile = m_strFile;
                // ["Alpha", "Beta"] is written as "Alpha_Beta"; with no tabs open an empty string
                // is written, so the next load restores nothing.
                string strShift = string.Join("_", ViewModel.m_listTabNameExist);
                TCoreAPI.Util.WriteString(
                   "OptionLottery_SaveLayout",
                   "SaveLayout",
                   strShift,
                   strFile, "utf-8");

                WriteLog("[Save_SaveLayout]" + strShift,false);

                bool bIsStart = false;
                bool bIsAllSaved = true;
                // Stops at the first running tab. A tab never saved only marks the set unsaved,
                // so a running tab after it still blocks the close.
                foreach (TabItemViewModel tab in ViewModel.listTabItem)
                {
                    // Every tab's userControl is cast to OpenLotteryView; m_bIsStart marks a
                    // portfolio that is running.
                    if ((tab.userControl as OpenLotteryView).m_bIsStart)
                    {
                        bIsStart = true;
                        break;
                    }
                    if (!m_listIsSaveTabName.Contains(tab.Header))
                    {
                        bIsAllSaved = false;
                    }
                }
                // e.Handled keeps the press from reaching the close button, and the return skips
                // CloseMdiWindow, so the view stays open.
                if (bIsStart == true)
                {
                    Window window = Window.GetWindow(this);
                    DialogWindow dialog = new DialogWindow(false) { Owner = window, txtBlock1 = { Text = Func.GetResource("OptionLottery.ErrorDialog.CloseNotSucess", "你有啓動中的投資組合，無法關閉系統。").ToString() }, btn_no = { Visibility = Visibility.Collapsed }, Width = 350 };
                    dialog.ShowDialog();
                    e.Handled = true;
                    return;
                }
                // At least one open tab has no section at all, so the user is asked without
                // comparing contents. Answering no still closes.
                if (!bIsAllSaved)
                {
                    Window window = Window.GetWindow(this);
                    DialogWindow dialog = new DialogWindow(false) { Owner = window, txtBlock1 = { Text = Func.GetResource("OptionLottery.ErrorDialog.NeedToSaveAllTab", "是否儲存未儲存的投資組合？").ToString() }, btn_ok = { Content = Func.GetResource("OptionLottery.ErrorDialog.Yes", "是").ToString() }, btn_no = { Content = Func.GetResource("OptionLottery.ErrorDialog.No", "否").ToString() }, Width = 350 };
                    dialog.ShowDialog();
                    if (dialog.DialogResult == true)
                    {
                        // Saves every open tab, not only the unsaved ones.
                        foreach (string strIsExisttabName in ViewModel.m_listTabNameExist)
                        {
                            doSave(strIsExisttabName);
                        }
                        Window window1 = Window.GetWindow(this);
                        DialogWindow dialog1 = new DialogWindow(false) { Owner = window1, txtBlock1 = { Text = Func.GetResource("OptionLottery.ErrorDialog.SaveIsDone", "已儲存成功").ToString() }, btn_no = { Visibility = Visibility.Collapsed }, Width = 350 };
                        dialog1.ShowDialog();
                    }
                }
                else
                {
                    // Every tab has a section, so each tab's live state is compared with the file.
                    // The first tab that differs ends the scan and triggers the save prompt.
                    foreach (string strTabName in ViewModel.m_listTabNameExist)
                    {
                        bool bIsSame = true;
                        Dictionary<string, string> dic = new Dictionary<string, string>();
                        List<string> listTemp = new List<string>();
                        string strSection = "OptionLottery_" + strTabName;

                        string[] strKeys = TCoreAPI.Util.ReadKeys(strSection, m_strFile);

                        OpenLotteryView targetView = GetTargetView(strTabName);
                        foreach (string strKey in strKeys)
                        {
                            // Compared as plain strings against SetSettingJSON of the live tab,
                            // read with a 1 KB buffer; any textual difference counts as a change.
                            if (strKey.Equals("SettingJSON"))
                            {
                                string temp = TCoreAPI.Util.ReadString(strSection, strKey, "", m_strFile, "utf-8", 1 * 1024);
                                string cur = SetSettingJSON(targetView);
                                if (!temp.Equals(cur))
                                {
                                    bIsSame = false;
                                    break;
                                }
                            }
                            else if (strKey.StartsWith("StrategyJSON_" + strTabName))
                            {
                                // Strategy keys look like "StrategyJSON_<tab>_<n>".
                                string temp = TCoreAPI.Util.ReadString(strSection, strKey, "", m_strFile, "utf-8", 1 * 1024);
                                Guard.NotNull(targetView, "targetView");

                                string keyStretegy = null;
                                if (targetView != null)
                                {
                                    // Rebuilds the key into the form the live StrategyID is looked
                                    // up by: "StrategyJSON_Alpha_3" with hash "H" gives
                                    // "Alpha_H_3".
                                    keyStretegy = strKey.Split('_')[1] + "_" + targetView.m_strHashCode + "_" + strKey.Split('_')[2];
                                }
                                dic[keyStretegy] = temp;
                                listTemp.Add(keyStretegy);
                            }
                        }
                        Guard.NotNull(targetView, "targetView");
                        if (targetView != null)
                        {
                            // Locks the strategy dictionary while it is enumerated and its count
                            // read, so the comparison sees one consistent set.
                            lock (targetView.m_dicStrategyData)
                            {
                                foreach (StrategyDataViewModel Child in targetView.m_dicStrategyData.Values)
                                {
                                    string cur = SetStrategyJSON(Child);
                                    // A live strategy with no saved key marks the tab as changed.
                                    // Because dic and listTemp hold the same keys, the dic lookup
                                    // below runs only for keys that exist.
                                    if (!listTemp.Contains(Child.StrategyID))
                                    {
                                        bIsSame = false;
                                        break;
                                    }
                                    if (!dic[Child.StrategyID].Equals(cur))
                                    {
                                        bIsSame = false;
                                        break;
                                    }
                                }
                                // Catches saved strategies that were removed from the live tab,
                                // which the loop above cannot see. For example, 3 saved and 2 live
                                // counts as changed.
                                if (dic.Count != targetView.m_dicStrategyData.Count)
                                {
                                    bIsSame = false;
                                }
                            }
                        }
                        if (!bIsSame)
                        {
                            bIsAllSaved = false;
                            break;
                        }
                    }
                    // Same prompt as for unsaved tabs: yes saves every open tab, no closes without
                    // saving.
                    if (!bIsAllSaved)
                    {
                        Window window = Window.GetWindow(this);
                        DialogWindow dialog = new DialogWindow(false) { Owner = window, txtBlock1 = { Text = Func.GetResource("OptionLottery.ErrorDialog.NeedToSaveAllTab", "是否儲存未儲存的投資組合？").ToString() }, btn_ok = { Content = Func.GetResource("OptionLottery.ErrorDialog.Yes", "是").ToString() }, btn_no = { Content = Func.GetResource("OptionLottery.ErrorDialog.No", "否").ToString() }, Width = 350 };
                        dialog.ShowDialog();
                        if (dialog.DialogResult == true)
                        {
                            foreach (string strIsExisttabName in ViewModel.m_listTabNameExist)
                            {
                                doSave(strIsExisttabName);
                            }
                            Window window1 = Window.GetWindow(this);
                            DialogWindow dialog1 = new DialogWindow(false) { Owner = window1, txtBlock1 = { Text = Func.GetResource("OptionLottery.ErrorDialog.SaveIsDone", "已儲存成功").ToString() }, btn_no = { Visibility = Visibility.Collapsed }, Width = 350 };
                            dialog1.ShowDialog();
                        }
                    }
                }
                // Reached whenever no tab is running, whether or not anything was saved.
                this.mdiWindow.CloseMdiWindow();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex),true);
            }
        }
        private void Widget_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Rebuilds the saved-name cache from the sections of m_strFile. For example, sections
        /// OptionLottery_SaveLayout, OptionLottery_Alpha and OptionLotteryColumnSetting give
        /// ["Alpha"].
        /// </summary>
        public void SetIsSaveTabName()
        {
            try
            {
                lock (m_listIsSaveTabName)
                {
                    m_listIsSaveTabName.Clear();
                   
                    string strFile = m_strFile;

                    string[] sections = TCoreAPI.Util.ReadSections(strFile);
                    string strSaveTabName = null;
                    foreach (string section in sections)
                    {
                        if (section.StartsWith("OptionLottery") && !m_listSpeSection.Contains(section))
                        {
                            strSaveTabName = section.Split('_')[1];
                            m_listIsSaveTabName.Add(strSaveTabName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex),true);
            }
        }

        /// <summary>
        /// Asks each tab to restore its strategy column order. Each call goes through a synchronous
        /// Dispatcher.Invoke, so this can be called from a worker thread and returns only after
        /// every tab is done.
        /// </summary>
        public void SetAllTabStrategyColumnOrder()
        {
            try
            {
                // 設定每一個Tab各自的表格
                foreach (TabItemViewModel tabItem in ViewModel.listTabItem)
                {
                    OpenLotteryView targetView = (tabItem.userControl as OpenLotteryView);
                    System.Windows.Application.Current.Dispatcher.Invoke(
                   new System.Action(() =>
                   {
                       targetView.RestoreStrategyColumnOrder();
                   }
                   ));
                }
            }
            catch (System.Exception ex)
            {
                WriteLog(string.Format("{0}", ex),true);
            }
        }

        /// <summary>
        /// Same per-tab Dispatcher pattern as the strategy version, restoring position column
        /// order.
        /// </summary>
        public void SetAllTabPositionColumnOrder()
        {
            try
            {
                // 設定每一個Tab各自的表格
                foreach (TabItemViewModel tabItem in ViewModel.listTabItem)
                {
                    OpenLotteryView targetView = (tabItem.userControl as OpenLotteryView);
                    System.Windows.Application.Current.Dispatcher.Invoke(
                   new System.Action(() =>
                   {
                       targetView.RestorePositionColumnOrder();
                   }
                   ));
                }
            }
            catch (System.Exception ex)
            {
                WriteLog(string.Format("{0}", ex),true);
            }
        }

        /// <summary>
        /// Same per-tab Dispatcher pattern, restoring order column order.
        /// </summary>
        public void SetAllTabOrderColumnOrder()
        {
            try
            {
                // 設定每一個Tab各自的表格
                foreach (TabItemViewModel tabItem in ViewModel.listTabItem)
                {
                    OpenLotteryView targetView = (tabItem.userControl as OpenLotteryView);
                    System.Windows.Application.Current.Dispatcher.Invoke(
                   new System.Action(() =>
                   {
                       targetView.RestoreOrderColumnOrder();
                   }
                   ));
                }
            }
            catch (System.Exception ex)
            {
                WriteLog(string.Format("{0}", ex),true);
            }
        }

        /// <summary>
        /// Same per-tab Dispatcher pattern, restoring scanner column order.
        /// </summary>
        public void SetAllTabScannerColumnOrder()
        {
            try
            {
                // 設定每一個Tab各自的表格
                foreach (TabItemViewModel tabItem in ViewModel.listTabItem)
                {
                    OpenLotteryView targetView = (tabItem.userControl as OpenLotteryView);
                    System.Windows.Application.Current.Dispatcher.Invoke(
                   new System.Action(() =>
                   {
                       targetView.RestoreScannerColumnOrder();
                   }
                   ));
                }
            }
            catch (System.Exception ex)
            {
                WriteLog(string.Format("{0}", ex),true);
            }
        }

        #region Framework

        /// <summary>
        /// Unregisters this widget's messages and returns an empty string, so the framework stores
        /// no setting text for it; portfolio state lives only in the INI file.
        /// </summary>
        public override string GetSettingString()
        {
            try
            {
                Func.UnRegisterAllMessage(this);
            }
            catch (System.Exception ex)
            {
                WriteLog(string.Format("{0}", ex),true);
            }

            return "";
        }

        public override void SetSettingString(string setting)
        {

        }

        public override void SetNewTabParameter(IMdiWindow mdiWindow, Object parameter)
        {

        }

        protected override void OnEventPlatformMessage(object obj)
        {

        }
        /// <summary>
        /// Unregisters messages as GetSettingString does, so either teardown path releases the
        /// registrations.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                Func.UnRegisterAllMessage(this);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex),true);
            }
        }
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
        }
        #endregion

        private void AddNewCombinationg_Excuted(object sender, ExecutedRoutedEventArgs e)
        {
            MenuItem_Build_AddNewCombination(sender, e);
        }

        #region MenuItem
        /// <summary>
        /// Shows the add-combination overlay and disables the main panel behind it, so the panel
        /// stays locked until the overlay is dismissed.
        /// </summary>
        private void MenuItem_Build_AddNewCombination(object sender, RoutedEventArgs e)
        {
            try
            {
                ViewModel.TabName = null;
                AddButton.Visibility = Visibility.Collapsed;
                ViewModel.TabName = null;
                AddCombinationWindow.Visibility = Visibility.Visible;
                MainDockPanel.IsEnabled = false;
            }
            catch (System.Exception ex)
            {
                WriteLog(string.Format("{0}", ex),true);
            }
        }

        private void OpenCombination_Excuted(object sender, ExecutedRoutedEventArgs e)
        {
            MenuItem_Build_OpenCombination(sender, e);
        }

        /// <summary>
        /// Lists the saved portfolios that are not already open in the open-combination combo box.
        /// If there are none, it shows a message and returns before anything is locked.
        /// </summary>
        private void MenuItem_Build_OpenCombination(object sender, RoutedEventArgs e)
        {
            try
            {
                // Works on a copy of the open names, so the list it checks against stays fixed
                // during the scan.
                List<string> ExistTabNameList = new List<string>();
                foreach (string ExistTabName in ViewModel.m_listTabNameExist)
                {
                    ExistTabNameList.Add(ExistTabName);
                }
                string strFile = m_strFile;

                string[] sections = TCoreAPI.Util.ReadSections(strFile);
                ComboBoxDataViewModel vm = null;
                ViewModel.listOpenComboBox.Clear();
                bool bcanOpen = false;
                foreach (string section in sections)
                {
                    // Section "OptionLottery_Alpha" is offered only while no tab named "Alpha" is
                    // open.
                    if (section.StartsWith("OptionLottery") && !m_listSpeSection.Contains(section) && !ExistTabNameList.Contains(section.Split('_')[1]) )
                    {
                        vm = new ComboBoxDataViewModel { ComboBoxItem = section.Split('_')[1] };
                        ViewModel.listOpenComboBox.Add(vm);
                        bcanOpen = true;
                    }
                }
                if (bcanOpen == false)
                {
                    Window window1 = Window.GetWindow(this);
                    DialogWindow dialog1 = new DialogWindow(false) { Owner = window1, txtBlock1 = { Text = Func.GetResource("OptionLottery.ErrorDialog.ReadTabName", "無已儲存投資組合").ToString() }, btn_no = { Visibility = Visibility.Collapsed }, Width = 350 };
                    dialog1.ShowDialog();
                    return;
                }
                ComboBox_OpenCombination.SelectedIndex = 0;
                AddButton.Visibility = Visibility.Collapsed;
                OpenCombinationWindow.Visibility = Visibility.Visible;
                MainDockPanel.IsEnabled = false;
            }
            catch (System.Exception ex)
            {
                WriteLog(string.Format("{0}", ex),true);
            }
        }

        //最後
        private void MenuItem_Build_OpenLastCombination(object sender, RoutedEventArgs e)
        {
            try
            {
                // Sections are scanned in file order and the last match wins. For example, with
                // sections Alpha, Beta and Gamma and Gamma already open, Beta is chosen.
                string strFile = m_strFile;

                string[] sections = TCoreAPI.Util.ReadSections(strFile);
                string strReadTabName = null;
                foreach (string section in sections)
                {
                    // Open tabs are skipped, as Open does: the last saved portfolio not yet open.
                    if (section.StartsWith("OptionLottery") && !m_listSpeSection.Contains(section) && !ViewModel.m_listTabNameExist.Contains(section.Split('_')[1]))
                    {
                        strReadTabName = section.Split('_')[1];
                    }
                }
                // When every saved portfolio is already open, or none exists, the user is told and
                // nothing is locked.
                if (string.IsNullOrEmpty(strReadTabName))
                {
                    Window window1 = Window.GetWindow(this);
                    DialogWindow dialog1 = new DialogWindow(false) { Owner = window1, txtBlock1 = { Text = Func.GetResource("OptionLottery.ErrorDialog.ReadTabName", "無已儲存投資組合").ToString() }, btn_no = { Visibility = Visibility.Collapsed }, Width = 350 };
                    dialog1.ShowDialog();
                    return;
                }
                AddButton.Visibility = Visibility.Collapsed;
                MainDockPanel.IsEnabled = false;
                // The last saved portfolio is opened by the add worker, as the Open button does;
                // ReadTab enables the panel again.
                AddQueue.Enqueue(strReadTabName);
                // Same start-once, resume-later pattern as Widget_Loaded.
                if (worker_Add == null)
                {
                    worker_Add = new Worker_Add(this);
                    worker_Add.Start();
                }
                else
                {
                    worker_Add.Resume();
                }
            }
            catch (System.Exception ex)
            {
                WriteLog(string.Format("{0}", ex),true);
            
            }
        }

        private void SaveLastCombination_Excuted(object sender, ExecutedRoutedEventArgs e)
        {
            MenuItem_Build_SaveCombination(sender, e);
        }
        /// <summary>
        /// Saves only the selected tab, then refreshes the saved-name cache so the close check no
        /// longer treats that tab as never saved.
        /// </summary>
        private void MenuItem_Build_SaveCombination(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ViewModel.SelectTabItem != null && !string.IsNullOrEmpty(ViewModel.SelectTabItem.Header))
                {
                    string strTabName = ViewModel.SelectTabItem.Header;
                    doSave(strTabName);

                    SetIsSaveTabName();

                    Window window1 = Window.GetWindow(this);
                    DialogWindow dialog1 = new DialogWindow(false) { Owner = window1, txtBlock1 = { Text = Func.GetResource("OptionLottery.ErrorDialog.SaveIsDone", "已儲存成功").ToString() }, btn_no = { Visibility = Visibility.Collapsed }, Width = 350 };
                    dialog1.ShowDialog();
                }
            }
            catch (System.Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Imports every portfolio section from a chosen INI file, one tab at a time through
        /// ReadTabByFile.
        /// </summary>
        private void MenuItem_Build_ImportCombination(object sender, RoutedEventArgs e)
        {
            try
            {
                // 讀取.ini檔
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
                dialog.Title = Func.GetResource("OptionLottery.Menu.Build.ImportCombination", "匯入投資組合").ToString();
                dialog.Filter = "ini files (*.ini)|*.ini";
                dialog.RestoreDirectory = true;

                if (dialog.ShowDialog() == true)
                {
                    WriteLog("ImportFile : " + dialog.FileName,false);
                    bool bIsImportOK = false;
                    List<string> listReadTabName = new List<string>();
                    foreach (string section in TCoreAPI.Util.ReadSections(dialog.FileName))
                    {
                        if (section.StartsWith("OptionLottery") && !m_listSpeSection.Contains(section))
                        {

                            bIsImportOK = true;
                            // A section named "OptionLottery_" splits into ["OptionLottery", ""].
                            // It still makes the file count as valid, but yields no tab.
                            if (!string.IsNullOrEmpty(section.Split('_')[1]))
                            {
                                listReadTabName.Add(section.Split('_')[1]);
                            }

                        }
                    }

                    // A file with no portfolio section is rejected with the no-saved-portfolio
                    // message, and no tab is created.
                    if (bIsImportOK == false)
                    {
                        WriteLog("ImportFile FAILED", false);
                        Window window1 = Window.GetWindow(this);
                        DialogWindow dialog2 = new DialogWindow(false) { Owner = window1, txtBlock1 = { Text = Func.GetResource("OptionLottery.ErrorDialog.ReadTabName", "無已儲存投資組合").ToString() }, btn_no = { Visibility = Visibility.Collapsed }, Width = 350 };
                        dialog2.ShowDialog();
                        return;
                    }
                    WriteLog("ImportFile SUCESS", false);
                    foreach (string strTabName in listReadTabName)
                    {
                        // Names are processed one after another, and each may stop to ask about
                        // overwriting.
                        ReadTabByFile(strTabName, dialog.FileName);
                    }
                }
            }
            catch (System.Exception ex)
            {
                WriteLog(string.Format("{0}", ex),true);
            }

        }
        /// <summary>
        /// Creates or overwrites one tab from a section of strFilePath, fills its settings and
        /// strategies, then saves it to the settings file. The main panel is locked while this runs
        /// and released on success or on error.
        /// </summary>
        public void ReadTabByFile(string strTabName, string strFilePath)
        {
            try
            {

                bool bIsExist = false;
                bool bRewriteFile = false;

                System.Windows.Application.Current.Dispatcher.Invoke(
                new System.Action(() =>
                {
                    // AddTabItem's result is used as "a tab with this name already exists"; when
                    // false, a new tab has been added.
                    bIsExist = ViewModel.AddTabItem(strTabName);
                }
                ));

                // 如果Tab名稱重複詢問是否繼續覆蓋
                if (bIsExist)
                {
                    Window window2 = Window.GetWindow(this);
                    DialogWindow dialog2 = new DialogWindow(false) { Owner = window2, txtBlock1 = { Text = Func.GetResource("OptionLottery.ErrorDialog.ImportCoverOldCombination", "存在相同名稱的投資組合，匯入將完全覆蓋原有的設定，是否匯入？").ToString() }, btn_ok = { Content = Func.GetResource("OptionLottery.ErrorDialog.Yes", "是").ToString() }, btn_no = { Content = Func.GetResource("OptionLottery.ErrorDialog.No", "否").ToString() }, Width = 350 };
                    dialog2.ShowDialog();
                    if (dialog2.DialogResult == true)
                    {
                        OpenLotteryView targetView = GetTargetView(strTabName);
                        // Start disabled with Stop enabled means the portfolio is running, so the
                        // import of this name is skipped; bRewriteFile stays false.
                        if (!targetView.StartButton.IsEnabled && targetView.StopButton.IsEnabled)
                        {
                            Window window1 = Window.GetWindow(this);
                            DialogWindow dialog1 = new DialogWindow(false) { Owner = window1, txtBlock1 = { Text = Func.GetResource("OptionLottery.ErrorDialog.ImportNeedStop", "請先停止投資組合的啓用狀態再進行匯入作業。").ToString() }, btn_no = { Visibility = Visibility.Collapsed }, Width = 350 };
                            dialog1.ShowDialog();

                        }
                        else
                        {
                            bRewriteFile = true;
                        }

                    }

                }




                // 表格不存在或確認覆蓋才继續執行
                if (!bIsExist || bRewriteFile == true)
                {
                    // 鎖畫面
                    System.Windows.Application.Current.Dispatcher.Invoke(
                   new System.Action(() =>
                   {
                       // Locks the panel and shows the reading overlay until the import finishes.
                       MainDockPanel.IsEnabled = false;
                       ReadBorder.Visibility = Visibility.Visible;

                   }
                   ));

                    //如果覆蓋的話需先刪除表格
                    if (bRewriteFile == true)
                    {
                        // Overwriting swaps the existing tab for a fresh, empty one before the
                        // file's data is applied.
                        ViewModel.RemoveTabItem(strTabName);
                        ViewModel.AddTabItem(strTabName);
                    }

                    // Recorded as saved because doSave below writes this tab to the settings file.
                    if (!m_listIsSaveTabName.Contains(strTabName))
                    {
                        m_listIsSaveTabName.Add(strTabName);
                    }
                    // 新產生一個Tab存放檔案數據
                    WriteLog("TabName：" + strTabName, false);
                    System.Windows.Application.Current.Dispatcher.Invoke(
                    new System.Action(() =>
                    {

                        OpenCombinationWindow.Visibility = Visibility.Collapsed;
                        // 直接将SelectedIndex设置为0不能解决问题
                        // 换一种方式设置为PageTabControl SelectedIndex最后一个从而达到解决该问题的目的
                        if (ViewModel.listTabItem.Count > 0)
                        {
                            PageTabControl.SelectedIndex = ViewModel.listTabItem.Count - 1;
                        }
                    }
                    ));

                    // Looked up by name, so it returns the new tab in both the new-name and the
                    // overwrite case.
                    OpenLotteryView targetView = GetTargetView(strTabName);
                    //先把新產生的Tab鎖住，不然同時點新建表格加上匯入檔案會寫在一起
                    System.Windows.Application.Current.Dispatcher.Invoke(
                    new System.Action(() =>
                    {
                        targetView.MainGrid.IsEnabled = false;
                    }
                    ));
                    string strSection = "OptionLottery_" + strTabName;

                    // Keys come from the imported file, not from m_strFile.
                    string[] strKeyTable = TCoreAPI.Util.ReadKeys(strSection, strFilePath);
                    string strStrategyID = null;
                    foreach (string strKey in strKeyTable)
                    {
                        if (strKey.Equals("SettingJSON"))
                        {
                            // 設定總覽設定檔
                            SetSetting(targetView, TCoreAPI.Util.ReadString(strSection, strKey, "", strFilePath, "utf-8", 1 * 1024));

                        }
                        else if (strKey.StartsWith("StrategyJSON_" + strTabName))
                        {
                            // Each strategy JSON is parsed dynamically and applied with the target
                            // tab's m_strHashCode, then keyed by the resulting StrategyID, both in
                            // the dictionary and in the tab's grid.
                            dynamic NotKonwJsonData = Newtonsoft.Json.JsonConvert.DeserializeObject(TCoreAPI.Util.ReadString(strSection, strKey, "", strFilePath, "utf-8", 1 * 1024));
                            StrategyDataViewModel Child = new StrategyDataViewModel();
                            Child.StrateguJSONUpdate(NotKonwJsonData, targetView.m_strHashCode);
                            targetView.m_dicStrategyData[Child.StrategyID] = Child;
                            // Holds the last strategy read, in key order, so it decides
                            // m_intStrategyID below.
                            strStrategyID = Child.StrategyID;
                            System.Windows.Application.Current.Dispatcher.Invoke(
                                new System.Action(() =>
                                {
                                    targetView.ViewModel.listStrategyDataGrid.Add(Child);
                                }));
                        }
                    }
                    if (string.IsNullOrEmpty(strStrategyID))
                    {
                        // With no strategies in the section, the tab's strategy counter starts at
                        // 0.
                        targetView.m_intStrategyID = 0;
                    }
                    else
                    {
                        // Otherwise it continues from the last read strategy's intStrategyID,
                        // which need not be the largest.
                        targetView.m_intStrategyID = targetView.m_dicStrategyData[strStrategyID].intStrategyID;
                    }
                    // 舊版匯出的ini沒有存放點數依按鈕特性解鎖
                    System.Windows.Application.Current.Dispatcher.Invoke(
                        new System.Action(() =>
                        {
                            // 解掉畫面_(禁止操作)
                            MainDockPanel.IsEnabled = true;
                            // 有策略時開啟啟用按鈕
                            if(targetView.ViewModel.listStrategyDataGrid.Count > 0)
                            {
                                // Start is enabled only when at least one strategy was imported.
                                targetView.StartButton.IsEnabled = true;
                            }
                            
                            // 按钮
                            AddButton.Visibility = Visibility.Collapsed;
                            // Tab不要鎖
                            targetView.MainGrid.IsEnabled = true;
                        }
                        ));
                    // 匯入後自動存檔
                    doSave(strTabName);

                    // 解掉畫面_(禁止操作)
                    System.Windows.Application.Current.Dispatcher.Invoke(
                    new System.Action(() =>
                    {
                        ReadBorder.Visibility = Visibility.Collapsed;
                        MainDockPanel.IsEnabled = true;
                    }
                    ));
                }
            }
            catch (System.Exception ex)
            {
                // Errors are logged, and the same lock release as the normal path runs so the
                // panel is not left disabled.
                WriteLog(string.Format("{0}", ex),true);
                // Releases the screen lock as the normal path does.
                System.Windows.Application.Current.Dispatcher.Invoke(
                new System.Action(() =>
                {
                    ReadBorder.Visibility = Visibility.Collapsed;
                    MainDockPanel.IsEnabled = true;
                }
                ));
            }
        }

        /// <summary>
        /// Writes only the selected tab to a file the user picks, with the tab name as the default
        /// file name and ".ini" added when missing.
        /// </summary>
        private void MenuItem_Build_ExportCombination(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ViewModel.SelectTabItem != null && !string.IsNullOrEmpty(ViewModel.SelectTabItem.Header))
                {
                    string strTabName = ViewModel.SelectTabItem.Header;

                    Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
                    dialog.Title = Func.GetResource("OptionLottery.Menu.Build.ExportCombination", "匯出投資組合").ToString();
                    dialog.Filter = "ini files (*.ini)|*.ini";
                    dialog.FileName = strTabName ?? "";
                    dialog.DefaultExt = "ini";
                    dialog.AddExtension = true;
                    if (dialog.ShowDialog() == true)
                    {
                        WriteLog("ExportFile : " + dialog.FileName,false);
                        // doSave with an explicit path writes the export file.
                        doSave(strTabName, dialog.FileName);
                    }
                }
            }
            catch (System.Exception ex)
            {
                WriteLog(string.Format("{0}", ex),true);
            }
        }
        #endregion

    }
}

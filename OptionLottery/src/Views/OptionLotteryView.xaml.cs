/*
 * Handles the portfolio tabs of an option-strategy widget: saving, closing, deleting and adding
 * them, plus the main menu actions. A save writes under the save name "OptionLottery_" plus the
 * tab name: one SettingJSON entry built from the tab's view model, and one StrategyJSON entry per
 * strategy. SetSettingJSON and SetStrategyJSON build these strings, and the close check rebuilds
 * them to compare with what the file holds. Save-then-remove requests and tab openings are put on
 * SaveAndDeleteQueue and AddQueue, and worker objects are created once and resumed after that. A
 * tab counts as running when its Start button is disabled and its Stop button enabled; close,
 * delete and system exit are refused while any relevant tab runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using OptionLottery.Models;
using OptionLottery.ViewModels;
using Xceed.Wpf.Toolkit;
using Puzzle.Predefine.Domains;
using I4Framework;
using TCoreAPI;
using Prism.Mvvm;
using Prism.Commands;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
namespace OptionLottery.Views
{
    public partial class OptionLotteryView : Widget
    {
        /// <summary>
        /// Writes one tab's settings and all its strategies under "OptionLottery_" + TabName, to
        /// strFileName or else to m_strFile. Unlike doSaveAndDelete, it leaves the tab open and
        /// does not call SetIsSaveTabName. MainDockPanel stays disabled for the whole write.
        /// </summary>
        public void doSave(string TabName, string strFileName = null)
        {
            try
            {
                // An empty string is treated the same as null, so callers can pass either to mean
                // the default file.
                if (String.IsNullOrEmpty(strFileName))
                {
                    strFileName = m_strFile;
                }

                WriteLog(TabName ?? "", false, "doSave");

                // Dispatcher.Invoke runs the change on the UI thread and waits for it, so the
                // panel is disabled before the first write whichever thread calls doSave.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MainDockPanel.IsEnabled = false;
                }));

                // SetSettingJSON reads through this view before the null check further down. If no
                // view is found, its own catch returns null, and that null is what gets written as
                // the setting.
                OpenLotteryView controlView = GetTargetView(TabName);

                //紀錄 UI
                string SaveName = "OptionLottery_" + TabName;
                // This call with a null key and null value comes before any entry of this save
                // name is written. Whatever it does to the existing entries therefore happens
                // ahead of the new ones.
                Util.WriteString(SaveName, null, null, strFileName);

                //SettingJSON
                string SettingJSON = SetSettingJSON(controlView);
                // The fixed key "SettingJSON" is the one MenuItem_Build_CloseCombination looks for
                // when deciding whether the tab is unchanged.
                Util.WriteString(SaveName, "SettingJSON", SettingJSON, strFileName);


                //策略JSON
                Guard.NotNull(controlView, "targetView");

                // With no view, only the settings step has run and no strategy entries are written
                // for this tab.
                if (controlView != null)
                {
                    // Holding the dictionary's lock keeps its Values unchanged during enumeration;
                    // other code locking the same dictionary waits until every strategy is
                    // written.
                    lock (controlView.m_dicStrategyData)
                    {
                        foreach (StrategyDataViewModel strategyItem in controlView.m_dicStrategyData.Values)
                        {
                            //策略JSON
                            string StrategyJSON = SetStrategyJSON(strategyItem);
                            // Key example: tab "A" with ShowStrategyID 3 gives "StrategyJSON_A_3".
                            // The close check splits such keys on '_' and takes pieces 1 and 2, so
                            // this layout and that parsing must change together.
                            Util.WriteString(SaveName, "StrategyJSON_" + strategyItem.TabName + "_" + strategyItem.ShowStrategyID, StrategyJSON, strFileName);
                        }
                    }
                }

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MainDockPanel.IsEnabled = true;
                }));

            }
            catch (Exception ex)
            {
                // On any failure the panel is re-enabled here, because the re-enable step inside
                // the try comes after the writes.
                WriteLog(string.Format("PositionUpdate:{0}", ex), true, "doSave");
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MainDockPanel.IsEnabled = true;
                }));
            }
        }

        /// <summary>
        /// Drains SaveAndDeleteQueue. For each dequeued tab name it saves like doSave, but always
        /// to m_strFile, refreshes the saved-name list with SetIsSaveTabName, then removes the tab
        /// on the UI thread. The status argument is used only to pass on to the recursive call in
        /// the catch.
        /// </summary>
        public void doSaveAndDelete(Object status)
        {
            try
            {
                string TabName;
                while (true)
                {
                    // TryDequeue returning false, meaning the queue is empty, is the loop's only
                    // normal exit, so several queued names are handled in one call.
                    if (!SaveAndDeleteQueue.TryDequeue(out TabName))
                    {
                        break;
                    }
                    WriteLog(TabName ?? "", false, "doSaveAndDelete");

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MainDockPanel.IsEnabled = false;
                    }));

                    OpenLotteryView controlView = GetTargetView(TabName);

                    //紀錄 UI
                    string SaveName = "OptionLottery_" + TabName;
                    Util.WriteString(SaveName, null, null, m_strFile);

                    //SettingJSON
                    string SettingJSON = SetSettingJSON(controlView);
                    Util.WriteString(SaveName, "SettingJSON", SettingJSON, m_strFile);


                    //策略JSON
                    Guard.NotNull(controlView, "targetView");

                    if (controlView != null)
                    {
                        lock (controlView.m_dicStrategyData)
                        {
                            foreach (StrategyDataViewModel strategyItem in controlView.m_dicStrategyData.Values)
                            {
                                //策略JSON
                                string StrategyJSON = SetStrategyJSON(strategyItem);
                                Util.WriteString(SaveName, "StrategyJSON_" + strategyItem.TabName + "_" + strategyItem.ShowStrategyID, StrategyJSON, m_strFile);
                            }
                        }
                    }

                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MainDockPanel.IsEnabled = true;
                    }));

                    // Called only after every entry of this tab is written and before the tab is
                    // removed.
                    SetIsSaveTabName();

                    // The tab collection and AddButton are UI objects, so this goes through the
                    // dispatcher like the panel changes. When the last tab is gone, the Add button
                    // reappears so a new portfolio can be created.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // Passes the dequeued name, while the close paths call RemoveTabItem with
                        // null.
                        ViewModel.RemoveTabItem(TabName);

                        if (ViewModel.listTabItem.Count == 0)
                        {
                            this.AddButton.Visibility = Visibility.Visible;
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("PositionUpdate:{0}", ex), true, "doSaveAndDelete");
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MainDockPanel.IsEnabled = true;
                }));
                // The failed tab is already dequeued; continue with the remaining queued tabs.
                doSaveAndDelete(status);
            }
        }

        /// <summary>
        /// Builds the tab's settings as a JSON string in a fixed property order, so unchanged UI
        /// state gives the same string; the close check compares with Equals. Check boxes become 1
        /// or 0, and times become four digits, for example 09:05 gives "0905". On any exception it
        /// logs and returns null, and since a saved string never equals null, the close check then
        /// treats the tab as unsaved.
        /// </summary>
        private string SetSettingJSON(OpenLotteryView targetView)
        {
            try
            {
                // A missing account selection, or one with empty text, is stored as an empty
                // string instead of null.
                string AccountText = (targetView.ViewModel.AccountComboBoxItem == null || string.IsNullOrEmpty(targetView.ViewModel.AccountComboBoxItem.ComboBoxItem)) ? "" : targetView.ViewModel.AccountComboBoxItem.ComboBoxItem;

                string Settings = JsonConvert.SerializeObject
                (new JObject(
                    new JProperty("Account", AccountText),
                    new JProperty("StrategyType", targetView.ViewModel.StrategyTypeText),
                    new JProperty("StartTime", targetView.ViewModel.StartTime.ToString("HHmm")),
                    new JProperty("StartSettingCheckBox",
                        new JObject(
                            new JProperty("Mon", targetView.ViewModel.CheckBoxMonIsChecked ? 1 : 0),
                            new JProperty("Tue", targetView.ViewModel.CheckBoxTueIsChecked ? 1 : 0),
                            new JProperty("Wed", targetView.ViewModel.CheckBoxWedIsChecked ? 1 : 0),
                            new JProperty("Thu", targetView.ViewModel.CheckBoxThuIsChecked ? 1 : 0),
                            new JProperty("Fri", targetView.ViewModel.CheckBoxFriIsChecked ? 1 : 0),
                            new JProperty("Run", targetView.ViewModel.CheckBoxStartIsChecked ? 1 : 0)
                    )),
                    new JProperty("StopTime", targetView.ViewModel.StopTime.ToString("HHmm")),
                    new JProperty("StopSettingCheckBox",
                        new JObject(
                            new JProperty("Enable", targetView.ViewModel.CheckBoxStopIsChecked ? 1 : 0),
                            new JProperty("Cancel", targetView.ViewModel.CheckBoxCancelOrderIsChecked ? 1 : 0),
                            new JProperty("Closepos", targetView.ViewModel.CheckBoxDealIsChecked ? 1 : 0),
                            new JProperty("CloseposChose", targetView.ViewModel.objectType_SettingDealPrice),
                            new JProperty("IsLimitPricePlus", targetView.m_bIsLimitPricePlus ? 1 : 0),
                            new JProperty("LimitPriceTick", targetView.ViewModel.SettingStopDealLimitPriceTick)
                    )),
                    new JProperty("CloasPosInfoByProfit",
                        new JObject(
                            new JProperty("ObjectType", targetView.ViewModel.objectType_SettingCloasPosInfoByProfit),
                            new JProperty("IsLimitPricePlus", targetView.m_bIsCloasPosInfoByProfitLimitPricePlus ? 1 : 0),
                            new JProperty("LimitPriceTick", targetView.ViewModel.SettingCloasPosInfoByProfitLimitPriceTick)
                    )),
                    new JProperty("ProfitAndLoss",
                        new JObject(
                            new JProperty("ProfitIsCheck", targetView.ViewModel.CheckBoxProfitIsChecked ? 1 : 0),
                            new JProperty("Profit", targetView.ViewModel.TextBoxProfit),
                            new JProperty("LossIsCheck", targetView.ViewModel.CheckBoxLossIsChecked ? 1 : 0),
                            new JProperty("Loss", targetView.ViewModel.TextBoxLoss)
                    ))));

                WriteLog("SaveSettingJSON：" + Settings, false, "SetSettingJSON");
                return Settings;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "SetSettingJSON");
            }
            return null;
        }

        /// <summary>
        /// Builds one strategy's JSON in a fixed property order, copying each StrategyDataViewModel
        /// value as it is. StatusIndex 0 is written as the first status label and any other index
        /// as the second. The TabName inside is the strategy's own. Like SetSettingJSON, it logs
        /// and returns null on any exception.
        /// </summary>
        private string SetStrategyJSON(StrategyDataViewModel strategyItem)
        {
            try
            {
                string Strategy = JsonConvert.SerializeObject
                    (new JObject(
                        new JProperty("TabName", strategyItem.TabName),
                        new JProperty("intStrategyID", strategyItem.intStrategyID),
                        new JProperty("intStrategySN", strategyItem.intStrategySN),
                        new JProperty("Security", strategyItem.Security),
                        new JProperty("CP", strategyItem.CP),
                        new JProperty("Cash", strategyItem.Cash),
                        new JProperty("OpenPriceDn", strategyItem.OpenPriceDn),
                        new JProperty("OpenPriceUp", strategyItem.OpenPriceUp),
                        new JProperty("IsStrikePriceAt", strategyItem.IsStrikePriceAt),
                        new JProperty("IsStrikePriceIn", strategyItem.IsStrikePriceIn),
                        new JProperty("StrikePriceInD", strategyItem.StrikePriceInD),
                        new JProperty("StrikePriceInU", strategyItem.StrikePriceInU),
                        new JProperty("IsStrikePriceOut", strategyItem.IsStrikePriceOut),
                        new JProperty("StrikePriceOutD", strategyItem.StrikePriceOutD),
                        new JProperty("StrikePriceOutU", strategyItem.StrikePriceOutU),
                        new JProperty("Type", strategyItem.Type),
                        new JProperty("Price", strategyItem.Price),
                        new JProperty("PriceType", strategyItem.PriceType),
                        new JProperty("IsPoint", strategyItem.IsPoint),
                        new JProperty("UnderlyingChangePoint", strategyItem.UnderlyingChangePoint),
                        new JProperty("UnderlyingChangePer", strategyItem.UnderlyingChangePer),
                        new JProperty("RF", strategyItem.RF),
                        new JProperty("DY", strategyItem.DY),
                        new JProperty("IsImplied", strategyItem.IsImplied),
                        new JProperty("IsAdjustIVPlus", strategyItem.IsAdjustIVPlus),
                        new JProperty("AdjustIV", strategyItem.AdjustIV),
                        new JProperty("Volatility", strategyItem.Volatility),
                        new JProperty("EndDate", strategyItem.EndDate),
                        new JProperty("TDays", strategyItem.TDays),
                        new JProperty("CDays", strategyItem.CDays),
                        new JProperty("PriceUp", strategyItem.PriceUp),
                        new JProperty("PriceDown", strategyItem.PriceDown),
                        new JProperty("StatusItem", strategyItem.StatusIndex == 0 ? "啟用" : "停用")
                    ));

                WriteLog("SaveStrategyJSON：" + Strategy, false, "SetStrategyJSON");
                return Strategy;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "SetStrategyJSON");
            }
            return null;
        }

        /// <summary>
        /// Command handler that reuses the delete menu handler; ExecutedRoutedEventArgs derives
        /// from RoutedEventArgs, so e passes straight through.
        /// </summary>
        private void DeleteLastCombination_Excuted(object sender, ExecutedRoutedEventArgs e)
        {
            MenuItem_Build_DeleteCombination(sender, e);
        }

        /// <summary>
        /// Deletes the selected portfolio after confirmation. If the tab is running, only an
        /// information dialog appears and e is marked handled. Otherwise a confirm dialog is shown,
        /// and only a DialogResult of true leads to RemoveAndDeleteTabItem, the Add button check
        /// and SetIsSaveTabName.
        /// </summary>
        private void MenuItem_Build_DeleteCombination(object sender, RoutedEventArgs e)
        {
            try
            {
                // Nothing happens without a selected tab or when its header text is empty.
                if (ViewModel.SelectTabItem != null && !string.IsNullOrEmpty(ViewModel.SelectTabItem.Header))
                {
                    string TabName = ViewModel.SelectTabItem.Header;

                    OpenLotteryView controlView = GetTargetView(TabName);

                    if (controlView.StartButton.IsEnabled == false && controlView.StopButton.IsEnabled == true)
                    {

                        Window parentWindow = Window.GetWindow(this);
                        // btn_no is collapsed so this dialog only informs and offers a single
                        // button.
                        DialogWindow dialogWindow = new DialogWindow(false)
                        {
                            Owner = parentWindow,
                            txtBlock1 = { Text = Func.GetResource("OptionLottery.ErrorDialog.DeleteNeedStop", "投資組合啓動中，無法刪除投資組合。").ToString() },
                            btn_no = { Visibility = Visibility.Collapsed },
                            Width = 350
                        };
                        dialogWindow.ShowDialog();
                        e.Handled = true;
                    }
                    else
                    {
                        Window parentWindow = Window.GetWindow(this);
                        DialogWindow dialogWindow = new DialogWindow(false)
                        {
                            Owner = parentWindow,
                            txtBlock1 = { Text = Func.GetResource("OptionLottery.ErrorDialog.NeedToDeleteTab", "確定刪除投資組合？").ToString() },
                            Width = 350
                        };
                        dialogWindow.ShowDialog();
                        // DialogResult is a nullable bool; closing the dialog without confirming
                        // leaves it false or null, and both skip the delete.
                        if (dialogWindow.DialogResult == true)
                        {
                            ViewModel.RemoveAndDeleteTabItem();
                            if (ViewModel.listTabItem.Count == 0)
                            {
                                AddButton.Visibility = Visibility.Visible;
                            }
                            SetIsSaveTabName();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "MenuItem_Build_DeleteCombination");
            }
        }

        /// <summary>
        /// Closes the selected portfolio without deleting saved data. A running tab is refused. A
        /// tab whose name is in m_listIsSaveTabName is compared with its saved entries: if the
        /// settings and every strategy match, it closes at once; otherwise the user is asked
        /// whether to save first. A name not in that list always gets the prompt.
        /// </summary>
        private void MenuItem_Build_CloseCombination(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ViewModel.SelectTabItem != null && !string.IsNullOrEmpty(ViewModel.SelectTabItem.Header))
                {
                    string TabName = ViewModel.SelectTabItem.Header;

                    OpenLotteryView controlView = GetTargetView(TabName);

                    if (controlView.StartButton.IsEnabled == false && controlView.StopButton.IsEnabled == true)
                    {

                        Window parentWindow = Window.GetWindow(this);
                        DialogWindow dialogWindow = new DialogWindow(false)
                        {
                            Owner = parentWindow,
                            txtBlock1 = { Text = Func.GetResource("OptionLottery.ErrorDialog.CloseNeedStop", "投資組合啓動中，無法關閉投資組合。").ToString() },
                            btn_no = { Visibility = Visibility.Collapsed },
                            Width = 350
                        };
                        dialogWindow.ShowDialog();
                        e.Handled = true;
                    }
                    else if (m_listIsSaveTabName.Contains(TabName))
                    {
                        // Starts as saved; each mismatch below clears it and stops that comparison
                        // early.
                        bool bIsCloseSave = true;

                        Dictionary<string, string> dicStrategyID = new Dictionary<string, string>();
                        List<string> listStrategyID = new List<string>();
                        string SaveName = "OptionLottery_" + TabName;
                        // Only keys already in the file are compared. A strategy removed since the
                        // last save leaves its key behind, and the count check below marks the
                        // portfolio unsaved in that case.
                        string[] keys = Util.ReadKeys(SaveName, m_strFile);
                        // Example for tab "A": keys "SettingJSON" and "StrategyJSON_A_3". Keys
                        // that fit neither branch are skipped.
                        foreach (string key in keys)
                        {
                            if (key.Equals("SettingJSON"))
                            {
                                // The stored text is compared with a freshly built string. The
                                // empty default means a missing value never matches real JSON, and
                                // a null from SetSettingJSON never matches either.
                                string savedJSON = Util.ReadString(SaveName, key, "", m_strFile, "utf-8", 1024);
                                string newJSON = SetSettingJSON(controlView);
                                if (!savedJSON.Equals(newJSON))
                                {
                                    bIsCloseSave = false;
                                    break;
                                }
                                continue;
                            }
                            else if (key.StartsWith("StrategyJSON_" + TabName))
                            {
                                string savedJSON = Util.ReadString(SaveName, key, "", m_strFile, "utf-8", 1024);

                                Guard.NotNull(controlView, "targetView");
                                string StrategyID = null;
                                if (controlView != null)
                                {
                                    // Rebuilds an in-memory ID from the key. For
                                    // "StrategyJSON_A_3" and hash code H this is "A_H_3", which is
                                    // then matched against each strategy's StrategyID.
                                    StrategyID = key.Split('_')[1] + "_" + controlView.m_strHashCode + "_" + key.Split('_')[2];
                                }

                                // The indexer overwrites on a repeated ID while the list keeps
                                // every entry, so a repeat makes the list longer than the
                                // dictionary and the count check below fails.
                                dicStrategyID[StrategyID] = savedJSON;
                                listStrategyID.Add(StrategyID);
                                continue;
                            }
                        }

                        Guard.NotNull(controlView, "targetView");

                        if (controlView != null)
                        {
                            lock (controlView.m_dicStrategyData)
                            {
                                foreach (StrategyDataViewModel strategyItem in controlView.m_dicStrategyData.Values)
                                {
                                    string newJSON = SetStrategyJSON(strategyItem);

                                    // A strategy with no saved entry marks the tab unsaved.
                                    // Checking Contains first means the dictionary lookup in the
                                    // next branch is only reached for IDs that were stored.
                                    if (!listStrategyID.Contains(strategyItem.StrategyID))
                                    {
                                        bIsCloseSave = false;
                                        break;
                                    }
                                    else if (!dicStrategyID[strategyItem.StrategyID].Equals(newJSON))
                                    {
                                        bIsCloseSave = false;
                                        break;
                                    }
                                    continue;
                                }
                                // Runs after the loop even if it broke early; it can only clear
                                // bIsCloseSave, never set it.
                                if (listStrategyID.Count != controlView.m_dicStrategyData.Count)
                                {
                                    bIsCloseSave = false;
                                }
                            }
                        }

                        // An unchanged tab is removed straight away with no save prompt.
                        if (bIsCloseSave == true)
                        {
                            ViewModel.RemoveTabItem(null);
                            if (ViewModel.listTabItem.Count == 0)
                            {
                                AddButton.Visibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            MenuItem_Build_CloseCombination_CloseUnSucess();
                        }
                    }
                    else
                    {
                        MenuItem_Build_CloseCombination_CloseUnSucess();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "MenuItem_Build_CloseCombination");
            }
        }

        /// <summary>
        /// Asks whether to save the selected tab before closing it. Yes queues the tab's header on
        /// SaveAndDeleteQueue, which doSaveAndDelete drains, and starts or resumes the worker; No
        /// removes the tab without saving. The header is read from SelectTabItem at this point, so
        /// it must still be the tab the prompt is about.
        /// </summary>
        public void MenuItem_Build_CloseCombination_CloseUnSucess()
        {
            try
            {
                Window parentWindow = Window.GetWindow(this);
                DialogWindow dialogWindow = new DialogWindow(false)
                {
                    Owner = parentWindow,
                    txtBlock1 = { Text = Func.GetResource("OptionLottery.ErrorDialog.NeedToSave", "投資組合未儲存，是否儲存？").ToString() },
                    btn_ok = { Content = Func.GetResource("OptionLottery.ErrorDialog.Yes", "是").ToString() },
                    btn_no = { Content = Func.GetResource("OptionLottery.ErrorDialog.No", "否").ToString() },
                    Width = 350
                };
                dialogWindow.ShowDialog();
                if (dialogWindow.DialogResult == true)
                {
                    // Only the tab name is queued; the view and its strategies are looked up again
                    // when the name is dequeued.
                    SaveAndDeleteQueue.Enqueue(ViewModel.SelectTabItem.Header);
                    // The worker is created on first use with this view and only resumed after
                    // that, so a single worker object serves every later request.
                    if (worker_SaveAndDelete == null)
                    {
                        worker_SaveAndDelete = new Worker_SaveAndDelete(this);
                        worker_SaveAndDelete.Start();
                    }
                    else
                    {
                        worker_SaveAndDelete.Resume();
                    }

                    // This confirmation is shown as soon as the queue and worker calls return;
                    // nothing here waits for the save itself to finish.
                    Window parentWindow2 = Window.GetWindow(this);
                    DialogWindow dialogWindow2 = new DialogWindow(false)
                    {
                        Owner = parentWindow2,
                        txtBlock1 = { Text = Func.GetResource("OptionLottery.ErrorDialog.SaveIsDone", "已儲存成功").ToString() },
                        btn_no = { Visibility = Visibility.Collapsed },
                        Width = 350
                    };
                    dialogWindow2.ShowDialog();
                }
                else
                {
                    // No save is attempted before the tab is removed.
                    ViewModel.RemoveTabItem(null);
                    if (ViewModel.listTabItem.Count == 0)
                    {
                        AddButton.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "MenuItem_Build_CloseCombination_CloseUnSucess");
            }
        }


        private void MenuItem_Build_Minimize(object sender, RoutedEventArgs e)
        {
            // Minimizes the window the program runs in, as "Close system" closes it.
            Window window = Window.GetWindow(this);
            if (window != null)
            {
                window.WindowState = WindowState.Minimized;
            }
        }

        /// <summary>
        /// Exits the whole program only when no tab is running. It checks each tab under a lock on
        /// listTabItem and stops at the first running one. If none runs, it publishes
        /// "SYSTEM_EXIT_FORCE" on the App_AppManagerConsole topic through the module's quote
        /// service. No unsaved-change check is made on this path.
        /// </summary>
        private void MenuItem_Build_CloseSystem(object sender, RoutedEventArgs e)
        {
            try
            {
                bool bIsAnyCombinationStartAndNotStop = false;
                OpenLotteryView controlView = null;
                lock (ViewModel.listTabItem)
                {
                    foreach (TabItemViewModel tabItem in ViewModel.listTabItem)
                    {
                        // Each tab's userControl is expected to be an OpenLotteryView; the as cast
                        // gives null otherwise, and the resulting exception is only logged.
                        controlView = tabItem.userControl as OpenLotteryView;
                        if (controlView.StartButton.IsEnabled == false && controlView.StopButton.IsEnabled == true)
                        {
                            bIsAnyCombinationStartAndNotStop = true;
                            break;
                        }
                    }
                }
                if (bIsAnyCombinationStartAndNotStop == true)
                {
                    Window parentWindow = Window.GetWindow(this);
                    DialogWindow dialogWindow = new DialogWindow(false)
                    {
                        Owner = parentWindow,
                        txtBlock1 = { Text = Func.GetResource("OptionLottery.ErrorDialog.CloseSystemNeedStop", "投資組合啓動中，無法關閉系統。").ToString() },
                        btn_no = { Visibility = Visibility.Collapsed },
                        Width = 350
                    };
                    dialogWindow.ShowDialog();
                    e.Handled = true;
                }
                else
                {
                    OptionLotteryModule.m_objQuoteService.TopicPublish("App_AppManagerConsole", 0, "SYSTEM_EXIT_FORCE");
                }

            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "MenuItem_Build_CloseSystem");
            }
        }
        /// <summary>
        /// Opens the purchase location stored under "OptionLottery.Buy.URL", passing a built-in
        /// fallback to the lookup. Process.Start opens it, and any failure is only logged.
        /// </summary>
        private void MenuItem_Buy_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo(Func.GetAppGlobalPermanentData("OptionLottery.Buy.URL", @"https://shop.example/purchase-cf995.php", false).ToString()));
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "MenuItem_Buy_Click");
            }
        }
        /// <summary>
        /// Same pattern as the purchase item, with its own key and fallback.
        /// </summary>
        private void MenuItem_About_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo(Func.GetAppGlobalPermanentData("OptionLottery.About.URL", @"https://shop.example/cf995.php", false).ToString()));
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "MenuItem_About_Click");
            }
        }
        /// <summary>
        /// Same pattern again, for the user guide document.
        /// </summary>
        private void MenuItem_Guide_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo(Func.GetAppGlobalPermanentData("OptionLottery.Guide.URL", @"https://shop.example/ext/resc/dl/選擇權樂透 - 操作手冊 (20230210).pdf", false).ToString()));
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "MenuItem_Guide_Click");
            }
        }

        /// <summary>
        /// Cancels the add-portfolio panel. It hides the panel, re-enables MainDockPanel that
        /// Button_Add_Click disabled, and brings the Add button back when no tab exists.
        /// </summary>
        private void Button_AddCombinationWindow_Close(object sender, RoutedEventArgs e)
        {
            try
            {
                this.AddCombinationWindow.Visibility = Visibility.Collapsed;
                MainDockPanel.IsEnabled = true;

                if (ViewModel.listTabItem.Count == 0)
                {
                    this.AddButton.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "Button_AddCombinationWindow_Close");
            }
        }

        /// <summary>
        /// Confirms a new portfolio named ViewModel.TabName. A name already in m_listIsSaveTabName
        /// is refused with a dialog. Otherwise AddTabItem(null) is called; here a false result is
        /// the success path.
        /// </summary>
        private void Button_AddCombination_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_listIsSaveTabName.Contains(ViewModel.TabName))
                {
                    Window parentWindow = Window.GetWindow(this);
                    DialogWindow dialogWindow = new DialogWindow(false)
                    {
                        Owner = parentWindow,
                        txtBlock1 = { Text = Func.GetResource("OptionLottery.ErrorDialog.TabNameIsExist", "投資組合已存在").ToString() },
                        btn_no = { Visibility = Visibility.Collapsed },
                        Width = 350
                    };
                    dialogWindow.ShowDialog();
                }
                else
                {
                    // On false, the panel closes, the newest tab is selected and MainDockPanel is
                    // enabled again. On true, the same name-exists dialog is shown and the panel
                    // stays open.
                    if (ViewModel.AddTabItem(null) == false)
                    {
                        AddCombinationWindow.Visibility = Visibility.Collapsed;

                        if (ViewModel.listTabItem.Count > 0)
                        {
                            // The newest tab is at the last index; with three tabs, index 2 is
                            // selected.
                            PageTabControl.SelectedIndex = ViewModel.listTabItem.Count - 1;
                        }
                        MainDockPanel.IsEnabled = true;
                    }
                    else
                    {
                        Window parentWindow = Window.GetWindow(this);
                        DialogWindow dialogWindow = new DialogWindow(false)
                        {
                            Owner = parentWindow,
                            txtBlock1 = { Text = Func.GetResource("OptionLottery.ErrorDialog.TabNameIsExist", "投資組合已存在").ToString() },
                            btn_no = { Visibility = Visibility.Collapsed },
                            Width = 350
                        };
                        dialogWindow.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "Button_AddCombination_Click");
            }
        }

        /// <summary>
        /// Fills the strategy-type list with its single entry, whose text comes from a resource key
        /// with a built-in fallback.
        /// </summary>
        private void SetAddCombinationComboBoxItem()
        {
            try
            {
                ComboBoxDataViewModel item1 = new ComboBoxDataViewModel()
                {
                    ComboBoxItem = Func.GetResource("OptionLottery.StrategyType.OpeningLottery", "開盤樂透").ToString()
                };
                ViewModel.listComboBox.Add(item1);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "SetAddCombinationComboBoxItem");
            }
        }

        /// <summary>
        /// Keeps a selection in place: an index of -1 is reset to 0, which raises this event again,
        /// and the current item's text is stored in m_strSelectStratyType. A sender that is not a
        /// ComboBox gives null from the as cast, and the exception is logged.
        /// </summary>
        private void ComboBox_AddCombination_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBox cob = sender as ComboBox;
                if (cob.SelectedIndex == -1)
                {
                    cob.SelectedIndex = 0;
                }
                m_strSelectStratyType = ViewModel.ComboBoxItem.ComboBoxItem;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "ComboBox_AddCombination_SelectionChanged");
            }
        }

        /// <summary>
        /// Opens the add-portfolio panel with an empty name and hides the Add button. MainDockPanel
        /// stays disabled until the panel is closed or an add succeeds.
        /// </summary>
        private void Button_Add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.AddButton.Visibility = Visibility.Collapsed;

                ViewModel.TabName = null;
                AddCombinationWindow.Visibility = Visibility.Visible;
                MainDockPanel.IsEnabled = false;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "Button_Add_Click");
            }
        }

        /// <summary>
        /// Counterpart of Button_AddCombinationWindow_Close for the open-portfolio panel: it hides
        /// the panel, re-enables MainDockPanel and restores the Add button when no tab exists.
        /// </summary>
        private void Button_OpenCombinationWindow_Close(object sender, RoutedEventArgs e)
        {
            try
            {
                this.OpenCombinationWindow.Visibility = Visibility.Collapsed;
                MainDockPanel.IsEnabled = true;

                if (ViewModel.listTabItem.Count == 0)
                {
                    this.AddButton.Visibility = Visibility.Visible;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "Button_OpenCombinationWindow_Close");
            }
        }

        /// <summary>
        /// Queues the chosen saved portfolio name on AddQueue and starts worker_Add on first use,
        /// or resumes it after that, so the opening is left to the worker. A null OpenComboBoxItem
        /// throws before the enqueue, so nothing is queued and only the log records it.
        /// </summary>
        private void Button_OpenCombination_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string TabName = ViewModel.OpenComboBoxItem.ComboBoxItem;
                AddQueue.Enqueue(TabName);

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
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "Button_OpenCombination_Click");
            }
        }
    }
}

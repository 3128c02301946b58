/*
 * Drains a queue of tab names and restores each one as a tab from a settings file. For each name
 * it asks the view model to add the tab, and if the tab is new it reads the section
 * "OptionLottery_<name>". The SettingJSON key is applied as settings, and each key starting with
 * StrategyJSON_<name> becomes a strategy row. While names are processed, the main panel is
 * disabled and a reading overlay is shown. Both are restored when the queue empties or an
 * exception is caught. Every control access goes through Dispatcher.Invoke, which waits until the
 * UI thread has run the action.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using Newtonsoft.Json;
using OptionLottery.ViewModels;
using Puzzle.Predefine.Domains;
using Prism.Ioc;
using Prism.Events;
using TCoreAPI;
using static I4Framework.Func;
using System.Collections.Concurrent;
using Prism.Regions;
using System.Runtime;

namespace OptionLottery.Views
{
    public partial class OptionLotteryView : Widget
    {
        /// <summary>
        /// The state argument is read only to pass it on to the recursive call after an exception.
        /// </summary>
        public void ReadTab(object state)
        {
            try
            {
                // Each pass takes one name. Names enqueued while earlier ones are still being read
                // are picked up by this same loop.
                while (AddQueue.TryDequeue(out string TabName))
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MainDockPanel.IsEnabled = false;
                        ReadBorder.Visibility = Visibility.Visible;
                    }));
                    bool bIsExist = false;
                    // AddTabItem returns true when the name already exists. Invoke runs
                    // synchronously, so the captured flag is set before the check below reads it.
                    Application.Current.Dispatcher.Invoke(new Action(() => { bIsExist = ViewModel.AddTabItem(TabName); }));
                    if (!bIsExist)
                    {
                        WriteLog($"TabName：{TabName}");
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            OpenCombinationWindow.Visibility = Visibility.Collapsed;
                            if (ViewModel.listTabItem.Count > 0)
                            {
                                // Selects the newest tab, which is the last item. For example,
                                // with three tabs the index becomes 2.
                                PageTabControl.SelectedIndex = ViewModel.listTabItem.Count - 1;
                            }
                        }));

                        OpenLotteryView targetView = GetTargetView(TabName);
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            // The tab's grid stays disabled until all its strategies have been
                            // loaded.
                            targetView.MainGrid.IsEnabled = false;
                        }));

                        string section = $"OptionLottery_{TabName}";
                        string[] keys = TCoreAPI.Util.ReadKeys(section, m_strFile);
                        string lastStrategyID = null;


                        foreach (string key in keys)
                        {
                            if (key.Equals("SettingJSON"))
                            {
                                var settingString = TCoreAPI.Util.ReadString(section, key, "", m_strFile, "utf-8", 1024);
                                SetSetting(targetView, settingString);
                            }
                            else if (key.StartsWith($"StrategyJSON_{TabName}"))
                            {
                                dynamic deserializedObject = JsonConvert.DeserializeObject(TCoreAPI.Util.ReadString(section, key, "", m_strFile, "utf-8", 1024));
                                StrategyDataViewModel child = new StrategyDataViewModel();
                                child.StrateguJSONUpdate(deserializedObject, targetView.m_strHashCode);

                                // The indexer overwrites an entry with the same StrategyID, while
                                // the grid still gets a new row. Two keys with one ID therefore
                                // give two rows but one dictionary entry.
                                targetView.m_dicStrategyData[child.StrategyID] = child;
                                // The last key read wins. For example, if keys for IDs A then B
                                // are read, B's intStrategyID is used below.
                                lastStrategyID = child.StrategyID;
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    targetView.ViewModel.listStrategyDataGrid.Add(child);
                                }));
                            }
                        }
                        if (string.IsNullOrEmpty(lastStrategyID))
                        {
                            // When the section has no strategy keys, the counter starts at 0.
                            targetView.m_intStrategyID = 0;
                        }
                        else
                        {
                            targetView.m_intStrategyID = targetView.m_dicStrategyData[lastStrategyID].intStrategyID;
                        }
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            MainDockPanel.IsEnabled = true;
                            // Start is enabled only if at least one strategy row was loaded;
                            // otherwise it keeps its current state.
                            if (targetView.ViewModel.listStrategyDataGrid.Count != 0) { targetView.StartButton.IsEnabled = true; };
                            AddButton.Visibility = Visibility.Collapsed;
                            targetView.MainGrid.IsEnabled = true;
                        }));
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            Window MainWindow = Window.GetWindow(this);
                            // A duplicate name shows a one-button dialog owned by this window.
                            // ShowDialog blocks, so the loop waits until the dialog is closed.
                            DialogWindow dialog = new DialogWindow(false)
                            {
                                Owner = MainWindow,
                                txtBlock1 = { Text = $"{GetResource("OptionLottery.ErrorDialog.TabNameIsExist", "投資組合已存在")}" },
                                btn_no = { Visibility = Visibility.Collapsed },
                                Width = 350
                            };
                            dialog.ShowDialog();
                        }));
                    }

                    // The overlay is hidden only after the last queued name, so it stays visible
                    // between names.
                    if (AddQueue.Count == 0)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            ReadBorder.Visibility = Visibility.Collapsed;
                            MainDockPanel.IsEnabled = true;
                        }));
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the loop; the panel is restored and the names still
                // queued in AddQueue are read by a new pass.
                WriteLog($"{ex}", true);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ReadBorder.Visibility = Visibility.Collapsed;
                    MainDockPanel.IsEnabled = true;
                }));
                // Recursion happens only while names remain. Each caught exception adds another
                // frame to the stack.
                if (!AddQueue.IsEmpty)
                {
                    ReadTab(state);
                }
            }
        }
    }
}

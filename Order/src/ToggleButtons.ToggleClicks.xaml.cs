/*
 * Handles clicks on the account toggle buttons in wrapPanel, the group toggle buttons in
 * wrapPanel_Group, and the select-all checkbox. It keeps list_select_tag, list_select_tag_group,
 * list_unchecked_account and the shared Common.dict_groupID_showAcc[groupID] in step with the
 * buttons. Each handler builds a list of broker-account keys from the checked buttons: account
 * tags are used as they are, and group tags are expanded through Common.accountGroupDetail. It
 * compares that list with the stored one, applies removals and then additions, and sends
 * OrderManager messages through Func.SendMessage, partly via the Show* methods. Group and account
 * selections exclude each other, and exceptions are logged with Func.SystemLogger instead of being
 * rethrown.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TCoreAPI;

namespace Order
{
    /// <summary>
    /// ToggleButtons.xaml 的互動邏輯
    /// </summary>
    public partial class ToggleButtons : UserControl
    {
        /// <summary>
        /// Checks checkBox_all only when no ToggleButton in wrapPanel has IsChecked equal to false;
        /// group buttons are not looked at. With no toggle buttons, or with only null
        /// (indeterminate) ones, nothing matches false, so the box ends up checked.
        /// </summary>
        private void SetCheckAllStatus()
        {
            try
            {
                bool isCheckAll = true;

                foreach (var item in wrapPanel.Children)
                {
                    ToggleButton tb = item as ToggleButton;

                    if (tb != null)
                    {
                        if (tb.IsChecked == false)
                        {
                            isCheckAll = false;
                            // One unchecked button settles the answer, so the scan stops.
                            break;
                        }
                    }
                }

                checkBox_all.IsChecked = isCheckAll;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Select-all handler: applies the checkbox state to every account button, then updates the
        /// tag lists for each button. It works out the broker-accounts the stored list for groupID
        /// should hold, applies the combined removals and additions, and requests refreshes.
        /// </summary>
        private void checkBox_all_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Select-all acts on single accounts, so any remembered group selection is
                // dropped.
                list_select_tag_group.Clear();

                List<ToggleButton> list_tBtn = new List<ToggleButton>();
                List<string> list_del_report_array = new List<string>();
                List<string> list_add_report_array = new List<string>();

                // IsChecked is nullable, and anything other than true takes the unchecking branch.
                if (checkBox_all.IsChecked == true)
                {
                    foreach (var item in wrapPanel.Children)
                    {
                        ToggleButton tb = item as ToggleButton;

                        if (tb != null)
                        {
                            tb.IsChecked = true;
                        }

                        // Every child is collected, even when the cast gave null, and each one is
                        // processed by the loop below.
                        list_tBtn.Add(tb);
                    }
                }
                else
                {
                    foreach (var item in wrapPanel.Children)
                    {
                        ToggleButton tb = item as ToggleButton;

                        if (tb != null)
                        {
                            tb.IsChecked = false;
                        }

                        list_tBtn.Add(tb);
                    }
                }

                // A checked button is added to list_select_tag and removed from
                // list_unchecked_account, and an unchecked one the other way round. The Contains
                // checks keep both lists free of duplicates.
                foreach (var item in list_tBtn)
                {
                    string tag = item.Tag.ToString();

                    if (item.IsChecked == true)
                    {
                        if (!list_select_tag.Contains(tag))
                        {
                            list_select_tag.Add(tag);
                        }

                        if (list_unchecked_account.Contains(tag))
                        {
                            list_unchecked_account.Remove(tag);
                        }
                    }
                    else
                    {
                        if (list_select_tag.Contains(tag))
                        {
                            list_select_tag.Remove(tag);
                        }

                        if (!list_unchecked_account.Contains(tag))
                        {
                            list_unchecked_account.Add(tag);
                        }
                    }

                    List<string> list_originalShow = new List<string>();
                    List<string> list_showReport = new List<string>();

                    // Snapshot of the stored show list. The stored list does not change until
                    // after this loop, so every iteration compares against the same snapshot, and
                    // the Contains checks on the delete and add lists merge what all iterations
                    // find.
                    list_originalShow = Common.dict_groupID_showAcc[groupID].ToList();

                    // If the account tag is also a key of Common.accountGroupMap, every account
                    // button is unchecked, plus every group button except item. Otherwise every
                    // group button is unchecked. Each button unchecked here has its tag added to
                    // list_unchecked_account.
                    if (Common.accountGroupMap.ContainsKey(tag))
                    {
                        foreach (var tBtn in wrapPanel.Children)
                        {
                            ToggleButton tb = (ToggleButton)tBtn;

                            tb.IsChecked = false;

                            if(!list_unchecked_account.Contains(tb.Tag.ToString()))
                            {
                                list_unchecked_account.Add(tb.Tag.ToString());
                            }
                        }

                        foreach (var tBtn in wrapPanel_Group.Children)
                        {
                            ToggleButton tb = (ToggleButton)tBtn;

                            if (tb != item)
                            {
                                tb.IsChecked = false;

                                if (!list_unchecked_account.Contains(tb.Tag.ToString()))
                                {
                                    list_unchecked_account.Add(tb.Tag.ToString());
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var tBtn in wrapPanel_Group.Children)
                        {
                            ToggleButton tb = (ToggleButton)tBtn;

                            tb.IsChecked = false;

                            if (!list_unchecked_account.Contains(tb.Tag.ToString()))
                            {
                                list_unchecked_account.Add(tb.Tag.ToString());
                            }
                        }
                    }

                    // Builds the wanted list: each checked account button adds its tag unchanged.
                    foreach (var itBtn in wrapPanel.Children)
                    {
                        ToggleButton tb = (ToggleButton)itBtn;

                        if (tb.IsChecked == true)
                        {
                            string sel_brokerAcc = tb.Tag.ToString();
                            list_showReport.Add(sel_brokerAcc);
                        }
                    }

                    foreach (var itBtn in wrapPanel_Group.Children)
                    {
                        ToggleButton tb = (ToggleButton)itBtn;

                        if (tb.IsChecked == true)
                        {
                            string sel_brokerAcc = tb.Tag.ToString();
                            // Group detail entries are colon-separated; for example "B1:A7"
                            // becomes "B1-A7". Only the first two fields are used, and an entry
                            // without a colon splits into one field and is skipped.
                            var list_show = Common.accountGroupDetail[sel_brokerAcc];

                            foreach (string groupEntry in list_show)
                            {
                                string[] detail_temp = groupEntry.Split(':');

                                if (detail_temp.Length > 1)
                                {
                                    string broker = detail_temp[0];
                                    string account = detail_temp[1];

                                    list_showReport.Add(broker + "-" + account);
                                }
                            }
                        }
                    }

                    // Compares with the snapshot. Stored entries that are no longer wanted go to
                    // the delete list, and wanted entries not yet stored go to the add list. For
                    // example, stored [X, Y] and wanted [Y, Z] give delete [X] and add [Z].
                    foreach (string brokerAccount in list_originalShow)
                    {
                        if (!list_showReport.Contains(brokerAccount))
                        {
                            if (!list_del_report_array.Contains(brokerAccount))
                            {
                                list_del_report_array.Add(brokerAccount);
                            }
                        }
                    }

                    foreach (string brokerAccount in list_showReport)
                    {
                        if (!list_originalShow.Contains(brokerAccount))
                        {
                            if (!list_add_report_array.Contains(brokerAccount))
                            {
                                list_add_report_array.Add(brokerAccount);
                            }
                        }
                    }
                }

                // Removals run before additions, so in the example above the stored list ends as
                // [Y, Z], with new entries added at the end.
                foreach (var item in list_del_report_array)
                {
                    if (Common.dict_groupID_showAcc[groupID].Contains(item))
                    {
                        Common.dict_groupID_showAcc[groupID].Remove(item);
                    }
                }

                foreach (var item in list_add_report_array)
                {
                    if (!Common.dict_groupID_showAcc[groupID].Contains(item))
                    {
                        Common.dict_groupID_showAcc[groupID].Add(item);
                    }
                }
                
                // Refresh requests are sent only after the shared list for groupID has been
                // updated.
                ShowMarginData();            
                Logger.Debug(this, "3 call ShowReportData");
                ShowReportData();
                ShowPositionData();
                ShowExerciseData();
                ShowClosedPositionData();
                ShowLockReportData();
                ShowCombReportData();
                ShowAutoExerciseData();

                // After the refresh requests, OrderManager is asked to update the margin column
                // header tooltip and the margin sum.
                Func.SendMessage(this, Define.MessageType.OrderManager, null, "OrderManager_UpdateMarginColumnHeaderTooltip");
               
                Func.SendMessage(this, Define.MessageType.OrderManager, null, "OrderManager_MarginDataSumChange");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles a click on one toggle button. Whether its tag is a Common.accountGroupMap key
        /// decides if it is treated as a group or as a single account. It updates the selection
        /// lists, keeps group and account selections apart, rebuilds the wanted broker-account
        /// list, applies the difference to the stored list and signals OrderManager.
        /// </summary>
        private void tBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ToggleButton tBtn = sender as ToggleButton;
                string tag = tBtn.Tag.ToString();

                // A WPF ToggleButton has already switched state when Click is raised, so
                // list_unchecked_account simply follows the new IsChecked value.
                if (tBtn.IsChecked == true)
                {
                    if (list_unchecked_account.Contains(tag))
                    {
                        list_unchecked_account.Remove(tag);
                    }
                }
                else
                {
                    if(!list_unchecked_account.Contains(tag))
                    {
                        list_unchecked_account.Add(tag);
                    }
                }

                List<string> list_originalShow = new List<string>();
                List<string> list_showReport = new List<string>();

                list_originalShow = Common.dict_groupID_showAcc[groupID].ToList();
                // Cleared on every click; it holds the group tag only when a group button ends up
                // checked.
                selectedGroupBrokerAccount = "";

                if (Common.accountGroupMap.ContainsKey(tag))
                {
                    // Choosing a group drops every single-account and group selection. If the
                    // group is now checked, it becomes the only entry in list_select_tag_group.
                    list_select_tag.Clear();
                    list_select_tag_group.Clear();

                    if (tBtn.IsChecked == true)
                    {
                        if (!list_select_tag_group.Contains(tag))
                        {
                            list_select_tag_group.Add(tag);
                        }

                        selectedGroupBrokerAccount = tag;
                    }

                    // Every account button and every other group button is unchecked and recorded
                    // as unchecked. The clicked group keeps its own state, so unchecking it leaves
                    // nothing selected.
                    foreach (var itBtn in wrapPanel.Children)
                    {
                        ToggleButton tb = (ToggleButton)itBtn;

                        tb.IsChecked = false;

                        if(!list_unchecked_account.Contains(tb.Tag.ToString()))
                        {
                            list_unchecked_account.Add(tb.Tag.ToString());
                        }
                    }

                    foreach (var itBtn in wrapPanel_Group.Children)
                    {
                        ToggleButton tb = (ToggleButton)itBtn;

                        if (tb != tBtn)
                        {
                            tb.IsChecked = false;

                            if (!list_unchecked_account.Contains(tb.Tag.ToString()))
                            {
                                list_unchecked_account.Add(tb.Tag.ToString());
                            }
                        }
                    }
                }
                else
                {
                    // Single account: list_select_tag follows this button, and any group selection
                    // is discarded because every group button is unchecked below.
                    if (tBtn.IsChecked == true)
                    {
                        if (!list_select_tag.Contains(tag))
                        {
                            list_select_tag.Add(tag);
                        }
                    }
                    else
                    {
                        if (list_select_tag.Contains(tag))
                        {
                            list_select_tag.Remove(tag);
                        }
                    }

                    list_select_tag_group.Clear();

                    foreach (var itBtn in wrapPanel_Group.Children)
                    {
                        ToggleButton tb = (ToggleButton)itBtn;

                        tb.IsChecked = false;

                        if (!list_unchecked_account.Contains(tb.Tag.ToString()))
                        {
                            list_unchecked_account.Add(tb.Tag.ToString());
                        }
                    }
                }

                // Builds the wanted list the same way as the select-all handler: account tags as
                // they are, and checked groups expanded from "broker:account" entries into
                // "broker-account".
                foreach (var itBtn in wrapPanel.Children)
                {
                    ToggleButton tb = (ToggleButton)itBtn;

                    if (tb.IsChecked == true)
                    {
                        string sel_brokerAcc = tb.Tag.ToString();
                        list_showReport.Add(sel_brokerAcc);
                    }
                }

                foreach (var itBtn in wrapPanel_Group.Children)
                {
                    ToggleButton tb = (ToggleButton)itBtn;

                    if (tb.IsChecked == true)
                    {
                        string sel_brokerAcc = tb.Tag.ToString();
                        var list_show = Common.accountGroupDetail[sel_brokerAcc];

                        foreach (string groupEntry in list_show)
                        {
                            string[] detail_temp = groupEntry.Split(':');

                            if (detail_temp.Length > 1)
                            {
                                string broker = detail_temp[0];
                                string account = detail_temp[1];

                                list_showReport.Add(broker + "-" + account);
                            }
                        }
                    }
                }

                // These lists are not deduplicated, but the loops that apply them check Contains
                // before changing the stored list.
                List<string> list_del_report_array = new List<string>();
                List<string> list_add_report_array = new List<string>();

                foreach (string brokerAccount in list_originalShow)
                {
                    if (!list_showReport.Contains(brokerAccount))
                    {
                        list_del_report_array.Add(brokerAccount);
                    }
                }

                foreach (string brokerAccount in list_showReport)
                {
                    if (!list_originalShow.Contains(brokerAccount))
                    {
                        list_add_report_array.Add(brokerAccount);
                    }
                }

                // Syncs the select-all box with the account buttons after this click. In the group
                // branch they were all unchecked, so the box is cleared whenever wrapPanel holds
                // any buttons.
                SetCheckAllStatus();

                foreach (var item in list_del_report_array)
                {
                    if (Common.dict_groupID_showAcc[groupID].Contains(item))
                    {
                        Common.dict_groupID_showAcc[groupID].Remove(item);
                    }
                }

                foreach (var item in list_add_report_array)
                {
                    if (!Common.dict_groupID_showAcc[groupID].Contains(item))
                    {
                        Common.dict_groupID_showAcc[groupID].Add(item);
                    }
                }

                // Unlike the select-all handler, this path sends the reload-OK notices and then
                // the loading notices before the Show* refresh requests.
                Func.SendMessage(this, Define.MessageType.OrderManager, null, "OrderManager_UpdateMarginColumnHeaderTooltip");

                Func.SendMessage(this, Define.MessageType.OrderManager, null, "OrderManager_MarginDataSumChange");

                Func.SendMessage(this, Define.MessageType.OrderManager, null, "OrderManager_MarginReloadOK");
                Func.SendMessage(this, Define.MessageType.OrderManager, null, "OrderManager_PositionReloadOK");
                Func.SendMessage(this, Define.MessageType.OrderManager, null, "OrderManager_CombPositionReloadOK");
                Logger.Debug(this, "3 send OrderManager_ReportLoadOK");
                Func.SendMessage(this, Define.MessageType.OrderManager, null, "OrderManager_ReportLoadOK");
                Func.SendMessage(this, Define.MessageType.OrderManager, null, "OrderManager_ClosedPositionReloadOK");

                // A loading notice for a kind of data is sent only when its matching list has
                // entries.
                if (list_showLoading_margin.Count > 0)
                {
                    Func.SendMessage(this, Define.MessageType.OrderManager, null, "OrderManager_ShowLoadingMargin");
                }

                if (list_showLoading_report.Count > 0)
                {
                    Func.SendMessage(this, Define.MessageType.OrderManager, null, "OrderManager_ShowLoadingReport");
                }

                if (list_showLoading_position.Count > 0)
                {
                    Func.SendMessage(this, Define.MessageType.OrderManager, null, "OrderManager_ShowLoadingPosition");
                }

                if (list_showLoading_combPosition.Count > 0)
                {
                    Func.SendMessage(this, Define.MessageType.OrderManager, null, "OrderManager_ShowLoadingCombPosition");
                }

                if (list_showLoading_closedPosition.Count > 0)
                {
                    Func.SendMessage(this, Define.MessageType.OrderManager, null, "OrderManager_ShowLoadingClosedPosition");
                }

                // Refresh requests go out after the stored list for groupID has been updated.
                ShowMarginData();
                Logger.Debug(this, "4 call ShowReportData");
                ShowReportData();
                ShowPositionData();
                ShowExerciseData();
                ShowClosedPositionData();
                ShowLockReportData();
                ShowCombReportData();
                ShowAutoExerciseData();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Each Show* method sends one OrderManager message with a null payload, and the message
        /// string picks which data is refreshed.
        /// </summary>
        public void ShowMarginData()
        {
            Func.SendMessage(this, Define.MessageType.OrderManager, null, "OrderManager_RefreshMarginData");
        }

        public void ShowReportData()
        {
            // The report and position refreshes use the "_Now" message variants, unlike the other
            // Show* methods.
            Func.SendMessage(this, Define.MessageType.OrderManager, null, "OrderManager_RefreshReportData_Now");
        }

        public void ShowPositionData()
        {
            Func.SendMessage(this, Define.MessageType.OrderManager, null, "OrderManager_RefreshPositionData_Now");
        }

        public void ShowCombReportData()
        {
            Func.SendMessage(this, Define.MessageType.OrderManager, null, "OrderManager_RefreshCombReportData");
        }

        public void ShowAutoExerciseData()
        {
            Func.SendMessage(this, Define.MessageType.OrderManager, null, "OrderManager_RefreshAutoExerciseData");
        }

        public void ShowLockReportData()
        {
            Func.SendMessage(this, Define.MessageType.OrderManager, null, "OrderManager_RefreshLockReportData");
        }

        public void ShowExerciseData()
        {
            Func.SendMessage(this, Define.MessageType.OrderManager, null, "OrderManager_RefreshExerciseData");
        }

        public void ShowClosedPositionData()
        {
            Func.SendMessage(this, Define.MessageType.OrderManager, null, "OrderManager_RefreshClosedPositionData");
        }
    }
}

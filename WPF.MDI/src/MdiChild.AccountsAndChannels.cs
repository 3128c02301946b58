/*
 * Handles the account side of an MDI child window: it keeps a filter of "broker-account" keys,
 * shows those accounts in a title strip, and publishes filter, lock, selection and account-change
 * events on platforms keyed by the window's content channel. AccountItem_Click and
 * SetFilterAccount rebuild list_filter_broker_acc from the checked items in list_account_menuItem,
 * looked up through dict_show_acc, and then call SendFilterAccountEvent. Most UI and publishing
 * work is queued on the Dispatcher at ContextIdle, so it runs after the calling handler returns.
 * Lock state and selected account masks live in dictionaries keyed by GetHashCode values. The rest
 * of the file sets up the shared event platforms, disposes grouped widgets on close, and keeps tab
 * items, widget channels and tab headers in step as ItemsSource changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using Xceed.Wpf.Toolkit;
using System.Linq;
using System.Runtime;
using System.Threading;
namespace WPF.MDI
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Markup;
    using System.Windows.Media;

    using Puzzle.Predefine.Interfaces;
    using Puzzle.Interfaces.Infrastructure;
    using I4Framework;
    using Puzzle.Predefine.Domains;
    using Puzzle.Predefine.Domains.Menu;
    using Puzzle.Predefine.Enum;
    using System.Windows.Threading;
	using static I4Framework.Define;
	using Puzzle.Predefine.Domains.Services.Order;
	using System.Windows.Media.Animation;
    using Puzzle.Predefine.Domains.WidgetContainer;
	using TCoreAPI;
    
    /// <summary>This control containes controls and can be attached or detached from a <see cref="MdiContainer"/>.</summary>
    public partial class MdiChild : Control, IMdiWindow
    {
        /// <summary>
        /// Builds the account label as short account ids joined by " | ", and a tooltip of display
        /// names joined by newlines. With a non-empty filter it shows one label per filter key that
        /// matches an account in list_all_tradingAccount. With an empty filter it lists every
        /// account whose AccountGroupType is Single.
        /// </summary>
        private void ShowTitleAccounts()
        {
            // Queued at ContextIdle, so the label is rebuilt only after the caller, such as
            // AccountItem_Click, has finished changing the filter lists. Exceptions inside the
            // delegate are logged, not rethrown.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                try
                {
                    if (textBlock_accounts != null)
                    {
                        // The text is cleared first so each call rebuilds the label instead of
                        // appending to the previous one.
                        textBlock_accounts.Text = "";
                        string sToolTip = "";
                        if (list_filter_broker_acc.Count > 0)
                        {
                            foreach (string sAccount in list_filter_broker_acc)
                            {
                                Border border = new Border();
                                border.VerticalAlignment = VerticalAlignment.Center;
                                border.Padding = new Thickness(5, 2, 5, 2);
                                border.CornerRadius = new CornerRadius(7);
                                border.Background = Brushes.DarkOrange;
                                border.Margin = new Thickness(0, 0, 3, 0);

                                string sAcc = "";
                                // The match key is BrokerId + "-" + AccountId, the same format
                                // used for filter entries in AccountItem_Click and
                                // SetFilterAccount. The break stops at the first match, so each
                                // filter key yields at most one label. A key with no matching
                                // account adds nothing.
                                foreach (TradingAccount tradingAcc in list_all_tradingAccount)
                                {
                                    if (tradingAcc.BrokerId + "-" + tradingAcc.AccountId == sAccount)
                                    {
                                        // Example: AccountId "ABC-123" splits into ["ABC","123"]
                                        // and shows "123". "12345" has one part and shows whole.
                                        // "1999X-7" also shows whole, because its first part
                                        // starts with 1999.
                                        string[] summaryIdArr = tradingAcc.AccountId.Split('-');

                                        if (summaryIdArr.Length == 1 || summaryIdArr[0].StartsWith("1999") || summaryIdArr[0].StartsWith("1998"))
                                        {
                                            sAcc = tradingAcc.AccountId;
                                            if (sToolTip.Length>0)
                                            {
                                                sToolTip += System.Environment.NewLine;
                                            }
                                            sToolTip += tradingAcc.DisplayName;
                                            break;
                                        }
                                        else
                                        {
                                            sAcc = summaryIdArr[1];
                                            if (sToolTip.Length > 0)
                                            {
                                                sToolTip += System.Environment.NewLine;
                                            }
                                            sToolTip += tradingAcc.DisplayName;
                                            break;
                                        }
                                    }
                                }
                                // The separator goes only before the second and later ids, giving
                                // for example "123 | 456". An empty id, as from "X-", is skipped
                                // entirely.
                                if (sAcc.Length > 0)
                                {
                                    if (textBlock_accounts.Text.Length > 0)
                                    {
                                        textBlock_accounts.Text += " | ";
                                    }
                                    textBlock_accounts.Text += sAcc;
                                    // The tooltip is reassigned to the growing string on each
                                    // added id, so after the loop it holds every matched display
                                    // name.
                                    textBlock_accounts.ToolTip = sToolTip;
                                }
                            }
                        }
                        else
                        {
                            // Without a filter, Group accounts are left out and only Single
                            // accounts are listed.
                            foreach (TradingAccount tradingAcc in list_all_tradingAccount)
                            {
                                //只秀回實體單子帳號
                                if (tradingAcc.AccountGroupType == AccountGroupType.Single)
                                {
                                    string sAcc = "";

                                    // Uses the same split rule as the filtered branch: single-part
                                    // ids, and ids whose first part starts with 1999 or 1998, show
                                    // in full; otherwise the second part is shown.
                                    string[] summaryIdArr = tradingAcc.AccountId.Split('-');
                                    if (summaryIdArr.Length == 1 || summaryIdArr[0].StartsWith("1999") || summaryIdArr[0].StartsWith("1998"))
                                    {
                                        sAcc = tradingAcc.AccountId;
                                        if (sToolTip.Length > 0)
                                        {
                                            sToolTip += System.Environment.NewLine;
                                        }
                                        sToolTip += tradingAcc.DisplayName;
                                    }
                                    else
                                    {
                                        sAcc = summaryIdArr[1];
                                        if (sToolTip.Length > 0)
                                        {
                                            sToolTip += System.Environment.NewLine;
                                        }
                                        sToolTip += tradingAcc.DisplayName;
                                    }

                                    // An id can still be empty here, for example when AccountId is
                                    // "" or ends in a dash. In that case nothing is added to the
                                    // text or the tooltip.
                                    if (sAcc.Length > 0)
                                    {
                                        if (textBlock_accounts.Text.Length > 0)
                                        {
                                            textBlock_accounts.Text += " | ";
                                        }
                                        textBlock_accounts.Text += sAcc;
                                        textBlock_accounts.ToolTip = sToolTip;
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Rebuilds the filter from scratch on each click of an account menu item. It runs three
        /// passes: it may uncheck groups that contain the clicked account, then collects keys from
        /// every checked item, then checks Single items whose keys ended up in the filter. Finally
        /// it publishes the filter and redraws the label.
        /// </summary>
        private void AccountItem_Click(object sender, RoutedEventArgs e)
        {
            // Both lists are emptied before collecting, so accounts whose items are no longer
            // checked drop out of the filter.
            list_filter_broker_acc.Clear();
            list_filter_broker_acc_offline.Clear();

            // isSingle becomes true when the clicked item's first dict_show_acc entry is a Group.
            // So the unchecking pass below runs only for non-Group items, including tags missing
            // from dict_show_acc.
            bool isSingle = false;
            MenuItem item = sender as MenuItem;

            string currentAccStr = item.Tag.ToString();
            if (dict_show_acc.Keys.Contains(currentAccStr))
            {
                if (dict_show_acc[currentAccStr].Count > 0)
                {
                    if (dict_show_acc[currentAccStr][0].AccountGroupType == AccountGroupType.Group)
                    {
                        isSingle = true;
                    }
                }                    
            }
            
            if(!isSingle)
            {
                // Runs when the clicked item reads as unchecked at the time the handler runs.
                // Every checked Group item containing the clicked account is unchecked. Without
                // this, the collection pass would re-add the account through that group, and the
                // third pass would check the item again.
                if (!item.IsChecked)
                {
                    try
                    {
                        foreach (MenuItem subMenu in list_account_menuItem)
                        {
                            if (subMenu.IsChecked)
                            {
                                string userMenuItemStr = subMenu.Tag.ToString();
                                if (dict_show_acc.Keys.Contains(currentAccStr) && dict_show_acc.Keys.Contains(userMenuItemStr))
                                {
                                    if (dict_show_acc[userMenuItemStr][0].AccountGroupType == AccountGroupType.Group)
                                    {
                                        foreach (SubAccount subAcc in dict_show_acc[userMenuItemStr][0].SubAccounts)
                                        {
                                            string brokerId = subAcc.BrokerId;
                                            string accountId = subAcc.AccountId;

                                            // The clicked account and each sub-account are
                                            // compared as "broker-account" strings. The first hit
                                            // unchecks that group and stops scanning its
                                            // sub-accounts.
                                            if (dict_show_acc[currentAccStr][0].BrokerId + "-" + dict_show_acc[currentAccStr][0].AccountId == brokerId + "-" + accountId)
                                            {
                                                subMenu.IsChecked = false;
                                                break;
                                            }
                                        }
                                    }

                                }
                            }
                        }
                        
                    }
                    catch
                    {

                    }
                    
                }
            }

            try
            {
                // Each checked item adds its keys to the filter. A Group adds one key per
                // SubAccount; a Single adds its own key. The Contains test prevents duplicates: a
                // checked group {B1-100, B1-200} plus a checked single B1-100 yields [B1-100,
                // B1-200].
                foreach (MenuItem subMenu in list_account_menuItem)
                {
                    string userMenuItemStr = subMenu.Tag.ToString();

                    if (dict_show_acc.Keys.Contains(userMenuItemStr) && dict_show_acc[userMenuItemStr].Count>0)
                    {
                        if (dict_show_acc[userMenuItemStr][0].AccountGroupType==AccountGroupType.Group)
                        {
                            foreach (SubAccount subAcc in dict_show_acc[userMenuItemStr][0].SubAccounts)
                            {
                                string brokerId = subAcc.BrokerId;
                                string accountId = subAcc.AccountId;

                                if (subMenu.IsChecked && !list_filter_broker_acc.Contains(brokerId + "-" + accountId))
                                {
                                    list_filter_broker_acc.Add($"{brokerId}-{accountId}");
                                }
                            }
                        }
                        else
                        {
                            string brokerId = dict_show_acc[userMenuItemStr][0].BrokerId;
                            string accountId = dict_show_acc[userMenuItemStr][0].AccountId;

                            if (subMenu.IsChecked && !list_filter_broker_acc.Contains(brokerId + "-" + accountId))
                            {
                                list_filter_broker_acc.Add($"{brokerId}-{accountId}");
                            }
                        }
                        
                    }
                }
            }
            catch
            {

            }

            try
            {
                // Checks every Single item whose key came into the filter, including keys added
                // only through a group. In the example above, the single item for B1-200 becomes
                // checked.
                foreach (MenuItem subMenu in list_account_menuItem)
                {
                    string userMenuItemStr = subMenu.Tag.ToString();

                    if (dict_show_acc.Keys.Contains(userMenuItemStr) && dict_show_acc[userMenuItemStr].Count > 0 && dict_show_acc[userMenuItemStr][0].AccountGroupType == AccountGroupType.Single)
                    {
                        string brokerId = dict_show_acc[userMenuItemStr][0].BrokerId;
                        string accountId = dict_show_acc[userMenuItemStr][0].AccountId;

                        if (list_filter_broker_acc.Contains(brokerId + "-" + accountId))
                        {
                            subMenu.IsChecked = true;
                        }
                    }
                }
            }
            catch
            {

            }                 
            
            // Both calls queue work at the same ContextIdle priority, so the filter is published
            // before the label is redrawn, and both run after this handler returns.
            SendFilterAccountEvent();
            ShowTitleAccounts();
        }

        /// <summary>
        /// Acts only when the first MenuContext in Tag has EnableFilterAccount set. The filter menu
        /// item turns red while the filter is non-empty and returns to the normal brush when it is
        /// empty. The filter list is then published on the FilterAccount channel of the platform
        /// for the current content channel.
        /// </summary>
        private void SendFilterAccountEvent()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                try
                {
                    // If Tag is not a List<MenuContext>, nothing is recoloured or published.
                    List<MenuContext> menuContextList = this.Tag as List<MenuContext>;
                    if (menuContextList != null)
                    {               
                        if (menuContextList[0].EnableFilterAccount)
                        {
                            if (menuItem_filterAccount != null)
                            {
                                if (list_filter_broker_acc != null && list_filter_broker_acc.Count > 0)
                                {
                                    menuItem_filterAccount.Foreground = brush_menuItem_red;
                                }
                                else
                                {
                                    menuItem_filterAccount.Foreground = brush_menuItem;
                                }
                            }

                            if (MdiContainer.EventPlatformFactory != null)
                            {
                                // The shared eventPlatform field is overwritten on each call with
                                // the platform for the current channel's string form. The other
                                // Send methods reuse the same field.
                                eventPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(GetCurrentContentChannel().ToString());
                                if (eventPlatform != null)
                                {
                                    EventPlatformArgs publishArgs = new EventPlatformArgs(this, GetCurrentContentChannel());
                                    publishArgs.Args = list_filter_broker_acc;
                                    publishArgs.SetChannel(EventPlatformChannelEnum.EventPlatformChannel_FilterAccount);
                                    eventPlatform.Publish(publishArgs);
                                }
                            }
                        }                
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Publishes the current IsLockAccount value on the LockAccount channel. Unlike the filter
        /// event, this one does not depend on EnableFilterAccount.
        /// </summary>
        private void SendLockAccountEvent()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                try
                {
                    if (MdiContainer.EventPlatformFactory != null)
                    {
                        eventPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(GetCurrentContentChannel().ToString());
                        if (eventPlatform != null)
                        {
                            EventPlatformArgs publishArgs = new EventPlatformArgs(this, GetCurrentContentChannel());
                            publishArgs.Args = IsLockAccount;
                            publishArgs.SetChannel(EventPlatformChannelEnum.EventPlatformChannel_LockAccount);
                            eventPlatform.Publish(publishArgs);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// Runs synchronously on the caller's thread, with no Dispatcher queueing. It publishes
        /// only the SelectAccountByUser channel tag and sets no Args.
        /// </summary>
        private void SendSelectAccountByUserEvent()
        {
            try
            {
                if (MdiContainer.EventPlatformFactory != null)
                {
                    eventPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(GetCurrentContentChannel().ToString());
                    if (eventPlatform != null)
                    {
                        EventPlatformArgs publishArgs = new EventPlatformArgs(this, GetCurrentContentChannel());
                        publishArgs.SetChannel(EventPlatformChannelEnum.EventPlatformChannel_SelectAccountByUser);
                        eventPlatform.Publish(publishArgs);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sets the filter from outside the menu. Non-empty entries of list_account are copied into
        /// the filter. Each menu item is checked if its own "broker-account" key appears in
        /// list_account, and unchecked otherwise; checked Groups also add their sub-account keys.
        /// Unlike AccountItem_Click, a Single item covered only by a checked group stays unchecked,
        /// and the label is not redrawn here.
        /// </summary>
        public void SetFilterAccount(List<string> list_account)
        {
            try
            {                
                list_filter_broker_acc.Clear();
                list_filter_broker_acc_offline.Clear();

                foreach (string sAccount in list_account) 
                {
                    // Null and empty entries are left out of the filter, but the membership test
                    // below still reads the raw list_account.
                    if(!string.IsNullOrEmpty(sAccount))
                    {
                        list_filter_broker_acc.Add(sAccount);
                    }              
                }
                
                foreach (MenuItem subMenu in list_account_menuItem)
                {
                    string userMenuItemStr = subMenu.Tag.ToString();
                    // An item whose tag is missing from dict_show_acc throws here. The outer catch
                    // then logs it, and the remaining items, the checkbox update and the publish
                    // are all skipped.
                    string userMenItemKey = dict_show_acc[userMenuItemStr][0].BrokerId + "-" + dict_show_acc[userMenuItemStr][0].AccountId;
                    if (list_account.Contains(userMenItemKey))
                    {
                        subMenu.IsChecked = true;                     
                        if (dict_show_acc[userMenuItemStr].Count > 0)
                        {
                            // A Group is matched by its own key but contributes its sub-account
                            // keys. Example: input [B1-G] with group B1-G holding B1-100 and
                            // B1-200 gives the filter [B1-G, B1-100, B1-200].
                            if (dict_show_acc[userMenuItemStr][0].AccountGroupType == AccountGroupType.Group)
                            {
                                foreach (SubAccount subAcc in dict_show_acc[userMenuItemStr][0].SubAccounts)
                                {
                                    string brokerId = subAcc.BrokerId;
                                    string accountId = subAcc.AccountId;

                                    if (!list_filter_broker_acc.Contains(brokerId + "-" + accountId))
                                    {
                                        list_filter_broker_acc.Add($"{brokerId}-{accountId}");
                                    }
                                }
                            }
                            else
                            {
                                string brokerId = dict_show_acc[userMenuItemStr][0].BrokerId;
                                string accountId = dict_show_acc[userMenuItemStr][0].AccountId;

                                if (!list_filter_broker_acc.Contains(brokerId + "-" + accountId))
                                {
                                    list_filter_broker_acc.Add($"{brokerId}-{accountId}");
                                }
                            }
                        }
                    }
                    else
                    {
                        subMenu.IsChecked = false;
                    }
                }
                
                // The checkbox is only ticked, never cleared, here. An empty input leaves its
                // current state unchanged.
                if (list_account.Count>0)
                {
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        if (checkBox_filterAccount != null)
                        {
                            checkBox_filterAccount.IsChecked = true;
                        }
                    }));
                }
                
                SendFilterAccountEvent();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Updates the lock flag and its inverse, IsEnableSelectAccount. It also records the lock
        /// in dict_mdi_lockAccount under this window's hash code, which is where
        /// GetLockAccountStatus reads it back.
        /// </summary>
        public void SetLockAccountStatus(bool LockAccount)
        {                     
            IsLockAccount = LockAccount;
            IsEnableSelectAccount = !IsLockAccount;
            dict_mdi_lockAccount[GetHashCode()] = IsLockAccount;
        }

        /// <summary>
        /// Returns null when nothing was recorded for that hash code, so callers can tell "never
        /// set" apart from false.
        /// </summary>
        public bool? GetLockAccountStatus(int HashCode)
        {
            if (dict_mdi_lockAccount.ContainsKey(HashCode))
            {
                return  dict_mdi_lockAccount[HashCode];
            }
            return null;
            
        }

        /// <summary>
        /// Queued at Normal priority. When a source widget is set, the mask is stored under that
        /// widget's hash. It is stored under this window's hash only when the window is unlocked,
        /// so a locked window keeps the mask given to SetLockAccount. IsLockAccount is read when
        /// the delegate runs, not when this method is called.
        /// </summary>
        public void SetSelectedAccount(string accMask, bool lockAccount)
        {         
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
            {
                if (m_fromWidget != null)
                {
                    dict_widget_account[m_fromWidget.GetHashCode()] = accMask;
                }

                if (!IsLockAccount)
                {
                    dict_mdi_account[this.GetHashCode()] = accMask;
                }
                
            }));      
        }
        
        /// <summary>
        /// Looks up the mask stored under a window hash code by SetSelectedAccount or
        /// SetLockAccount.
        /// </summary>
        public string GetLockAccount(int HashCode)
        {
            string accMask = "";
            dict_mdi_account.TryGetValue(HashCode, out accMask);
            return accMask;
        }

        /// <summary>
        /// Writes the mask immediately and regardless of lock state. This is the path for setting a
        /// locked window's account.
        /// </summary>
        public void SetLockAccount(string accMask)
        {
            dict_mdi_account[this.GetHashCode()] = accMask;
        }

        /// <summary>
        /// Publishes m_tradingAcc on the MdiChange_Account channel of the current content channel's
        /// platform. When grid_account is null, the visibility check is skipped and the event is
        /// published.
        /// </summary>
        private void SendChangeAccountEvent()
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                try
                {
                    // A window that hides its account selector has no account chosen, and its
                    // widget may share the channel of the window that opened it, so it publishes
                    // nothing rather than a null account over that window's account.
                    if (grid_account != null && grid_account.Visibility != Visibility.Visible) return;
                    if (MdiContainer.EventPlatformFactory != null)
                    {
                        eventPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(GetCurrentContentChannel().ToString());
                        if (eventPlatform != null)
                        {
                            EventPlatformArgs publishArgs = new EventPlatformArgs(this, GetCurrentContentChannel());
                            publishArgs.Args = m_tradingAcc;
                            publishArgs.SetChannel(EventPlatformChannelEnum.EventPlatformChannel_MdiChange_Account);
                            eventPlatform.Publish(publishArgs);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }
            }));          
        }
        /// <summary>
        /// ToList returns a new list, so callers changing the result do not alter the window's
        /// filter.
        /// </summary>
        public List<string> GetFilterAccount()
        {
            return list_filter_broker_acc.ToList();
        }

        /// <summary>
        /// 當MdiChild被關閉時，需要Dispose掉Widget。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MdiChild_Closed(object sender, RoutedEventArgs e)
        {            
            // Only a grouped window disposes its content. It finds the MdiContainer inside the
            // template's ContentBorder and walks each child window's tabs. For each disposable tab
            // item it disposes the item, publishes a close notice and releases the tab. The GC
            // call then runs whether or not the window was grouped.
            try
            {
                if (Grouping)
                {
                    if (Template != null)
                    {
                        var contentBorder = (Border)Template.FindName("ContentBorder", this) ;
                        if (contentBorder != null)
                        {
                            var mdiContainer = contentBorder.Child as MdiContainer;
                            if (mdiContainer != null)
                            {
                                foreach (var mdi in mdiContainer.Children)
                                {
                                    foreach (FrameworkElement item in mdi.PART_TabControl.Items)
                                    {
                                        IDisposable obj = item as IDisposable;
                                        if (null != obj)
                                        {
                                            obj.Dispose();
                                            Func.SystemLogger(LogStatus.DEBUG, this, "[MdiChild_Closed] Dispose " + obj.ToString() + " " + obj.GetHashCode().ToString());
                                            
                                            Dictionary<string, object> dict = new Dictionary<string, object>();
                                            // The index is read from the tab control to pick the
                                            // matching region type. AddWidgetToNewTab appends
                                            // region types and widgets together, so the two lists
                                            // line up.
                                            int itemIdx = mdi.PART_TabControl.Items.IndexOf(item);

                                            //傳遞RegionType事件
                                            if (mdi.RegionTypeList != null)
                                            {
                                                dict["RegionType"] = mdi.RegionTypeList[itemIdx].ToString();
                                            }

                                            dict["FrameworkElement"] = item;
                                            dict["WidgetTitle"] = mdi.WidgetTitle;
                                            dict["MdiChildTitle"] = mdi.Title;

                                            // The close notice carries this window's guid, not the
                                            // inner child's. Subscribers receive the element, its
                                            // region type when a list exists, and both titles.
                                            EventPlatformArgs pubArgs = new EventPlatformArgs(this, guid);
                                            pubArgs.Args = dict;
                                            closeWidgetByMdiEventPlatform.Publish(pubArgs);

                                            // Each item is released only after its close notice is
                                            // published, so subscribers still get the element
                                            // while it is attached.
                                            ReleaseTabItem(item);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }                


                GCCollect();

            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }            
        }

        /// <summary>
        /// CompactOnce makes the next blocking full collection also compact the large object heap;
        /// the runtime then resets the mode to Default. GC.Collect triggers that collection
        /// straight away.
        /// </summary>
        private void GCCollect()
        {
            Func.SystemLogger(LogStatus.DEBUG, this, "GC.Collect");
            GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
            GC.Collect();
        }

        /// <summary>
        /// 初始化事件平台
        /// </summary>
        private void InitializeEventPlatform()
        {
            // Subscribes this window to three shared platforms: add widget, close child and change
            // mode. It caches the other platforms for later publishing. The shared platforms
            // deliver every publication on their channel, so handlers such as OnAddWidget must
            // filter by guid themselves.
            addWidgetToMdiPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_WidgetContainerAddWidget_ToMdiContainer);
            addWidgetToMdiPlatform.Subscribe(OnAddWidget);

            closeMdiChildByWidgetContainerPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_CloseMdiChildByWidgetContainer);
            closeMdiChildByWidgetContainerPlatform.Subscribe(OnCloseMdiChildByWidgetContainer);

            changeModeByWidgetContainerPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_ChangeMode);
            changeModeByWidgetContainerPlatform.Subscribe(OnChangeMode);
            
            addWidgetToMdiEventPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_MdiContainerAddWidget_ToMdiChild);
            closeWidgetByMdiEventPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_CloseWidgetByMdi);            
            setMdiChildFocusEventPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_SetMdiChildFocus);
            closeMdiChildByMdiEventPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_CloseMdiChildByMdiContainer);
            updateOpenedWidgetItemByMdiPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_UpdateOpenedWidgetItemByMdi);

            // The profile-data platform is fetched only once and then kept across later calls.
            if(null == sendProfileDataPlatform)
            {
                sendProfileDataPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_SendProfileDataList);
            }

            showProductSelectorWindowEventPlatform = MdiContainer.EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_ShowProductSelectorWindow);
            
        }


        /// <summary>
        /// Only detached windows react. The mini-mode flag comes from the user INI file, falling
        /// back to the app-wide stored value with default "0". The attach button shows when the
        /// flag is "0" or the window is a child window. Otherwise it is collapsed; for example,
        /// flag "1" on a non-child window collapses it.
        /// </summary>
        private void OnChangeMode(object obj)
        {
            if (IsDetach)
            {               
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    try
                    {
                        string iniValue = Util.ReadString("WidgetsContainerControl", "Master2_MiniMode", "", UserSettingINI, "utf-8", 1024);
                        if (string.IsNullOrEmpty(iniValue))
                        {
                            iniValue = Func.GetAppGlobalPermanentData("Master2_MiniMode", "0", true);
                        }

                        if (attachButton != null)
                        {
                            if (iniValue == "0" || IsChildWindow)
                            {
                                // In a single-widget app the visible branch leaves the button as
                                // it is instead of showing it.
                                if (!bSingleWidgetApp)
                                {
                                    attachButton.Visibility = Visibility.Visible;
                                }
                            }
                            else
                            {
                                attachButton.Visibility = Visibility.Collapsed;
                            }

                            // The attach menu item copies the button's visibility, except in a
                            // single-widget app, where it is left unchanged.
                            if (menuItem_attach != null && attachButton != null && !bSingleWidgetApp)
                            {
                                menuItem_attach.Visibility = attachButton.Visibility;
                            }
                        }
                    }
                    catch (Exception)
                    { }
                }));
                
            }
        }
        /// <summary>
        /// 當WidgetContainer要求把畫面新增至當前的分頁，會呼叫這個函數
        /// </summary>
        /// <param name="obj"></param>
        private void OnAddWidget(object obj)
        {
            // Receives add requests meant for any window and acts only on those whose Guid equals
            // this window's guid and whose Args is AddWidgetData.
            try
            {
                EventPlatformArgs eventArgs = obj as EventPlatformArgs;
                if (eventArgs != null && eventArgs.Guid == this.guid)
                {
                    AddWidgetData data = eventArgs.Args as AddWidgetData;
                    if (data != null)
                    {
                        AddWidgetToNewTab(data);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }            
        }

        /// <summary>
        /// 關閉MdiChild將Widget Clear
        /// </summary>
        /// <param name="obj"></param>
        private void OnCloseMdiChildByWidgetContainer(object obj)
        {
            // Invoke blocks the publishing thread until the close is queued on the UI thread.
            this.Dispatcher.Invoke(new Action(() =>
            {          
                closeButton_Click(null, null);                
            }));
        }

        /// <summary>
        /// 新增畫面到自訂分頁
        /// </summary>
        /// <param name="data"></param>
        private void AddWidgetToNewTab(AddWidgetData data)
        {
            // Dispatcher.Invoke blocks the caller until the widget is added on the UI thread. The
            // MenuContext, region type and widget are appended in step, so index i in
            // RegionTypeList describes tab i. If Tag is not a List<MenuContext>, the Add throws,
            // the error is logged and nothing is added.
            this.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    List<MenuContext> menuContextlst = this.Tag as List<MenuContext>;
                    menuContextlst.Add(data.MenuContext);
                    this.Tag = menuContextlst;

                    this.RegionTypeList.Add(data.MenuContext.RegionType); //顯示的Widget Type
                    this.ItemsSource.Add(data.Widget);//顯示的Widget

                    if (data.NeedSelectAfterAdd)
                    {
                        // Selects the newly appended last tab. Example: with two tabs, Count
                        // becomes 3 and SelectedIndex becomes 2.
                        PART_TabControl.SelectedIndex = ItemsSource.Count - 1;
                    }                    
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                }

            }));           
        }

        /// <summary>
        /// Keeps tab items in step with ItemsSource. Removed items lose their drag-and-drop
        /// handlers, and new items get a Loaded handler, a link back to this window and a channel
        /// id if they had none. After that the headers are refreshed, and the window closes itself
        /// when no tabs remain.
        /// </summary>
        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {

	        if (e.OldItems != null)
	        {
		        foreach (FrameworkElement v in e.OldItems)
		        {
			        if (PART_TabControl != null)
			        {
				        // ContainerFromItem returns null when no TabItem has been generated for
				        // the item, and the type pattern skips that case.
				        if (PART_TabControl.ItemContainerGenerator.ContainerFromItem(v) is TabItem tabItem)
				        {
					        tabItem.PreviewMouseLeftButtonDown -= TabItem_PreviewMouseLeftButtonDown;
					        tabItem.MouseMove -= TabItem_MouseMove;
					        tabItem.MouseLeave -= TabItem_MouseLeave;
					        tabItem.Drop -= TabItem_Drop;
				        }
			        }
		        }
	        }
	        if (e.NewItems != null)
	        {
		        foreach (FrameworkElement v in e.NewItems)
		        {
			        if (v != null)
			        {
				        v.Loaded += Item_Loaded;
				        if (v is IWidget widget)
				        {
					        // Gives each widget a reference to this window before its channel is
					        // checked.
					        widget.SetMdiWindow(this);
				        }
				        // A widget opened without a channel (from the menu or a layout) gets one of its own, so the window's pickers reach it.
				        if ((v is ITempWidget tempWidget ? tempWidget.RealContent : v) is IChannelObject channelObject && channelObject.GetChannelId() == Guid.Empty)
				        {
					        // Only an empty Guid is replaced, so a widget already given its
					        // opener's channel keeps it. The test looks through a temp wrapper to
					        // its RealContent.
					        channelObject.SetChannelId(Guid.NewGuid());
				        }
			        }
		        }
	        }

            //2019/12/02 檢查TabItem的Header
            SetItemHeaderVisibility();

            // Removing the last tab closes the whole window. The header refresh calls below still
            // run afterwards.
            if (ItemsSource.Count == 0)
	        {
		        closeButton_Click(null, null);
	        }

	        SetCustomHeader(false);
	        SetTabItemColor(false);

	        SetTabMultiLine();

	        // Before the template is applied, PART_TabControl can still be null. The refresh is
	        // then retried at ContextIdle, looking the control up by name in the template. The
	        // repeated null check keeps a control found in the meantime.
	        if (PART_TabControl == null)
	        {
	            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
	            {
	                try
	                {
	                    if (PART_TabControl == null)
	                    {
	                        PART_TabControl = (TabControl)Template.FindName("PART_TabControl", this);
	                    }

	                    SetCustomHeader(false);
	                    SetTabItemColor(false);

	                    SetTabMultiLine();
	                }
	                catch (Exception ex)
	                {
	                    Logger.Exception(this, ex);
	                }
	            }));
	        }
        }
    }
}

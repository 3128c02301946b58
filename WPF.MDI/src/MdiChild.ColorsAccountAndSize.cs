/*
 * Keeps an MDI child's account choice, tab colours and size in step with the product it shows.
 * SetProductForDefaultAccount filters the account combo box down to accounts that can trade the
 * product. It then picks an account from the per-window or per-widget record, or else the first
 * one still visible, and raises the change event. The size helpers clamp to the minimum size and
 * copy it to the detached window when one is open. GetSize reads the actual size by dispatching to
 * the UI thread.
 */
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;

namespace WPF.MDI {
    public partial class MdiChild : Control, IMdiWindow {
        /// <summary>
        /// Field names and order follow the Win32 ICONINFO structure: icon flag, hotspot
        /// coordinates, mask bitmap and colour bitmap handles.
        /// </summary>
        public struct IconInfo {
            public bool fIcon;
            public int xHotspot;
            public int yHotspot;
            public IntPtr hbmMask;
            public IntPtr hbmColor;
        }

        /// <summary>
        /// Holds a tab item's colours for the selected and unselected states, and whether
        /// background or foreground were set explicitly.
        /// </summary>
        public class TabItemColorStatus {
            public bool IsSetBackground { get; set; }
            public bool IsSetForeground { get; set; }
            public Color SelectedBackground { get; set; }
            public Color SelectedForeground { get; set; }
            public Color UnSelectedBackground { get; set; }
            public Color UnselectedForeground { get; set; }

            /// <summary>
            /// IsSetForeground keeps its default of false, and both foreground states start from
            /// the same default colour, so only the backgrounds differ until a caller changes them.
            /// </summary>
            public TabItemColorStatus() {
                IsSetBackground = false;
                SelectedBackground = MdiChild.default_tabItem_bg;
                UnSelectedBackground = MdiChild.default_tabItem_unselected_bg;
                SelectedForeground = MdiChild.default_tabItem_fg;
                UnselectedForeground = MdiChild.default_tabItem_fg;
            }

            /// <summary>
            /// Returns a single comma-separated line of every flag and colour, for logging.
            /// </summary>
            public override string ToString() {
                return $"IsSetBackground:{IsSetBackground}," +
                       $"IsSetForeground:{IsSetForeground}," +
                       $"SelectedBackground:{SelectedBackground}," +
                       $"SelectedForeground:{SelectedForeground}," +
                       $"UnSelectedBackground:{UnSelectedBackground}," +
                       $"UnselectedForeground:{UnselectedForeground}";
            }
        }

        /// <summary>
        /// A null product returns at once and leaves the stored product and source widget
        /// unchanged.
        /// </summary>
        public void SetProductForDefaultAccount(ClassTypeInfo classTypeInfo, FrameworkElement from = null) {
            if (classTypeInfo == null)
                return;

            m_classTypeInfo = classTypeInfo;
            m_fromWidget = from;
            // The work is queued at ContextIdle, so it runs after pending input and layout. The
            // lambda reads the fields rather than the arguments, so two quick calls both act on
            // the last stored product.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() => {
                //set show or hide
                foreach (ComboBoxItem itemObj in comboBox_account.Items) {
                    // Items with a null Tag, or whose Tag is not a TradingAccount, keep whatever
                    // visibility they already had.
                    if (itemObj.Tag != null) {
                        if (itemObj.Tag is TradingAccount account) {
                            // OrderExchange may be one code or a colon-separated list. For
                            // example, "A:B" splits to ["A","B"], which matches code "B". The
                            // account must also support the product's symbol type, or it is
                            // collapsed.
                            if (account.OrderExchange == m_classTypeInfo.ExchangeInfo.Code ||
                                account.OrderExchange.Split(':').Contains(m_classTypeInfo.ExchangeInfo.Code)) {
                                if (account.SymbolTypeHashSet.Contains(m_classTypeInfo.SymbolType)) {
                                    itemObj.Visibility = Visibility.Visible;
                                    continue;
                                }
                            }
                            itemObj.Visibility = Visibility.Collapsed;
                        }

                    }
                }

                //Search for combo 的選單，若最近的一次紀錄有這個商品，那勒就拿來選他，避免更動到listview上的商品，這影響了系統設計
                bool isFind = false;
                // Locked windows prefer their own remembered account before the source widget's.
                // Unlocked windows prefer the widget's, so the order of the two lookups is the
                // only difference between the branches.
                if (IsLockAccount) {
                    //尋找mdi上的紀錄
                    if (!isFind && dict_mdi_account.TryGetValue(this.GetHashCode(), out string account)) {
                        foreach (ComboBoxItem item in comboBox_account.Items) {
                            // Only items left visible by the filter above can be chosen, so a
                            // remembered account that cannot trade this product is skipped.
                            if (item.Tag != null && item.Visibility == Visibility.Visible) {
                                if (item.Tag is TradingAccount acc) {
                                    if (acc.BrokerId + "-" + acc.AccountId == account) {
                                        isFind = true;
                                        comboBox_account.SelectedItem = item;
                                        // The break and the isFind guards make sure the change
                                        // event is raised exactly once per call when a match
                                        // exists.
                                        SendChangeAccountEvent();
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    //Search for Widget of account
                    if (!isFind && m_fromWidget != null) {
                        // Widget records are keyed by the source widget's GetHashCode, so this
                        // lookup only happens when the window was opened from a widget.
                        if (dict_widget_account.TryGetValue(m_fromWidget.GetHashCode(), out string account_widget)) {
                            foreach (ComboBoxItem item in comboBox_account.Items) {
                                if (item.Tag != null && item.Visibility == Visibility.Visible) {
                                    if (item.Tag is TradingAccount acc) {
                                        if (acc.BrokerId + "-" + acc.AccountId == account_widget) {
                                            isFind = true;
                                            comboBox_account.SelectedItem = item;
                                            SendChangeAccountEvent();
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                } else {
                    //從哪創建：從商品開啟的具有優先權，這樣就不會導致更動到listview上的商品，這影響了系統設計
                    if (!isFind && m_fromWidget != null) {
                        // Same widget lookup as in the locked branch, tried first here.
                        if (dict_widget_account.TryGetValue(m_fromWidget.GetHashCode(), out string account_widget)) {
                            foreach (ComboBoxItem item in comboBox_account.Items) {
                                if (item.Tag != null && item.Visibility == Visibility.Visible) {
                                    if (item.Tag is TradingAccount acc) {
                                        if (acc.BrokerId + "-" + acc.AccountId == account_widget) {
                                            isFind = true;
                                            comboBox_account.SelectedItem = item;
                                            SendChangeAccountEvent();
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    //尋找mdi上的紀錄
                    if (!isFind && dict_mdi_account.TryGetValue(this.GetHashCode(), out string account)) {
                        foreach (ComboBoxItem item in comboBox_account.Items) {
                            if (item.Tag != null && item.Visibility == Visibility.Visible) {
                                if (item.Tag is TradingAccount acc) {
                                    if (acc.BrokerId + "-" + acc.AccountId == account) {
                                        isFind = true;
                                        comboBox_account.SelectedItem = item;
                                        SendChangeAccountEvent();
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // The last resort picks the first visible item with any Tag. It does not check
                // that the Tag is a TradingAccount.
                if (!isFind) {
                    //仍然沒找到就選第一個有商品的
                    foreach (ComboBoxItem item in comboBox_account.Items) {
                        if (item.Tag != null && item.Visibility == Visibility.Visible) {
                            isFind = true;
                            comboBox_account.SelectedItem = item;
                            SendChangeAccountEvent();
                            break;
                        }
                    }
                    //真的沒有就 -1
                    if (!isFind) {
                        // Clearing the selection raises no change event from this method.
                        comboBox_account.SelectedIndex = -1;
                    }
                }
            }));
        }

        /// <summary>
        /// Returns the stored account field. This file never assigns that field.
        /// </summary>
        public TradingAccount GetDefaultAccount() {
            return m_tradingAcc;
        }

        /// <summary>
        /// Clamps to MinWidth, so with MinWidth 200 a request of 150 gives 200. A detached window
        /// is resized to the clamped value.
        /// </summary>
        public void SetWidth(double width) {
            this.Width = width < this.MinWidth ? this.MinWidth : width;
            if (isDetach) {
                this.detach_win.Width = this.Width;
            }
        }
        /// <summary>
        /// Same clamping and detached-window mirroring as SetWidth, applied to height.
        /// </summary>
        public void SetHeight(double height) {
            this.Height = height < this.MinHeight ? this.MinHeight : height;
            if (isDetach) {
                this.detach_win.Height = this.Height;
            }
        }
        /// <summary>
        /// Grows from the rendered size, not the requested one. An ActualWidth of 300 plus 50 asks
        /// ChangeSize for 350.
        /// </summary>
        public void AddSize(double widthValue, double heightValue) {
            this.ChangeSize(this.ActualWidth + widthValue, this.ActualHeight + heightValue);
        }
        public Size GetSize() {
            // Runs the read on the dispatcher at Background priority, and .Result blocks the
            // caller until it completes.
            return this.Dispatcher.InvokeAsync(() => {
                return new Size(this.ActualWidth, this.ActualHeight);
            }, DispatcherPriority.Background).Result;
        }

        public void SetNoAccount(bool hasAccount) {
            // Looks up the named overlay in the applied control template. hasAccount true hides it
            // and false shows it.
            Border border = (Border)this.Template.FindName("border_noAccount", this);
            if (hasAccount) {
                border.Visibility = Visibility.Collapsed;
            } else {
                border.Visibility = Visibility.Visible;
            }
        }
    }
}

/*
 * Shows one trade account as a draggable, checkable row in the group-account editor, which is the
 * parent window reached through TradeAccountGroupModify.self. The creator sets the public fields,
 * and the Loaded handler then fills the labels and sizes the order-sequence, multiplier and
 * accuracy columns from userAdd, GrpAcctOrdType and MultiplierType. A left mouse press records
 * startPoint and sets isDragging. A move past the system drag threshold then starts a drag that
 * carries this control and its broker-account key. DragEnter on another row takes the dragged row
 * out of the parent's stackPanel and puts it back beside the row under the pointer, so the list
 * reorders while the drag is still going. Clicks on the checkbox or on the name area make the
 * parent recompute its check-all state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;
using static I4Framework.Define;
using TCoreAPI;
using DataObject = System.Windows.DataObject;
using Xceed.Wpf.Toolkit;

namespace APPManager.SystemManager
{
    /// <summary>
    /// TradeAccountSelectItem.xaml 的互動邏輯
    /// </summary>
    public partial class TradeAccountSelectItem : UserControl
    {
        // 交易帳號分配模式的分配數
        public int userAdd = 0;

        // 倍數精準的模式
        public int Accuracy = 0; // 0四捨五入 1直接捨棄 2直接進位

        // 設定"拖放"效果 （和外部應用程序有關，本程序暫時沒用）
        [DefaultValue(DragDropEffects.None)]
        public DragDropEffects dragDropEffect { get; set; }

        // 期指經紀商
        public string inventorID = "";

        // 股票經紀商
        public string inventorName = "";

        // 經紀商代號
        public string brokerID = "";

        // 交易帳號
        public string account = "";

        // 交易帳號名稱
        public string accountName = "";

        // 交易帳號類型
        public string accountType = "";

        // 交易帳號狀態
        public string status = "";

        // 交易所的識別碼
        public string orderExchange = "";

        // 群組帳號交易模式，11 複委託  23 母子帳號
        public string GrpAcctOrdType = "";

        // 帳號倍數的類型
        public string MultiplierType = "1";

        /// <summary>
        /// Made from this control when a drag starts in UserControl_MouseMove, and shown by
        /// DragSource_GiveFeedback for as long as that drag lasts.
        /// </summary>
        private System.Windows.Input.Cursor Cursor_self = null; // 自定義的滑鼠游標

        /// <summary>
        /// The public fields are read only in the Loaded handler, so the creator must set them
        /// before the control is loaded; changing them later does not refresh the labels or column
        /// widths.
        /// </summary>
        public TradeAccountSelectItem()
        {
            InitializeComponent();

            // Only makes the parent recompute its select-all state; the box toggles itself as a
            // normal CheckBox.
            checkBox.Click += checkBox_Click;

            this.Loaded += TradeAccountSelectItem_Loaded;
            // The three accuracy option labels are looked up by resource key.
            comboBoxItem_Accuracy1.Content = I4Framework.Func.GetResource("SM.Accuracy.1", "四舍五入").ToString();
            comboBoxItem_Accuracy2.Content = I4Framework.Func.GetResource("SM.Accuracy.2", "直接舍弃").ToString();
            comboBoxItem_Accuracy3.Content = I4Framework.Func.GetResource("SM.Accuracy.3", "直接进位").ToString();
        }

        #region 顆粒事件 選取/全選 checkbox clicked 事件
        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If the parent reference or its method throws, the error is only logged, and the
                // checkbox keeps its new state.
                TradeAccountGroupModify.self.UpdateCheckAllStatus();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region TradeAccountSelectItem_Loaded 此顆粒被動態加載時觸發

        // 窗口開啟時的初始化
        private void TradeAccountSelectItem_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                #region 交易帳號倍數的輸入框
                
                // Any MultiplierType other than "1" shows the decimal editor. Both editors use
                // Hidden rather than Collapsed, so they keep their place in the layout.
                if(MultiplierType == "1")
                {
                    intUpDown_multiplier.Visibility = Visibility.Visible;
                    decimalUpDown_multiplier.Visibility = Visibility.Hidden;
                }
                else
                {
                    intUpDown_multiplier.Visibility = Visibility.Hidden;
                    decimalUpDown_multiplier.Visibility = Visibility.Visible;
                }

                #endregion

                // 因為程序加载时name可能不是被隔开为一起都账号的话，需要运行此逻辑
                if (account.StartsWith("1999_") || account.StartsWith("1998_"))
                {
                    text1.Text = account;
                }
                else
                {
                    // Drops everything before the first '-' and joins the rest back with '-':
                    // "X-12-3" shows "12-3". An account with no '-' shows unchanged.
                    string[] account_parts = account.Split('-');
                    if (account_parts.Length > 1)
                    {
                        string single_account = "";
                        for (int i = 1; i < account_parts.Length; i++)
                        {
                            if (single_account.Length > 0)
                            {
                                single_account += "-";
                            }
                            single_account += account_parts[i];
                        }
                        text1.Text = single_account;
                    }
                    else
                    {
                        text1.Text = account;
                    }
                }

                // For example, account "X-123" with accountName "Main" shows as "123 (Main)".
                if (accountName != "")
                {
                    text1.Text += " (" + accountName + ")";
                }

                text2.Text = inventorName;

                text3.Text = "(" + brokerID + ")";


                // 当交易模式为分配下单时，显示顺序和倍数的选项
                if (userAdd == 0 || GrpAcctOrdType == "23")
                {
                    // Width 0 hides the order-sequence column. UserControl_MouseMove and
                    // UserControl_DragEnter use the same test to turn off reordering, so rows can
                    // be dragged only while this column is visible.
                    col_orderSequence.Width = new GridLength(0);
                }
                else
                {
                    col_orderSequence.Width = new GridLength(70);
                }

                // Mode "23" hides the multiplier column completely.
                if (GrpAcctOrdType == "23")
                {
                    col_multiplier.Width = new GridLength(0);
                }
                else
                {
                    col_multiplier.Width = new GridLength(70);
                }

                
                // The accuracy column appears only in mode "11" with a decimal multiplier and when
                // the parent's EnableGroupAccountAccuracy is "1". In any other mode the integer
                // editor is made visible again, which overrides the MultiplierType choice made
                // above.
                if (GrpAcctOrdType == "11")
                {
                    if (MultiplierType == "1")
                    {
                        col_Accuracy.Width = new GridLength(0); // 選整數時不顯示精準度選項
                    }
                    else
                    {
                        if (TradeAccountGroupModify.EnableGroupAccountAccuracy == "1")
                        {
                            col_Accuracy.Width = new GridLength(90);
                        }
                        else
                        {
                            col_Accuracy.Width = new GridLength(0);
                        }
                    }
                }
                else
                {
                    intUpDown_multiplier.Visibility = Visibility.Visible;
                    decimalUpDown_multiplier.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        #region 交易帳號集合中数量框相关事件
        /// <summary>
        /// Marking these mouse events handled stops them bubbling further up the element tree from
        /// the multiplier editor.
        /// </summary>
        private void intUpDown_multiplier_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }


        private void intUpDown_multiplier_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void intUpDown_multiplier_MouseUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
        #endregion

        #region 此頁面區域 鍵盤和鼠標事件
        // 設置拖放源
        private void UserControl_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                // Same test as the one that hides the order-sequence column: with no allocation
                // count, or in mode "23", rows cannot be dragged.
                if (userAdd == 0 || GrpAcctOrdType == "23")
                {
                    return;
                }

                // Releasing the button cancels a pending drag, so a later move without a new
                // mouse-down cannot start one.
                if (e.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
                {
                    isDragging = false; // 重置拖动状态
                    return;
                }

                // GetPosition(null) uses the same window-relative frame as startPoint, which is
                // recorded in UserControl_MouseLeftButtonDown.
                Point position = e.GetPosition(null);
                Vector diff = this.startPoint - position;

                if (this.isDragging) // 检查是否正在拖动
                {
                    // The drag starts only after the pointer has moved past the system minimum
                    // drag distance on either axis. If that minimum is 4 pixels, a 3-pixel wobble
                    // while clicking does nothing.
                    if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        try
                        {
                            // 设置拖放的数据
                            string s_BrokerAccount = brokerID + "-" + account;
                            DataObject dataObject = new DataObject();
                            // The control itself goes into the data, so the drop target moves this
                            // same instance within the stack panel. The "a_BrokerAccount" key
                            // string is what UserControl_DragEnter compares rows against.
                            dataObject.SetData("TradeAccountSelectItem", this);
                            dataObject.SetData("a_BrokerAccount", s_BrokerAccount);

                            // 设置拖动样式
                            border_highlight.Opacity = 0.9;
                            // Cursor_self is created here before the drag begins, so the feedback
                            // handler has it ready on the first feedback event.
                            Cursor_self = I4Framework.Utilities.CursorHelper.CreateCursor((UIElement)this, 0, 0, 96, 96);

                            // The feedback handler is attached only for this drag. DoDragDrop
                            // blocks until the drop or cancel, and the handler is then removed so
                            // repeated drags do not stack handlers.
                            GiveFeedbackEventHandler _feedbackDel = new GiveFeedbackEventHandler(DragSource_GiveFeedback);
                            this.GiveFeedback += _feedbackDel;
                            DragDrop.DoDragDrop(this, dataObject, DragDropEffects.Move);
                            this.GiveFeedback -= _feedbackDel;

                            this.isDragging = false; // 重置拖动状态

                            // When the drag ends, the highlight is cleared on every row, because
                            // DragEnter may have moved the dragged row to any position.
                            List<Object> rows = TradeAccountGroupModify.self.stackPanel.Children.Cast<Object>().ToList();
                            foreach (Object obj in rows)
                            {
                                TradeAccountSelectItem row = obj as TradeAccountSelectItem;
                                if (row != null)
                                {
                                    // 恢复样式为正常状态
                                    row.border_highlight.Opacity = 0;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.EXCEPTION, this, "[SetUpdateInfo] " + ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, "[SetUpdateInfo] " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 设置自定义的鼠标游标
        private void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            try
            {
                // Replaces the default drag cursors with Cursor_self on every feedback event of
                // the drag.
                System.Windows.Input.Mouse.SetCursor(Cursor_self);
                e.UseDefaultCursors = false;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 记录起点操作
        public Point startPoint;
        /// <summary>
        /// Set on left-button press and cleared on button release or when a drag ends. It is shared
        /// with UserControl_MouseMove, together with startPoint.
        /// </summary>
        public bool isDragging = false; // 用于跟踪拖动状态

        /// <summary>
        /// Records where the press happened. UserControl_MouseMove measures drag distance from this
        /// point.
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                startPoint = e.GetPosition(null);
                isDragging = true; // 标记拖动状态
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, "[SetUpdateInfo] " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void UserControl_DragEnter(object sender, System.Windows.DragEventArgs e)
        {
            try
            {
                // Dropping onto rows is turned off under the same condition that turns off
                // dragging.
                if (userAdd == 0 || GrpAcctOrdType == "23")
                {
                    return;
                }

                // Only drags that carry a TradeAccountSelectItem are handled; any other dragged
                // data is ignored.
                if (e.Data.GetDataPresent("TradeAccountSelectItem"))
                {
                    e.Effects = DragDropEffects.Move;
                    e.Handled = true; // 设置事件已处理

                    TradeAccountSelectItem tas_single = e.Data.GetData("TradeAccountSelectItem") as TradeAccountSelectItem;

                    if (tas_single != this)
                    {
                        // b_BrokerAccount records the row under the pointer. It is set to an empty
                        // string when the pointer is back over the dragged row itself.
                        e.Data.SetData("b_BrokerAccount", brokerID + "-" + account);
                        string a_BrokerAccount = e.Data.GetData("a_BrokerAccount").ToString();
                        string b_BrokerAccount = brokerID + "-" + account;
                        // Positions of the dragged row (A) and this target row (B) before anything
                        // moves, or -1 if not found. Rows are matched by the broker-account
                        // string, and because the loop does not stop early, a repeated key keeps
                        // its last match.
                        int indexA = -1, indexB = -1;
                        List<Object> rows = TradeAccountGroupModify.self.stackPanel.Children.Cast<Object>().ToList();
                        foreach (Object obj in rows)
                        {
                            TradeAccountSelectItem row = obj as TradeAccountSelectItem;
                            if (row != null)
                            {
                                if (row.brokerID + "-" + row.account == a_BrokerAccount)
                                {
                                    indexA = TradeAccountGroupModify.self.stackPanel.Children.IndexOf(row);
                                }
                                else if (row.brokerID + "-" + row.account == b_BrokerAccount)
                                {
                                    indexB = TradeAccountGroupModify.self.stackPanel.Children.IndexOf(row);
                                }
                            }
                        }

                        // The dragged row is removed and then inserted next to this row. If it was
                        // above the target, the target's index drops by one, and inserting at
                        // index + 1 puts it below the target. For rows [A,B,C], dragging A over C
                        // gives [B,C,A], while dragging C over A gives [C,A,B].
                        if (TradeAccountGroupModify.self.stackPanel.Children.Contains(tas_single))
                        {
                            TradeAccountGroupModify.self.stackPanel.Children.Remove(tas_single);

                            int indexNew = -1;
                            List<Object> list = TradeAccountGroupModify.self.stackPanel.Children.Cast<Object>().ToList();
                            foreach (Object obj in list)
                            {
                                TradeAccountSelectItem row = obj as TradeAccountSelectItem;
                                if (row != null)
                                {
                                    if (row.brokerID + "-" + row.account == b_BrokerAccount)
                                    {
                                        if (indexA < indexB)
                                        {
                                            indexNew = TradeAccountGroupModify.self.stackPanel.Children.IndexOf(row) + 1;
                                        }
                                        else
                                        {
                                            indexNew = TradeAccountGroupModify.self.stackPanel.Children.IndexOf(row);
                                        }
                                        break;
                                    }
                                }
                            }

                            // If the target is not found after the removal, the dragged row goes
                            // to the top.
                            if (indexNew < 0)
                            {
                                indexNew = 0;
                            }

                            TradeAccountGroupModify.self.stackPanel.Children.Insert(indexNew, tas_single);
                        }

                        
                    }
                    else
                    {
                        e.Data.SetData("b_BrokerAccount", "");
                    }

                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.EXCEPTION, this, "[SetUpdateInfo] " + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Left empty: the highlight is cleared only when the drag finishes in
        /// UserControl_MouseMove.
        /// </summary>
        private void UserControl_DragLeave(object sender, System.Windows.DragEventArgs e)
        {
        }
        #endregion


        #region 只允许输入正整数
        /// <summary>
        /// Typed text reaches the integer editor only if Util.IsTextAllowed_PosInt accepts it.
        /// </summary>
        private void intUpDown_multiplier_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Util.IsTextAllowed_PosInt(e.Text);
        }

        /// <summary>
        /// Copy, cut and paste are blocked, so pasted text cannot get past the typed-input filter.
        /// </summary>
        private void intUpDown_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
            {
                e.Handled = true;
            }
        }
        #endregion


        #region 只允许输入数字
        /// <summary>
        /// The decimal editor filters typed text with Util.IsTextAllowed_PosNum instead.
        /// </summary>
        private void intUpDown_multiplier2_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !Util.IsTextAllowed_PosNum(e.Text);
        }
        #endregion

        /// <summary>
        /// Clicking the name area toggles the checkbox. IsChecked is a bool?, so an indeterminate
        /// (null) value stays null. The parent then recomputes its check-all state, as it does for
        /// a checkbox click.
        /// </summary>
        private void grid_name_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            checkBox.IsChecked = !(checkBox.IsChecked);

            TradeAccountGroupModify.self.UpdateCheckAllStatus();
        }
    }
}

/*
 * A row of the time editor that the user can drag to reorder the rows inside the owning
 * MainWindow's stackPanel_timeItem. A left-button press arms dragging, and moving past the system
 * drag distance starts a Move drag that carries the control and its Index as a string. While the
 * drag runs, GiveFeedback shows a cursor that CursorHelper builds from this control. Each row is
 * also a drop target: DragEnter on another row moves the dragged control next to it and asks the
 * window to renumber. The add and delete buttons pass straight to the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;

namespace ChartSetting
{
    /// <summary>
    /// TimeItem.xaml 的互動邏輯
    /// </summary>
    public partial class TimeItem : UserControl
    {
        /// <summary>
        /// Used by the button handlers and the drag code without a null check.
        /// </summary>
        MainWindow m_win = null;
        public TimeItem(MainWindow win)
        {
            InitializeComponent();

            m_win = win;

            // data is a field initializer, so it already exists when the constructor body runs.
            this.DataContext = data;
        }
        [System.ComponentModel.DefaultValue(DragDropEffects.None)]
        public DragDropEffects dragDropEffect { get; set; }
        /// <summary>
        /// Its Index, compared as a string, is how the drag code finds the source row and the
        /// target row.
        /// </summary>
        public TimeItemData data = new TimeItemData();
        private void btn_delete_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            m_win.DeleteTimeItem(this);
        }

        private void btn_add_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            
            m_win.AddTimeItem();
        }

        /// <summary>
        /// Created when a drag starts and applied in DragSource_GiveFeedback.
        /// </summary>
        System.Windows.Input.Cursor Cursor_self;

        public System.Windows.Point startPoint;

        /// <summary>
        /// Set on a left-button press. It is cleared by any move without the button held and after
        /// each drag, so one press starts at most one drag.
        /// </summary>
        public bool isDragging = false;
        private void UserControl_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            try
            {
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    isDragging = false;
                    return;
                }

                //当前光标坐标
                System.Windows.Point mousePos = e.GetPosition(null);
                //当鼠标的左键按下时，鼠标位置点（刚按下的位置）与当前位置的偏移量
                Vector diff = startPoint - mousePos;
                // The movement must exceed the system minimum on either axis; with a minimum of 4,
                // a 5 px horizontal move starts the drag, while a smaller move stays a click.
                if (isDragging)
                {
                    if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        try
                        {
                            DataObject data = new DataObject();
                            data.SetData("TimeItem", this);
                            data.SetData("a_index", this.data.Index.ToString());
                            this.border_highlight.Opacity = 0.9;
                            Cursor_self = I4Framework.Utilities.CursorHelper.CreateCursor(this, 0, 0, 96, 96);
                            GiveFeedbackEventHandler GiveFeedback = new GiveFeedbackEventHandler(DragSource_GiveFeedback);
                            this.GiveFeedback += GiveFeedback;
                            // DoDragDrop blocks until the drop ends, so the handler removal, the
                            // dragging reset and the clearing of every row's highlight all happen
                            // after the drag.
                            DragDrop.DoDragDrop(this, data, DragDropEffects.Move);
                            this.GiveFeedback -= GiveFeedback;
                            isDragging = false;
                            foreach (object o in m_win.stackPanel_timeItem.Children.Cast<object>().ToList())
                            {
                                TimeItem b = o as TimeItem;
                                if (b != null)
                                    b.border_highlight.Opacity = 0;
                            }
                        }
                        catch (Exception ex)
                        {
                            TCoreAPI.Logger.Exception(this, ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                //记录鼠标位置
                startPoint = e.GetPosition(null);

                isDragging = true;
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }
        private void UserControl_DragEnter(object sender, DragEventArgs e)
        {
            try
            {
                // Only TimeItem drags are accepted. Reordering happens on entry rather than on
                // drop, so rows shift while the pointer passes over them.
                if (e.Data.GetDataPresent("TimeItem"))
                {
                    e.Effects = DragDropEffects.Move;
                    e.Handled = true;

                    TimeItem selectedItem = e.Data.GetData("TimeItem") as TimeItem;
                    if (selectedItem != this)
                    {

                        e.Data.SetData("b_index", this.data.Index.ToString());

                        string a_index = e.Data.GetData("a_index").ToString();
                        string b_index = this.data.Index.ToString();

                        int a_index_ = -1;
                        int b_index_ = -1;

                        // Panel positions are read before the removal below. Comparing the source
                        // position with the target position decides which side of the target the
                        // row lands on.
                        foreach (object o in m_win.stackPanel_timeItem.Children.Cast<object>().ToList())
                        {
                            TimeItem child = o as TimeItem;
                            if (child != null)
                            {
                                if (child.data.Index.ToString() == a_index)
                                {
                                    a_index_ = m_win.stackPanel_timeItem.Children.IndexOf(child);
                                }
                                else if (child.data.Index.ToString() == b_index)
                                {
                                    b_index_ = m_win.stackPanel_timeItem.Children.IndexOf(child);
                                }
                            }
                        }


                        if (m_win.stackPanel_timeItem.Children.Contains(selectedItem))
                        {
                            m_win.stackPanel_timeItem.Children.Remove(selectedItem);


                            int index = -1; ;
                            foreach (object o in m_win.stackPanel_timeItem.Children.Cast<object>().ToList())
                            {
                                TimeItem child = o as TimeItem;
                                if (child != null)
                                {
                                    if (child.data.Index.ToString() == b_index)
                                    {
                                        // A downward drag inserts after the target, and an upward
                                        // drag inserts before it. With rows r0..r3, dragging r1
                                        // onto r3 removes r1, which puts r3 at position 2, so r1
                                        // is inserted at 3, below r3.
                                        if (a_index_ < b_index_)
                                        {
                                            index = m_win.stackPanel_timeItem.Children.IndexOf(child) + 1;
                                        }
                                        else
                                        {
                                            index = m_win.stackPanel_timeItem.Children.IndexOf(child);
                                        }

                                        break;
                                    }
                                }
                            }

                            // If the target row is not found, index stays -1 and the row goes to
                            // the top.
                            if (index < 0) index = 0;

                            m_win.stackPanel_timeItem.Children.Insert(index, selectedItem);

                        }
                    }
                    else
                    {
                        // Hovering over the dragged row itself records an empty b_index and moves
                        // nothing.
                        e.Data.SetData("b_index", "");
                    }
                    // This runs on every accepted entry, including entry over the dragged row
                    // itself.
                    m_win.UpdateTimeItemOrder();
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        private void UserControl_DragLeave(object sender, DragEventArgs e)
        {
        }

        private void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            try
            {
                System.Windows.Input.Mouse.SetCursor(Cursor_self);
                // Default cursors are turned off so the custom cursor set above stays visible.
                e.UseDefaultCursors = false;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}

/*
 * Shows one trading-time row that the user can drag to reorder a shared list. A left-button press
 * records the start point and arms dragging. A mouse move beyond the system drag threshold then
 * starts a Move drag that carries Data under a fixed key, highlights the row and swaps in a custom
 * cursor built by CursorHelper from this control through GiveFeedback. When the dragged item
 * enters another row, it is removed from DataList and reinserted at the target's Index, so the
 * list reorders while the pointer hovers. Data and DataList must both be set for dragging to work.
 */
using I4Framework;
using static I4Framework.Define;
using I4Framework.Utilities;
using QuikVol.Models;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace QuikVol.Views
{
    /// <summary>
    /// TradingTimeInfoItem.xaml 的交互逻辑
    /// </summary>
    public partial class TradingTimeInfoItem : UserControl
    {
        private Cursor Cursor_self;
        private Point _startPoint;
        /// <summary>
        /// Armed by a left-button press and cleared when the button is found released or when a
        /// drag finishes; a move starts a drag only while this is true.
        /// </summary>
        private bool _isDragging;
        /// <summary>
        /// Data format key shared by source and target, so only data placed by a
        /// TradingTimeInfoItem triggers reordering.
        /// </summary>
        private readonly string _dragDataKey;
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(CustomTradingTime), typeof(TradingTimeInfoItem), new PropertyMetadata(null));
        public static readonly DependencyProperty DataListProperty = DependencyProperty.Register("DataList", typeof(IList<CustomTradingTime>), typeof(TradingTimeInfoItem), new PropertyMetadata(null));
        public CustomTradingTime Data
        {
            get
            {
                return (CustomTradingTime)GetValue(DataProperty);
            }
            set
            {
                SetValue(DataProperty, value);
            }
        }
        public IList<CustomTradingTime> DataList
        {
            get
            {
                return (IList<CustomTradingTime>)GetValue(DataListProperty);
            }
            set
            {
                SetValue(DataListProperty, value);
            }
        }

        public TradingTimeInfoItem()
        {
            InitializeComponent();
            _dragDataKey = "TradingTimeInfoItem";
            DragEnter += UserControl_DragEnter;
            MouseMove += UserControl_MouseMove;
            MouseLeftButtonDown += UserControl_MouseLeftButtonDown;
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                // The button was released, so dragging is disarmed and later moves without a new
                // press start nothing.
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    _isDragging = false;
                    return;
                }
                // Measured against the window root, the same reference as _startPoint, so the
                // difference is meaningful.
                var mousePos = e.GetPosition(null);
                var diff = _startPoint - mousePos;
                if (_isDragging)
                {
                    // Either axis past its threshold starts the drag; for example, a 5 px
                    // horizontal move against a 4 px minimum starts it even with no vertical
                    // movement.
                    if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                        Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        try
                        {
                            Data.BorderHightLightOpacity = 0.9;

                            DataObject dataObject = new DataObject();
                            dataObject.SetData(_dragDataKey, Data);
                            Cursor_self = CursorHelper.CreateCursor(this, 0, 0, 96, 96); // 自定义鼠标样式
                            GiveFeedbackEventHandler DragSource_GiveFeedbackFuncion = DragSource_GiveFeedback;
                            GiveFeedback += DragSource_GiveFeedbackFuncion;

                            // DoDragDrop blocks until the drop completes or is cancelled, so the
                            // reset steps after it run once the drag is over.
                            DragDrop.DoDragDrop(this, dataObject, DragDropEffects.Move);

                            Data.BorderHightLightOpacity = 0;

                            // Removed after every drag so that repeated drags do not stack
                            // feedback handlers.
                            GiveFeedback -= DragSource_GiveFeedbackFuncion;
                            _isDragging = false;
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
                _startPoint = e.GetPosition(null);
                _isDragging = true;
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
                // Drags that lack this key, from other sources, are left to default handling.
                if (!e.Data.GetDataPresent(_dragDataKey))
                {
                    return;
                }
                e.Effects = DragDropEffects.Move;
                e.Handled = true;
                CustomTradingTime draggedItem = e.Data.GetData(_dragDataKey) as CustomTradingTime;
                // Entering the dragged item's own row changes nothing.
                if (draggedItem == Data)
                {
                    return;
                }
                // The target's Index is read before the removal. If Index matches list positions,
                // then in [A,B,C,D] dragging B onto D (Index 3) gives [A,C,D,B], and dragging D
                // onto B (Index 1) gives [A,D,B,C].
                int temp = Data.Index;
                DataList.Remove(draggedItem);
                DataList.Insert(temp, draggedItem);
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }
        private void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e) // 拖拽手势反馈
        {
            try
            {
                // Raised repeatedly during the drag; it replaces the system drag cursor with
                // Cursor_self.
                Mouse.SetCursor(Cursor_self);
                e.UseDefaultCursors = false;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}

/*
 * User control for one trading-time entry that can be dragged onto another entry to reorder a
 * shared list. Mouse-down records the start point and arms dragging. Mouse-move starts a drag-drop
 * carrying Data under a fixed key once the pointer passes the system drag threshold. DragEnter on
 * another item moves the dragged entry to that item's index in DataList. During the drag,
 * GiveFeedback shows a cursor created from this control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework.Utilities;
using TCoreAPI;
using VolatilityTrend2.ViewModels;

namespace VolatilityTrend2.Views
{
    /// <summary>
    /// TradingTimeInfoItem.xaml 的互動邏輯
    /// </summary>
    public partial class TradingTimeInfoItem : UserControl
    {
        /// <summary>
        /// Holds the cursor built at drag start, which DragSource_GiveFeedback applies for the
        /// whole drag.
        /// </summary>
        private Cursor Cursor_self;
        private Point _startPoint;
        private bool _isDragging;
        /// <summary>
        /// The same key is used to set and to check the drag data, so items accept only drags from
        /// this control type.
        /// </summary>
        private readonly string _dragDataKey;

        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(CustomTradingTimeSettingViewModel)
                , typeof(TradingTimeInfoItem), new PropertyMetadata(null));

        public CustomTradingTimeSettingViewModel Data
        {
            get
            {
                return (CustomTradingTimeSettingViewModel)GetValue(DataProperty);
            }

            set
            {
                SetValue(DataProperty, value);
            }
        }

        /// <summary>
        /// This must be the list holding the Data of the sibling items, because DragEnter removes
        /// and inserts entries in it.
        /// </summary>
        public static readonly DependencyProperty DataListProperty =
            DependencyProperty.Register("DataList", typeof(System.Collections.Generic.IList<CustomTradingTimeSettingViewModel>)
                , typeof(TradingTimeInfoItem), new PropertyMetadata(null));

        public System.Collections.Generic.IList<CustomTradingTimeSettingViewModel> DataList
        {
            get
            {
                return (System.Collections.Generic.IList<CustomTradingTimeSettingViewModel>)GetValue(DataListProperty);
            }

            set
            {
                SetValue(DataListProperty, value);
            }
        }

        public TradingTimeInfoItem()
        {
            InitializeComponent();

            this._dragDataKey = "TradingTimeInfoItem";

            this.DragEnter += UserControl_DragEnter;
            this.MouseMove += UserControl_MouseMove;
            this.MouseLeftButtonDown += UserControl_MouseLeftButtonDown;
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    // Releasing the button disarms dragging, so a move alone cannot start a drag.
                    this._isDragging = false;
                    return;
                }
                // Both points use a null relative element, so they share a coordinate space.
                Point position = e.GetPosition(null);
                Vector diff = this._startPoint - position;

                if (this._isDragging)
                {
                    // The drag starts only past the system threshold. If that threshold were 4
                    // pixels, a 3-pixel move would be ignored and a 5-pixel move would start the
                    // drag.
                    if ((Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance) ||
                        (Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
                    {
                        try
                        {
                            //拖曳時的突顯border
                            this.Data.BorderHightLightOpacity = 0.9;

                            System.Windows.DataObject data = new System.Windows.DataObject();
                            data.SetData(this._dragDataKey, this.Data);

                            this.Cursor_self = I4Framework.Utilities.CursorHelper.CreateCursor(this, 0, 0, 96, 96);
                            GiveFeedbackEventHandler GiveFeedback_Temp = DragSource_GiveFeedback;
                            // The feedback handler is attached only for this drag and removed
                            // right after.
                            this.GiveFeedback += GiveFeedback_Temp;

                            // DoDragDrop blocks until the drop or cancel, so the following lines
                            // run after the drag ends: they clear the highlight, detach the
                            // handler and disarm dragging.
                            DragDrop.DoDragDrop(this, data, DragDropEffects.Move);

                            this.Data.BorderHightLightOpacity = 0;
                            this.GiveFeedback -= GiveFeedback_Temp;

                            this._isDragging = false;
                        }
                        catch (Exception ex)
                        {
                            Logger.Exception(this, ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this._startPoint = e.GetPosition(null);
                this._isDragging = true;
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        private void UserControl_DragEnter(object sender, DragEventArgs e)
        {
            try
            {
                // Drags carrying other data are left unhandled.
                if (!e.Data.GetDataPresent(this._dragDataKey)) return;

                e.Effects = DragDropEffects.Move;
                e.Handled = true;

                CustomTradingTimeSettingViewModel sourceData = e.Data.GetData(this._dragDataKey) as CustomTradingTimeSettingViewModel;

                //如果來源索引值等於自己的則不需換位置
                if (sourceData == this.Data) return;

                // The target index is read before Remove. If Index equals list position, then with
                // [A,B,C] and A dropped on C (index 2), Remove gives [B,C] and Insert gives
                // [B,C,A]. DragEnter fires on each item entered, so the list reorders live during
                // the drag.
                var targetIndex = this.Data.Index;
                this.DataList.Remove(sourceData);
                this.DataList.Insert(targetIndex, sourceData);
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        private void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            try
            {
                // GiveFeedback fires repeatedly during the drag. The custom cursor is set every
                // time and default cursors are turned off so they do not replace it.
                Mouse.SetCursor(this.Cursor_self);
                e.UseDefaultCursors = false;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                //catch掉, 目前只會在拖曳資料結束時發生LOST COMMUNICATION WITH THE DRIVER.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, $"{ex.Message}{Environment.NewLine}{ex.StackTrace}");
            }
        }
    }
}

/*
 * Makes each trading-time row draggable so rows can be reordered within a shared list. A left
 * press records the start point and arms dragging. A mouse move with the button still down that
 * passes the system minimum drag distance starts a Move drag carrying Data under a fixed key. It
 * also highlights the row's border and shows a cursor rendered from this control. When the drag
 * enters another row, the dragged item is removed from DataList and inserted at the target row's
 * Index, so the list reorders as the pointer passes over rows.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;
using static I4Framework.Define;
using I4Framework.Utilities;
using IntercommoditySpread.Models;
using TCoreAPI;

namespace IntercommoditySpread.Views;

/// <summary>
/// TradingTimeInfoItem.xaml 的交互逻辑
/// </summary>
public partial class TradingTimeInfoItem : UserControl
{
    /// <summary>
    /// Data is the row's own item and DataList the collection it sits in; the drag handlers read
    /// both.
    /// </summary>
    public static readonly DependencyProperty DataProperty =
        DependencyProperty.Register("Data", typeof(CustomTradingTime), typeof(TradingTimeInfoItem));

    public CustomTradingTime Data
    {
        get => (CustomTradingTime)GetValue(DataProperty);
        set => SetValue(DataProperty, value);
    }

    public static readonly DependencyProperty DataListProperty =
        DependencyProperty.Register("DataList", typeof(IList<CustomTradingTime>), typeof(TradingTimeInfoItem));

    public IList<CustomTradingTime> DataList
    {
        get => (IList<CustomTradingTime>)GetValue(DataListProperty);
        set => SetValue(DataListProperty, value);
    }

    private Cursor Cursor_self;
    private Point _startPoint;
    private bool _isDragging;
    private readonly string _dragDataKey;

    public TradingTimeInfoItem()
    {
        InitializeComponent();

        // The same key is used on both the source and the target side, so only drags started from
        // TradingTimeInfoItem controls are accepted.
        _dragDataKey = "TradingTimeInfoItem";

        DragEnter += UserControl_DragEnter;

        MouseMove += UserControl_MouseMove;
        MouseLeftButtonDown += UserControl_MouseLeftButtonDown;
    }

    // 开始拖动
    private void UserControl_MouseMove(object sender, MouseEventArgs e)
    {
        try
        {
            // Releasing the button disarms dragging, so a later move without a fresh press never
            // starts one.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                _isDragging = false;
                return;
            }

            // 获取鼠标当前位
            var position = e.GetPosition(null);
            // Both points are taken relative to the root element, the same reference the press
            // handler uses.
            var diff = _startPoint - position;

            if (_isDragging) // 是否启用拖动
            {
                //检查拖动是否有足够的鼠标移动量
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    try
                    {
                        Data.BorderHightLightOpacity = 0.9d;
                        var dragData = new System.Windows.DataObject();
                        dragData.SetData(_dragDataKey, Data);
                        Cursor_self = CursorHelper.CreateCursor(this, 0, 0, 96, 96);
                        GiveFeedbackEventHandler handler = DragSource_GiveFeedback;
                        //开始拖动鼠标
                        GiveFeedback += handler;
                        // DoDragDrop blocks until the drop ends, so clearing the highlight,
                        // detaching the feedback handler and disarming dragging happen only after
                        // the drag finishes.
                        DragDrop.DoDragDrop(this, dragData, DragDropEffects.Move);
                        Data.BorderHightLightOpacity = 0d;
                        GiveFeedback -= handler;
                        _isDragging = false;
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
            _startPoint = e.GetPosition(null);
            _isDragging = true;
        }
        catch (Exception ex)
        {
            Logger.Exception(this, ex);
        }
    }

    // 拖动交换项目
    private void UserControl_DragEnter(object sender, DragEventArgs e)
    {
        try
        {
            if (!e.Data.GetDataPresent(_dragDataKey)) return;
            //自定义移动效果
            e.Effects = DragDropEffects.Move;
            //标记已处理
            e.Handled = true;
            var dragData = e.Data.GetData(_dragDataKey) as CustomTradingTime;

            // 处于同一项目
            if (dragData == Data) return;

            // The target's Index is read before removal. With the list A,B,C,D and C at Index 2,
            // dragging A onto C removes A, giving B,C,D, then inserts it at 2, giving B,C,A,D.
            var index = Data.Index;
            // 从原位置删除数据
            DataList.Remove(dragData);
            // 添加数据到指定位置
            DataList.Insert(index, dragData);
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
            Mouse.SetCursor(Cursor_self);
            // Turning off the default cursors keeps the custom cursor from being replaced while
            // the drag goes on.
            e.UseDefaultCursors = false;
            e.Handled = true;
        }
        catch (Exception ex)
        {
            Func.SystemLogger(LogStatus.FAIL,this, ex.Message + Environment.NewLine + ex.StackTrace);
        }
    }
}

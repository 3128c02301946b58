/*
 * Closes an MDI panel and drives its four edge-resize thumbs, keeping touching panels and grouped
 * panels aligned while one edge is dragged. Each DragStarted handler records the neighbours whose
 * facing edge touches the dragged edge and adds them to the shared coResizableChildren list. Each
 * DragDelta handler then moves those neighbours' facing edges along, resizes same-group panels
 * that share the dragged outer side, applies the delta to this panel and snaps the edge to the
 * nearest other panel edge or container border. _canResizeGroupSameSide caches, for one drag,
 * whether the group forms a clean rectangle; Thumb_DragStarted resets it and Resize_DragCompleted
 * empties the captured lists.
 */
using I4Framework;
using static I4Framework.Define;
using static I4Framework.Prop;
using Puzzle.Predefine;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Domains.Menu;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Threading;

namespace WPF.MDI
{
  public partial class MdiChild : Control, IMdiWindow
  {
    #region Events
    /// <summary>
    /// In a single-widget app the whole main window closes at once unless the first menu context's
    /// region type names SymbolPicker or SpreadEditor. Otherwise the panel's own close is queued on
    /// the dispatcher. An exception in the synchronous part, including a Tag that is not a
    /// non-empty List&lt;MenuContext&gt;, is swallowed by the outer catch.
    /// </summary>
    public void closeButton_Click(Object sender, RoutedEventArgs e)
    {
      try
      {
        if (MdiChild.bSingleWidgetApp)
        {
          List<MenuContext> contexts = this.Tag as List<MenuContext>;
          // Only the first context is checked, and the match is a substring test on
          // RegionType.ToString().
          if (!contexts[0].RegionType.ToString().Contains("SymbolPicker") && !contexts[0].RegionType.ToString().Contains("SpreadEditor"))
          {
            MainWindow.Close();
            return;
          }
        }
        // Closing, leaving the container, detaching and closing run later at Background
        // priority, after the current input is handled.
        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Threading.ThreadStart(() =>
        {
          try
          {
            var eventArgs = new ClosingEventArgs(ClosingEvent);
            this.RaiseEvent(eventArgs);
            // A listener cancelling the Closing event stops the close and leaves the panel in place.
            if (eventArgs.Cancel)
            {
              return;
            }
            // The panel leaves the container before the detached window closes and before
            // CloseMdiWindow runs, so later scans of Container.Children no longer include it.
            Container.Children.Remove(this);
            if (isDetach == true && detach_win != null)
            {
              // needRestoreMdiChild is cleared before detach_win.Close() runs, so anything that
              // close path reads sees false.
              this.needRestoreMdiChild = false;
              // The other windows of the detached group are gathered before the close, so their
              // group buttons can still be refreshed after it.
              List<DetachWindow> grouped = detach_win.GetGroupOtherWindow(false);
              detach_win.Close();
              foreach (DetachWindow win in grouped)
              {
                win.UpdateAllGroupButton();
              }
            }
            this.CloseMdiWindow();


            // Closed is raised only after removal and CloseMdiWindow have run, and only when no
            // listener cancelled Closing.
            this.RaiseEvent(new RoutedEventArgs(ClosedEvent));
            this.UpdateAllGroupButton();
          }
          catch (Exception ex)
          {
            Func.SystemLogger(LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
          }
        }));

        // The event is marked handled right away, before the queued close has run; a null e is
        // accepted for direct calls.
        if (e != null) { e.Handled = true; }
      }
      catch (Exception)
      {
      }
    }
    #endregion

    #region 改寫resize
    /// <summary>
    /// Shared start for any resize thumb. It is ignored for a detached panel; otherwise it focuses
    /// the panel and clears _canResizeGroupSameSide so the first DragDelta of this drag recomputes
    /// the group-shape check.
    /// </summary>
    private void Thumb_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
    {
      if (isDetach == true)
      {
        return;
      }

      if (!Focused)
      {
        this.Focused = true;
      }
      _canResizeGroupSameSide = null;
    }
    #region Resize with Snap

    //改寫這個方法 不敢改 Resize() Function
    private void ResizeLeft_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
    {
      // On the left edge a positive HorizontalChange moves the edge right and shrinks the panel. A
      // step that would take the width below MinWidth is dropped whole: Width 120, MinWidth 100
      // and a change of +30 give 90, so nothing moves.
      if (this.Width - e.HorizontalChange < this.MinWidth)
      {
        return;
      }

      // Touching group-mates are counted before any change, so a different count after the step
      // can reveal a contact that was opened or closed.
      var other = GetGroupOtherChildren(true);
      double delta = e.HorizontalChange;

      if (this.coResizableChildren != null && this.dragStartLeftSticky != null)
      {
        // Only neighbours captured by ResizeLeft_DragStarted that are still in coResizableChildren
        // follow the edge. Their right edge touches this left edge, so widening them by delta
        // keeps the seam closed. The Where is lazy and re-reads dragStartLeftSticky on each
        // enumeration.
        var childs = this.coResizableChildren.Where(i => dragStartLeftSticky.Contains(i));
        //先去得知所有要改變大小的子員
        //得知   1. 該子員 不為 this
        //得知   2. 要改變大小的子員
        if (IsGroupMdiChild)
        {
          // For a grouped panel, one neighbour that would fall under its MinWidth freezes the move
          // for this step: delta becomes 0 for everything that follows.
          foreach (MdiChild item in childs)
          {
            if (item.Width + e.HorizontalChange < item.MinWidth)
            {
              delta = 0;
              break;
            }
          }
        }
        // A neighbour that would go under MinWidth is pinned at MinWidth and dropped from
        // dragStartLeftSticky, so the filter stops yielding it for the rest of the drag. Only
        // neighbours of the same group are widened; the others keep their size.
        foreach (MdiChild item in childs)
        {
          if (item.Width + e.HorizontalChange < item.MinWidth)
          {
            this.dragStartLeftSticky.Remove(item);
            item.Width = item.MinWidth;
          }
          else
          {
            if (item.MdiChildGroupId == this.MdiChildGroupId)
            {
              item.Width += delta;
            }
          }
        }
      }

      // Example: Position.X 4 and delta -10 would give -6, so delta becomes -4 and the left edge
      // stops at 0.
      if ((this.Position.X + delta) < 0)
      {
        //最左邊不可超過X-AXIS STOP
        //有要吃Browser的大小
        //以邊界為優先
        delta = 0 - this.Position.X;
      }
      List<MdiChild> resizeableList = new List<MdiChild>();
      // Once TryGetResizeableChild returns false, it stays false until the next Thumb_DragStarted,
      // so a group that fails the rectangle check is not retried mid-drag. While it is true, it is
      // re-evaluated each step against the current geometry.
      if (!this._canResizeGroupSameSide.HasValue || this._canResizeGroupSameSide == true)
      {
        this._canResizeGroupSameSide = TryGetResizeableChild(0, out resizeableList);
      }

      if (this._canResizeGroupSameSide == true)
      {
        // min caps the shrink so that no same-side mate goes under its MinWidth: delta 10 with a
        // mate of Width 105 and MinWidth 100 gives min 5. The mates lose min in width and move
        // right by min, keeping their right edge. A negative delta (growing) normally passes
        // through unchanged.
        double min = delta;
        foreach (var item in resizeableList)
        {
          if (item.Width - delta < item.MinWidth)
          {
            //這個條件成立了，用最少的那個
            min = Math.Min(min, item.Width - item.MinWidth);
          }
        }
        foreach (var item in resizeableList)
        {
          item.Width -= min;
          item.Position = new Point(item.Position.X + min, item.Position.Y);
        }
      }

      // This panel moves by the full delta, and its right edge stays put because the width shrinks
      // by exactly what the position gains.
      this.Width -= delta;
      this.Position = new Point(this.Position.X + delta, this.Position.Y);

      // Snapping keeps the right edge fixed: with Right 500 and a nearby line at 200, Left becomes
      // 200 and Width becomes 300. Candidate lines come from other non-IsPrepare panels plus 0 and
      // the container width.
      double left = GetVerticalCloset(this.Left);
      if (Math.Abs(this.Left - left) < StickyDistance)
      {
        this.Width = this.Right - left;
        this.Position = new Point(left, this.Top);
      }

      // A change in the number of touching group-mates means the drag broke or made a contact, so
      // TrySplitGroup re-checks the group.
      if (other.Count != GetGroupOtherChildren(true).Count)
      {
        //表示拖拉後兩 widget 間不再有群組關係
        TrySplitGroup();
      }

      // A thumb drag passes its sender, and the container is then re-measured. A null sender
      // instead prunes from coResizableChildren the panels captured at the top and bottom edges
      // that no longer touch those edges.
      if (sender != null)
      {
        this.Container.InvalidateSize();
      }
      else
      {
        //調整時，這兩個沒有要受影響
        RemoveCoResizableItemAB(dragStartTopSticky, GetTopStickyChildren());
        RemoveCoResizableItemAB(dragStartBottomSticky, GetBottomStickyChildren());
      }

      this.UpdateAllGroupButton();
    }

    /// <summary>
    /// Vertical twin of ResizeLeft_DragDelta. A positive VerticalChange moves the top edge down and
    /// shrinks the panel. Neighbours above grow by delta, same-side mates shrink by at most their
    /// spare height and move down, Position.Y is clamped at 0, and the top snaps to
    /// GetHorizontalCloset while Bottom stays fixed. A null sender prunes the left and right
    /// captured lists instead.
    /// </summary>
    private void ResizeTop_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
    {
      if (this.Height - e.VerticalChange < this.MinHeight)
      {
        return;
      }

      var other = GetGroupOtherChildren(true);
      double delta = e.VerticalChange;

      if (this.coResizableChildren != null && this.dragStartTopSticky != null)
      {
        var childs = this.coResizableChildren.Where(i => dragStartTopSticky.Contains(i));
        if (IsGroupMdiChild)
        {
          foreach (MdiChild item in childs)
          {
            if (item.Height + e.VerticalChange < item.MinHeight)
            {
              delta = 0;
              break;
            }
          }
        }

        foreach (MdiChild item in childs)
        {
          if (item.Height + e.VerticalChange < item.MinHeight)
          {
            dragStartTopSticky.Remove(item);
            item.Height = item.MinHeight;
          }
          else
          {
            if (item.MdiChildGroupId == this.MdiChildGroupId)
            {
              item.Height += delta;
            }
          }
        }
      }

      if ((this.Position.Y + delta) < 0)
      {
        delta = 0 - this.Position.Y;
      }
      List<MdiChild> resizeableList = new List<MdiChild>();
      if (!this._canResizeGroupSameSide.HasValue || this._canResizeGroupSameSide == true)
      {
        this._canResizeGroupSameSide = TryGetResizeableChild(1, out resizeableList);
      }

      if (this._canResizeGroupSameSide == true)
      {
        // Same cap as on the left edge: delta 8 with a mate of Height 60 and MinHeight 55 gives
        // min 5.
        double min = delta;
        foreach (var item in resizeableList)
        {
          if (item.Height - delta < item.MinHeight)
          {
            //這個條件成立了，用最少的那個
            min = Math.Min(min, item.Height - item.MinHeight);
          }
        }
        foreach (var item in resizeableList)
        {
          item.Height -= min;
          item.Position = new Point(item.Position.X, item.Position.Y + min);
        }
      }

      this.Height -= delta;
      this.Position = new Point(this.Position.X, this.Position.Y + delta);

      double top = GetHorizontalCloset(this.Top);
      if (Math.Abs(this.Top - top) < StickyDistance)
      {
        this.Height = this.Bottom - top;
        this.Position = new Point(this.Left, top);
      }

      if (other.Count != GetGroupOtherChildren(true).Count)
      {
        //表示拖拉後兩 widget 間不再有群組關係
        TrySplitGroup();
      }

      if (sender != null)
      {
        this.Container.InvalidateSize();
      }
      else
      {
        RemoveCoResizableItemAB(dragStartLeftSticky, GetLeftStickyChildren());
        RemoveCoResizableItemAB(dragStartRightSticky, GetRightStickyChildren());
      }

      this.UpdateAllGroupButton();
    }

    /// <summary>
    /// On the right edge a positive HorizontalChange widens the panel, and this panel's Position is
    /// not changed here, so Left stays fixed. Neighbours whose left edge touches this right edge
    /// must give up the same width, which is why their MinWidth test subtracts the change.
    /// </summary>
    private void ResizeRight_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
    {
      // Example: Width 120, MinWidth 100 and a change of -30 give 90, so the step is dropped.
      if (this.Width + e.HorizontalChange < this.MinWidth)
      {
        return;
      }

      var other = GetGroupOtherChildren(true);
      double delta = e.HorizontalChange;

      if (this.coResizableChildren != null && this.dragStartRightSticky != null)
      {
        var childs = this.coResizableChildren.Where(i => dragStartRightSticky.Contains(i));
        if (IsGroupMdiChild)
        {
          foreach (MdiChild item in childs)
          {
            if (item.Width - e.HorizontalChange < item.MinWidth)
            {
              delta = 0;
              break;
            }
          }
        }

        foreach (MdiChild item in childs)
        {
          if (item.Width - e.HorizontalChange < item.MinWidth)
          {
            this.dragStartRightSticky.Remove(item);
            item.Width = item.MinWidth;
          }
          else
          {
            if (item.MdiChildGroupId == this.MdiChildGroupId)
            {
              // The neighbour's left edge moves with this right edge: it shrinks by delta2 and
              // shifts right by delta2, keeping its own right edge. delta2 is cut so the
              // neighbour's X never goes below 0; for example, X 3 and delta -5 give delta2 -3.
              double delta2 = delta;
              if ((item.Position.X + delta2) < 0)
              {
                delta2 = 0 - item.Position.X;
              }

              item.Width -= delta2;
              item.Position = new Point(item.Position.X + delta2, item.Position.Y);
            }
          }
        }
      }

      List<MdiChild> resizeableList = new List<MdiChild>();
      if (!this._canResizeGroupSameSide.HasValue || this._canResizeGroupSameSide == true)
      {
        this._canResizeGroupSameSide = TryGetResizeableChild(2, out resizeableList);
      }

      if (this._canResizeGroupSameSide == true)
      {
        // Here a negative delta shrinks the panel, so the cap uses Math.Max: delta -10 with a mate
        // of Width 105 and MinWidth 100 gives min -5. Mates change width only, because they share
        // this right side and keep their left edges.
        double min = delta;
        foreach (var item in resizeableList)
        {
          if (item.Width + delta < item.MinWidth)
          {
            //這個條件成立了，用最少的那個
            min = Math.Max(min, item.MinWidth - item.Width);
          }
        }
        foreach (var item in resizeableList)
        {
          item.Width += min;
        }
      }

      this.Width += delta;

      // Snapping keeps Left fixed: Left 100 and a line at 400 near Right give Width 300.
      double right = GetVerticalCloset(this.Right);
      if (Math.Abs(this.Right - right) < StickyDistance)
      {
        this.Width = right - this.Left;
      }

      if (other.Count != GetGroupOtherChildren(true).Count)
      {
        //表示拖拉後兩 widget 間不再有群組關係
        TrySplitGroup();
      }

      if (sender != null)
      {
        this.Container.InvalidateSize();
      }
      else
      {
        RemoveCoResizableItemAB(dragStartTopSticky, GetTopStickyChildren());
        RemoveCoResizableItemAB(dragStartBottomSticky, GetBottomStickyChildren());
      }

      this.UpdateAllGroupButton();
    }

    /// <summary>
    /// Vertical twin of ResizeRight_DragDelta. A positive VerticalChange grows the panel downward
    /// with Top fixed. Neighbours below shrink and shift down with the bottom edge, with their Y
    /// clamped at 0. Same-side mates change height by the capped min, and the bottom snaps to
    /// GetHorizontalCloset, whose lowest border line is the container height minus MenuBarHeight.
    /// </summary>
    private void ResizeBottom_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
    {
      if (this.Height + e.VerticalChange < this.MinHeight)
      {
        return;
      }

      var other = GetGroupOtherChildren(true);
      double delta = e.VerticalChange;

      if (this.coResizableChildren != null && this.dragStartBottomSticky != null)
      {
        var childs = this.coResizableChildren.Where(i => dragStartBottomSticky.Contains(i));
        if (IsGroupMdiChild)
        {
          foreach (MdiChild item in childs)
          {
            if (item.Height - e.VerticalChange < item.MinHeight)
            {
              delta = 0;
              break;
            }
          }
        }

        foreach (MdiChild item in childs)
        {
          if (item.Height - e.VerticalChange < item.MinHeight)
          {
            this.dragStartBottomSticky.Remove(item);
            item.Height = item.MinHeight;
          }
          else
          {
            if (item.MdiChildGroupId == this.MdiChildGroupId)
            {
              double delta2 = delta;
              if ((item.Position.Y + delta2) < 0)
              {
                delta2 = 0 - item.Position.Y;
              }
              item.Height -= delta2;
              item.Position = new Point(item.Position.X, item.Position.Y + delta2);
            }
          }
        }
      }

      List<MdiChild> resizeableList = new List<MdiChild>();
      if (!this._canResizeGroupSameSide.HasValue || this._canResizeGroupSameSide == true)
      {
        this._canResizeGroupSameSide = TryGetResizeableChild(3, out resizeableList);
      }

      if (this._canResizeGroupSameSide == true)
      {
        double min = delta;
        foreach (var item in resizeableList)
        {
          if (item.Height + delta < item.MinHeight)
          {
            //這個條件成立了，用最少的那個
            min = Math.Max(min, item.MinHeight - item.Height);
          }
        }
        foreach (var item in resizeableList)
        {
          item.Height += min;
        }
      }

      this.Height += delta;

      double bottom = GetHorizontalCloset(this.Bottom);
      if (Math.Abs(this.Bottom - bottom) < StickyDistance)
      {
        this.Height = bottom - this.Top;
      }

      if (other.Count != GetGroupOtherChildren(true).Count)
      {
        //表示拖拉後兩 widget 間不再有群組關係
        TrySplitGroup();
      }

      if (sender != null)
      {
        this.Container.InvalidateSize();
      }
      else
      {
        RemoveCoResizableItemAB(dragStartLeftSticky, GetLeftStickyChildren());
        RemoveCoResizableItemAB(dragStartRightSticky, GetRightStickyChildren());
      }
      this.UpdateAllGroupButton();
    }
    #endregion

    /// <summary>
    /// Ends an edge drag by emptying coResizableChildren and the left, top and bottom captured
    /// lists. The ?. operators make each call do nothing for a list that was never created.
    /// </summary>
    private void Resize_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
    {
      this.coResizableChildren?.Clear();
      this.dragStartLeftSticky?.Clear();
      this.dragStartTopSticky?.Clear();
      this.dragStartTopSticky?.Clear();
      this.dragStartBottomSticky?.Clear();
    }

    /// <summary>
    /// Captures the neighbours touching the left edge at drag start. The list is kept as
    /// dragStartLeftSticky for the DragDelta filter, and its items are appended to
    /// coResizableChildren, which must already exist because Add on null throws.
    /// </summary>
    private void ResizeLeft_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
    {
      this.dragStartLeftSticky = GetLeftStickyChildren();
      foreach (var item in this.dragStartLeftSticky)
      {
        this.coResizableChildren.Add(item);
      }
    }

    /// <summary>
    /// Same capture for the top edge, feeding ResizeTop_DragDelta.
    /// </summary>
    private void ResizeTop_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
    {
      this.dragStartTopSticky = GetTopStickyChildren();
      foreach (var item in this.dragStartTopSticky)
      {
        this.coResizableChildren.Add(item);
      }
    }

    /// <summary>
    /// Same capture for the right edge, feeding ResizeRight_DragDelta.
    /// </summary>
    private void ResizeRight_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
    {
      this.dragStartRightSticky = GetRightStickyChildren();
      foreach (var item in this.dragStartRightSticky)
      {
        this.coResizableChildren.Add(item);
      }
    }

    /// <summary>
    /// Same capture for the bottom edge, feeding ResizeBottom_DragDelta.
    /// </summary>
    private void ResizeBottom_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
    {
      this.dragStartBottomSticky = GetBottomStickyChildren();
      foreach (var item in this.dragStartBottomSticky)
      {
        this.coResizableChildren.Add(item);
      }
    }

    /// <summary>
    /// 給出最近的水平線
    /// </summary>
    /// <returns></returns>
    private double GetHorizontalCloset(double number, List<MdiChild> list = null)
    {
      // Collects the top and bottom of every other panel that is not in list and not IsPrepare,
      // plus 0 and the container height less MenuBarHeight, and hands the set to FindCloset with
      // number. The SortedSet drops duplicate edges. If Container is not an MdiContainer, the cast
      // yields null and the access throws; the error is logged and only the lower border line is
      // missing.
      SortedSet<double> hSet = new SortedSet<double>();
      foreach (MdiChild child in Container.Children)
      {
        if (list == null || !list.Contains(child))
        {
          if (child != this && child.IsPrepare == false)// Prepare=Resize 後的 MdiChild 大小
          {
            hSet.Add(child.Top);
            hSet.Add(child.Bottom);
          }
        }
      }
      // 0 is always a candidate, so the top border can be snapped to even with no other panels.
      hSet.Add(0);
      try
      {
        //拖拉到最底，會超出去，所以要減掉 Header and Menu 的高度
        var c = Container as MdiContainer;
        hSet.Add(c.ActualHeight - this.MenuBarHeight);
      }
      catch (Exception e)
      {
        Func.SystemLogger(LogStatus.ERR, this, e.Message + Environment.NewLine + e.StackTrace);
      }
      return FindCloset(hSet, number);
    }

    /// <summary>
    /// 給出最近的垂直線
    /// </summary>
    /// <returns></returns>
    private double GetVerticalCloset(double number, List<MdiChild> list = null)
    {
      // Same collection on the vertical axis: the left and right edges of other panels, 0 and the
      // container's ActualWidth, with no menu offset.
      SortedSet<double> vSet = new SortedSet<double>();
      foreach (MdiChild child in Container.Children)
      {
        if (list == null || !list.Contains(child))
        {
          if (child != this && child.IsPrepare == false)
          {
            vSet.Add(child.Left);
            vSet.Add(child.Right);
          }
        }
      }
      vSet.Add(0);
      try
      {
        var c = Container as MdiContainer;
        vSet.Add(c.ActualWidth);
      }
      catch (Exception e)
      {
        Func.SystemLogger(LogStatus.ERR, this, e.Message + Environment.NewLine + e.StackTrace);
      }
      return FindCloset(vSet, number);
    }

    /// <summary>
    /// Finds neighbours on the left: panels whose right edge lies within 0.5 of this left edge and
    /// whose vertical span overlaps this one. The overlap test also accepts edges that merely
    /// touch, so the two AlmostEqual exclusions remove corner-only contacts. For example, this
    /// panel spanning Y 100 to 200 and a child spanning 200 to 300 touch only at a corner, so the
    /// child is skipped. Without a Container the list is empty.
    /// </summary>
    private List<MdiChild> GetLeftStickyChildren()
    {
      List<MdiChild> childrenAffect = new List<MdiChild>();
      if (Container != null)
      {
        foreach (MdiChild child in Container.Children)
        {
          if (child != this && //排除自己
          !(this.Top > child.Bottom || this.Bottom < child.Top) && //垂直方向有重疊
          child.Right.AlmostEqual(this.Left, 0.5) && //這兩邊kiss很近
          !this.Top.AlmostEqual(child.Bottom, 0.5) && //不然選到左上角或左下角的 child
          !this.Bottom.AlmostEqual(child.Top, 0.5) //不然選到左下角或左上角的 child
          )
          {
            childrenAffect.Add(child);
          }
        }
      }
      return childrenAffect;
    }

    /// <summary>
    /// Finds neighbours above: panels whose bottom edge lies within 0.5 of this top edge and whose
    /// horizontal spans overlap, with corner-only contacts excluded as on the left side.
    /// </summary>
    private List<MdiChild> GetTopStickyChildren()
    {
      List<MdiChild> childrenAffect = new List<MdiChild>();
      if (Container != null)
      {
        foreach (MdiChild child in Container.Children)
        {
          if (child != this && //排除自己
          !(this.Left > child.Right || this.Right < child.Left) && //水平方向有重疊
          child.Bottom.AlmostEqual(this.Top, 0.5) && //這兩邊kiss很近
          !this.Right.AlmostEqual(child.Left, 0.5) && //不然選到右上角或右下角的 child
          !this.Left.AlmostEqual(child.Right, 0.5) //不然選到左下角或左上角的 child
          )
          {
            childrenAffect.Add(child);
          }
        }
      }
      return childrenAffect;
    }

    /// <summary>
    /// Right-side mirror of GetLeftStickyChildren, matching a child's left edge against this right
    /// edge.
    /// </summary>
    private List<MdiChild> GetRightStickyChildren()
    {
      List<MdiChild> childrenAffect = new List<MdiChild>();
      if (Container != null)
      {
        foreach (MdiChild child in Container.Children)
        {
          if (child != this && //排除自己
          !(this.Top > child.Bottom || this.Bottom < child.Top) && //垂直方向有重疊
          child.Left.AlmostEqual(this.Right, 0.5) && //這兩邊kiss很近
          !this.Top.AlmostEqual(child.Bottom, 0.5) && //不然選到左上角或左下角的 child
          !this.Bottom.AlmostEqual(child.Top, 0.5) //不然選到左下角或左上角的 child
          )
          {
            childrenAffect.Add(child);
          }
        }
      }
      return childrenAffect;
    }

    /// <summary>
    /// Bottom-side mirror of GetTopStickyChildren, matching a child's top edge against this bottom
    /// edge.
    /// </summary>
    private List<MdiChild> GetBottomStickyChildren()
    {
      List<MdiChild> childrenAffect = new List<MdiChild>();
      if (Container != null)
      {
        foreach (MdiChild child in Container.Children)
        {
          if (child != this && //排除自己
          !(this.Left > child.Right || this.Right < child.Left) && //水平方向有重疊
          child.Top.AlmostEqual(this.Bottom, 0.5) && //這兩邊kiss很近
          !this.Right.AlmostEqual(child.Left,0.5) && //不然選到右上角或右下角的 child
          !this.Left.AlmostEqual(child.Right, 0.5) //不然選到左下角或左上角的 child
          )
          {
            childrenAffect.Add(child);
          }
        }
      }
      return childrenAffect;
    }

    /// <summary>
    /// Computes the bounding box of this panel and its touching group-mates. Example: this at X 0
    /// to 100, Y 0 to 100 and a mate at X 100 to 200, Y 0 to 100 give Rect(0, 0, 200, 100).
    /// </summary>
    private Rect GetGroupBoundRect()
    {
      var groupChild = GetGroupOtherChildren(true);//這裏拿到的children是全部『真的』和this有重疊的widget
      List<Point> topLeft = new List<Point>();
      List<Point> bottomLeft = new List<Point>();
      List<Point> topRight = new List<Point>();
      List<Point> bottomRight = new List<Point>();

      double left = this.Left, top = this.Top, right = this.Right, bottom = this.Bottom;
      foreach (var child in groupChild)
      {
        topLeft.Add(new Point(child.Left, child.Top));
        bottomLeft.Add(new Point(child.Left, child.Bottom));

        topRight.Add(new Point(child.Right, child.Top));
        bottomRight.Add(new Point(child.Right, child.Bottom));

        left = Math.Min(left, child.Left);
        top = Math.Min(top, child.Top);
        right = Math.Max(right, child.Right);
        bottom = Math.Max(bottom, child.Bottom);
      }

      return new Rect(left, top, right - left, bottom - top);
    }

    /// <summary>
    /// 判斷這個widget能不能沿某個方向擴大，如果可以的話，回傳同側的children，如果不行，回傳false，同側children為empty
    /// 存在意義：拼成某個矩形的widget群組，所有widget的大小將同時增大或減小，否則就會相接部位會重疊
    /// </summary>
    /// <param name="direction">0:left, 1:top, 2:right, 3:bottom</param>
    /// <param name="sameSideChildren">回傳有同側的child</param>
    /// <returns></returns>
    private bool TryGetResizeableChild(int direction, out List<MdiChild> sameSideChildren)
    {
      // Uses every group-mate, touching or not. No mates means no group resize, so it returns
      // false with an empty list.
      List<MdiChild> toleranceChildren = GetGroupOtherChildren();

      if (toleranceChildren.Count == 0)
      {
        sameSideChildren = new List<MdiChild>();
        return false;
      }
      List<Point> topLeft = new List<Point>();
      List<Point> bottomLeft = new List<Point>();
      List<Point> topRight = new List<Point>();
      List<Point> bottomRight = new List<Point>();

      // left, top, right and bottom grow to the bounding box of the whole group including this
      // panel, and the four corner lists receive each mate's corners followed by this panel's.
      double left = this.Left, top = this.Top, right = this.Right, bottom = this.Bottom;
      sameSideChildren = new List<MdiChild>();
      foreach (var child in toleranceChildren)
      {
        topLeft.Add(new Point(child.Left, child.Top));
        bottomLeft.Add(new Point(child.Left, child.Bottom));

        topRight.Add(new Point(child.Right, child.Top));
        bottomRight.Add(new Point(child.Right, child.Bottom));

        left = Math.Min(left, child.Left);
        top = Math.Min(top, child.Top);
        right = Math.Max(right, child.Right);
        bottom = Math.Max(bottom, child.Bottom);
      }

      topLeft.Add(new Point(this.Left, this.Top));
      bottomLeft.Add(new Point(this.Left, this.Bottom));

      topRight.Add(new Point(this.Right, this.Top));
      bottomRight.Add(new Point(this.Right, this.Bottom));

      //檢查看看有沒有我的對應邊是群組中最外面的邊，如果否，就不能resize，如果是，把和我這邊一樣的children紀錄下來，因爲這些children在resize時，大小需要相應改變
      if (direction == 0)
      {
        // The dragged side of this panel must lie on the group's outer border within 0.5; an inner
        // edge returns false and the list stays empty.
        if (!this.Left.AlmostEqual(left, 0.5))
        {
          return false;
        }
      }
      else if (direction == 1)
      {
        if (!this.Top.AlmostEqual(top, 0.5))
        {
          return false;
        }
      }
      else if (direction == 2)
      {
        if (!this.Right.AlmostEqual(right, 0.5))
        {
          return false;
        }
      }
      else if (direction == 3)
      {
        if (!this.Bottom.AlmostEqual(bottom, 0.5))
        {
          return false;
        }
      }

      // Rectangle test: every top-left corner must coincide with another panel's bottom-left (a
      // panel above it) or top-right (a panel to its left), unless it is the group's own top-left.
      // The next three loops check the other corner kinds the same way. An unmatched corner
      // anywhere else means the union is not one rectangle, and false is returned.
      foreach (var tl in topLeft)
      {
        bool find = false;
        foreach (var bl in bottomLeft)
        {
          if (tl.X.AlmostEqual(bl.X, 0.5) && tl.Y.AlmostEqual(bl.Y, 0.5))
          {
            find = true;
            break;
          }
        }
        if (!find)
        {
          foreach (var tr in topRight)
          {
            if (tl.X.AlmostEqual(tr.X, 0.5) && tl.Y.AlmostEqual(tr.Y, 0.5))
            {
              find = true;
              break;
            }
          }
        }
        if (!find)
        {
          if (!(tl.X.AlmostEqual(left, 0.5) && tl.Y.AlmostEqual(top, 0.5)))
          {
            return false;
          }
        }
      }

      // Example: this at X 0 to 100, Y 0 to 100 and a mate at X 100 to 200, Y 0 to 50 form an L.
      // The mate's bottom-left (100, 50) matches no top-left or bottom-right and is not the
      // group's bottom-left (0, 100), so the shape fails here.
      foreach (var bl in bottomLeft)
      {
        bool find = false;
        foreach (var tl in topLeft)
        {
          if (bl.X.AlmostEqual(tl.X, 0.5) && bl.Y.AlmostEqual(tl.Y, 0.5))
          {
            find = true;
            break;
          }
        }
        if (!find)
        {
          foreach (var br in bottomRight)
          {
            if (bl.X.AlmostEqual(br.X, 0.5) && bl.Y.AlmostEqual(br.Y, 0.5))
            {
              find = true;
              break;
            }
          }
        }
        if (!find)
        {
          if (!(bl.X.AlmostEqual(left, 0.5) && bl.Y.AlmostEqual(bottom, 0.5)))
          {
            return false;
          }
        }
      }

      foreach (var tr in topRight)
      {
        bool find = false;
        foreach (var br in bottomRight)
        {
          if (tr.X.AlmostEqual(br.X, 0.5) && tr.Y.AlmostEqual(br.Y, 0.5))
          {
            find = true;
            break;
          }
        }
        if (!find)
        {
          foreach (var tl in topLeft)
          {
            if (tr.X.AlmostEqual(tl.X, 0.5) && tr.Y.AlmostEqual(tl.Y, 0.5))
            {
              find = true;
              break;
            }
          }
        }
        if (!find)
        {
          if (!(tr.X.AlmostEqual(right, 0.5) && tr.Y.AlmostEqual(top, 0.5)))
          {
            return false;
          }
        }
      }

      foreach (var br in bottomRight)
      {
        bool find = false;
        foreach (var tr in topRight)
        {
          if (br.X.AlmostEqual(tr.X, 0.5) && br.Y.AlmostEqual(tr.Y, 0.5))
          {
            find = true;
            break;
          }
        }
        if (!find)
        {
          foreach (var bl in bottomLeft)
          {
            if (br.X.AlmostEqual(bl.X, 0.5) && br.Y.AlmostEqual(bl.Y, 0.5))
            {
              find = true;
              break;
            }
          }
        }
        if (!find)
        {
          if (!(br.X.AlmostEqual(right, 0.5) && br.Y.AlmostEqual(bottom, 0.5)))
          {
            return false;
          }
        }
      }
      // Only after the shape is accepted are the mates whose edge lies on the same outer side
      // collected; the DragDelta handlers resize these together with this panel. Example: this at
      // X 0 to 100 and a mate at X 100 to 200, both Y 0 to 100, dragged at the top: both tops are
      // 0, so the mate is returned with true.
      if (direction == 0)
      {
        foreach (var child in toleranceChildren)
        {
          if (child.Left.AlmostEqual(left, 0.5))
          {
            sameSideChildren.Add(child);
          }
        }
      }
      else if (direction == 1)
      {
        foreach (var child in toleranceChildren)
        {
          if (child.Top.AlmostEqual(top, 0.5))
          {
            sameSideChildren.Add(child);
          }
        }
      }
      else if (direction == 2)
      {
        foreach (var child in toleranceChildren)
        {
          if (child.Right.AlmostEqual(right, 0.5))
          {
            sameSideChildren.Add(child);
          }
        }
      }
      else if (direction == 3)
      {
        foreach (var child in toleranceChildren)
        {
          if (child.Bottom.AlmostEqual(bottom, 0.5))
          {
            sameSideChildren.Add(child);
          }
        }
      }
      return true;
    }

    /// <summary>
    /// 取出該Group中除了自己之外的所有Children，如果為單獨使用的widget，回傳空集合
    /// </summary>
    /// <param name="stickyOnly">是否只拿相鄰的</param>
    /// <returns></returns>
    private List<MdiChild> GetGroupOtherChildren(bool stickyOnly = false)
    {
      // Returns an empty list for a panel outside any group. stickyOnly keeps only the touching
      // panels from GetAllStickyChildren that share MdiChildGroupId; otherwise it takes every
      // container child with that id except this one. Exceptions are logged, and the list built so
      // far, possibly empty, is returned.
      List<MdiChild> children = new List<MdiChild>();
      try
      {
        if (IsGroupMdiChild)
        {
          if (stickyOnly)
          {
            children = GetAllStickyChildren().Where(item => item.MdiChildGroupId == this.MdiChildGroupId).ToList();
          }
          else
          {
            children = Container.Children.Where(item => item.MdiChildGroupId == MdiChildGroupId && item != this).ToList();
          }
        }
      }
      catch (Exception e)
      {
        Func.SystemLogger(LogStatus.ERR, this, e.Message + Environment.NewLine + e.StackTrace);
      }
      return children;
    }

    /// 從and移除resize優先順序比較低的item
    private void RemoveCoResizableItemAB(List<MdiChild> before, List<MdiChild> after)
    {
      // Drops from coResizableChildren every item of before that is not in after; for example,
      // before {A, B} and after {B} removes A. before itself is left unchanged. Nothing happens
      // when coResizableChildren is null or empty, and exceptions such as a null before or after
      // are swallowed.
      try
      {
        if (this.coResizableChildren == null || this.coResizableChildren.Count == 0)
        {
          return;
        }

        foreach (var item in before)
        {
          if (after.Count == 0 || !after.Contains(item))
          {
            this.coResizableChildren.Remove(item);
          }
        }
      }
      catch (Exception)
      {
      }
    }
    #endregion
  }
}

/*
 * Handles dragging of an MDI child and keeps its group-button badges current. Group badges cover
 * both a child inside its container and a child detached into its own top-level window. Sticky
 * neighbours are found through the four side lookups, either directly or by a recursive walk, and
 * group buttons are shown only where a matching neighbour touches. During a drag, the DragStarted,
 * DragDelta and DragCompleted handlers share state: the jump-out offset, the two alignment caches,
 * prev_drag_win and list_process_exist_section. DragDelta moves the window or whole group and
 * snaps edges within StickyDistance, and DragCompleted resets that shared state.
 * Dependency-property callbacks map Position to Canvas coordinates and focus changes to routed
 * focus events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using I4Framework;
using static I4Framework.Define;
using TCoreAPI;

namespace WPF.MDI
{
    public partial class MdiChild : Control, Puzzle.Predefine.Interfaces.IMdiWindow
    {
        /// <summary>
        /// Depth-first walk over the left, top, right and bottom sticky neighbours. passedChildren
        /// is the visited set, and each node is marked on entry before its neighbours are checked.
        /// A neighbour is appended to result only when it is not yet visited, and it is then
        /// recursed into, which marks it at once. As a result, each reachable neighbour appears in
        /// result once and the starting child never appears. For example, if this has B on the left
        /// and C on top, and B also touches C, then C is added while walking B and skipped when
        /// this reaches its top side.
        /// </summary>
        public void GetAllStickyChildrenHelper(List<MdiChild> result, List<MdiChild> passedChildren)
        {
            try
            {
                // Guards against re-entry when two windows list each other as neighbours, which
                // would otherwise recurse forever.
                if (passedChildren.Any(i => i == this)) { return; }
                passedChildren.Add(this);

                // The four loops run in a fixed order (left, top, right, bottom), so result is
                // ordered by discovery in that sequence, not by position.
                foreach (var child in this.GetLeftStickyChildren())
                {
                    // The check is repeated per neighbour because an earlier loop's recursion may
                    // already have reached this neighbour through another path.
                    if (passedChildren.Any(i => i == child)) { continue; }
                    result.Add(child);
                    child.GetAllStickyChildrenHelper(result, passedChildren);
                }
                foreach (var child in this.GetTopStickyChildren())
                {
                    if (passedChildren.Any(i => i == child)) { continue; }
                    result.Add(child);
                    child.GetAllStickyChildrenHelper(result, passedChildren);
                }
                foreach (var child in this.GetRightStickyChildren())
                {
                    if (passedChildren.Any(i => i == child)) { continue; }
                    result.Add(child);
                    child.GetAllStickyChildrenHelper(result, passedChildren);
                }
                foreach (var child in this.GetBottomStickyChildren())
                {
                    if (passedChildren.Any(i => i == child)) { continue; }
                    result.Add(child);
                    child.GetAllStickyChildrenHelper(result, passedChildren);
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Entry point for the transitive walk. It starts with an empty visited list, so the whole
        /// sticky cluster around this child is returned, excluding the child itself. If an
        /// exception occurs partway, the helper catches it and the list holds whatever was found up
        /// to that point.
        /// </summary>
        public List<MdiChild> GetAllStickyChildren()
        {
            List<MdiChild> result = new List<MdiChild>();
            this.GetAllStickyChildrenHelper(result, new List<MdiChild>());
            return result;
        }

        /// <summary>
        /// Direct neighbours only, with no recursion and no de-duplication. A window that one
        /// lookup lists on two sides would appear twice here.
        /// </summary>
        public List<MdiChild> GetAllAroundStickyChildren()
        {
            List<MdiChild> result = new List<MdiChild>();
            result.AddRange(this.GetLeftStickyChildren());
            result.AddRange(this.GetTopStickyChildren());
            result.AddRange(this.GetRightStickyChildren());
            result.AddRange(this.GetBottomStickyChildren());
            return result;
        }

        /// <summary>
        /// Decides this child's group button visibility from its direct neighbours only. A
        /// neighbour counts when it has the same group id, the same detach state and the same
        /// WindowState. Each matching neighbour's button is forced visible, and this button is
        /// visible if at least one neighbour matched and collapsed otherwise. Neighbour buttons are
        /// never collapsed here. That only happens when the neighbour runs this method for itself,
        /// which is why UpdateAllGroupButton calls it on every child.
        /// </summary>
        private void UpdateGroupButtonVisibility()
        {
            try
            {
                List<MdiChild> all_around_children = GetAllAroundStickyChildren();
                Visibility visibility = Visibility.Collapsed;
                foreach (var child in all_around_children)
                {
                    // All three conditions must hold. A docked child touching a detached one, or a
                    // normal child touching a maximized one, does not count as grouped for
                    // display.
                    if (this.MdiChildGroupId == child.MdiChildGroupId && child.IsDetach == this.IsDetach && child.WindowState == this.WindowState)
                    {
                        if (child.groupButton != null)
                        {
                            child.groupButton.Visibility = Visibility.Visible;
                        }
                        visibility = Visibility.Visible;
                    }
                }
                if (this.groupButton != null)
                {
                    this.groupButton.Visibility = visibility;
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Recomputes group button visibility for every child in the container, because the
        /// visibility of one child's button depends on its neighbours and must be refreshed after
        /// any move. Nothing is done when this child has no group button.
        /// </summary>
        public void UpdateAllGroupButton()
        {
            try
            {
                if (this.groupButton == null)
                {
                    return;
                }

                // Each entry of Container.Children is cast to MdiChild by the foreach, so any
                // other element type would throw and the catch below would end the refresh early.
                foreach (MdiChild child in this.Container.Children)
                {
                    child.UpdateGroupButtonVisibility();
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Re-checks the group this child belonged to, after this child has left it. The check
        /// applies only when at least two other members remain. Each unvisited member is asked for
        /// its GetGroupOtherChildren(true) list, and that member plus its list are marked visited
        /// so each cluster is handled once. An empty list ungroups the member. A list smaller than
        /// the full remainder gets a fresh group id and the next colour index. A list covering all
        /// the others leaves the group unchanged.
        /// </summary>
        private void TrySplitGroup()
        {
            try
            {
                //若群組原本有多個視窗 拖曳該視窗後並無和任何視窗碰撞 則會將該視窗剃除掉群組 同時自己原本的群組視窗也會剩餘兩個以下 會導致整群組剃除
                List<MdiChild> all_group_childs = GetGroupOtherChildren(false);
                List<MdiChild> passed_childs = new List<MdiChild>();
                // With fewer than two other members nothing is split here. That case is covered by
                // the existing note above: a group left with two or fewer windows is dissolved.
                if (all_group_childs.Count >= 2)
                {
                    // Numbering of the split-off clusters starts at this child's colour index and
                    // increases by one per new cluster. For example, if A, B and C remain and A's
                    // list is [B], then A and B get index N. C's list is then empty (it was not
                    // visited through A), so C is ungrouped.
                    int group_index = this.GroupColorIndex;
                    foreach (MdiChild child in all_group_childs)
                    {
                        if (!passed_childs.Contains(child))
                        {
                            List<MdiChild> result = child.GetGroupOtherChildren(true);
                            passed_childs.Add(child);
                            passed_childs.AddRange(result);

                            // The member is isolated: its group id is cleared and its button
                            // unchecked. A maximized member is set back to Normal with
                            // LockWindowSizeOnce raised before the state change, so that
                            // transition does not resize it.
                            if (result.Count() == 0)
                            {
                                child.MdiChildGroupId = "";
                                child.groupButton.IsChecked = false;
                                if (child.WindowState == WindowState.Maximized)
                                {
                                    child.LockWindowSizeOnce = true;
                                    child.WindowState = WindowState.Normal;
                                }
                            }
                            else if (result.Count() != all_group_childs.Count - 1)
                            {
                                // The new group id is the member's own guid, so each split-off
                                // cluster gets a distinct id without any counter. The member's
                                // cluster is then relabelled with the same id and content.
                                child.MdiChildGroupId = child.guid.ToString();
                                child.groupButton.Content = group_index;
                                foreach (MdiChild gchild in result)
                                {
                                    gchild.MdiChildGroupId = child.MdiChildGroupId;
                                    gchild.groupButton.Content = group_index;
                                }
                                group_index++;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Returns the value FindCloset chooses, from a sorted set of candidate horizontal lines,
        /// near the given top or bottom coordinate of a detached window. With needReadFile false it
        /// only reuses list_alignmentHeightList, which keeps the per-move cost low. With
        /// needReadFile true it clears that cache and rebuilds it from the working-area values and
        /// from the left and top fields of other windows' rectangles in win_position_file. The
        /// cache persists until a refresh or until DragCompleted clears it.
        /// </summary>
        private double GetDetachWindowHorizontalCloset(double number, bool needReadFile)
        {
            SortedSet<double> list = new SortedSet<double>();

            if (needReadFile)
            {
                list_alignmentHeightList.Clear();
            }
            else
            {
                foreach (double i in list_alignmentHeightList)
                {
                    list.Add(i);
                }
                return FindCloset(list, number);
            }

            // In the multi-window case a child with no ori_mdiContainer returns -1 at once. This
            // happens after the cache was cleared, so the cache stays empty and later calls with
            // needReadFile false return FindCloset of an empty set.
            if (!bSingleWidgetApp && ori_mdiContainer == null)
            {
                return -1;
            }
            System.Windows.Window win = System.Windows.Window.GetWindow(this);
            // The hash code of the host window identifies this window's own entries in the file,
            // both as a section name and as a key, so its own rectangle is never used as a target.
            int current_hashcode = win.GetHashCode();

            // GetAllWorkingArea fills list_workingArea_v. Those values are always candidates,
            // ahead of any file data, and the Contains check keeps the cache free of duplicates.
            GetAllWorkingArea();
            foreach (double i in list_workingArea_v)
            {
                list.Add(i);
                if (list_alignmentHeightList.Contains(i) == false)
                {
                    list_alignmentHeightList.Add(i);
                }
            }

            try
            {
                if (needReadFile)
                {
                    string filter = (win.GetHashCode()).ToString();
                    if (File.Exists(win_position_file))
                    {
                        string[] arrSections = Util.ReadSections(win_position_file);
                        if (arrSections != null)
                        {
                            foreach (string section in arrSections)
                            {
                                string[] arrKeys = Util.ReadKeys(section, win_position_file);
                                if (arrKeys != null && arrKeys.Length > 0)
                                {
                                    // A section is skipped in three cases: it is this process's
                                    // pid in single-widget mode, it is named after this window's
                                    // hash, or it is not in list_process_exist_section. That last
                                    // list is rebuilt by DragDelta from running process ids just
                                    // before a refresh, so entries from processes that have exited
                                    // are ignored.
                                    if (bSingleWidgetApp == true && section == pid)
                                    {
                                        continue;
                                    }
                                    if (section == filter)
                                    {
                                        continue;
                                    }
                                    if (!list_process_exist_section.Contains(section))
                                    {
                                        continue;
                                    }
                                    string[] arrSet = Util.ReadKeyValuePairs(section, win_position_file);
                                    if (arrSet != null)
                                    {
                                        foreach (string set in arrSet)
                                        {
                                            // Each pair is expected as key=a,b,c,d. This method
                                            // takes the first two fields (for example,
                                            // "1234=100,50,900,650" contributes 100 and 50).
                                            // Fields that fail double.TryParse are skipped rather
                                            // than ending the read.
                                            string[] arrToken = set.Split('=');
                                            if (arrToken[0] == current_hashcode.ToString())
                                            {
                                                continue;
                                            }
                                            else
                                            {
                                                string[] rect = arrToken[1].Split(',');
                                                string l = rect[0];
                                                string t = rect[1];
                                                double ld = 0, td = 0;
                                                if (double.TryParse(l, out ld))
                                                {
                                                    list.Add(ld);
                                                    if (list_alignmentHeightList.Contains(ld) == false)
                                                    {
                                                        list_alignmentHeightList.Add(ld);
                                                    }
                                                }
                                                if (double.TryParse(t, out td))
                                                {
                                                    list.Add(td);
                                                    if (list_alignmentHeightList.Contains(td) == false)
                                                    {
                                                        list_alignmentHeightList.Add(td);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (double i in list_alignmentHeightList)
                    {
                        list.Add(i);
                    }
                }
            }
            catch (Exception e)
            {
            }

            return FindCloset(list, number);
        }

        /// <summary>
        /// Mirror of GetDetachWindowHorizontalCloset for vertical lines near a left or right
        /// coordinate. It uses list_alignmentWidthList and list_workingArea_h, and it reads the
        /// third and fourth fields of each rectangle, so "1234=100,50,900,650" contributes 900 and
        /// 650. Its cache, -1 result and section filters behave the same way.
        /// </summary>
        private double GetDetachWindowVerticalCloset(double number, bool needReadFile)
        {
            SortedSet<double> list = new SortedSet<double>();

            if (needReadFile)
            {
                list_alignmentWidthList.Clear();
            }
            else
            {
                foreach (double i in list_alignmentWidthList)
                {
                    list.Add(i);
                }
                return FindCloset(list, number);
            }

            // Same early -1 as the horizontal lookup. This comes after the width cache was
            // cleared, so later cached calls start from an empty set.
            if (!bSingleWidgetApp && ori_mdiContainer == null)
            {
                return -1;
            }
            System.Windows.Window win = System.Windows.Window.GetWindow(this);
            int current_hashcode = win.GetHashCode();

            GetAllWorkingArea();
            foreach(double i in list_workingArea_h)
            {
                list.Add(i);
                if (list_alignmentWidthList.Contains(i) == false)
                {
                    list_alignmentWidthList.Add(i);
                }
            }

            try
            {
                if (needReadFile)
                {
                    string filter = (win.GetHashCode()).ToString();
                    if (File.Exists(win_position_file))
                    {
                        string[] arrSections = Util.ReadSections(win_position_file);
                        if (arrSections != null)
                        {
                            foreach (string section in arrSections)
                            {
                                string[] arrKeys = Util.ReadKeys(section, win_position_file);
                                if (arrKeys != null && arrKeys.Length > 0)
                                {
                                    if (bSingleWidgetApp == true && section == pid)
                                    {
                                        continue;
                                    }
                                    if (section == filter)
                                    {
                                        continue;
                                    }
                                    if (!list_process_exist_section.Contains(section))
                                    {
                                        continue;
                                    }
                                    string[] arrSet = Util.ReadKeyValuePairs(section, win_position_file);
                                    if (arrSet != null)
                                    {
                                        foreach (string set in arrSet)
                                        {
                                            string[] arrToken = set.Split('=');
                                            if (arrToken[0] == current_hashcode.ToString())
                                            {
                                                continue;
                                            }
                                            else
                                            {
                                                // The third and fourth fields are used here, whereas
                                                // the horizontal lookup takes the first two.
                                                // Together the two lookups draw on all four fields
                                                // of each stored rectangle.
                                                string[] rect = arrToken[1].Split(',');
                                                string r = rect[2];
                                                string b = rect[3];
                                                double rd = 0, bd = 0;
                                                if (double.TryParse(r, out rd))
                                                {
                                                    list.Add(rd);
                                                    if (list_alignmentWidthList.Contains(rd) == false)
                                                    {
                                                        list_alignmentWidthList.Add(rd);
                                                    }
                                                }
                                                if (double.TryParse(b, out bd))
                                                {
                                                    list.Add(bd);
                                                    if (list_alignmentWidthList.Contains(bd) == false)
                                                    {
                                                        list_alignmentWidthList.Add(bd);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (double i in list_alignmentWidthList)
                    {
                        list.Add(i);
                    }
                }
            }
            catch (Exception e)
            {
            }

            return FindCloset(list, number);
        }

        /// <summary>
        /// Only raises IsDragMoveing. All positioning happens in DragDelta, and the flag is lowered
        /// again for this child and its group in DragCompleted.
        /// </summary>
        private void dragThumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            try
            {
                this.IsDragMoveing = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Warn, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Ends a drag. It clears the jump-out state and restores no-focus borders on the detached
        /// group windows. For each group member it clears IsDragMoveing, restores the no-focus
        /// border and sets full opacity, then gives this child the focus border and re-measures the
        /// container. A second, separate try block then empties both alignment caches and
        /// prev_drag_win, so the next drag over a detached window reloads positions from the file.
        /// </summary>
        private void dragThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            try
            {
                jump_out_maximized_mode = false;
                // NaN marks the offset as not yet captured. DragDelta tests for NaN to know that
                // the next delta after leaving maximized state must be recorded rather than
                // applied.
                jump_out_maximized_offset = new System.Windows.Point(double.NaN, double.NaN);

                if (this.IsDetach)
                {
                    if (detach_win != null)
                    {
                        var detach_group_window = detach_win.GetGroupOtherWindow(false);
                        foreach (DetachWindow child in detach_group_window)
                        {
                            child.SetBorderBrush(brush_no_focus);
                        }
                    }
                }
                // Restores the docked group members that DragDelta dimmed to 0.7 opacity and
                // recoloured with the group-button background. Borders are left alone in
                // single-widget mode because DragDelta does not recolour them there.
                foreach (MdiChild child in this.GetGroupOtherChildren(false))
                {
                    child.IsDragMoveing = false;
                    if (!bSingleWidgetApp)
                        child.BorderBrush = brush_no_focus;
                    child.Opacity = 1;
                }
                if (!bSingleWidgetApp)
                    BorderBrush = brush_focus;
                this.IsDragMoveing = false;

                this.Opacity = 1;
                this.Container.InvalidateSize();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Warn, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            try
            {
                this.list_alignmentHeightList.Clear();
                this.list_alignmentWidthList.Clear();
                prev_drag_win = "";
            }
            catch (Exception _e)
            {
            }
        }

        /// <summary>
        /// Applies one drag step, choosing a path by state. A maximized detached window is restored
        /// under the cursor. A maximized child that is detached, whether grouped or alone, moves
        /// its host window or window group, with edge snapping for the lone window. A normal
        /// detached child moves its host window freely. A docked child, with or without its group,
        /// is moved inside the container with edge snapping. Only the docked path reaches the
        /// group-button refresh and container re-measure at the end, because the other paths return
        /// early.
        /// </summary>
        private void dragThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                // After a maximized window jumps out, the thumb keeps reporting changes measured
                // from the original press point. The first delta is stored as an offset and
                // dropped, and later deltas subtract it. For example, if the first delta is (40,
                // 10) and a later one is (55, 12), the step applied is (15, 2).
                if(jump_out_maximized_mode)
                {
                    if(double.IsNaN(jump_out_maximized_offset.X) || double.IsNaN(jump_out_maximized_offset.Y))
                    {
                        jump_out_maximized_offset = new System.Windows.Point(e.HorizontalChange, e.VerticalChange);
                        return;
                    }
                    else
                    {
                        e = new DragDeltaEventArgs(e.HorizontalChange - jump_out_maximized_offset.X, e.VerticalChange - jump_out_maximized_offset.Y);
                    }
                    
                }

                if (this.isDetach)
                {
                    if (detach_win?.WindowState == WindowState.Maximized)
                    {
                        //換成另外一個視窗大小
                        if (Math.Abs(e.VerticalChange) > 5 || Math.Abs(e.HorizontalChange) > 5)
                        {
                            System.Drawing.Point mouse = System.Windows.Forms.Control.MousePosition;
                            System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromHandle(new System.Windows.Interop.WindowInteropHelper(detach_win).Handle);
                            System.Drawing.Rectangle rc = screen.WorkingArea;
                            PresentationSource source = PresentationSource.FromVisual(detach_win);
                            // M11 of TransformFromDevice scales device pixels to
                            // device-independent units. For example, at 125 percent scaling M11 is
                            // 0.8, so a 1920-pixel working area gives a rcWidth of 1536.
                            // Non-primary screens are treated as unscaled.
                            double dpi = source == null || source.CompositionTarget == null ? 1.0 : source.CompositionTarget.TransformFromDevice.M11;
                            if(screen.Primary != true)
                            {
                                dpi = 1.0;
                            }
                            int rcWidth = (int)Math.Floor(rc.Width * dpi);
                            double window_left = 0;
                            // The window is placed so the cursor keeps a proportional grip. On the
                            // right half of the screen the cursor sits two thirds across the
                            // restored width, and the right edge is clamped to the working area.
                            // On the left half it sits one third across, and the left edge is
                            // clamped. For example, with rc.X 0, rcWidth 1920 and width 600, a
                            // cursor at 1800 gives 1400, which is clamped to 1320.
                            if (mouse.X > (rc.X + rcWidth / 2))
                            {
                                window_left = mouse.X - detach_win.BeforeFitScreenWidth / 1.5;
                                if (window_left + detach_win.BeforeFitScreenWidth > (rc.X + rcWidth))
                                {
                                    window_left = (rc.X + rcWidth) - detach_win.BeforeFitScreenWidth;
                                }
                            }
                            else
                            {
                                window_left = mouse.X - detach_win.BeforeFitScreenWidth / 3.0;
                                if (window_left < rc.X)
                                {
                                    window_left = rc.X;
                                }
                            }

                            // Other windows in a detached group are restored to their stored
                            // normal size and keep their layout relative to this window. Each is
                            // shifted by the same offset from its stored normal position that this
                            // window gets, so the group stays intact when it jumps out.
                            if(detach_win.IsGroupDetachWindow)
                            {
                                List<DetachWindow> real_group_other_window = detach_win.GetGroupOtherWindow(false);
                                double offset_x = window_left - detach_win.WindowNormalLeft;
                                double offset_y = mouse.Y - detach_win.WindowNormalTop;
                                foreach (var otherDetachWin in real_group_other_window)
                                {
                                    otherDetachWin.Height = otherDetachWin.WindowNormalHeight;
                                    otherDetachWin.Width = otherDetachWin.WindowNormalWidth;
                                    otherDetachWin.Left = otherDetachWin.WindowNormalLeft + offset_x;
                                    otherDetachWin.Top = otherDetachWin.WindowNormalTop + offset_y;
                                    otherDetachWin.WindowState = WindowState.Normal;
                                }
                            }

                            detach_win.Height = detach_win.WindowNormalHeight;
                            detach_win.Width = detach_win.WindowNormalWidth;
                            detach_win.Left = window_left;
                            detach_win.Top = mouse.Y;
                            detach_win.WindowState = WindowState.Normal;
                            // This must be set after restoring, so the next delta is captured as
                            // the offset described above and not applied relative to the old
                            // maximized origin.
                            jump_out_maximized_mode = true;
                        }
                        // The method returns whether or not the threshold was passed, so a
                        // maximized detached window never reaches the move logic below.
                        return;
                    }
                }

                if (WindowState == WindowState.Maximized)
                {
                    if(this.IsDetach)
                    {
                        // The group's windows take the group-button colour while moving. This
                        // window's own border is recoloured only if there is at least one other
                        // group window, and never in single-widget mode.
                        List<DetachWindow> group_otherwin = new List<DetachWindow>();
                        if (detach_win != null)
                        {
                            group_otherwin = detach_win.GetGroupOtherWindow(false);
                            foreach (var child in group_otherwin)
                            {
                                child.SetBorderBrush(groupButton.Background);
                            }
                            if (group_otherwin.Count > 0)
                            {
                                if (!bSingleWidgetApp)
                                    BorderBrush = groupButton.Background;
                            }
                        }
                        // While the height is fitted to the screen, vertical movement is ignored.
                        // A downward delta above 30 releases the fit: the stored height is
                        // restored, and for a group every other window takes the new actual height
                        // and its MdiChild loses the fit flag. Smaller deltas keep only the
                        // horizontal component.
                        if (IsFitScreenHeight)
                        {
                            if (e.VerticalChange > 30)
                            {
                                IsFitScreenHeight = false;
                                detach_win.Height = detach_win.BeforeFitScreenHeight;

                                if (detach_win?.IsGroupDetachWindow == true)
                                {
                                    var window = Window.GetWindow(this);

                                    // A window marked as a group detach window with no other group
                                    // windows has its group button unchecked, and the method stops
                                    // without moving anything on this step.
                                    if (group_otherwin.Count == 0)
                                    {
                                        detach_win.groupButton.IsChecked = false;
                                        return;
                                    }

                                    foreach (var child in group_otherwin)
                                    {
                                        child.Height = detach_win.ActualHeight;
                                        if (child.MdiChild != null)
                                        {
                                            child.MdiChild.IsFitScreenHeight = false;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                e = new DragDeltaEventArgs(e.HorizontalChange, 0);
                            }
                        }
                        // For a detached group, each other window and this host window are shifted
                        // by the same raw delta, so the group moves rigidly with no snapping.
                        if (detach_win?.IsGroupDetachWindow == true)
                        {
                            if (group_otherwin.Count == 0)
                            {
                                detach_win.groupButton.IsChecked = false;
                                return;
                            }

                            var window = Window.GetWindow(this);

                            double offset_x = e.HorizontalChange;
                            double offset_y = e.VerticalChange;
                            foreach (var child in group_otherwin)
                            {
                                var newLeft = child.Left + offset_x;
                                var newTop = child.Top + offset_y;

                                child.Top = newTop;
                                child.Left = newLeft;
                            }

                            window.Top = window.Top + offset_y;
                            window.Left = window.Left + offset_x;
                        }
                        else
                        {
                            // A lone detached window snaps its four edges to lines collected from
                            // the working area and from other processes' windows in the position
                            // file.
                            Window thisWin = Window.GetWindow(this);
                            double newLeft = thisWin.Left + e.HorizontalChange;
                            double newTop = thisWin.Top + e.VerticalChange;
                            bool performClosetUpdate = false;

                            try
                            {
                                var new_hashcode = thisWin.GetHashCode();
                                // The caches are reloaded only when the dragged host window
                                // changes, tracked by its hash string in prev_drag_win. Later
                                // deltas in the same drag then use the cached lines instead of
                                // re-reading the file.
                                if (new_hashcode.ToString() != prev_drag_win)
                                {
                                    this.list_alignmentHeightList.Clear();
                                    this.list_alignmentWidthList.Clear();
                                    new_hashcode = thisWin.GetHashCode();
                                    prev_drag_win = new_hashcode.ToString();
                                    performClosetUpdate = true;
                                }
                            }
                            catch (Exception _e)
                            {
                            }

                            double st_item_height = this.Height;
                            double st_item_width = this.Width;
                            // In single-widget mode the extent used for the bottom and right edges
                            // is the main window's size, not this child's size.
                            if (bSingleWidgetApp)
                            {
                                st_item_height = Prop.MainWindow.Height;
                                st_item_width = Prop.MainWindow.Width;
                            }
                            if(performClosetUpdate)
                            {
                                // Rebuilds the set of sections that belong to running processes.
                                // Section names are parsed as process ids and compared with the
                                // current process list, which the two lookups use to filter out
                                // stale entries.
                                this.list_process_exist_section.Clear();
                                
                                Process[] processlist = Process.GetProcesses();
                                string[] arrSections = Util.ReadSections(win_position_file);
                                if (arrSections != null)
                                {
                                    foreach (string section in arrSections)
                                    {
                                        string[] arrKeys = Util.ReadKeys(section, win_position_file);
                                        if (arrKeys != null && arrKeys.Length > 0)
                                        {
                                            if (processlist.Any(p => p.Id == int.Parse(section)))
                                            {
                                                this.list_process_exist_section.Add(section);
                                            }
                                        }
                                    }
                                }
                            }
                            
                            double updown_target_left_same = GetDetachWindowHorizontalCloset(newTop, performClosetUpdate);
                            double updown_target_right_same = GetDetachWindowHorizontalCloset(newTop + st_item_height, performClosetUpdate);
                            double leftright_target_up_same = GetDetachWindowVerticalCloset(newLeft, performClosetUpdate);
                            double leftright_target_down_same = GetDetachWindowVerticalCloset(newLeft + st_item_width, performClosetUpdate);
                            // Snapping runs only when none of the four lookups returned
                            // double.MaxValue. Otherwise the raw position is applied unchanged.
                            if (updown_target_left_same != double.MaxValue && updown_target_right_same != double.MaxValue && leftright_target_up_same != double.MaxValue && leftright_target_down_same != double.MaxValue)
                            {
                                double updown_left_diff = Math.Abs(newTop - updown_target_left_same);
                                double updown_right_diff = Math.Abs(newTop + st_item_height - updown_target_right_same);
                                double leftright_up_diff = Math.Abs(newLeft - leftright_target_up_same);
                                double leftright_down_diff = Math.Abs(newLeft + st_item_width - leftright_target_down_same);

                                // Per axis, only the nearer of the two edges is considered, and it
                                // snaps only within StickyDistance. For example, with newTop 103
                                // and a nearest line at 100, and the bottom at 403 with a nearest
                                // line at 420, the diffs are 3 and 17, so the top edge is tested
                                // and becomes 100 if 3 is under StickyDistance.
                                if (updown_left_diff < updown_right_diff)
                                {
                                    if (updown_left_diff < MdiChild.StickyDistance)
                                    {
                                        newTop = updown_target_left_same;
                                    }
                                }
                                else
                                {
                                    if (updown_right_diff < MdiChild.StickyDistance)
                                    {
                                        newTop = updown_target_right_same - st_item_height;
                                    }
                                }

                                if (leftright_up_diff < leftright_down_diff)
                                {
                                    if (leftright_up_diff < MdiChild.StickyDistance)
                                    {
                                        newLeft = leftright_target_up_same;
                                    }
                                }
                                else
                                {
                                    if (leftright_down_diff < MdiChild.StickyDistance)
                                    {
                                        newLeft = leftright_target_down_same - st_item_width;
                                    }
                                }
                            }

                            thisWin.Left = newLeft;
                            thisWin.Top = newTop;
                        }

                        if (detach_win != null)
                        {
                            // After a move of a maximized detached child, the group buttons are
                            // refreshed through the detach window, not through this child's
                            // container.
                            detach_win.UpdateAllGroupButton();
                        }
                    }
                    return;
                }
                else if (this.IsDetach)
                {
                    // A normal detached child moves its host window by the raw delta, with no
                    // snapping and no group handling.
                    Window thisWin = Window.GetWindow(this);
                    double newLeft = thisWin.Left + e.HorizontalChange;
                    double newTop = thisWin.Top + e.VerticalChange;

                    thisWin.Left = newLeft;
                    thisWin.Top = newTop;
                    return;
                }
                else
                {
                    // A docked child dims itself and its group members to 0.7 opacity during the
                    // drag. They also take the group-button colour, which this child does only
                    // when it actually has other members.
                    List<MdiChild> child = GetGroupOtherChildren(false);
                    foreach (MdiChild ch in child)
                    {
                        ch.Opacity = 0.7;
                        if (!bSingleWidgetApp)
                            ch.BorderBrush = groupButton.Background;
                    }
                    if (child.Count > 0)
                    {
                        if (!bSingleWidgetApp)
                            this.BorderBrush = groupButton.Background;
                    }
                    Opacity = 0.7;

                    double left = Position.X + e.HorizontalChange;
                    double top = Position.Y + e.VerticalChange;
                    // The proposed position is clamped at zero, so a docked child cannot be
                    // dragged past the container's top or left edge.
                    if (left < 0) left = 0;
                    if (top < 0) top = 0;

                    // When AdornerDragMoveMode is set, this handler only dims and recolours; no
                    // Position is written on this path.
                    if (!AdornerDragMoveMode)
                    {
                        if (child.Count > 0)
                        {
                            #region 頂端鎖定
                            // The group is snapped as one rectangle: the bounding box of this
                            // child and all members, shifted by the same step this child would
                            // take. Its width and height are kept as the distances between the old
                            // minima and maxima.
                            double top_min = this.Top;
                            double left_min = this.Left;
                            double bottom_max = this.Bottom;
                            double right_max = this.Right;

                            foreach (MdiChild ch in child)
                            {
                                if (ch.Top < top_min)
                                {
                                    top_min = ch.Top;
                                }
                                if (ch.Left < left_min)
                                {
                                    left_min = ch.Left;
                                }
                                if (ch.Bottom > bottom_max)
                                {
                                    bottom_max = ch.Bottom;
                                }
                                if (ch.Right > right_max)
                                {
                                    right_max = ch.Right;
                                }
                            }

                            double new_top_min = top_min + (top - this.Top);
                            double new_left_min = left_min + (left - this.Left);
                            double new_bottom_max = new_top_min + Math.Abs(top_min - bottom_max);
                            double new_right_max = new_left_min + Math.Abs(left_min - right_max);
                            #endregion

                            #region 下方鎖定
                            // The group list is passed to the two lookups, and the box's edges are
                            // snapped with the same nearer-edge rule and StickyDistance as a
                            // single child.
                            double group_updown_target_left_same = this.GetHorizontalCloset(new_top_min, child);
                            double group_updown_target_right_same = this.GetHorizontalCloset(new_top_min + Math.Abs(new_top_min - new_bottom_max), child);
                            double group_leftright_target_up_same = this.GetVerticalCloset(new_left_min, child);
                            double group_leftright_target_down_same = this.GetVerticalCloset(new_left_min + Math.Abs(new_left_min - new_right_max), child);

                            double group_updown_left_diff = Math.Abs(new_top_min - group_updown_target_left_same);
                            double group_updown_right_diff = Math.Abs(new_top_min + Math.Abs(new_top_min - new_bottom_max) - group_updown_target_right_same);
                            double group_leftright_up_diff = Math.Abs(new_left_min - group_leftright_target_up_same);
                            double group_leftright_down_diff = Math.Abs(new_left_min + Math.Abs(new_left_min - new_right_max) - group_leftright_target_down_same);

                            if (group_updown_left_diff < group_updown_right_diff)
                            {
                                if (group_updown_left_diff < MdiChild.StickyDistance)
                                {
                                    new_top_min = group_updown_target_left_same;
                                }
                            }
                            else
                            {
                                if (group_updown_right_diff < MdiChild.StickyDistance)
                                {
                                    new_top_min = group_updown_target_right_same - Math.Abs(new_top_min - new_bottom_max);
                                }
                            }

                            if (group_leftright_up_diff < group_leftright_down_diff)
                            {
                                if (group_leftright_up_diff < MdiChild.StickyDistance)
                                {
                                    new_left_min = group_leftright_target_up_same;
                                }
                            }
                            else
                            {
                                if (group_leftright_down_diff < MdiChild.StickyDistance)
                                {
                                    new_left_min = group_leftright_target_down_same - Math.Abs(new_left_min - new_right_max);
                                }
                            }
                            #endregion

                            // The snapped box's shift from its old corner becomes the offset
                            // applied to every member. This keeps the members' relative layout
                            // exactly.
                            double group_left_offset = new_left_min - left_min;
                            double group_top_offset = new_top_min - top_min;

                            double min_container_top = child.Min(i => i.Top);
                            double min_container_left = child.Min(i => i.Left);

                            // If another member already touches or passes the left or top edge and
                            // the group is moving further that way, the offset is replaced by
                            // minus that member's coordinate. For example, a member at left 0 with
                            // offset -10 gives offset 0, so the group stops at the edge instead of
                            // being squashed.
                            if (min_container_left <= 0 && group_left_offset <= 0)
                            {
                                group_left_offset = (-min_container_left);
                                left = this.Left + group_left_offset;
                            }
                            if (min_container_top <= 0 && group_top_offset <= 0)
                            {
                                group_top_offset = (-min_container_top);
                                top = this.Top + group_top_offset;
                            }

                            foreach (MdiChild ch in child)
                            {
                                // Only members still flagged as grouped with this child's group id
                                // are moved, even though the others in the list were dimmed above.
                                if (ch.IsGroupMdiChild && ch.MdiChildGroupId == this.MdiChildGroupId)
                                {
                                    double chNewLeft = ch.Left + group_left_offset;
                                    double chNewTop = ch.Top + group_top_offset;
                                    ch.Position = new System.Windows.Point(chNewLeft, chNewTop);
                                }
                            }

                            this.Position = new System.Windows.Point(this.Left + group_left_offset, this.Top + group_top_offset);
                        }
                        else
                        {
                            // A single docked child passes null, meaning no group list, and snaps
                            // its own four edges with the nearer-edge rule within StickyDistance.
                            double updown_target_left = this.GetHorizontalCloset(top, null);
                            double updown_target_right = this.GetHorizontalCloset(top + this.Height, null);
                            double leftright_target_up = this.GetVerticalCloset(left, null);
                            double leftright_target_down = this.GetVerticalCloset(left + this.Width, null);

                            double updown_left_diff = Math.Abs(top - updown_target_left);
                            double updown_right_diff = Math.Abs(top + this.Height - updown_target_right);
                            double leftright_up_diff = Math.Abs(left - leftright_target_up);
                            double leftright_down_diff = Math.Abs(left + this.Width - leftright_target_down);

                            if (updown_left_diff < updown_right_diff)
                            {
                                if (updown_left_diff < MdiChild.StickyDistance)
                                {
                                    top = updown_target_left;
                                }
                            }
                            else
                            {
                                if (updown_right_diff < MdiChild.StickyDistance)
                                {
                                    top = updown_target_right - this.Height;
                                }
                            }

                            if (leftright_up_diff < leftright_down_diff)
                            {
                                if (leftright_up_diff < MdiChild.StickyDistance)
                                {
                                    left = leftright_target_up;
                                }
                            }
                            else
                            {
                                if (leftright_down_diff < MdiChild.StickyDistance)
                                {
                                    left = leftright_target_down - this.Width;
                                }
                            }

                            this.Position = new System.Windows.Point(left, top);
                        }
                    }
                }
                // Group visibility depends on adjacency, so it is recomputed after every docked
                // move, before the container re-measures for the new layout.
                UpdateAllGroupButton();
                Container.InvalidateSize();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Warn, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Keeps the Canvas placement in step with the Position property. Negative coordinates are
        /// clamped to zero, and an unchanged value does nothing.
        /// </summary>
        private static void PositionValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue.Equals(e.OldValue))
                return;

            MdiChild mch = (MdiChild)sender;
            Point pt = (Point)e.NewValue;
            Canvas.SetTop(mch, (pt.Y < 0) ? 0 : pt.Y);
            Canvas.SetLeft(mch, (pt.X < 0) ? 0 : pt.X);
        }

        /// <summary>
        /// Turns changes to the focus property into routed focus events. On true, keyboard focus is
        /// moved to the child's content through the dispatcher at ApplicationIdle, so it happens
        /// after pending work has finished. GotFocusEvent is raised at once, before that queued
        /// focus call runs. On false only LostFocusEvent is raised.
        /// </summary>
        private static void FocusedValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue.Equals(e.OldValue))
                return;

            MdiChild child = (MdiChild)sender;
            if ((bool)e.NewValue)
            {
                child.Dispatcher.BeginInvoke((Func<IInputElement, IInputElement>)Keyboard.Focus,
                      System.Windows.Threading.DispatcherPriority.ApplicationIdle, child.Content);

                child.RaiseEvent(new RoutedEventArgs(GotFocusEvent, child));
            }
            else
            {
                child.RaiseEvent(new RoutedEventArgs(LostFocusEvent, child));
            }
        }

        /// <summary>
        /// Collapses or expands the title area when AutoHideTitle is set, and does nothing while
        /// the child is minimized. Row 0 of the template's MainGrid is set to 30 or 2 units, and
        /// the buttons panel and header content are shown or hidden. Each named template part that
        /// is missing is skipped.
        /// </summary>
        public void ShowHideTitleBar(bool show)
        {
            try
            {
                if (this.WindowState == WindowState.Minimized)
                    return;
                if (!AutoHideTitle)
                    return;

                var mainGrid = (Grid)Template.FindName("MainGrid", this);
                var buttonsPanel = (StackPanel)Template.FindName("ButtonsPanel", this);
                if (mainGrid != null && buttonsPanel != null)
                {
                    if (show)
                    {
                        mainGrid.RowDefinitions[0].Height = new GridLength(30);
                        buttonsPanel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Hidden rather than Collapsed keeps the panel's layout slot, while the
                        // 2-unit row leaves only a thin strip at the top of the child.
                        mainGrid.RowDefinitions[0].Height = new GridLength(2);
                        buttonsPanel.Visibility = Visibility.Hidden;
                    }
                }
                var headerContent = (Grid)Template.FindName("HeaderContent", this);
                if (headerContent != null)
                {
                    if (show)
                    {
                        headerContent.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        headerContent.Visibility = Visibility.Hidden;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}

/*
 * Holds the tab contents and window-state behavior of one MDI child window. AddContent keeps three
 * parallel lists in step by index: the List<MenuContext> in Tag, RegionTypeList and ItemsSource.
 * The two dock methods move entries between children through those same indexes.
 * Dependency-property callbacks set the visibility of the minimize, maximize and close buttons.
 * WindowStateValueChanged works out a target position, size and opacity, then applies it (animated
 * or directly) and carries maximize or restore across group siblings. Appended title and mask
 * content is attached here, or its attachment is deferred until its ContentControl loads.
 */
using I4Framework;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using static I4Framework.Define;

namespace WPF.MDI {
  /// <summary>
  /// Represents a child window of a MDI layout. Instances of this class cann
  /// be set as the datacontext of the current window/ user control. The
  /// this instance of this class would be the container for the current
  /// window. 
  /// </summary>
  public partial class MdiChild: Control, IMdiWindow {

    /// <summary>
    /// Tab index saved when minimizing; -1 means none has been saved, so restoring leaves the
    /// selection alone.
    /// </summary>
    private int minimizedSelectedIndex = -1;
    /// <summary>
    /// Minimum size held while minimized; 0 means none saved, and the Normal case then reads
    /// MenuContext minimums instead.
    /// </summary>
    private double minimizedMinWidth;
    private double minimizedMinHeight;

    /// <summary>
    /// Tag must be null or a List&lt;MenuContext&gt;: any other Tag makes the cast give null, and
    /// Add then throws. Entry i of Tag, RegionTypeList and ItemsSource describe the same tab, and
    /// OnDockAsDocument2 removes from all three at one index.
    /// </summary>
    public void AddContent(FrameworkElement frameworkElement, MenuContext menuContext) {
      // Only a non-empty group overwrites the current one, so the last non-empty RegionTypeGroup
      // added wins and empty ones never clear it.
      if (!String.IsNullOrEmpty(menuContext.RegionTypeGroup)) {
        RegionTypeGroup = menuContext.RegionTypeGroup;
      }
      List<MenuContext> menuCtxList = null;
      if (Tag == null) {
        menuCtxList = new List<MenuContext>();
      } else {
        menuCtxList = Tag as List<MenuContext>;
      }
      menuCtxList.Add(menuContext);
      Tag = menuCtxList;
      if (RegionTypeList != null) {
        RegionTypeList.Add(menuContext.RegionType);
      }
      ItemsSource.Add(frameworkElement);
    }

    /// <summary>
    /// 讓mdiChild活化,以當前的theme來設定色系,否則焦點的mdiChild色系
    /// </summary>
    public void Focus() {
      // Detached windows and single-widget apps keep their border brush; only the container
      // bookkeeping and the event below still run.
      if (!isDetach && !bSingleWidgetApp) {
        BorderBrush = brush_focus; // Colors.Yellow;
      }

      // A child not yet in a container is neither made active nor announced.
      if (Container != null) {
        Container.ActiveMdiChild = this;        
        EventPlatformArgs args = new EventPlatformArgs(this, guid);
        args.Args = this;
        setMdiChildFocusEventPlatform.Publish(args);
      }
    }

    /// <summary>
    /// Both callbacks below mirror each other. Turning a box on re-shows both buttons only when the
    /// other button is currently not visible. Turning it off hides both only when the other button
    /// is also disabled. Hidden keeps the buttons' layout space.
    /// </summary>
    private static void MinimizeBoxValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
      MdiChild mdiChild = (MdiChild)sender;
      bool hasMinimizeButton = (bool)e.NewValue;
      if (hasMinimizeButton) {
        bool isMaximizeButtonVisible = true;
        // In a single-widget app the maximize button is never consulted, so
        // isMaximizeButtonVisible stays true and visibility is left untouched.
        if (mdiChild.maximizeButton != null && !bSingleWidgetApp) {
          isMaximizeButtonVisible = mdiChild.maximizeButton.Visibility == Visibility.Visible;
        }
        
        if (mdiChild.minimizeButton != null) {
          mdiChild.minimizeButton.IsEnabled = true;
        }
        if (!isMaximizeButtonVisible) {
          if (mdiChild.minimizeButton != null) {
            mdiChild.minimizeButton.Visibility = Visibility.Visible;
          } 
          // A detached window never gets its maximize button shown back from here.
          if (mdiChild.maximizeButton != null && !bSingleWidgetApp && mdiChild.isDetach == false) {
            mdiChild.maximizeButton.Visibility = Visibility.Visible;
          }
        }
      }
      else {
        bool isMaximizeButtonVisible = true;
        // Off-branch tests IsEnabled, not Visibility: e.g. maximize disabled but visible still
        // counts as "not visible" and both buttons get hidden.
        if (mdiChild.maximizeButton != null) {
          isMaximizeButtonVisible = mdiChild.maximizeButton.IsEnabled;
        }

        if (mdiChild.minimizeButton != null) {
          mdiChild.minimizeButton.IsEnabled = false;          
        }
        if (!isMaximizeButtonVisible) {
          if (mdiChild.minimizeButton != null) {
            mdiChild.minimizeButton.Visibility = Visibility.Hidden;
          }
          if (mdiChild.maximizeButton != null) {
            mdiChild.maximizeButton.Visibility = Visibility.Hidden;
          }
        }
      }
    }
    /// <summary>
    /// Same rules as MinimizeBoxValueChanged with the two buttons swapped; here the detach state is
    /// not checked before re-showing maximize.
    /// </summary>
    private static void MaximizeBoxValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
      MdiChild mdiChild = (MdiChild)sender;
      bool hasMaximizeButton = (bool)e.NewValue;
      if (hasMaximizeButton) {
        bool isMinimizeButtonVisible = true;
        if (mdiChild.minimizeButton != null) {
          isMinimizeButtonVisible = mdiChild.minimizeButton.Visibility == Visibility.Visible;
        }
        if (mdiChild.maximizeButton != null) {
          mdiChild.maximizeButton.IsEnabled = true;
        }
        if (!isMinimizeButtonVisible) {
          if (mdiChild.minimizeButton != null) {
            mdiChild.minimizeButton.Visibility = Visibility.Visible;
          }           
          if (mdiChild.maximizeButton != null && !bSingleWidgetApp) {
            mdiChild.maximizeButton.Visibility = Visibility.Visible;
          }
        }
      }
      else {
        bool isMinimizeButtonVisible = true;
        if (mdiChild.minimizeButton != null) {
          isMinimizeButtonVisible = mdiChild.minimizeButton.IsEnabled;
        }

        if (mdiChild.maximizeButton != null) {
          mdiChild.maximizeButton.IsEnabled = false;
        }
        if (!isMinimizeButtonVisible) {
          if (mdiChild.minimizeButton != null) {
            mdiChild.minimizeButton.Visibility = Visibility.Hidden;
          }
          if (mdiChild.maximizeButton != null) {
            mdiChild.maximizeButton.Visibility = Visibility.Hidden;
          }
        }
      }
    }
    /// <summary>
    /// Close uses Collapsed rather than Hidden, so its space in the header is released when the box
    /// is turned off.
    /// </summary>
    private static void CloseBoxValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
      MdiChild mdiChild = (MdiChild)sender;
      bool hasCloseButton = (bool)e.NewValue;
      if (hasCloseButton) {
        if (mdiChild.closeButton != null && mdiChild.closeButton.Visibility != Visibility.Visible) {
          mdiChild.closeButton.Visibility = Visibility.Visible;
        }
      } else {
        if (mdiChild.closeButton != null && mdiChild.closeButton.Visibility == Visibility.Visible) {
          mdiChild.closeButton.Visibility = Visibility.Collapsed;
        }        
      }
    }

    /// <summary>
    /// Central state transition: each case fills newPosition, newWidth, newHeight and newOpacity,
    /// then one shared tail applies them and notifies WindowStateChanged.
    /// </summary>
    private static void WindowStateValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
      // Boxed enum values are compared with Equals, so setting the same state again does nothing.
      if (e.NewValue.Equals(e.OldValue)) return;
      MdiChild mdiChild = (MdiChild)sender;
      MdiContainer mdiContainer = mdiChild.Container;
      WindowState oldState = (WindowState)e.OldValue;
      WindowState newState = (WindowState)e.NewValue;
      // Saved before any work so other code can tell where the window came from, even if a later
      // step throws.
      mdiChild.previousWindowState = oldState;

      // Adjust Max Window's Horizontal and Vertical Scroll bar
      if (oldState == WindowState.Maximized
        && mdiContainer.ActiveMdiChild != null && mdiContainer.ActiveMdiChild.WindowState != WindowState.Maximized) {
        //Maximized 轉別的情境要還原Scroll bar
        Grid containerContent = (Grid)mdiContainer.Content;
        // Requires the container's Content to be a Grid with a ScrollViewer as its second child;
        // otherwise the cast throws.
        ScrollViewer scrollViewContainer = (ScrollViewer)containerContent.Children[1];
        scrollViewContainer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        scrollViewContainer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
      }
      //視窗變小或隱藏,

      if (oldState == WindowState.Minimized) {
        // Remembers where the minimized header strip sat before it leaves that state.
        mdiChild.minimizedPosition = mdiChild.Position;
      }

      bool animate = true;

      if (newState != WindowState.Minimized) {
        // Any state but Minimized needs the real content, so it is loaded before the window grows
        // visible.
        mdiChild.LoadRealContent();
      }

      // NaN marks a dimension the case did not set; the direct-assignment path below skips NaN
      // sizes.
      double newWidth = Double.NaN;
      double newHeight = Double.NaN;
      double newOpacity = 1;
      Point newPosition = new Point(0, 0);


      switch (newState) {
        case WindowState.Normal:
        mdiChild.ClearPreviewBox();
        // Index taken before the saved selection is reapplied, so the MenuContext minimums below
        // use the selection at entry; -1 skips them.
        int mdiChild_PART_TabControl_selectedINdex = mdiChild.PART_TabControl.SelectedIndex;
        // Minimizing deselects the tab and saves its index in this window's minimizedSelectedIndex.
        // That index is reapplied here only when nothing is selected now.
        if (mdiChild.PART_TabControl.SelectedIndex < 0 && mdiChild.minimizedSelectedIndex >= 0) {
          mdiChild.PART_TabControl.SelectedIndex = mdiChild.minimizedSelectedIndex;
        }
        // Returns to the rectangle saved when last leaving Normal; a zero width or height there
        // leaves that size as NaN.
        newPosition = new Point(mdiChild.originalDimension.X, mdiChild.originalDimension.Y);
        if (mdiChild.minimizedMinWidth > 0) {
          mdiChild.MinWidth = mdiChild.minimizedMinWidth;
        } else if (mdiChild.Tag != null) {
          List<MenuContext> menuContexts = mdiChild.Tag as List<MenuContext>;
          if (menuContexts != null) {
            if (mdiChild_PART_TabControl_selectedINdex >= 0 && menuContexts[mdiChild_PART_TabControl_selectedINdex].MinWidth > 0) {
              mdiChild.MinWidth = menuContexts[mdiChild_PART_TabControl_selectedINdex].MinWidth;
            }            
          }
        }
        if(mdiChild.minimizedMinHeight > 0) {
          mdiChild.MinHeight = mdiChild.minimizedMinHeight;
        } else if (mdiChild.Tag != null) {
          List<MenuContext> menuContexts = mdiChild.Tag as List<MenuContext>;
          if (menuContexts != null) {
            if (mdiChild_PART_TabControl_selectedINdex >= 0 && menuContexts[mdiChild_PART_TabControl_selectedINdex].MinWidth > 0) {
              mdiChild.MinHeight = menuContexts[mdiChild_PART_TabControl_selectedINdex].MinHeight;
            }            
          }
        }
        mdiChild.MinWidth = 100;
        mdiChild.MinHeight = 100;
        if (mdiChild.originalDimension.Width > 0) {
          newWidth = mdiChild.originalDimension.Width;
        }
        if (mdiChild.originalDimension.Height > 0) {
          newHeight = mdiChild.originalDimension.Height;
        }
        newOpacity = 1;
        
        if(mdiChild.need_show_Header_selectedTitle) {
          mdiChild.ShowSelectedTitle();
        }
        if (mdiChild.detachButton != null) {
          mdiChild.detachButton.Visibility = Visibility.Visible;
        }
        break;
        case WindowState.Minimized:          
        // Deselecting the tab while minimized; the index is kept per window so Normal or Maximized
        // can restore it.
        if (mdiChild.PART_TabControl != null && mdiChild.PART_TabControl.SelectedIndex >= 0) {
          ori_selectedInedx = mdiChild.PART_TabControl.SelectedIndex;
          mdiChild.minimizedSelectedIndex = mdiChild.PART_TabControl.SelectedIndex;
          mdiChild.PART_TabControl.SelectedIndex = -1;
        }
        // Only a Normal window's rectangle is saved, so Maximized to Minimized keeps the earlier
        // Normal rectangle for the later restore.
        if (oldState == WindowState.Normal) {
          if (mdiChild.ActualWidth > 0 && mdiChild.ActualHeight > 0) {
            mdiChild.originalDimension = new Rect(mdiChild.Position.X, mdiChild.Position.Y, mdiChild.ActualWidth, mdiChild.ActualHeight);
          }
        }
        // The current minimum sizes are saved for this window and then lowered, so that the 180 by 29
        // header strip fits.
        ori_MinWidth = mdiChild.MinWidth;
        // The ori_ values hold the same sizes as minimizedMinWidth/Height; restore reads the
        // per-window pair.
        ori_MinHeight = mdiChild.MinHeight;
        mdiChild.minimizedMinWidth = mdiChild.MinWidth;
        mdiChild.minimizedMinHeight = mdiChild.MinHeight;
        mdiChild.MinWidth = 180;
        mdiChild.MinHeight = 29;
        double y = 0;
        // Example: container 1180 wide gives (1180 - 180) * 0.8 = 800; a container narrower than
        // 180 goes negative and is clamped to 0.
        double x = mdiContainer.ActualWidth - 180;
        x *= 0.8;
        if (x < 0) x = 0;
        newPosition = new Point(x, y) ; // 視窗size收合時,給於顯示位置
        newWidth = 180;
        newHeight = 29;
        // Opacity 0 makes the strip invisible; the single-widget path also collapses it.
        newOpacity = 0;
        if (mdiChild.detachButton != null) {
          mdiChild.detachButton.Visibility = Visibility.Collapsed;
        }
        break;
        case WindowState.Maximized:
        mdiChild.ClearPreviewBox();
        // Same reselection as in Normal, guarded for a missing TabControl.
        if (mdiChild.PART_TabControl != null && mdiChild.PART_TabControl.SelectedIndex < 0 && mdiChild.minimizedSelectedIndex >= 0) {
          mdiChild.PART_TabControl.SelectedIndex = mdiChild.minimizedSelectedIndex;
        }
        if (oldState == WindowState.Normal) {
          if (mdiChild.ActualWidth > 0 && mdiChild.ActualHeight > 0) {
            mdiChild.originalDimension = new Rect(mdiChild.Position.X, mdiChild.Position.Y, mdiChild.ActualWidth, mdiChild.ActualHeight);
          }
        }
        // Unmaximize later returns to this state, whether Normal or Minimized.
        mdiChild.NonMaximizedState = oldState;
        if (mdiChild.IsDetach) {
          newPosition = new Point(0, 0);
          // At 100 or less the height stays NaN and is left unchanged. Otherwise the height is
          // container height minus TopPanel, e.g. 800 - 40 = 760.
          if (mdiContainer.ActualHeight > 100) {
            if (!Double.IsNaN(mdiContainer.ActualHeight) && mdiContainer.ActualHeight > 0) {
              newHeight = mdiContainer.ActualHeight - mdiContainer.TopPanel.ActualHeight;
            }
            else if (!Double.IsNaN(mdiContainer.Height) && mdiContainer.Height > 0) {
              newHeight = mdiContainer.Height - mdiContainer.TopPanel.ActualHeight;
            }
            else if (!Double.IsNaN(mdiContainer.MinHeight) && mdiContainer.MinHeight > 0) {
              newHeight = mdiContainer.MinHeight - mdiContainer.TopPanel.ActualHeight;
            }   
          }
          // A detached window takes the full container width with no scroll-bar allowance, and
          // keeps the default opacity of 1.
          newWidth = mdiContainer.ActualWidth;          
        } else {
          newPosition = new Point(0, 0);
          if (mdiContainer.ActualHeight > 100) {
            if (!Double.IsNaN(mdiContainer.ActualHeight) && mdiContainer.ActualHeight > 0) {
              newHeight = mdiContainer.ActualHeight - mdiContainer.TopPanel.ActualHeight;
            }
            else if (!Double.IsNaN(mdiContainer.Height) && mdiContainer.Height > 0) {
              newHeight = mdiContainer.Height - mdiContainer.TopPanel.ActualHeight;
            }
            else if (!Double.IsNaN(mdiContainer.MinHeight) && mdiContainer.MinHeight > 0) {
              newHeight = mdiContainer.MinHeight - mdiContainer.TopPanel.ActualHeight;
            }
          }
          // A canvas taller than the visible area shows a vertical scroll bar, so 14 is taken off
          // the width, e.g. 1200 becomes 1186, to keep the right border clear.
          if (mdiContainer.WindowCanvas.ActualHeight > mdiContainer.ActualHeight - mdiContainer.TopPanel.ActualHeight) { //fix 吸住Canvas最右邊界的時候,邊界會被scroll bar擋住
            //Canvas有scrollbar
            if (mdiContainer.ActualWidth - 14 > 0) {
              newWidth = mdiContainer.ActualWidth - 14;
            }
          } else {
            if (mdiContainer.ActualWidth > 0) {
              newWidth = mdiContainer.ActualWidth;
            }
          }
          newOpacity = 1;
        }        
        // Makes this child active before the container's scroll bars are reset and the event is
        // published.
        mdiChild.Focus();
        //Max Window Adjust Horizontal and Vertical Scroll bar
        Grid containerContent2 = (Grid)mdiContainer.Content;
        ScrollViewer scrollViewContainer2 = (ScrollViewer)containerContent2.Children[1];
        scrollViewContainer2.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        scrollViewContainer2.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        if (mdiChild.need_show_Header_selectedTitle) {
          mdiChild.ShowSelectedTitle();
        }
        if (mdiChild.detachButton != null && !mdiChild.IsDetach) {
          mdiChild.detachButton.Visibility = Visibility.Visible;
        }
        break;
      }
      
      if (bSingleWidgetApp) {
        // animate is always true here, so detached windows alone are placed directly instead of
        // over a 400 ms animation.
        if (animate && !mdiChild.IsDetach) {
          //location
          mdiChild.BeginAnimation(newPosition, newWidth, newHeight, newOpacity, 400);          
        } else {          
          mdiChild.Position = newPosition;
          if (!double.IsNaN(newWidth)) {
            mdiChild.Width = newWidth;
          }
          if (!double.IsNaN(newHeight)) {
            mdiChild.Height = newHeight;
          }
          mdiChild.Opacity = newOpacity;
          // The opacity of 0 set for Minimized collapses the window; Normal and Maximized use 1
          // and make it visible.
          if (newOpacity.AlmostEqual(0, 0.5)) {
            mdiChild.Visibility = Visibility.Collapsed;
          } else {
            mdiChild.Visibility = Visibility.Visible;
          }
        }
        // Single-widget apps return here, skipping the one-shot lock and all group propagation
        // below.
        mdiContainer.InvalidateSize();
        if (mdiChild.WindowStateChanged != null) {
          mdiChild.WindowStateChanged(oldState, newState);
        }
        return;
      }
      // Set on a group sibling just before its WindowState is changed. Its own callback then
      // consumes the flag and skips re-placing a window that was already animated to its scaled
      // rectangle.
      if (mdiChild.LockWindowSizeOnce) {
        mdiChild.LockWindowSizeOnce = false;
      } else {
        if (animate && !mdiChild.IsDetach) {
          //location          
          if (mdiChild.IsGroupMdiChild && !double.IsNaN(newWidth) && !double.IsNaN(newHeight) && newState != WindowState.Minimized && oldState != WindowState.Minimized) {
            // Group handling runs only when both sizes are known and neither the old nor the new
            // state is Minimized; other cases fall to the single-window path.
            List<MdiChild> others = mdiChild.GetGroupOtherChildren();
            if (newState == WindowState.Maximized) {
              Rect r = mdiChild.GetGroupBoundRect();
              // The group's bounding box is scaled to the maximized area. Example: bounds 600x400
              // at (100,50) and target 1200x760 give ratios 2 and 1.9. A member at (400,250) sized
              // 300x200 becomes (600,380) sized 600x380.
              double widthRatio = newWidth / r.Width;
              double heightRatio = newHeight / r.Height;
              mdiChild.maximizedDimension = new Rect((mdiChild.Left - r.Left) * widthRatio, (mdiChild.Top - r.Top) * heightRatio,
                                                       mdiChild.ActualWidth * widthRatio, mdiChild.ActualHeight * heightRatio);
              mdiChild.BeginAnimation(new Point(mdiChild.maximizedDimension.X, mdiChild.maximizedDimension.Y),
                                       mdiChild.maximizedDimension.Width, mdiChild.maximizedDimension.Height, newOpacity, 400);
              foreach (MdiChild otherMdiChild in others) {
                if (otherMdiChild.WindowState != mdiChild.WindowState) {
                  otherMdiChild.maximizedDimension = new Rect((otherMdiChild.Left - r.Left) * widthRatio, (otherMdiChild.Top - r.Top) * heightRatio,
                                                               otherMdiChild.ActualWidth * widthRatio, otherMdiChild.ActualHeight * heightRatio);
                  otherMdiChild.BeginAnimation(new Point(otherMdiChild.maximizedDimension.X, otherMdiChild.maximizedDimension.Y),
                                               otherMdiChild.maximizedDimension.Width, otherMdiChild.maximizedDimension.Height, newOpacity, 400);
                  // Each sibling's state is recorded under its hash code before its WindowState is
                  // set.
                  dict_mdi_winState[otherMdiChild.GetHashCode()] = WindowState.Maximized;
                  otherMdiChild.LockWindowSizeOnce = true;
                  // Setting the sibling's WindowState re-enters this callback for it; the lock
                  // above stops it from animating again.
                  otherMdiChild.WindowState = mdiChild.WindowState;
                }
              }
            }
            else if (newState == WindowState.Normal) {
              // No lock on restore, so each sibling's own callback animates it back to its own
              // saved Normal rectangle.
              mdiChild.BeginAnimation(newPosition, newWidth, newHeight, newOpacity, 400);
              foreach (MdiChild otherMdiChild in others) {
                if (otherMdiChild.WindowState != mdiChild.WindowState) {
                  dict_mdi_winState[otherMdiChild.GetHashCode()] = WindowState.Normal;
                  otherMdiChild.WindowState = mdiChild.WindowState;
                }
              }

            }
          } else {

            if (newState == WindowState.Maximized)
              mdiChild.maximizedDimension = new Rect(newPosition.X, newPosition.Y, newWidth, newHeight); // in fact, newHeight /newWidth shall be the same as mdiChild
            mdiChild.BeginAnimation(newPosition, newWidth, newHeight, newOpacity, 400,
                                      new Action(() => {
                                        // Group buttons are refreshed through the action handed to
                                        // BeginAnimation.
                                        mdiChild.UpdateAllGroupButton();
                                      }));
          }
        } else {          
          // Same group logic as above with duration 0, used for detached windows.
          if (mdiChild.IsGroupMdiChild && !double.IsNaN(newWidth) && !double.IsNaN(newHeight) && newState != WindowState.Minimized && oldState != WindowState.Minimized) {
            List<MdiChild> others = mdiChild.GetGroupOtherChildren();
            if (newState == WindowState.Maximized) {
              Rect r = mdiChild.GetGroupBoundRect();
              double widthRatio = newWidth / r.Width;
              double heightRatio = newHeight / r.Height;
              mdiChild.maximizedDimension = new Rect((mdiChild.Left - r.Left) * widthRatio, (mdiChild.Top - r.Top) * heightRatio,
                                                       mdiChild.ActualWidth * widthRatio, mdiChild.ActualHeight * heightRatio);
              mdiChild.BeginAnimation(new Point(mdiChild.maximizedDimension.X, mdiChild.maximizedDimension.Y),
                                       mdiChild.maximizedDimension.Width, mdiChild.maximizedDimension.Height, newOpacity, 0);
              foreach (MdiChild otherMdiChild in others) {
                if (otherMdiChild.WindowState != mdiChild.WindowState) {
                  otherMdiChild.maximizedDimension = new Rect((otherMdiChild.Left - r.Left) * widthRatio, (otherMdiChild.Top - r.Top) * heightRatio,
                                                               otherMdiChild.ActualWidth * widthRatio, otherMdiChild.ActualHeight * heightRatio);
                  otherMdiChild.BeginAnimation(new Point(otherMdiChild.maximizedDimension.X, otherMdiChild.maximizedDimension.Y),
                                               otherMdiChild.maximizedDimension.Width, otherMdiChild.maximizedDimension.Height, newOpacity, 0);
                  dict_mdi_winState[otherMdiChild.GetHashCode()] = WindowState.Maximized;
                  otherMdiChild.LockWindowSizeOnce = true;
                  otherMdiChild.WindowState = mdiChild.WindowState;
                }
              }
            }
            else if (newState == WindowState.Normal) {
              mdiChild.BeginAnimation(newPosition, newWidth, newHeight, newOpacity, 0);
              foreach (MdiChild otherMdiChild in others) {
                if (otherMdiChild.WindowState != mdiChild.WindowState) {
                  dict_mdi_winState[otherMdiChild.GetHashCode()] = WindowState.Normal;
                  otherMdiChild.WindowState = mdiChild.WindowState;
                }
              }
            }
          } else {
            if (newState == WindowState.Maximized)
              mdiChild.maximizedDimension = new Rect(newPosition.X, newPosition.Y, newWidth, newHeight); // in fact, newHeight /newWidth shall be theas mdiChild
            mdiChild.BeginAnimation(newPosition, newWidth, newHeight, newOpacity, 0,
                                      new Action(() => {
                                        mdiChild.UpdateAllGroupButton();
                                      }));
          }
        }
      }
      // Reached by every non-single-widget path, including a lock-consumed call, so the container
      // resizes and listeners always see old and new state.
      mdiContainer.InvalidateSize();
      mdiChild.WindowStateChanged?.Invoke(oldState, newState);
    }

    /// <summary>
    /// Shared change callback for appended-content properties; e.Property.Name ("TitleContent",
    /// "MaskContent") is passed on as the key for deferred attachment.
    /// </summary>
    static void AppendContentValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
      try {
        // Reference comparison: only assigning the same instance again is ignored.
        if (e.OldValue == e.NewValue) return;
        MdiChild mdiChild = sender as MdiChild;

        // The replaced value is disposed when it is disposable, so the old content is released
        // before the new one is attached.
        IDisposable disposable = e.OldValue as IDisposable;
        if (disposable != null) {
          disposable.Dispose();
          Func.SystemLogger(LogStatus.Info, null, "[AppendContentValueChanged] Dispose " + disposable.ToString() + " " + disposable.GetHashCode());
        }

        IMdiChildAppendContent mdiChildAppendContent = e.NewValue as IMdiChildAppendContent;
        if (mdiChildAppendContent != null) {
          mdiChildAppendContent.SetMdiWindow(mdiChild);

          //呼叫IMdiChildAppendContent的Method,如果需要與Mdi互動，可以Override此Method              
          mdiChildAppendContent.IsAppendContent = true;

          // Reads settings from the first MenuContext; a null or empty Tag throws here, and the
          // catch below logs it.
          List<MenuContext> m = mdiChild.Tag as List<MenuContext>;
          // Keys carry this child's hash code so receivers can tell which window a setting belongs
          // to; the two symbol-picker-merge options are sent only when merging is enabled.
          String messageKey = "EnableSymbolPickerMerge_" + mdiChild.GetHashCode().ToString();
          Trace.WriteLine("send " + messageKey);
        Func.SendMessage(mdiChild, MessageType.CenterChanged, m[0].EnableSymbolPickerMerge, "EnableSymbolPickerMerge_" + mdiChild.GetHashCode().ToString());
          if (m[0].EnableSymbolPickerMerge) {
            messageKey = "SymbolPickerMergePortfolio_" + mdiChild.GetHashCode().ToString() ;
            Trace.WriteLine("send " + messageKey);
            Func.SendMessage(mdiChild, MessageType.CenterChanged, m[0].SymbolPickerMergeUsePortfolio, "SymbolPickerMergePortfolio_" + mdiChild.GetHashCode().ToString());
            messageKey = "CheckSymbolPickerMerge_" + mdiChild.GetHashCode().ToString();            
            Trace.WriteLine("send " + messageKey);
            Func.SendMessage(mdiChild, MessageType.CenterChanged, m[0].CheckSymbolPickerMerge, "CheckSymbolPickerMerge_" + mdiChild.GetHashCode().ToString());
          }
          messageKey = "SymbolPickerFilterByTradableTime_" + mdiChild.GetHashCode().ToString();
          Trace.WriteLine("send " + messageKey);
          Func.SendMessage(mdiChild, MessageType.CenterChanged, m[0].SymbolPickerFilterByTradableTime, "SymbolPickerFilterByTradableTime_" + mdiChild.GetHashCode().ToString());
          if (m[0].EnableSymbolPickerShowMonth) {
            messageKey = "EnableSymbolPickerShowMonth_" + mdiChild.GetHashCode().ToString() ;
            Trace.WriteLine("send " + messageKey);
            Func.SendMessage(mdiChild, MessageType.CenterChanged, m[0].EnableSymbolPickerShowMonth, "EnableSymbolPickerShowMonth_" + mdiChild.GetHashCode().ToString());
          }          
        } else {
          // A value that is not append content may be a ContentControl wrapping it; attaching then
          // waits until it loads.
          mdiChild.GetMdiChildAppendContent(e.NewValue, e.Property.Name);
        }
      } catch (Exception ex) {      
        Func.SystemLogger(LogStatus.Error, null, ex.Message + System.Environment.NewLine + ex.StackTrace);
      }
    }

    /// <summary>
    /// Only ContentControls are handled; the property name is stored in their Tag for the Loaded
    /// handler to read back.
    /// </summary>
    private void GetMdiChildAppendContent(object obj, string tag) {
      if (obj == null) return;
      ContentControl controlTag = obj as ContentControl;
      if (controlTag != null) {
        controlTag.Tag = tag;
        controlTag.Loaded += ContentControl_Loaded;
      }

    }

    private void ContentControl_Loaded(object sender, EventArgs e) {
      ContentControl cc = sender as ContentControl;
      // Unsubscribed at once so each ContentControl is handled on its first load only.
      cc.Loaded -= ContentControl_Loaded;
      string key = cc.Tag.ToString();
      object obj = cc.Content;
      IMdiChildAppendContent newMdiChildAppendContent = obj as IMdiChildAppendContent;
      if (newMdiChildAppendContent != null) {
        // The content is detached from its wrapper before being assigned to the property, which
        // re-enters AppendContentValueChanged through its interface branch.
        cc.Content = null;
        if (key == "TitleContent") {          
          TitleContent = newMdiChildAppendContent;
        } else if (key == "MaskContent") {          
          MaskContent = newMdiChildAppendContent;
          // A mask first shown by "+" loads its content only now, after the add button looked for it.
          newMdiChildAppendContent.IsAddNewTab = is_from_btn_add;
          // While preparing, focus is left alone; otherwise it is set at ApplicationIdle, after
          // loading and layout settle.
          if (!IsPrepare) {
            this.Dispatcher.BeginInvoke(new Action(() => {
              newMdiChildAppendContent.SetFocus();
            }
             ), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
          }
        }
      } else {
        // Nested wrappers are unwrapped level by level with the same key until append content or a
        // non-ContentControl is found.
        GetMdiChildAppendContent(cc.Content, key);
      }
    }

    /// <summary>
    /// drag來源的child被drop在auto dock as document的area,請先在IsDragOverDockAsDocument設值
    /// </summary>
    /// <param name="from"></param>
    public void OnDockAsDocument(MdiChild from) {
      // A source is accepted if its selected region type is already present here, or else if both
      // children share the same non-empty RegionTypeGroup.
      if (!RegionTypeList.Contains(from.SelectedRegionType)) {
        //若有group資訊,是在同一個group下才行
        if (String.IsNullOrEmpty(RegionTypeGroup) || String.IsNullOrEmpty(from.RegionTypeGroup))
          return;
        if (RegionTypeGroup != from.RegionTypeGroup)
          return;
      }

      // The flag comes from CheckDragState and is reset at the end, so each drag accepts one drop.
      if (!IsDragOverDockAsDocument) return;
      //自己入帳
      foreach (FrameworkElement fe in from.ItemsSource) {
        // Each element is paired with the source MenuContext at its index, keeping the parallel
        // lists aligned in this child.
        int idx = from.ItemsSource.IndexOf(fe);
        List<MenuContext> ctx = from.Tag as List<MenuContext>;
        AddContent(fe, ctx[idx]);
        TabItem ti = PART_TabControl.ItemContainerGenerator.ContainerFromItem(fe) as TabItem;
        if (ti != null) {
          ti.IsSelected = true;
        }
      }
      //入帳完成後,清掉來源的frame clear
      from.ItemsSource.Clear();
      Container.Children.Remove(from);
      //active destination frame
      this.Focus();
      //停用
      IsDragOverDockAsDocument = false;
    }

    /// <summary>
    /// Moves the single dragged tab from the source child into this one, taking its custom header
    /// and tab colour entries with it.
    /// </summary>
    public void OnDockAsDocument2(DataObject dragData, MdiChild from) {
      //防呆
      FrameworkElement frameworkElement;
      try {
        frameworkElement= dragData.GetData("TabItem_Content") as FrameworkElement;
        //tabitem減掉
        int idx = from.PART_TabControl.SelectedIndex;
        if (idx >= 0) {
          //如果是groupchat改動，要key改widget
          ITempWidget tempWidget = frameworkElement as ITempWidget;
          if (tempWidget != null) {
            if (from.dict_customHeader.ContainsKey(tempWidget.RealContent)) {
              dict_customHeader[tempWidget.RealContent] = from.dict_customHeader[tempWidget.RealContent];
              from.dict_customHeader.Remove(tempWidget.RealContent);
            }
            if (from.dict_tabItemColorStatus.ContainsKey(tempWidget.RealContent)) {
              dict_tabItemColorStatus[tempWidget.RealContent] = from.dict_tabItemColorStatus[tempWidget.RealContent];
              from.dict_tabItemColorStatus.Remove(tempWidget.RealContent);
            }
          } else {
            if (from.dict_customHeader.ContainsKey(frameworkElement)) {
              dict_customHeader[frameworkElement] = from.dict_customHeader[frameworkElement];
              from.dict_customHeader.Remove(frameworkElement);
            }
            if (from.dict_tabItemColorStatus.ContainsKey(frameworkElement)) {
              dict_tabItemColorStatus[frameworkElement] = from.dict_tabItemColorStatus[frameworkElement];
              from.dict_tabItemColorStatus.Remove(frameworkElement);
            }
          }
          List<MenuContext> ctx = from.Tag as List<MenuContext>;
          ctx.RemoveAt(idx);
          from.Tag = ctx;
          from.RegionTypeList.RemoveAt(idx);          
          from.ItemsSource.Remove(frameworkElement);          
        }
        // Added here even when nothing was removed from the source.
        MenuContext menuContext = dragData.GetData("TabItem_MenuContext") as MenuContext;
        AddContent(frameworkElement, menuContext);

        // At ContextIdle the TabItem container for the new element has been generated, so its
        // context menu can be built.
        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() => { //進TabControl要刷一下
          try {
            TabItem ti = PART_TabControl.ItemContainerGenerator.ContainerFromItem(frameworkElement) as TabItem;
            if (ti != null) {
              CreateTabItemContextMenu(ti); //增加 柆除Attach,Detach      
            }
          } catch (Exception) { }
        }));        
      } catch (Exception ex) {
        Func.SystemLogger(LogStatus.Error, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
      }
    }

    /// <summary>
    /// Sets IsDragOverDockAsDocument from the pointer position. Both points are in this window's
    /// coordinates: e.g. a dock area at (20,30) sized 100x50 contains the pointer at (60,40).
    /// </summary>
    public void CheckDragState() {
      if (PART_DockAsDocument == null) return;
      Point dragPoint = Mouse.PrimaryDevice.GetPosition(this);
      //來源有可能在target的子元素裡,要取得轉換到MdiChild視窗上的點
      Point dockAsDocumentPoint = PART_DockAsDocument.TranslatePoint(new Point(0, 0), this);
      Rect dockAsDocumentBounds = new Rect(dockAsDocumentPoint.X, dockAsDocumentPoint.Y, PART_DockAsDocument.ActualWidth, PART_DockAsDocument.ActualHeight);
      IsDragOverDockAsDocument = dockAsDocumentBounds.Contains(dragPoint);
    }

    /// <summary>
    /// Raise helpers do nothing when no handler is attached.
    /// </summary>
    public void RaiseRemovedFromContainer() {
      if (RemovedFromContainer != null) RemovedFromContainer();
    }
    public void RaiseAddedToContainer() {
      if (AddedToContainer != null) AddedToContainer();
    }

    private void TabItemMouseDoubleClick(object sender, MouseButtonEventArgs e) {
      // Only a double click on a TextBlock shows its text.
      if (e.ClickCount == 2) {
        TextBlock tb = sender as TextBlock;
        if (tb != null) {
          MessageBox.Show(tb.Text);
        }
      }
    }

    /// <summary>
    /// Returns to the state saved when maximizing; other states are left as they are.
    /// </summary>
    internal void Unmaximize() {
      if (WindowState == WindowState.Maximized) {
        WindowState = NonMaximizedState;
      }
    }
  }
}

/*
 * A label strip for one chart component: hovering outlines it and swaps the close-button style,
 * and a left click opens that component's settings. Settings appear in one popup shared by all
 * strips, centred on the container's techcontrol, or in the component's own window when it returns
 * no setting items. The close button takes the component out of its container's lists, charts,
 * scales and messaging, then resets or clears the container's view. TC_Clear detaches this strip's
 * handlers, including the one on the shared popup, and drops its references. myPopup is a Popup
 * whose grid holds one content control at a time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Collections.Generic;
using TechLine.Components;
using TechLine.Components.Base;
using TechLine.Controller;
using I4Framework;
using System.Windows.Input;
using static I4Framework.Define;

namespace TechLine.Container
{
    /// <summary>
    /// InfoItemContainer.xaml 的互動邏輯
    /// </summary>
    public partial class InfoItemContainer : UserControl
    {
        /// <summary>
        /// Set by casting the constructor's parent with as, so it is null when the parent is not a
        /// TechLineContainer; btn_close_Click returns early in that case.
        /// </summary>
        private TechLineContainer container;
        public BaseControl m_techline;
        public bool showCloseButton = true;
        /// <summary>
        /// A single popup is shared by every label strip because it is static. Each instance adds
        /// its own Closed handler to it, and TC_Clear removes that handler.
        /// </summary>
        static myPopup m_Popup = new myPopup();

        /// <summary>
        /// True from a strip click until the shared popup next closes. Every strip's handler hears
        /// that Closed event, so this flag picks out the strip that opened it; it also keeps the
        /// border drawn on mouse leave while settings are shown.
        /// </summary>
        private bool showSetting = false;
        /// <summary>
        /// Fetched once in the constructor and used for the hover border and the settings frame; an
        /// as-cast, so it is null if the returned property is not a BaseProperty&lt;Brush&gt;.
        /// </summary>
        private BaseProperty<Brush> m_bordBrush;

        /// <summary>
        /// techline must not be null, because the brush lookup dereferences it before anything else
        /// can fail.
        /// </summary>
        public InfoItemContainer(UserControl parent, BaseControl techline)
        {
            InitializeComponent();
            this.MouseEnter += new MouseEventHandler(TechLineLabel_MouseEnter);
            this.MouseLeave += new MouseEventHandler(TechLineLabel_MouseLeave);
            btn_close.Click += new RoutedEventHandler(btn_close_Click);
            //一開始用setting那個齒輪被改掉只好單獨綁滑鼠左鍵事件
            this.MouseLeftButtonUp += new MouseButtonEventHandler(Setting_Click);

            container = parent as TechLineContainer;
            m_techline = techline;
            // "Black" is passed as the default argument of the global chart border colour lookup.
            m_bordBrush = m_techline.GetGlobalProperty(GlobalSettingType.BrushProperty, GlobalSettingKey.ChartBorderColor, "Black") as BaseProperty<Brush>;

            // Adds to a static popup, so the handler stays attached after this strip is dropped
            // unless TC_Clear removes it.
            m_Popup.Closed += new EventHandler(m_Popup_Closed);
            // The hand cursor marks the whole strip as clickable, since the left-button-up handler
            // is bound to the strip itself.
            this.Cursor = System.Windows.Input.Cursors.Hand;
        }

        /// <summary>
        /// Runs for every strip when the shared popup closes, but only the strip with showSetting
        /// set restores its button style, clears its border and asks the component to cache data
        /// keyed by this strip's Tag.
        /// </summary>
        private void m_Popup_Closed(object sender, EventArgs e)
        {
            if (showSetting)
            {
                showSetting = false;
                if (btn_close.IsHitTestVisible)
                {
                    btn_close.Style = (Style)Func.GetResource("InfoSettingButton", null);
                }
                line_border.BorderBrush = Brushes.Transparent;
                // Tag must be set by this point, since ToString is called on it.
                if (m_techline != null)
                    m_techline.TC_CacheData(this.Tag.ToString());
            }
        }

        /// <summary>
        /// Removing freshly created delegates works because delegate equality compares target and
        /// method, so each one matches the instance added in the constructor.
        /// </summary>
        public void TC_Clear()
        {
            this.MouseEnter -= new MouseEventHandler(TechLineLabel_MouseEnter);
            this.MouseLeave -= new MouseEventHandler(TechLineLabel_MouseLeave);
            btn_close.Click -= new RoutedEventHandler(btn_close_Click);
            this.MouseLeftButtonUp -= new MouseButtonEventHandler(Setting_Click);
            m_Popup.Closed -= new EventHandler(m_Popup_Closed);

            // After this, btn_close_Click returns at its null check and m_Popup_Closed skips the
            // cache call.
            container = null;
            m_techline = null;
        }

        /// <summary>
        /// itype 1 adds the item only when it is not already a child, so repeated calls cause no
        /// duplicates; any other value removes it, and removing an absent item changes nothing.
        /// </summary>
        public void setInfoItem(InfoItem item, int itype)
        {
            if (itype == 1)
            {
                if (!item_panel.Children.Contains(item))
                    item_panel.Children.Add(item);
            }
            else 
            {

                    item_panel.Children.Remove(item);
            }
        }

        /// <summary>
        /// Returns without anything when m_techline is null, for example after TC_Clear.
        /// </summary>
        private void Setting_Click(object sender, MouseButtonEventArgs e)
        {
            int index = container.techList.IndexOf(this);

            if (m_techline != null)
            {

                showSetting = true;
                var params_items = m_techline.TC_ShowSettingItem();
                // A null item list means the component has its own settings window, so the popup
                // is not used; showSetting stays set until the popup next closes.
                if (params_items == null)
                {
                    m_techline.TC_ShowSettingWindow();
                    return;
                }

                // This local shadows the container field, which is why the placement target below
                // reads this.container.
                BaseSetting container = new BaseSetting();
                container.m_techline = m_techline;
                container.border.BorderBrush= m_bordBrush.Value;
                container.CreateItems(params_items);

                m_Popup.PlacementTarget = this.container.techcontrol;
                // m_type records that the placement was already set, so Center is assigned only
                // once on the shared popup.
                if (m_Popup.m_type != 1)
                {
                    m_Popup.Placement = PlacementMode.Center;
                    m_Popup.m_type = 1;
                }
                // Replaces whatever settings another strip left in the popup.
                m_Popup.changeContent(container);
                m_Popup.IsOpen = true;

            }
        }

        /// <summary>
        /// Fires only through btn_close; the Tag on that button names the component to remove.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (container == null)
                    return;
                // The row is read before anything is removed, because TC_SetRowViewLimit needs the
                // container's row afterwards.
                int row = Grid.GetRow(container);
                //如果是帶 close 的按的是 close 跳到這裡
                container.techList.RemoveAt(container.techList.IndexOf(this));

                Button btn = sender as Button;
                // Cleared after use, so a second click finds no component to tear down.
                if (btn.Tag != null)
                {
                    BaseControl techline = btn.Tag as BaseControl;
                    if (techline != null)
                    {
                        container.Charts.Children.Remove(techline);
                        container.stackPanel_infoitem.Children.Remove(this);

                        container.mainControl.TC_RemoveComponent(techline);

                        Func.UnRegisterMessage(techline, container.mainControl.TC_GroupName);

                        // Scale canvases live on one side only, chosen by the container's
                        // m_isLeftScale.
                        if (!container.m_isLeftScale)
                            container.Scales_R.Children.Remove(techline.TC_ScaleInterface as Canvas);
                        else
                            container.Scales_L.Children.Remove(techline.TC_ScaleInterface as Canvas);

                        techline.TC_Close();
                    }
                    btn.Tag = null;
                }

                // With more than two children left in Charts, the row's view limit is reset and
                // change views are redrawn if any exist; otherwise the shared foundation and
                // background are cleared and lblInfo is shown.
                if (container.Charts.Children.Count > 2)
                {
                    container.mainControl.TC_SetRowViewLimit(row, true);
                    if (container.mainControl.TC_changeViews > 0)
                        container.mainControl.TC_DrawChangeViews();
                }
                else
                {
                    container.foundation.TC_ClearView();
                    container.background.TC_ClearView();
                    container.lblInfo.Visibility = System.Windows.Visibility.Visible;
                }

                // Called last, because the steps above still need container.
                TC_Clear();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.StackTrace);
            }
        }

        /// <summary>
        /// Leaving always restores the setting-button style, but keeps the border while this
        /// strip's settings are open.
        /// </summary>
        private void TechLineLabel_MouseLeave(object sender, MouseEventArgs e)
        {
            if (btn_close.IsHitTestVisible)
            {
                btn_close.Style = (Style)Func.GetResource("InfoSettingButton", null);
            }
            if (!showSetting)
            {
                line_border.BorderBrush = Brushes.Transparent;
            }
        }

        /// <summary>
        /// The border uses the configured chart border brush; the close style replaces the setting
        /// style only while the button accepts hits.
        /// </summary>
        private void TechLineLabel_MouseEnter(object sender, MouseEventArgs e)
        {
            line_border.BorderBrush = m_bordBrush.Value;
            if (btn_close.IsHitTestVisible)
            {
                btn_close.Style = (Style)Func.GetResource("InfoCloseButton", null);
            }
        }
    }
    public partial class myPopup : Popup
    {
        /// <summary>
        /// -1 until Setting_Click first sets placement, then 1.
        /// </summary>
        public int m_type = -1;
        public myPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clearing first keeps the grid to exactly one content control.
        /// </summary>
        public void changeContent(UserControl uc)
        {
            main_grid.Children.Clear();
            main_grid.Children.Add(uc);
        }

        /// <summary>
        /// Empties the grid but leaves the popup's open state and placement unchanged.
        /// </summary>
        public void TC_Clear()
        {
            main_grid.Children.Clear();
        }

    }
}

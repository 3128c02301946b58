using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using I4Framework;
using TechLine.Controller;

namespace TechApp
{
    /// <summary>
    /// The scroll bar under the trend charts: it moves the main control's view (TC_SetSlider) and every
    /// follower added with addMainControl along with it. Its range comes from the main control's
    /// "DataCount:total:inView" messages: on TC_ChangeSlider when bars load (newest bars in view), on TC_ZoomIn
    /// when a zoom sets the view ("DataCount:shift+inView:inView").
    /// </summary>
    public class ScrollControl : UserControl
    {
        private readonly ScrollBar scrollBar = new ScrollBar { Orientation = Orientation.Horizontal, Minimum = 0 };
        private readonly List<MultiMainControl> controls = new List<MultiMainControl>();

        public ScrollControl()
        {
            Content = scrollBar;
            scrollBar.Scroll += (sender, e) => Shift((int)(scrollBar.Maximum - scrollBar.Value));
        }

        private int dataCount;

        public void setMainControl(MultiMainControl mainControl)
        {
            controls.Insert(0, mainControl);
            Func.RegisterMessage(this, mainControl.TC_ChangeSlider);
            Func.RegisterMessage(this, mainControl.TC_ZoomIn);
        }

        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            string[] count = MsgData.ToString().Split(':');
            int first = int.Parse(count[1]), inView = int.Parse(count[2]);
            // The scroll value is the view's start; shift counts bars back from the newest one.
            int shift = 0;
            if (Group as string == controls[0].TC_ChangeSlider)
                dataCount = first;
            else
                shift = first - inView;
            scrollBar.Maximum = Math.Max(0, dataCount - inView);
            scrollBar.ViewportSize = inView;
            scrollBar.Value = Math.Max(0, scrollBar.Maximum - shift);
        }

        public void addMainControl(MultiMainControl follower)
        {
            controls.Add(follower);
        }

        public void setScrollHeight(double height)
        {
            scrollBar.Height = height;
        }

        private void Shift(int shift)
        {
            foreach (MultiMainControl control in controls)
                control.TC_SetSlider(shift, control.TC_ViewBarCount);
        }
    }
}

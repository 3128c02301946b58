using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using TechLine.Controller;

namespace TechApp
{
    /// <summary>
    /// The scroll bar under the trend charts: it moves the main control's view (TC_SetSlider) and every
    /// follower added with addMainControl along with it.
    /// </summary>
    public class ScrollControl : UserControl
    {
        private readonly ScrollBar scrollBar = new ScrollBar { Orientation = Orientation.Horizontal, Minimum = 0 };
        private readonly List<MultiMainControl> controls = new List<MultiMainControl>();

        public ScrollControl()
        {
            Content = scrollBar;
            scrollBar.Scroll += (sender, e) => Shift((int)scrollBar.Value);
        }

        public void setMainControl(MultiMainControl mainControl)
        {
            controls.Insert(0, mainControl);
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

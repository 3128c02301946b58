/*
 * Makes a Label behave as a clickable button. Click is raised on left-button release only if the
 * press also started on this label and the pointer did not leave it in between. The label keeps
 * the look of a plain Label and shows a hand cursor.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TechnologyChart.Controls
{
    public class LabelStyleButton:Label
    {
        #region Construct
        static LabelStyleButton()
        {
            // Points the default style key at Label, so the control picks up the ordinary Label
            // template rather than needing a style of its own.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LabelStyleButton), new FrameworkPropertyMetadata(typeof(Label)));
        }
        public LabelStyleButton()
        {
            this.MouseLeftButtonDown += new MouseButtonEventHandler(LabelStyleButton_MouseLeftButtonDown);
            this.MouseLeave += new MouseEventHandler(LabelStyleButton_MouseLeave);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(LabelStyleButton_MouseLeftButtonUp);
            this.Cursor = Cursors.Hand;
        }
        #endregion

        #region Function
        private bool isDown = false;
        private void LabelStyleButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.isDown = true;
        }
        private void LabelStyleButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // isDown is set by a press and cleared by MouseLeave, so pressing elsewhere or
            // dragging out and back before releasing raises no Click.
            if (this.isDown && null != Click)
            {
                Click(this, e);
            }
            this.isDown = false;
            // The release is marked handled whether or not Click fired, stopping further routing
            // of MouseLeftButtonUp.
            e.Handled = true;
        }
        private void LabelStyleButton_MouseLeave(object sender, MouseEventArgs e)
        {
            this.isDown = false;
        }
        #endregion

        #region Event

        public event RoutedEventHandler Click;
        #endregion
    }
}

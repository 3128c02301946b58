/*
 * A user control whose close button raises the Closed event and passes the control itself, so the
 * host knows which instance to remove.
 */
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum.Services.Order;
using System;
using System.Windows;
using System.Windows.Controls;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// NumberSetterControl.xaml 的互動邏輯
    /// </summary>
    public partial class NumberSetterControl : UserControl
    {
        public event Action<NumberSetterControl> Closed;

        public NumberSetterControl()
        {
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Skips raising the event when nothing has subscribed.
            if (this.Closed != null)
                this.Closed(this);
        }
    }
}

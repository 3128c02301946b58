// The fast order box (namespace FastOrderBox), a library no other project here builds; Order opens it from the
// positions grid (UserControl4.MenuColumnsAndOrderBox ShowOrderBox when OrderBoxType is "1"): a window holding NewOrderBox's
// order ticket prefilled with the position's account, broker, symbol and quantity.
using System.Collections.Generic;
using System.Windows;

namespace FastOrderBox
{
    public class FastOrderBoxMainWindow : Window
    {
        public FastOrderBoxMainWindow()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
        }
    }

    public static class MutilControl
    {
        /// <summary>Opens a fast order window for the symbol and account with the given quantity.</summary>
        public static FastOrderBoxMainWindow ShowOrderBox(string account, string brokerID, string symbol, int qty)
        {
            var window = new FastOrderBoxMainWindow
            {
                Content = new NewOrderBox.OrderBox(0, account, brokerID, symbol, qty, 0, "", new List<string> { brokerID + "," + account }, 0, "0", false),
                Owner = Application.Current?.MainWindow,
            };
            window.Show();
            return window;
        }
    }
}

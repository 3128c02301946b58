using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace OptionTrader.Charts
{
    /// <summary>The window the tech charts open in (its content is the chart control).</summary>
    public class TechChartWindow : Window
    {
        public TechChartWindow()
        {
            Title = Func.GetResource("OptionTrader.TechChart", "Tech Chart").ToString();
            Width = 900;
            Height = 600;
            // The panel keeps this window and shows it again on the next click: closing only hides it.
            Closing += (sender, e) => { e.Cancel = true; Hide(); };
        }
    }

    /// <summary>The intraday trend chart of the panel's button: it follows the symbol sent on "ChangeSymbol1", as the
    /// underlying's chart does (TargetQuote.ShowDayTrendChart).</summary>
    public class TechChart : UserControl
    {
        public TechChart()
        {
            if (Common.IsM2)
                Content = new TechApp.UserControl5("ChangeSymbol1", 0);
            else
                Content = new TechApp.UserControl4("ChangeSymbol1", Common.TCSystemName == "GALAXY" ? 1 : 0);
        }
    }
}

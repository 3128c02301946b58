using System.Windows;

namespace TechChart.Views
{
    /// <summary>
    /// The card the "no more data" marker opens: the history server has no bars before the first
    /// one shown. NoMoreDataAnnotationView opens it.
    /// </summary>
    public partial class NoMoreDataCard : Window
    {
        public NoMoreDataCard()
        {
            InitializeComponent();
            MessageText.Text = TechChartModule.LanguageSupport?.GetString("TechChart.NoMoreData");
        }
    }
}

using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace OptionTrader
{
    /// <summary>The order ticket of the strategy legs (OptionOrderBox) in a window of its own.</summary>
    public class OptionOrderBoxWindow : Window
    {
        public OptionOrderBoxWindow()
        {
            Title = Func.GetResource("OptionTrader.OrderBox", "Order").ToString();
            SizeToContent = SizeToContent.WidthAndHeight;
        }
    }

    /// <summary>The account's queries (history, statement) popped out of the order tabs.</summary>
    public class QueryWindow : Window
    {
        public QueryWindow()
        {
            Title = Func.GetResource("OptionTrader.Query", "Query").ToString();
            Width = 900;
            Height = 500;
            TabControl tabs = new TabControl();
            tabs.Items.Add(new TabItem { Header = Func.GetResource("OptionTrader.HistoryReport", "History"), Content = new Order.HistoryReport() });
            tabs.Items.Add(new TabItem { Header = Func.GetResource("OptionTrader.Statement", "Statement"), Content = new Order.Statement() });
            Content = tabs;
        }
    }

    /// <summary>The lock report popped out of the order tabs.</summary>
    public class LockReportWindow : Window
    {
        public LockReportWindow()
        {
            Title = Func.GetResource("OptionTrader.LockReport", "Lock Report").ToString();
            Width = 900;
            Height = 500;
            Content = new Order.LockReport();
        }
    }

    /// <summary>The automatic exercise list (Order.Common.autoExerciseDatas) popped out of the order tabs.</summary>
    public class AutoExerciseWindow : Window
    {
        public AutoExerciseWindow()
        {
            Title = Func.GetResource("OptionTrader.AutoExercise", "Auto Exercise").ToString();
            Width = 900;
            Height = 500;
            Content = new DataGrid { IsReadOnly = true, ItemsSource = Order.Common.autoExerciseDatas };
        }
    }

    /// <summary>The notice shown once at start when ShowStartupAlertWindnow is set.</summary>
    public class StartupAlertWindow : Window
    {
        public StartupAlertWindow()
        {
            Title = Func.GetResource("OptionTrader.StartupAlertTitle", "Notice").ToString();
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            StackPanel panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = Func.GetResource("OptionTrader.StartupAlert", "").ToString(), TextWrapping = TextWrapping.Wrap, MaxWidth = 400 });
            Button ok = new Button { Content = "OK", Width = 80, Margin = new Thickness(0, 10, 0, 0), IsDefault = true };
            ok.Click += delegate { Close(); };
            panel.Children.Add(ok);
            Content = panel;
        }
    }
}

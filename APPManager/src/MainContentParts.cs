// Controls of the app manager's own window area that MainContent reaches by name or through their static self:
// the page menu bars, the user-id box, the floating-mode panel and the expander of the main window.
using System.Windows;
using System.Windows.Controls;

namespace APPManager
{
    /// <summary>The page menu of the new app manager: app list (btn1), app management (btn2), system (btn3); ShowPage styles the selected one.</summary>
    public class MenuBar : UserControl
    {
        public Button btn1 = new Button { Tag = "1" };
        public Button btn2 = new Button { Tag = "2" };
        public Button btn3 = new Button { Tag = "3" };

        public MenuBar()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (Button b in new[] { btn1, btn2, btn3 })
            {
                b.Click += (s, e) => MainContent.self?.ShowPage(int.Parse((string)((Button)s).Tag));
                panel.Children.Add(b);
            }
            Content = panel;
        }
    }

    /// <summary>The second menu bar (NewAppManager "2", postfix "4"): each of its two entries has a selected and an unselected form
    /// (btn1/btn1_2 app list, btn2/btn2_2 app management); either opens its page through ShowPage.</summary>
    public class MenuBar2 : UserControl
    {
        public static MenuBar2 self = null;
        public Button btn1 = new Button { Tag = "1" };
        public Button btn2 = new Button { Tag = "2" };
        public Button btn1_2 = new Button { Tag = "1", Visibility = Visibility.Collapsed };
        public Button btn2_2 = new Button { Tag = "2", Visibility = Visibility.Collapsed };

        public MenuBar2()
        {
            self = this;
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (Button b in new[] { btn1, btn1_2, btn2, btn2_2 })
            {
                b.Click += (s, e) => MainContent.self?.ShowPage(int.Parse((string)((Button)s).Tag));
                panel.Children.Add(b);
            }
            Content = panel;
        }
    }

    /// <summary>The expander of the main window, shown in the TW layout.</summary>
    public class MainWindowExpander : UserControl
    {
        public static MainWindowExpander self = null;

        public MainWindowExpander()
        {
            self = this;
        }
    }

    /// <summary>Shows the logged-in id.</summary>
    public class UserInfo : UserControl
    {
        public static UserInfo self = null;
        private readonly TextBlock text_loginid = new TextBlock();

        public UserInfo()
        {
            self = this;
            Content = text_loginid;
        }

        public void ChangeLoginID(string loginId)
        {
            text_loginid.Text = loginId;
        }
    }

    /// <summary>The floating-mode panel: the logged-in id and the order, fill and wash counts (floatingModeData).</summary>
    public class FloatingModeUserControl : UserControl
    {
        public static FloatingModeUserControl self = null;
        public static FloatingModeData floatingModeData = null;
        private readonly TextBlock text_loginid = new TextBlock();

        public FloatingModeUserControl()
        {
            self = this;
            floatingModeData = new FloatingModeData();
            DataContext = floatingModeData;
            Content = text_loginid;
        }

        public void ChangeLoginID(string loginId)
        {
            text_loginid.Text = loginId;
        }
    }
}

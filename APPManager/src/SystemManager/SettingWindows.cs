// The windows that MainContent opens from its menus to show one setting page (the pages are MainContent's static
// page objects, created once and reloaded), in the plainest layout: the page as the window's content.
using System;
using System.Windows;
using System.Windows.Controls;

namespace APPManager.SystemManager
{
    /// <summary>A window showing one of MainContent's setting pages; Reload re-reads the page's settings.</summary>
    public class SettingHostWindow : Window
    {
        private readonly Func<FrameworkElement> page;

        public SettingHostWindow(Func<FrameworkElement> page)
        {
            this.page = page;
            Width = 800;
            Height = 600;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Content = page();
        }

        /// <summary>Shows the current page object again (MainContent may have replaced it) and calls its Reload when it has one.</summary>
        public void Reload()
        {
            FrameworkElement current = page();
            if (Content != current)
                Content = current;
            current?.GetType().GetMethod("Reload", Type.EmptyTypes)?.Invoke(current, null);
        }

        protected override void OnClosed(EventArgs e)
        {
            // The page is shared by the next window, so it is released from this one.
            Content = null;
            base.OnClosed(e);
        }
    }

    public class SettingWindow : SettingHostWindow
    {
        public SettingWindow() : base(() => MainContent.page5) { }
    }

    public class RiskSettingWindow : SettingHostWindow
    {
        public RiskSettingWindow() : base(() => MainContent.riskSetting) { }
    }

    public class GeneralSettingWindow : SettingHostWindow
    {
        public GeneralSettingWindow() : base(() => MainContent.generalSetting) { }
    }

    public class ChasingSettingWindow : SettingHostWindow
    {
        public ChasingSettingWindow() : base(() => MainContent.chasingSetting) { }
    }

    public class CommissionSettingWindow : SettingHostWindow
    {
        public CommissionSettingWindow() : base(() => MainContent.commissionSetting) { }
    }

    public class SpreadStrategySettingWindow : SettingHostWindow
    {
        public SpreadStrategySettingWindow() : base(() => MainContent.spreadStraetgySetting) { }
    }

    public class HelpWindow : SettingHostWindow
    {
        public HelpWindow() : base(() => MainContent.page6) { }
    }

    /// <summary>The trade-account group window: its border shows either the group list (page10) or the group being edited.</summary>
    public class TradeAccountGroupWindow : Window
    {
        public Border border = new Border();

        public TradeAccountGroupWindow()
        {
            Width = 800;
            Height = 600;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            border.Child = MainContent.page10;
            Content = border;
        }

        protected override void OnClosed(EventArgs e)
        {
            border.Child = null;
            base.OnClosed(e);
        }
    }
}

namespace APPManager
{
    public class TradePreferenceWindow : SystemManager.SettingHostWindow
    {
        public TradePreferenceWindow() : base(() => MainContent.tradePreference) { }
    }

    public class QuotePreferenceWindow : SystemManager.SettingHostWindow
    {
        public QuotePreferenceWindow() : base(() => MainContent.quotePreference) { }
    }

    public class InvestGroupSettingWindow : SystemManager.SettingHostWindow
    {
        public InvestGroupSettingWindow() : base(() => MainContent.investGropuSetting) { }
    }

    public class LayoutSettingWindow : SystemManager.SettingHostWindow
    {
        public LayoutSettingWindow() : base(() => MainContent.page9) { }
    }

    /// <summary>The tutorial window MainContent keeps ready (teachWin); nothing shows it.</summary>
    public class TeachWindow : Window
    {
    }

    /// <summary>The app store window: its Context shows one of the app list pages.</summary>
    public class AppStoreWindow : Window
    {
        public ContentControl Context = new ContentControl();

        public AppStoreWindow()
        {
            Title = I4Framework.Func.GetResource("App.Name", "").ToString();
            Width = 900;
            Height = 650;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Content = Context;
        }

        protected override void OnClosed(EventArgs e)
        {
            Context.Content = null;
            base.OnClosed(e);
        }
    }
}

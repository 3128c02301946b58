/*
 * Wraps a SpreadSettingView as a hosted widget: the constructor builds the inner view from the
 * injected factory and settings, shows it as this control's content and gives it a reference back
 * to this wrapper. Channel id, MDI window and disposal calls are all forwarded to the inner view,
 * while the setting-string and new-tab members do nothing and the setting string is always empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services;

namespace SpreadSetting.Views
{
    public partial class NewSpreadSettingView : UserControl, IMasterWidget, IDisposable, IChannelObject, IWidget, IAddNewTabWidget, IComponentConnector
    {
        private IMdiWindow mdiWindow;
        
        private SpreadSettingView spreadSettingView;
        public IMdiWindow MdiWindow
        {
            get { return mdiWindow; }

        }
        public NewSpreadSettingView(IEventPlatformFactory eventPlatformFactory, IGobalSetting gobalSetting)
        {
            InitializeComponent();
            spreadSettingView = new SpreadSettingView(eventPlatformFactory, gobalSetting);
            // The flag is set before the view is shown, so the inner view is in spread-editor mode
            // from the start.
            spreadSettingView.bUseSpreadEditor = true;
            Content = spreadSettingView;
            // The back-reference lets the inner view reach the widget that hosts it.
            spreadSettingView.newSpreadSettingView = this;
        }
        public void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
        }
        string IMasterWidget.GetSettingString()
        {
            return "";
        }

        void IMasterWidget.SetSettingString(string setting)
        {
        }

        public void Dispose()
        {
            // Disposing the wrapper disposes the inner view it created.
            spreadSettingView.Dispose();
        }

        public Guid GetChannelId()
        {
            return spreadSettingView.GetChannelId();
        }

        public void SetChannelId(Guid channel)
        {
            spreadSettingView.SetChannelId(channel);
        }

        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            spreadSettingView.SetMdiWindow(mdiWindow);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}

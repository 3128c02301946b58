/*
 * Wraps a FlashOrderBoxView configured for spread trading and forwards settings, open parameters
 * and the MDI window to it. The constructor sets the inner view's row count and spread flag,
 * refreshes its setting items, hosts it as Content, and gives it a back-reference. Spread mode
 * itself is switched on only in the Loaded handler, once mdiWindow can be passed along.
 */
using I4Framework;
using static I4Framework.Define;
using Microsoft.Win32;
using Newtonsoft.Json;
using FlashOrderBox.Views;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Enum.Services.Quote;
using Puzzle.Predefine.Interfaces;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Orientation = System.Windows.Controls.Orientation;

namespace FlashOrderBox.Views
{
    /// <summary>
    /// SpreadFlashOrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class SpreadFlashOrderBoxView : SimpleSymbolWidget
    {
        FlashOrderBoxView flashView;
        public SpreadFlashOrderBoxView(IEventPlatformFactory eventPlatformFactory)
        {
            InitializeComponent();
            flashView = new FlashOrderBoxView(eventPlatformFactory);
            // The row count and spread flag are set before UpdateSettingItem runs and before the
            // view is hosted.
            flashView.nGridDataCount = 26;
            flashView.IsSpread = true;
            
            flashView.UpdateSettingItem();
            this.Content = flashView;

            flashView.spreadFlashOrderBoxView = this;
        }

        public override void SetSettingString(string setting)
        {
            if (flashView != null)
            {
                flashView.SetSettingString(setting);
            }
        }

        /// <summary>
        /// Returns an empty string when there is no inner view.
        /// </summary>
        public override string GetSettingString()
        {
            if (flashView != null)
            {
                return flashView.GetSettingString();
            }
            else
            {
                return "";
            }

        }

        /// <summary>
        /// New-tab parameters are ignored by this widget.
        /// </summary>
        public override void SetNewTabParameter(IMdiWindow mdiWindow, object parameter)
        {
        }

        /// <summary>
        /// SetMdiWindow runs before ChangeToSpreadMode, so the inner view has its window when
        /// spread mode is applied.
        /// </summary>
        private void SimpleSymbolWidget_Loaded(object sender, RoutedEventArgs e)
        {
            if (flashView != null)
            {
                flashView.SetMdiWindow(mdiWindow);
                flashView.ChangeToSpreadMode();
            }
        }

        /// <summary>
        /// The title argument is accepted and not used.
        /// </summary>
        public void SetTitle(string title)
        {
        }

        /// <summary>
        /// Passes open parameters straight to the inner view.
        /// </summary>
        public override void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs) {
            if (flashView != null)
            {
                flashView.SetOpenParameter(openWidgetEventPlatformArgs);
            }
        }
    }
}

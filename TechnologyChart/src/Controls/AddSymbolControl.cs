using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CommonServiceLocator;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace TechnologyChart.Controls
{
    /// <summary>
    /// The "add symbol" dialog: a symbol box and a choice between drawing it in the main pane or a
    /// pane of its own. OK looks the symbol up and closes the window; the chart then reads
    /// SelectionSymbolInfos and AddToMainChart.
    /// </summary>
    public class AddSymbolControl : UserControl
    {
        private readonly IEventPlatformFactory eventPlatformFactory;
        private readonly TextBox symbolTextBox = new TextBox { MinWidth = 160 };
        private readonly CheckBox addToMainChartCheckBox = new CheckBox { Content = "主图", IsChecked = true };

        public AddSymbolControl(IEventPlatformFactory eventPlatformFactory)
        {
            this.eventPlatformFactory = eventPlatformFactory;
            var okButton = new Button { Content = "OK", IsDefault = true };
            okButton.Click += OkButton_Click;
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(symbolTextBox);
            panel.Children.Add(addToMainChartCheckBox);
            panel.Children.Add(okButton);
            Content = panel;
        }

        public List<SymbolInfoBase> SelectionSymbolInfos { get; private set; }

        public bool AddToMainChart => addToMainChartCheckBox.IsChecked == true;

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            var symbolInfo = ServiceLocator.Current.GetInstance<ISymbolInfoService>().GetSymbolInfo(symbolTextBox.Text.Trim());
            if (symbolInfo == null)
            {
                return;
            }

            SelectionSymbolInfos = new List<SymbolInfoBase> { symbolInfo };
            Window.GetWindow(this)?.Close();
        }
    }
}

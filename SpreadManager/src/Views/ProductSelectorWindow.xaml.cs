/*
 * Dialog that hosts a symbol picker and hands the chosen symbol to the leg that opened it. It
 * talks to the picker through I4Framework messages whose names end in this window's hash code: it
 * registers for "SymbolPickerReturn_", and on load it sends a mode switch and an empty symbol-type
 * filter. OnFrameworkMessageEx passes a single symbol, or the first symbol of a list, to
 * legItem.SetSymbol. Closing only hides the window, so one instance serves repeated picks until it
 * is really closed, and Window_Closed unregisters its messages.
 */
using I4Framework;
using static I4Framework.Define;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Interfaces.Infrastructure;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

namespace SpreadManager.Views
{
    /// <summary>
    /// ProductSelectorWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ProductSelectorWindow : Window
    {
        public LegItem legItem;
        public ProductSelectorWindow()
        {
            InitializeComponent();
            // SymbolPicker's picker fills the window, as in the workspace's product selector; it answers on SymbolPickerReturn_ with this window's hash.
            var picker = new global::SymbolPicker.Views.SymbolInfoPickerView(SpreadManagerModule.ContainerProvider.Resolve<IEventPlatformFactory>());
            // Each window gives its picker a fresh channel id.
            picker.SetChannelId(Guid.NewGuid());
            SymbolPicker.Content = picker;
            I4Framework.Func.RegisterMessage(this, "SymbolPickerReturn_" + this.GetHashCode(), false);
            // Called directly so the template's close button is wired when the window is built.
            OnApplyTemplate();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Posted at ContextIdle priority so the messages are sent after the window's pending
            // higher-priority dispatcher work has run.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
            {
                Trace.WriteLine("[ProductSelectorWindow] [Window_Loaded] SendMessage SwitchProductSelectorWindowMode_" + this.GetHashCode());
                I4Framework.Func.SendMessage(this, MessageType.DirectCall, null, "SwitchProductSelectorWindowMode_" + this.GetHashCode());
                // No type filter: the picker lists every exchange.
                I4Framework.Func.SendMessage(this, MessageType.DirectCall, new List<SymbolType>(), "ExchangeSearch_FilterSymbolType_" + this.GetHashCode());
            }));
        }

        public void OnFrameworkMessageEx(object sender, MessageType MsgType, Object MsgData, Object Group)
        {
            // Messages for any other group are ignored; from a list only the first symbol is used.
            // legItem is set by LegItem before ShowDialog, so the answer reaches the leg that
            // asked.
            if (Group.ToString() == "SymbolPickerReturn_" + this.GetHashCode())
            {
                SymbolInfoBase symbol = MsgData as SymbolInfoBase;
                if (symbol != null)
                    legItem.SetSymbol(symbol);
                else
                {
                    List<SymbolInfoBase> symbols = MsgData as List<SymbolInfoBase>;
                    if (symbols != null)
                        legItem.SetSymbol(symbols[0]);
                }
            }

        }

        private void Window_Closed(object sender, EventArgs e)
        {
            I4Framework.Func.UnRegisterAllMessage(this);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing is cancelled and the window hidden, so the same instance, its picker and its
            // message registration survive; LegItem then finds it still loaded and reuses it.
            this.Hide();
            e.Cancel = true;
        }


        public override void OnApplyTemplate()
        {
            // PART_Close comes from the window template; when the template lacks it, no close
            // handler is attached.
            var close = GetTemplateChild("PART_Close") as Button;
            if (null != close)
            {
                close.Click += Btn_close_Click;
            }
        }

        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }
    }
}

/*
 * Settings page that shows and edits the main control's bid/ask volume display flag. On load it
 * checks the box only when ShowBidAskVolume equals 1. A click turns the check state into 1 or 0
 * and applies it to the uc2 view. When a class type is selected, the click also publishes a
 * message keyed by exchange code and class code. Each handler logs exceptions as warnings instead
 * of letting them propagate.
 */
using I4Framework;
using Newtonsoft.Json;
using System;
using System.Windows;
using System.Windows.Controls;
using OptionSheets.Views;

namespace OptionSheets
{
    /// <summary>
    /// GeneralSetting.xaml 的互動邏輯
    /// </summary>
    public partial class GeneralSetting : UserControl
    {

        MainControl MainControl { get; set; }
        public GeneralSetting(MainControl mainControl)
        {
            this.MainControl = mainControl;
            InitializeComponent();
            this.Loaded += GeneralSetting_Loaded;
        }

        private void GeneralSetting_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any value other than 1 leaves the box unchecked.
                if (MainControl.ShowBidAskVolume == 1)
                {
                    checkBox_showBidAsk.IsChecked = true;
                }
                else
                {
                    checkBox_showBidAsk.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.WARN, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        private void checkBox_showBidAsk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int showBidAsk = -1;
                // IsChecked is nullable; the cast assumes the box never reports the indeterminate
                // state.
                if ((bool)checkBox_showBidAsk.IsChecked) showBidAsk = 1;
                else showBidAsk = 0;

                if (MainControl != null)
                {
                    MainControl.uc2.ShowBidAskVolume(showBidAsk);

                    if (MainControl.m_classTypeInfo != null)
                    {
                        // The payload is the exchange code and the class code joined by a comma,
                        // sent under the OptionQuoteSheets_UpdateShowBidAskVolume topic.
                        Func.SendMessage(MainControl, Define.MessageType.PUBLISH_SUBSCRIBE, MainControl.m_classTypeInfo.ExchangeInfo.Code + ","
                        + MainControl.m_classTypeInfo.Code, "OptionQuoteSheets_UpdateShowBidAskVolume");
                    }
                  
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.WARN, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        private void checkBox_brokerMode_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _ = checkBox_brokerMode.IsChecked.Value;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.WARN, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
    }
}

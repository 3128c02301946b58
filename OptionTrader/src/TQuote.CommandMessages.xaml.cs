/*
 * Reacts to command messages from the quote API. A message with type 2 and code 1, logged as the
 * connected status, subscribes to four App_ topics and then publishes to App_GetGreeksList; other
 * messages do nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TCQuoteWrapperAPILib;
using I4Framework;
using static I4Framework.Define;

namespace OptionTrader
{
    /// <summary>
    /// TQuote.xaml 的互動邏輯
    /// </summary>
    public partial class TQuote : UserControl
    {

        #region API事件
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                // Both conditions must hold; every other type and code combination falls through
                // without action.
                if (MsgType.Equals(2)
                    && MsgCode == 1
                    )
                {
                    
                    Func.SystemLogger(LogStatus.DEBUG, this, "[QuoteAPI_OnCommandMsg] CONNECT_STATUS_CONNECTED");
 
                    QuoteAPI.TopicSub("App_GreeksList");
                    QuoteAPI.TopicSub("App_UpdateGreeksSetting2");
                    QuoteAPI.TopicSub("App_UpdateGreeksSetting");
                    QuoteAPI.TopicSub("App_UpdateQuotePreference");

                    Object PushValue = null;
                    // PushValue starts null and is passed by ref, but it is not read afterwards.
                    QuoteAPI.TopicPublish("App_GetGreeksList", 0, "", ref PushValue);
                }
            }
            catch (Exception msg)
            {
                // The exception is logged with its stack trace and swallowed, so it does not leave
                // this handler.
                Func.SystemLogger(LogStatus.ERROR, this, msg.Message + Environment.NewLine + msg.StackTrace);
            }

        }
        #endregion
    }
}

using System;

namespace OptionChains.Views
{
    public partial class OptionChainsView
    {
        /// <summary>
        /// Hooks the shared greeks-options API's messages (its connection state), on the thread the
        /// constructor starts once the API has been made.
        /// </summary>
        private void InitQuoteAdvAPIEvents()
        {
            try
            {
                if (QuoteAdvAPI != null)
                {
                    QuoteAdvAPI.OnCommandMsg += QuoteAdvAPI_OnCommandMsg;
                }
            }
            catch (Exception ex)
            {
                commonLogs.Error(this, ex);
            }
        }
    }
}

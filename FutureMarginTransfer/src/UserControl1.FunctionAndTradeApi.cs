using TCTradeWrapperAPILib;

namespace FutureMarginTransfer
{
    /// <summary>
    /// The panel's two functions, kept in m_func: F0 transfer between bank and futures account (banks other
    /// than "Assign"), F1 allocation (only items whose BankID is "Assign").
    /// </summary>
    public enum FUNCTION
    {
        F0 = 0,
        F1 = 1,
    }

    public partial class UserControl1
    {
        /// <summary>
        /// Called from UserControl_Loaded: creates the shared trade API once and hooks
        /// the two events the panel handles (the connection state and the account data replies).
        /// </summary>
        private void InitTradeAPI()
        {
            CTCTradeAPIEx api = new CTCTradeAPIEx();
            api.OnCommandMsg += TradeAPI_OnCommandMsg;
            api.OnAccountUpdate += TradeAPI_OnAccountUpdate;
            TradeAPI = api;
        }
    }
}

// Stand-in for the trading core's COM API (interop library TCQuoteAdvAPILib): the greeks engine service.
// The engine can't be had: starting it is refused (its status stays stopped); options set are kept in memory.
namespace TCQuoteAdvAPILib
{
    public delegate void _IQuoteAdvAPIEvents_OnCommandMsgEventHandler(int MsgType, int MsgCode, string MsgString);
    public delegate void _IQuoteAdvAPIEvents_OnStatusInfoUpdateEventHandler(string bstrType, int Status);

    [System.Runtime.InteropServices.ComVisible(true), System.Runtime.InteropServices.Guid("DD72C177-CF3C-4D8C-A1E4-5552BF1B9688")]
    public partial class QuoteAdvAPI
    {
        /// <summary>Status of the engine that can't be started.</summary>
        private const int EngineStopped = 0;

        public event _IQuoteAdvAPIEvents_OnCommandMsgEventHandler OnCommandMsg;
        public event _IQuoteAdvAPIEvents_OnStatusInfoUpdateEventHandler OnStatusInfoUpdate;

        /// <summary>The core's instrument data, the same the quote connection answers from (TCQuoteAPIEx.FeedReferenceData).</summary>
        private static readonly TCQuoteWrapperAPILib.TCQuoteAPIEx _core = new TCQuoteWrapperAPILib.TCQuoteAPIEx();

        public string GetInstrumentInfo(object a0, object a1) { return _core.GetInstrumentInfo(a0, a1); }

        public int GreekEngineStatus() { return EngineStopped; }

        public void StartGreekEngine()
        {
            OnStatusInfoUpdate?.Invoke("GreekEngine", EngineStopped);
            OnCommandMsg?.Invoke(0, -1, "Greeks engine refused: no trade-core server");
        }

        public void StopGreekEngine()
        {
            OnStatusInfoUpdate?.Invoke("GreekEngine", EngineStopped);
        }
    }
}

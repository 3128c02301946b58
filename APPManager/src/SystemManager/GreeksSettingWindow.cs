// The greeks source the greeks setting window (GreeksSettingWindow2) connects its quote API to.
using System.Linq;

namespace APPManager.SystemManager
{
    public static class GreeksSettingWindow
    {
        /// <summary>A quote server login for TCQuoteAPIEx.Create.</summary>
        public class QuoteWrapperAccount
        {
            public int SourceIndex;
            public string Server = "";
            public int Port;
            public string Account = "";
            public string Password = "";
        }

        /// <summary>The first quote service of the quote-account page with a "host:port" address, logged in with
        /// the member's id and password; null while no quote service is known.</summary>
        public static QuoteWrapperAccount GetGreeksSource()
        {
            foreach (var group in QuoteAccountEX.dict_quoteHeader.Values.SelectMany(h => h.dict_quoteListGroupItem.Values))
            {
                string[] sp = (group.ServerAddress ?? "").Split(':');
                int port;
                if (sp.Length == 2 && sp[0] != "" && int.TryParse(sp[1], out port))
                {
                    return new QuoteWrapperAccount { Server = sp[0], Port = port, Account = Common.id, Password = Common.pwd };
                }
            }
            return null;
        }
    }
}

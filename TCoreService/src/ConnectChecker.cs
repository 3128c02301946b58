using System;
using System.Security.Cryptography;
using System.Text;
using TCQuoteWrapperAPILib;

namespace TCoreService
{
    /// <summary>
    /// The workspace's own connection to the trading core's quote API, through which it publishes
    /// topics to the app manager and the core (HISTORYCACHE_STATUS, App_SetAppGlobalPermanentData ...).
    /// It is created and connected on first use and then shared.
    /// </summary>
    public static class ConnectChecker
    {
        private static readonly object sync = new object();
        private static TCQuoteAPIEx quoteAPI;

        public static TCQuoteAPIEx QuoteAPI
        {
            get
            {
                lock (sync)
                {
                    if (quoteAPI == null)
                    {
                        TCQuoteAPIEx api = new TCQuoteAPIEx();
                        api.Connect(0);
                        quoteAPI = api;
                    }
                    return quoteAPI;
                }
            }
        }

        /// <summary>
        /// The 32-digit lower-case hex MD5 of the text's UTF-8 bytes: a fixed id for a window name.
        /// </summary>
        public static string MD5_32ByWindow(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? ""));
                StringBuilder sb = new StringBuilder(32);
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }
    }
}

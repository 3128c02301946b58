using System;

namespace WebModules
{
    /// <summary>
    /// The proxy settings of the program's web requests. The app manager fills them from its
    /// common properties (ProxyEnabled, ProxyServer, ProxyPort, ProxyUserName, ProxyPassword)
    /// when it starts and whenever the proxy setting changes.
    /// </summary>
    public static class WebProxy
    {
        public static bool m_proxyEnabled = false;
        public static string m_proxyServer = "";
        public static string m_proxyPort = "";
        public static string m_proxyUserName = "";
        public static string m_proxyPassword = "";
    }
}

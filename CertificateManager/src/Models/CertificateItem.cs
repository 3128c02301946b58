using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace CertificateManager.Models
{
    /// <summary>
    /// One trade account that needs a certificate, and the certificate of the user's store that
    /// belongs to it: the one whose subject names the investor id, latest expiry first.
    /// </summary>
    public class CertificateItem
    {
        public string BrokerID { get; set; }
        public string InvestorID { get; set; }
        public bool Found { get; set; }
        public string Subject { get; set; }
        public string Issuer { get; set; }
        public DateTime NotAfter { get; set; }
        public string Thumbprint { get; set; }

        public bool Expired
        {
            get { return Found && NotAfter < DateTime.Now; }
        }

        /// <summary>
        /// accounts are "brokerID-investorID", as the app manager lists the accounts that need a PIN.
        /// </summary>
        public static List<CertificateItem> ForAccounts(IEnumerable<string> accounts, IEnumerable<X509Certificate2> certificates)
        {
            var list = new List<CertificateItem>();
            foreach (string account in accounts)
            {
                int dash = account.IndexOf('-');
                var item = new CertificateItem
                {
                    BrokerID = dash < 0 ? "" : account.Substring(0, dash),
                    InvestorID = dash < 0 ? account : account.Substring(dash + 1)
                };
                X509Certificate2 cert = item.InvestorID == "" ? null : certificates
                    .Where(c => c.Subject.IndexOf(item.InvestorID, StringComparison.OrdinalIgnoreCase) >= 0)
                    .OrderByDescending(c => c.NotAfter)
                    .FirstOrDefault();
                if (cert != null)
                {
                    item.Found = true;
                    item.Subject = cert.Subject;
                    item.Issuer = cert.Issuer;
                    item.NotAfter = cert.NotAfter;
                    item.Thumbprint = cert.Thumbprint;
                }
                list.Add(item);
            }
            return list;
        }
    }
}

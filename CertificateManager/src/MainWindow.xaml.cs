using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using CertificateManager.Models;

namespace CertificateManager
{
    /// <summary>
    /// Lists the accounts that need a certificate and the matching certificate of the current
    /// user's personal store (Windows certificate store, "My").
    /// </summary>
    public partial class MainWindow : Window
    {
        private List<string> accounts = new List<string>();

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// accounts: "brokerID-investorID" of each account that needs a certificate.
        /// </summary>
        public void UpdateData(List<string> accounts)
        {
            this.accounts = accounts ?? new List<string>();
            dataGrid_cert.ItemsSource = CertificateItem.ForAccounts(this.accounts, ReadStore());
        }

        private static List<X509Certificate2> ReadStore()
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            try
            {
                store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                return store.Certificates.Cast<X509Certificate2>().ToList();
            }
            catch (Exception)
            {
                // No personal store yet: no certificate is installed.
                return new List<X509Certificate2>();
            }
            finally
            {
                store.Close();
            }
        }

        private void btn_refresh_Click(object sender, RoutedEventArgs e)
        {
            UpdateData(accounts);
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

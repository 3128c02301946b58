/*
 * Checks how certificates are matched to trading accounts. Each account string is split at its '-'
 * into broker and investor IDs. Each account's item is then filled from the longest-lasting
 * certificate that names that investor, or left unfound when none does. The certificates are
 * parsed from base64 DER constants by one helper and handed over together.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using CertificateManager.Models;
using Xunit;

namespace FrontEnd.Tests.CertificateManager
{
    public class CertificateItemTests
    {
        // Self-signed test certificates (openssl, EC P-256): "CN=A123456, O=Broker One" valid about 98 years,
        // "CN=a123456-02, O=Broker One" valid about 100 years, "CN=B7654321" valid about 100 years.
        private const string ShortLived = "MIIBpTCCAUugAwIBAgIUPk2uozZiCIxp0dgTVEIfHi/PKCEwCgYIKoZIzj0EAwIwJzEQMA4GA1UEAwwHQTEyMzQ1NjETMBEGA1UECgwKQnJva2VyIE9uZTAgFw0yNjEyMTMxMDI2NTdaGA8yMTI1MDcwNzEwMjY1N1owJzEQMA4GA1UEAwwHQTEyMzQ1NjETMBEGA1UECgwKQnJva2VyIE9uZTBZMBMGByqGSM49AgEGCCqGSM49AwEHA0IABF7lV9m5HQSvZsZr6/2r/Ova1deqoTafbhUIJvgqpeKLbjzaXpIX+lE3XdNG+N/RPNQNFGXysbkVq1h1DP9qswSjUzBRMB0GA1UdDgQWBBSxIh4IcDrvtNR3Eur5i2Jy04ntzDAfBgNVHSMEGDAWgBSxIh4IcDrvtNR3Eur5i2Jy04ntzDAPBgNVHRMBAf8EBTADAQH/MAoGCCqGSM49BAMCA0gAMEUCIBEl6skR02FZbC+f6V1v+Vwq/mMNHVtfALFDKcqneqJ0AiEA6+j8Rt6V4gdBpdV/t+zyEeKkJI3mIJsdHucQEpo6OYg=";
        /// <summary>
        /// Names the same investor as ShortLived, though in another case and with a suffix, yet the
        /// first account must get this one because it lasts longer.
        /// </summary>
        private const string LongLived = "MIIBqzCCAVGgAwIBAgIUOAD41Tpdy7e1+WYrW07e4yfMYCwwCgYIKoZIzj0EAwIwKjETMBEGA1UEAwwKYTEyMzQ1Ni0wMjETMBEGA1UECgwKQnJva2VyIE9uZTAgFw0yNjEyMTMxMDI2NTdaGA8yMTI2MTExOTEwMjY1N1owKjETMBEGA1UEAwwKYTEyMzQ1Ni0wMjETMBEGA1UECgwKQnJva2VyIE9uZTBZMBMGByqGSM49AgEGCCqGSM49AwEHA0IABMsVAA4Qw0OCrPPE2Ti1bIA2Sm1c3YAjrLSE7shyyP0G349f81mPHAoo1TMT3RfYx0jFRAqA98XWdX5Hd299K1OjUzBRMB0GA1UdDgQWBBQhU54tei1FtyypZomS3dVcYto0vTAfBgNVHSMEGDAWgBQhU54tei1FtyypZomS3dVcYto0vTAPBgNVHRMBAf8EBTADAQH/MAoGCCqGSM49BAMCA0gAMEUCIQCk8FJLXD9p+QqrZ7sYoMmY5sMuH2fy7Knu6xUfQWTyrQIgbqZ37K9fw5W/971wQOgQu5EfGb4yzh9zNZOfKK75FLE=";
        /// <summary>
        /// Names neither account's investor, so the match must pass it over.
        /// </summary>
        private const string Other = "MIIBfjCCASOgAwIBAgIUf9HNNOfvK8b9SfhBSzVCtok3uLowCgYIKoZIzj0EAwIwEzERMA8GA1UEAwwIQjc2NTQzMjEwIBcNMjYxMjEzMTAyNjU3WhgPMjEyNjExMTkxMDI2NTdaMBMxETAPBgNVBAMMCEI3NjU0MzIxMFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEdjlZSNrtL+c/V4q+vU86h8NRlqAkO7z6i8sk+tDWNTqr2SDkl6A8hYu2GrdvqCbXgH9glWZiFX45kJhYJEuf0aNTMFEwHQYDVR0OBBYEFKta2ycQoGZzL9vqJR0bX/gE86FYMB8GA1UdIwQYMBaAFKta2ycQoGZzL9vqJR0bX/gE86FYMA8GA1UdEwEB/wQFMAMBAf8wCgYIKoZIzj0EAwIDSQAwRgIhAInq5m5W255RINXO5JLocw5aUnnAzwQzjgiw4ksd0AlHAiEAw9jc0+fCSMFYmCmjgdMsZ6meulEPbQj+q2bULc0JK0I=";

        private static X509Certificate2 Certificate(string der)
        {
            // Decodes the base64 text into DER bytes, which X509Certificate2 loads directly.
            return new X509Certificate2(Convert.FromBase64String(der));
        }

        [Fact]
        public void EachAccountGetsTheLatestCertificateNamingItsInvestor()
        {
            var longLived = Certificate(LongLived);

            var items = CertificateItem.ForAccounts(new[] { "B1-A123456", "B2-Z000001" }, new[] { Certificate(ShortLived), Certificate(Other), longLived });

            // One item comes back per account, in the order the accounts were given, whether or
            // not a certificate matched.
            Assert.Equal(new[] { "B1", "B2" }, items.Select(i => i.BrokerID));
            Assert.Equal(new[] { "A123456", "Z000001" }, items.Select(i => i.InvestorID));
            Assert.True(items[0].Found);
            // The thumbprint and NotAfter must be the long-lived certificate's, not those of the
            // short-lived one that spells the investor ID exactly.
            Assert.Equal(longLived.Thumbprint, items[0].Thumbprint);
            Assert.Equal(longLived.NotAfter, items[0].NotAfter);
            Assert.False(items[0].Expired);
            // An account with no matching certificate still gets an item, marked not found, with a
            // null thumbprint.
            Assert.False(items[1].Found);
            Assert.Null(items[1].Thumbprint);
        }
    }
}

/*
 * Checks the error codes that the signed operations return when the certificates document is null,
 * or names certificates that are missing from the current user's store or close to expiry. The
 * certificates come from TestCertificates and hand-built documents.
 */
using System;
using System.Xml;
using Xunit;

namespace Dalrodex.BankConnect.Communication.Tests
{
    /// <summary>The certificate checks that guard the signed operations before any request is sent.</summary>
    public class CertificateCheckTests
    {
        private readonly BCCommunication communication = new BCCommunication();

        /// <summary>
        /// The bank central is fixed at BEC, and the serials go in as raw text.
        /// </summary>
        private static XmlDocument Certificates(string bankSerial, string customerSerial)
        {
            XmlDocument certificates = new XmlDocument();
            certificates.LoadXml("<certificates><bankcertificate>" + bankSerial + "</bankcertificate><bankcentral>BEC</bankcentral><custcertificate>" +
                                 customerSerial + "</custcertificate></certificates>");
            return certificates;
        }

        private static string ErrorOf(XmlDocument result)
        {
            return result.SelectSingleNode("/error/message").InnerText;
        }

        private XmlDocument Transfer(XmlDocument certificates)
        {
            XmlDocument payment = new XmlDocument();
            payment.LoadXml("<payments/>");
            // The certificates document goes by ref, because the library may put a new one in its
            // place.
            return communication.TransferPayment(ref certificates, payment, "xml", DateTime.Now, "e2e", "ERP", "1", "DK", "12345678", "FUNC");
        }

        private XmlDocument Get(XmlDocument certificates)
        {
            return communication.GetMethod(ref certificates, "getStatus", "xml", DateTime.Now, "e2e", "ERP", "1", "DK", "12345678", "FUNC");
        }

        private XmlDocument Renew(XmlDocument certificates)
        {
            return communication.RenewCertificate(ref certificates, "xml", DateTime.Now, "e2e", "ERP", "1", "DK", "12345678", "FUNC", "pw");
        }

        [Fact]
        public void NullCertificatesDocumentGivesError1()
        {
            // Each of the three operations gives code 1 for a null document.
            Assert.Equal("1", ErrorOf(Transfer(null)));
            Assert.Equal("1", ErrorOf(Get(null)));
            Assert.Equal("1", ErrorOf(Renew(null)));
        }

        [Fact]
        public void BankCertificateMissingFromStoreGivesError2()
        {
            // Both serials are unknown, yet the code is 2 and not 10, so the bank certificate is
            // checked before the customer's.
            Assert.Equal("2", ErrorOf(Get(Certificates("0123456789ABCDEF", "0123456789ABCDEF"))));
        }

        [Fact]
        public void CustomerCertificateMissingFromStoreGivesError10()
        {
            string bank = TestCertificates.AddToStore("Bank", 365).SerialNumber;
            Assert.Equal("10", ErrorOf(Renew(Certificates(bank, "0123456789ABCDEF"))));
        }

        [Fact]
        public void CustomerCertificateExpiringWithin90DaysGivesError9()
        {
            string bank = TestCertificates.AddToStore("Bank", 365).SerialNumber;
            // 60 days lies inside the 90-day window, while the bank certificate's 365 days lies
            // outside it, so only the customer check fails.
            string customer = TestCertificates.AddToStore("FUNC", 60).SerialNumber;
            Assert.Equal("9", ErrorOf(Transfer(Certificates(bank, customer))));
        }
    }
}

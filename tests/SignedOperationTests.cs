/*
 * Runs the signed operations end to end against the bank process of BankFixture. Each test makes a
 * new agreement and gets a certificates document through Activated: the library fetched its bank
 * certificate, and its customer certificate was installed with its key. The test then calls
 * TransferPayment, GetMethod or RenewCertificate with that document by ref. It checks both the
 * returned XML and the files the bank kept or read under the agreement's folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Org.BouncyCastle.Security;
using Xunit;

namespace Dalrodex.BankConnect.Communication.Tests
{
    /// <summary>The signed (and encrypted) operations, against the stand-in bank, with a customer certificate installed by the key-store helper.</summary>
    [Collection("bank")]
    public class SignedOperationTests
    {
        private readonly BankFixture bank;
        private readonly BCCommunication communication = new BCCommunication();

        public SignedOperationTests(BankFixture bank)
        {
            this.bank = bank;
        }

        /// <summary>
        /// Matches by local name only, so namespaces in the bank's replies don't matter, and takes
        /// the first match in document order; a missing element ends in a NullReferenceException.
        /// </summary>
        private static string Value(XmlNode document, string localName)
        {
            return document.SelectSingleNode("//*[local-name()='" + localName + "']").InnerText;
        }

        private XmlDocument Transfer(Agreement agreement, ref XmlDocument certificates, XmlDocument payment)
        {
            return communication.TransferPayment(ref certificates, payment, "xml", DateTime.Now, "e2e-pay", "ERP", "1", "DK", agreement.Registration, agreement.Function);
        }

        private XmlDocument Get(Agreement agreement, ref XmlDocument certificates, string getType)
        {
            return communication.GetMethod(ref certificates, getType, "xml", DateTime.Now, "e2e-get", "ERP", "1", "DK", agreement.Registration, agreement.Function);
        }

        /// <summary>
        /// Builds a new document on each call, so the copy the bank kept can be compared with an
        /// untouched one.
        /// </summary>
        private static XmlDocument Payment()
        {
            XmlDocument payment = new XmlDocument();
            payment.LoadXml("<payments><payment amount=\"100.00\" currency=\"DKK\">Rent</payment></payments>");
            return payment;
        }

        [Theory]
        [InlineData("BEC")]
        [InlineData("SDC")]
        [InlineData("BD")]
        public void TransferPaymentReturnsThePaymentResponseAndTheBankKeepsThePayment(string central)
        {
            Agreement agreement = bank.NewAgreement(central);
            XmlDocument certificates = bank.Activated(agreement);

            XmlDocument result = Transfer(agreement, ref certificates, Payment());

            Assert.Equal("paymentResponse", result.DocumentElement.LocalName);
            Assert.Equal("e2e-pay", Value(result, "endToEndMessageId"));
            XmlDocument kept = new XmlDocument();
            // Assert.Single returns the one file the bank wrote for the payment, and it fails the
            // test if there are more files or none.
            kept.Load(Assert.Single(Directory.GetFiles(Path.Combine(agreement.Folder, "payments"))));
            Assert.Equal(Payment().DocumentElement.OuterXml, kept.DocumentElement.OuterXml);
        }

        [Theory]
        [InlineData("BEC", true, "getCustomerStatement")]
        [InlineData("SDC", false, "getDebitCreditNotification")]
        [InlineData("BD", true, "getCustomerAccountReport")]
        public void GetMethodReturnsAFilePerQueuedMessageFollowingSeveralMessages(string central, bool compressed, string getType)
        {
            // The compressed flag goes into the bank's agreements file, so the cases cover both
            // compressed and plain replies.
            Agreement agreement = bank.NewAgreement(central, compressed);
            XmlDocument certificates = bank.Activated(agreement);
            Directory.CreateDirectory(Path.Combine(agreement.Folder, getType));
            // Two messages are queued in a folder named after the get type, and the assertion
            // below expects them back in the order of their file names.
            File.WriteAllText(Path.Combine(agreement.Folder, getType, "1.xml"), "<message><line>first</line></message>");
            File.WriteAllText(Path.Combine(agreement.Folder, getType, "2.xml"), "<message><line>second</line></message>");

            XmlDocument result = Get(agreement, ref certificates, getType);

            // Each message gives one file element, whose content holds the message's children
            // without its message root, for example <line>first</line>.
            Assert.Equal(new[] { "<line>first</line>", "<line>second</line>" }, result.SelectNodes("/files/file/content").Cast<XmlNode>().Select(content => content.InnerXml));
        }

        [Fact]
        public void GetMethodWithNothingQueuedSaysNoStatusIsAvailable()
        {
            Agreement agreement = bank.NewAgreement("BEC");
            XmlDocument certificates = bank.Activated(agreement);

            // No folder is made for this get type, so nothing is queued, yet the reply still has a
            // file element that carries a message.
            XmlDocument result = Get(agreement, ref certificates, "getAlternate");

            Assert.Equal("No status available at this time", result.SelectSingleNode("/files/file/content/message").InnerText);
        }

        [Fact]
        public void TransferPaymentQueuesItsStatusForGetStatus()
        {
            Agreement agreement = bank.NewAgreement("SDC");
            XmlDocument certificates = bank.Activated(agreement);
            // The transfer's result is not needed; its effect is the status the bank queues for
            // getStatus.
            Transfer(agreement, ref certificates, Payment());

            XmlDocument result = Get(agreement, ref certificates, "getStatus");

            Assert.Equal("e2e-pay", Value(result, "endToEndMessageId"));
            Assert.Equal("Received", Value(result, "status"));
        }

        [Theory]
        [InlineData(730)]
        [InlineData(30)] // expiring within 90 days, when it is due for renewal
        public void RenewCertificateGetsTheNewCertificatePastDecryptionAndSignatureChecks(int customerDays)
        {
            Agreement agreement = bank.NewAgreement("BD");
            // With 30 days, the customer certificate is inside the 90-day window that makes
            // TransferPayment answer code 9, yet renewal still goes on to the bank.
            XmlDocument certificates = bank.Activated(agreement, customerDays);

            XmlDocument result = communication.RenewCertificate(ref certificates, "xml", DateTime.Now, "e2e-renew", "ERP", "1", "DK", agreement.Registration, agreement.Function, "pw");

            // The bank issued a certificate for the library's renewal request (subject functionIdentification) ...
            Assert.Contains(Directory.GetFiles(Path.Combine(agreement.Folder, "issued")), file => new X509Certificate2(file).Subject == "CN=" + agreement.Function);
            // ... and under Mono the library stops at attaching the generated key to it.
            Assert.Equal(new PlatformNotSupportedException().Message, result.SelectSingleNode("/error/message").InnerText);
        }

        [Fact]
        public void BankCertificateExpiringWithin90DaysIsFetchedAgainKeepingTheCustomerSerial()
        {
            Agreement agreement = bank.NewAgreement("BEC");
            XmlDocument certificates = bank.Activated(agreement);
            string currentSerial = Value(certificates, "bankcertificate");
            string customerSerial = Value(certificates, "custcertificate");
            X509Certificate2 current = TestCertificates.FromStore(currentSerial);
            // A short-lived certificate for the bank's own key: the call goes on with it.
            certificates.SelectSingleNode("//bankcertificate").InnerText =
                TestCertificates.AddToStore("Bank", 30, DotNetUtilities.FromX509Certificate(current).GetPublicKey()).SerialNumber;

            XmlDocument result = Transfer(agreement, ref certificates, Payment());

            // Through the ref parameter, the library put the original bank serial back and left
            // the customer serial alone, and the payment still went through.
            Assert.Equal(currentSerial, Value(certificates, "bankcertificate"));
            Assert.Equal(customerSerial, Value(certificates, "custcertificate"));
            Assert.Equal("paymentResponse", result.DocumentElement.LocalName);
        }
    }
}

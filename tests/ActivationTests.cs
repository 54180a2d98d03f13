/*
 * Exercises the library's activation path against the bank process that BankFixture runs:
 * GetBankCertificate fetches and stores the bank certificate, and GetCustomerCertificate then
 * sends the activation request with that certificates document. Each test makes its own agreement,
 * so the shared bank keeps a separate folder for each test. The tests check both the returned XML
 * and the files the bank wrote into that folder.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using Xunit;

namespace Dalrodex.BankConnect.Communication.Tests
{
    /// <summary>Fetching the bank certificate and activating the service agreement, against the stand-in bank.</summary>
    [Collection("bank")]
    public class ActivationTests
    {
        /// <summary>
        /// Supplied by xUnit from the "bank" collection, so one bank process serves every test of
        /// the classes in that collection.
        /// </summary>
        private readonly BankFixture bank;
        private readonly BCCommunication communication = new BCCommunication();

        public ActivationTests(BankFixture bank)
        {
            this.bank = bank;
        }

        private XmlDocument Activate(Agreement agreement, XmlDocument certificates, string activationCode)
        {
            return communication.GetCustomerCertificate(certificates, DateTime.Now, "e2e-activate", "ERP", "1", "DK",
                                                        agreement.Registration, agreement.Function, activationCode, "pw");
        }

        [Fact]
        public void GetBankCertificateStoresItAndNamesSerialAndCentral()
        {
            Agreement agreement = bank.NewAgreement("SDC");

            XmlDocument certificates = communication.GetBankCertificate(DateTime.Now, "e2e-bank", "ERP", "1", "DK", agreement.Registration, agreement.Function);

            // The bankcertificate element carries a serial number; finding that serial in the
            // current user's store shows the library installed the certificate.
            string serial = certificates.SelectSingleNode("/certificates/bankcertificate").InnerText;
            Assert.Equal("SDC", certificates.SelectSingleNode("/certificates/bankcentral").InnerText);
            Assert.Equal("CN=Stand-in BankConnect Bank", TestCertificates.FromStore(serial).Subject);
        }

        [Theory]
        [InlineData("BEC")]
        [InlineData("SDC")]
        [InlineData("BD")]
        public void GetCustomerCertificateGetsTheIssuedCertificatePastTheSignatureCheck(string central)
        {
            Agreement agreement = bank.NewAgreement(central);
            XmlDocument certificates = bank.BankCertificate(agreement);

            // The agreement's own activation code is the one written to the bank's agreements
            // file, so the bank accepts it.
            XmlDocument result = Activate(agreement, certificates, agreement.ActivationCode);

            // The bank issued a certificate for the library's own request (subject functionIdentification@activationCode).
            string[] issued = Directory.GetFiles(Path.Combine(agreement.Folder, "issued"));
            Assert.Single(issued);
            Assert.Equal("CN=" + agreement.Function + "@" + agreement.ActivationCode, new X509Certificate2(issued[0]).Subject);
            // Under Mono the library stops at attaching the generated key to that certificate.
            Assert.Equal(new PlatformNotSupportedException().Message, result.SelectSingleNode("/error/message").InnerText);
        }

        [Fact]
        public void WrongActivationCodeGivesTheBanksFaultText()
        {
            Agreement agreement = bank.NewAgreement("BEC");
            XmlDocument certificates = bank.BankCertificate(agreement);

            XmlDocument result = Activate(agreement, certificates, "WRONG");

            // With a wrong code, the bank's fault text reaches the error message, and no issued
            // folder is created because nothing was issued.
            Assert.Contains("Wrong activation code", result.SelectSingleNode("/error/message").InnerText);
            Assert.False(Directory.Exists(Path.Combine(agreement.Folder, "issued")));
        }

        [Fact]
        public void UnknownBankCentralGivesError8()
        {
            Agreement agreement = bank.NewAgreement("BEC");
            XmlDocument certificates = bank.BankCertificate(agreement);
            // The library does not know this central, and the test expects the bare error code 8
            // as the message.
            certificates.SelectSingleNode("/certificates/bankcentral").InnerText = "XYZ";

            Assert.Equal("8", Activate(agreement, certificates, agreement.ActivationCode).SelectSingleNode("/error/message").InnerText);
        }
    }
}

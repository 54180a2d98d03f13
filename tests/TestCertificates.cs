/*
 * Makes RSA certificates with BouncyCastle, puts them without private keys into the current user's
 * My store, and finds them there again by serial number. AddToStore gives the tests serials that
 * the library's store checks can find, and FromStore reads back what the tests or the library
 * stored.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Dalrodex.BankConnect.Communication.Tests
{
    /// <summary>Certificates that the tests make and put in the current user's store.</summary>
    internal static class TestCertificates
    {
        private static readonly SecureRandom Random = new SecureRandom();

        /// <summary>Makes a certificate valid for the given days, for a fresh key or the given public key, and stores it.</summary>
        public static X509Certificate2 AddToStore(string commonName, int days, AsymmetricKeyParameter publicKey = null)
        {
            RsaKeyPairGenerator generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(Random, 2048));
            // A new 2048-bit pair is always made to sign the certificate; when a public key is
            // given, the certificate carries that key instead.
            AsymmetricCipherKeyPair signer = generator.GenerateKeyPair();

            X509V3CertificateGenerator certificate = new X509V3CertificateGenerator();
            // A random 120-bit prime is positive, and two calls almost surely differ, which the
            // lookup by serial depends on.
            certificate.SetSerialNumber(BigInteger.ProbablePrime(120, Random));
            certificate.SetIssuerDN(new X509Name("CN=Test issuer"));
            certificate.SetSubjectDN(new X509Name("CN=" + commonName));
            // Starting a day back makes the certificate valid at once, and NotAfter sets the days
            // left, for example 60 days to trip the 90-day expiry check.
            certificate.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certificate.SetNotAfter(DateTime.UtcNow.AddDays(days));
            certificate.SetPublicKey(publicKey ?? signer.Public);

            X509Certificate2 result = new X509Certificate2(
                certificate.Generate(new Asn1SignatureFactory("SHA256WITHRSA", signer.Private)).GetEncoded());
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(result);
            store.Close();
            return result;
        }

        /// <summary>The certificate of that serial number in the current user's store.</summary>
        public static X509Certificate2 FromStore(string serialNumber)
        {
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            // With validOnly false, the search also finds certificates whose issuer is not
            // trusted, as these are; the indexing throws when none match.
            X509Certificate2 certificate = store.Certificates.Find(X509FindType.FindBySerialNumber, serialNumber, false)[0];
            store.Close();
            return certificate;
        }
    }
}

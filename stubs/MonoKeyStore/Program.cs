// STAND-IN: the part of the Windows certificate store that keeps a certificate's private key, for
// Mono. Mono's X509Certificate2.PrivateKey cannot be set and its X509Store keeps no keys, so a
// customer certificate that the library needs to sign and decrypt with is installed here the way
// Mono's store loads keys: the key goes into Mono's key-pair store under the container name that
// Mono derives from the certificate, and the certificate into the current user's My store.
//
//   mono MonoKeyStore.exe CERTIFICATE.pfx PASSWORD     prints the certificate's serial number
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace MonoKeyStore
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: mono MonoKeyStore.exe CERTIFICATE.pfx PASSWORD");
                return 2;
            }

            Console.WriteLine(Install(args[0], args[1]));
            return 0;
        }

        /// <summary>Installs the PFX's certificate with its key into the current user's store; returns its serial number.</summary>
        public static string Install(string pfxFile, string password)
        {
            X509Certificate2 certificate = new X509Certificate2(pfxFile, password, X509KeyStorageFlags.Exportable);
            RSAParameters key = ((RSA)certificate.PrivateKey).ExportParameters(true);

            // Mono looks the key up in the container named by the hex of its own certificate hash.
            string container = Mono.Security.Cryptography.CryptoConvert.ToHex(new Mono.Security.X509.X509Certificate(certificate.RawData).Hash);
            using (RSACryptoServiceProvider provider = new RSACryptoServiceProvider(new CspParameters { KeyContainerName = container }))
            {
                // The key is imported before it is persisted; set the other way, the container keeps a random key.
                provider.ImportParameters(key);
                provider.PersistKeyInCsp = true;
            }

            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(new X509Certificate2(certificate.RawData));
            store.Close();
            return certificate.SerialNumber;
        }
    }
}

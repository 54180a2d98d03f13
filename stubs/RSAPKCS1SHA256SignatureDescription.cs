// STAND-IN: the .NET Framework's System.Deployment.Internal.CodeSigning.RSAPKCS1SHA256SignatureDescription,
// which Mono lacks. Compiled in where the framework lacks the type (see the project file): an RSA
// PKCS#1 v1.5 signature description with SHA-256, as SignedXml needs for rsa-sha256.
namespace System.Deployment.Internal.CodeSigning
{
    using System.Security.Cryptography;

    public sealed class RSAPKCS1SHA256SignatureDescription : SignatureDescription
    {
        public RSAPKCS1SHA256SignatureDescription()
        {
            KeyAlgorithm = typeof(RSACryptoServiceProvider).FullName;
            DigestAlgorithm = typeof(SHA256Managed).FullName;
            FormatterAlgorithm = typeof(RSAPKCS1SignatureFormatter).FullName;
            DeformatterAlgorithm = typeof(RSAPKCS1SignatureDeformatter).FullName;
        }

        public override AsymmetricSignatureDeformatter CreateDeformatter(AsymmetricAlgorithm key)
        {
            RSAPKCS1SignatureDeformatter deformatter = new RSAPKCS1SignatureDeformatter(key);
            deformatter.SetHashAlgorithm("SHA256");
            return deformatter;
        }

        public override AsymmetricSignatureFormatter CreateFormatter(AsymmetricAlgorithm key)
        {
            RSAPKCS1SignatureFormatter formatter = new RSAPKCS1SignatureFormatter(key);
            formatter.SetHashAlgorithm("SHA256");
            return formatter;
        }

        public override HashAlgorithm CreateDigest()
        {
            return SHA256.Create();
        }
    }
}

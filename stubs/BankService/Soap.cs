// STAND-IN (part of the stand-in bank, see Program.cs): the SOAP, XML-DSig and XML-Enc work of
// the bank's side: finding elements, decrypting requests, verifying and making signatures,
// encrypting answers and writing faults.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace BankService;

/// <summary>A request the bank does not accept; answered as a SOAP Fault that says why.</summary>
public class Fault(string reason) : Exception(reason);

public static class Soap
{
    public const string Envelope = "http://schemas.xmlsoap.org/soap/envelope/";
    public const string Wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
    public const string Wsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
    public const string Xenc = "http://www.w3.org/2001/04/xmlenc#";
    public const string Ds = "http://www.w3.org/2000/09/xmldsig#";
    public const string BankConnect = "http://bankconnect.dk/schema/2014";
    private const string X509Token = "ValueType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-x509-token-profile-1.0#X509v3\" EncodingType=\"http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-soap-message-security-1.0#Base64Binary\"";

    /// <summary>The first element of that local name; Mono's WCF client writes headers in DataContract form, as NAMEField.</summary>
    public static XmlElement First(XmlNode scope, string localName)
    {
        return scope.SelectSingleNode(".//*[local-name()='" + localName + "' or local-name()='" + localName + "Field']") as XmlElement;
    }

    public static string Text(XmlNode scope, string localName)
    {
        return (First(scope, localName) ?? throw new Fault("The request has no " + localName)).InnerText;
    }

    public static XmlDocument Load(string xml)
    {
        var document = new XmlDocument { PreserveWhitespace = true };
        document.LoadXml(xml);
        return document;
    }

    /// <summary>Decrypts the body: the RSA-OAEP session key sits in wsse:Security, the AES-256-CBC data starts with its IV.</summary>
    public static XmlDocument DecryptBody(XmlDocument request, RSA bankKey)
    {
        byte[] key = bankKey.Decrypt(Convert.FromBase64String(Text(First(request, "EncryptedKey"), "CipherValue")), RSAEncryptionPadding.OaepSHA1);
        byte[] data = Convert.FromBase64String(Text(First(First(request, "Body"), "EncryptedData"), "CipherValue"));
        using Aes aes = Aes.Create();
        aes.Key = key;
        byte[] plain = aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16), PaddingMode.ISO10126);
        return Load(Encoding.UTF8.GetString(plain));
    }

    /// <summary>Verifies a signature with the certificate's key; returns the ids that it signs.</summary>
    public static List<string> Verify(XmlDocument document, XmlElement signature, X509Certificate2 certificate)
    {
        var signed = new IdSignedXml(document);
        signed.LoadXml(signature ?? throw new Fault("The request is not signed"));
        if (!signed.CheckSignature(certificate.GetRSAPublicKey()))
        {
            throw new Fault("The signature does not verify");
        }

        return signed.SignedInfo.References.Cast<Reference>().Select(reference => reference.Uri.TrimStart('#')).ToList();
    }

    /// <summary>Signs the element by its wsu:Id (exclusive c14n, RSA-SHA256), with the given prefix for the signature.</summary>
    public static XmlElement Sign(XmlElement target, RSA key, string prefix)
    {
        string p = prefix.Length > 0 ? prefix + ":" : string.Empty;
        string xmlns = prefix.Length > 0 ? " xmlns:" + prefix + "=\"" + Ds + "\"" : " xmlns=\"" + Ds + "\"";
        string excC14N = "Algorithm=\"" + SignedXml.XmlDsigExcC14NTransformUrl + "\"";
        string digest = Convert.ToBase64String(SHA256.HashData(Canonical(target.OuterXml)));
        string signedInfo = "<" + p + "SignedInfo" + xmlns + "><" + p + "CanonicalizationMethod " + excC14N + "></" + p + "CanonicalizationMethod>"
            + "<" + p + "SignatureMethod Algorithm=\"http://www.w3.org/2001/04/xmldsig-more#rsa-sha256\"></" + p + "SignatureMethod>"
            + "<" + p + "Reference URI=\"#" + target.GetAttribute("Id", Wsu) + "\"><" + p + "Transforms><" + p + "Transform " + excC14N + "></" + p + "Transform></" + p + "Transforms>"
            + "<" + p + "DigestMethod Algorithm=\"http://www.w3.org/2001/04/xmlenc#sha256\"></" + p + "DigestMethod><" + p + "DigestValue>" + digest + "</" + p + "DigestValue></" + p + "Reference></" + p + "SignedInfo>";
        string value = Convert.ToBase64String(key.SignData(Canonical(signedInfo), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        XmlDocument signature = Load("<" + p + "Signature" + xmlns + ">" + signedInfo.Replace(xmlns, string.Empty) + "<" + p + "SignatureValue>" + value + "</" + p + "SignatureValue></" + p + "Signature>");
        return (XmlElement)target.OwnerDocument.ImportNode(signature.DocumentElement, true);
    }

    /// <summary>A new answer envelope with an empty wsse:Security header and a soap:Body tagged with a wsu:Id.</summary>
    public static XmlDocument NewEnvelope(out XmlElement security, out XmlElement body)
    {
        XmlDocument document = Load("<soap:Envelope xmlns:soap=\"" + Envelope + "\" xmlns:wsse=\"" + Wsse + "\" xmlns:wsu=\"" + Wsu + "\" xmlns:xenc=\"" + Xenc + "\" xmlns:ds=\"" + Ds
            + "\"><soap:Header><wsse:Security></wsse:Security></soap:Header><soap:Body wsu:Id=\"id-" + Guid.NewGuid() + "\"></soap:Body></soap:Envelope>");
        security = First(document, "Security");
        body = First(document, "Body");
        return document;
    }

    /// <summary>
    /// Encrypts the answer to the customer certificate: the session key (RSA-OAEP) in an
    /// xenc:EncryptedKey that names the certificate by KeyIdentifier, or by a wsse:Reference to a
    /// BinarySecurityToken where byReference; the data (IV, then AES-256-CBC) in xenc:EncryptedData.
    /// </summary>
    public static XmlDocument Encrypt(string plainText, X509Certificate2 customer, bool byReference, out XmlElement security, out XmlElement body)
    {
        XmlDocument document = NewEnvelope(out security, out body);
        using Aes aes = Aes.Create();
        aes.KeySize = 256;
        byte[] data = aes.IV.Concat(aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV)).ToArray();
        byte[] key = customer.GetRSAPublicKey().Encrypt(aes.Key, RSAEncryptionPadding.OaepSHA1);
        string certificate = Convert.ToBase64String(customer.RawData);
        string tokenId = "X509-" + Guid.NewGuid();
        security.InnerXml = (byReference ? "<wsse:BinarySecurityToken wsu:Id=\"" + tokenId + "\" " + X509Token + ">" + certificate + "</wsse:BinarySecurityToken>" : string.Empty)
            + "<xenc:EncryptedKey Id=\"EK-" + Guid.NewGuid() + "\"><xenc:EncryptionMethod Algorithm=\"" + EncryptedXml.XmlEncRSAOAEPUrl + "\"></xenc:EncryptionMethod>"
            + "<ds:KeyInfo><wsse:SecurityTokenReference>"
            + (byReference ? "<wsse:Reference URI=\"#" + tokenId + "\"></wsse:Reference>" : "<wsse:KeyIdentifier " + X509Token + ">" + certificate + "</wsse:KeyIdentifier>")
            + "</wsse:SecurityTokenReference></ds:KeyInfo><xenc:CipherData><xenc:CipherValue>" + Convert.ToBase64String(key) + "</xenc:CipherValue></xenc:CipherData></xenc:EncryptedKey>";
        body.InnerXml = "<xenc:EncryptedData Id=\"ED-" + Guid.NewGuid() + "\" Type=\"" + EncryptedXml.XmlEncElementUrl + "\"><xenc:EncryptionMethod Algorithm=\"" + EncryptedXml.XmlEncAES256Url
            + "\"></xenc:EncryptionMethod><xenc:CipherData><xenc:CipherValue>" + Convert.ToBase64String(data) + "</xenc:CipherValue></xenc:CipherData></xenc:EncryptedData>";
        return document;
    }

    public static string FaultAnswer(string reason)
    {
        XmlDocument document = NewEnvelope(out _, out XmlElement body);
        body.InnerXml = "<soap:Fault><faultcode>soap:Client</faultcode><faultstring></faultstring></soap:Fault>";
        First(body, "faultstring").InnerText = reason;
        return document.OuterXml;
    }

    private static byte[] Canonical(string xml)
    {
        var transform = new XmlDsigExcC14NTransform();
        transform.LoadInput(Load(xml));
        return ((MemoryStream)transform.GetOutput(typeof(Stream))).ToArray();
    }

    /// <summary>Resolves references to wsu:Id as well as to Id and id.</summary>
    private class IdSignedXml(XmlDocument document) : SignedXml(document)
    {
        public override XmlElement GetIdElement(XmlDocument document, string id)
        {
            return base.GetIdElement(document, id)
                ?? document.SelectSingleNode("//*[@*[local-name()='Id' and namespace-uri()='" + Wsu + "']='" + id + "']") as XmlElement;
        }
    }
}

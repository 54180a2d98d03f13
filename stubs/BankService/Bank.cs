// STAND-IN (part of the stand-in bank, see Program.cs): the bank's keys, its service agreements,
// the certificates it issues and the operations of CorporateService.
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;

namespace BankService;

public record Agreement(string Registration, string Function, string ActivationCode, string Central, bool Compressed, string Folder);

public class Bank
{
    private static readonly string[] GetOperations = { "getStatus", "getCustomerStatement", "getDebitCreditNotification", "getCustomerAccountReport", "getAlternate" };
    private readonly string data;
    private readonly X509Certificate2 root;
    private readonly X509Certificate2 bankCertificate;

    public Bank(string data, int bankDays)
    {
        this.data = data;
        Directory.CreateDirectory(data);
        root = LoadOrMake("root.pfx", () =>
        {
            var request = new CertificateRequest("CN=Stand-in BankConnect Root", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
            return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10));
        });
        bankCertificate = LoadOrMake("bank.pfx", () =>
        {
            RSA key = RSA.Create(2048);
            var request = new CertificateRequest("CN=Stand-in BankConnect Bank", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return request.Create(root, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(bankDays), NewSerial()).CopyWithPrivateKey(key);
        });
        Tls = LoadOrMake("tls.pfx", () =>
        {
            var request = new CertificateRequest("CN=localhost, OU=" + Guid.NewGuid().ToString("N"), RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("localhost");
            request.CertificateExtensions.Add(names.Build());
            return request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10));
        });
        File.WriteAllText(Path.Combine(data, "tls.pem"), Tls.ExportCertificatePem());
    }

    public X509Certificate2 Tls { get; }

    private RSA BankKey => bankCertificate.GetRSAPrivateKey();

    public Agreement Find(string registration, string function)
    {
        string file = Path.Combine(data, "agreements.txt");
        foreach (string line in File.Exists(file) ? File.ReadAllLines(file) : Array.Empty<string>())
        {
            string[] fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (fields.Length >= 4 && fields[0] == registration && fields[1] == function)
            {
                return new Agreement(fields[0], fields[1], fields[2], fields[3], fields.Length > 4 && fields[4] == "1", Path.Combine(data, fields[0] + "_" + fields[1]));
            }
        }

        throw new Fault("Unknown service agreement " + registration + "/" + function);
    }

    /// <summary>Issues a customer certificate for the request's key, valid for the given days, signed by the root, and remembers it as issued to the agreement.</summary>
    public X509Certificate2 IssueCustomer(Agreement agreement, CertificateRequest request, int days = 730)
    {
        X509Certificate2 certificate = request.Create(root, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(days), NewSerial());
        Directory.CreateDirectory(Path.Combine(agreement.Folder, "issued"));
        File.WriteAllBytes(Path.Combine(agreement.Folder, "issued", certificate.SerialNumber + ".cer"), certificate.RawData);
        return certificate;
    }

    public string Handle(string action, string requestText)
    {
        try
        {
            XmlDocument request = Soap.Load(requestText);
            XmlElement header = Soap.First(request, "Header") ?? throw new Fault("The request has no SOAP header");
            Agreement agreement = Find(Soap.Text(header, "mainRegistrationNumber"), Soap.Text(header, "functionIdentification"));
            switch (action)
            {
                case "getBankCertificate":
                    return GetBankCertificate(agreement);
                case "activateServiceAgreement":
                    return Activate(agreement, request);
                case "renewCustomerCertificate":
                    return Renew(agreement, request);
                case "transferPayment":
                    return Transfer(agreement, header, request);
                default:
                    if (GetOperations.Contains(action))
                    {
                        return Get(agreement, action, request);
                    }

                    throw new Fault("Unknown SOAPAction " + action);
            }
        }
        catch (Fault fault)
        {
            return Soap.FaultAnswer(fault.Message);
        }
        catch (Exception e) when (e is CryptographicException || e is XmlException || e is FormatException || e is InvalidDataException)
        {
            return Soap.FaultAnswer("The request is not accepted: " + e.Message);
        }
    }

    private string GetBankCertificate(Agreement agreement)
    {
        // The form that the WCF client reads under Mono: the response element without a namespace, its children in the schema's.
        XmlDocument document = Soap.NewEnvelope(out _, out XmlElement body);
        body.InnerXml = "<getBankCertificateResponse><corporateMessage xmlns=\"" + Soap.BankConnect + "\"><sender>" + agreement.Central + "</sender><content>"
            + Pem(bankCertificate) + "</content></corporateMessage></getBankCertificateResponse>";
        return document.OuterXml;
    }

    private string Activate(Agreement agreement, XmlDocument request)
    {
        XmlDocument plain = Soap.DecryptBody(request, BankKey);
        if (Encoding.UTF8.GetString(Convert.FromBase64String(Soap.Text(plain, "activationCode"))) != agreement.ActivationCode)
        {
            throw new Fault("Wrong activation code for agreement " + agreement.Registration + "/" + agreement.Function);
        }

        X509Certificate2 customer = IssueCustomer(agreement, SigningRequest(plain, agreement.Function + "@" + agreement.ActivationCode));
        XmlDocument document = Soap.NewEnvelope(out XmlElement security, out XmlElement body);
        body.InnerXml = "<bc:activateServiceAgreementResponse xmlns:bc=\"" + Soap.BankConnect + "\"><bc:corporateMessage><bc:sender>" + agreement.Central
            + "</bc:sender><bc:content>" + Pem(customer) + "</bc:content></bc:corporateMessage></bc:activateServiceAgreementResponse>";
        security.AppendChild(Soap.Sign(body, BankKey, SignaturePrefix(agreement)));
        return document.OuterXml;
    }

    private string Renew(Agreement agreement, XmlDocument request)
    {
        X509Certificate2 customer = SignedBy(agreement, request);
        XmlDocument plain = DecryptSigned(request, customer, "certificateRequest");
        X509Certificate2 renewed = IssueCustomer(agreement, SigningRequest(plain, agreement.Function));
        return Answer(agreement, customer, "bc:", "renewCustomerCertificateResponse", "corporateMessage",
            "<bc:sender>" + agreement.Central + "</bc:sender><bc:content>" + Pem(renewed) + "</bc:content>", agreement.Central == "BEC");
    }

    private string Transfer(Agreement agreement, XmlElement header, XmlDocument request)
    {
        X509Certificate2 customer = SignedBy(agreement, request);
        XmlDocument plain = DecryptSigned(request, customer, "paymentMessage");
        byte[] payment = Convert.FromBase64String(Soap.Text(plain, "content"));
        if (Soap.Text(plain, "compressed") == "1")
        {
            using var gzip = new GZipStream(new MemoryStream(payment), CompressionMode.Decompress);
            using var decompressed = new MemoryStream();
            gzip.CopyTo(decompressed);
            payment = decompressed.ToArray();
        }

        string name = DateTime.UtcNow.ToString("yyyyMMddHHmmssfffffff") + ".xml";
        string endToEnd = Soap.Text(header, "endToEndMessageId");
        Directory.CreateDirectory(Path.Combine(agreement.Folder, "payments"));
        File.WriteAllBytes(Path.Combine(agreement.Folder, "payments", name), payment);
        Directory.CreateDirectory(Path.Combine(agreement.Folder, "getStatus"));
        File.WriteAllText(Path.Combine(agreement.Folder, "getStatus", name),
            "<paymentStatus><endToEndMessageId>" + endToEnd + "</endToEndMessageId><payment>" + name + "</payment><status>Received</status></paymentStatus>");

        string p = agreement.Central == "SDC" ? string.Empty : "bc:";
        return Answer(agreement, customer, p, "transferPaymentResponse", "paymentResponse",
            "<" + p + "endToEndMessageId>" + endToEnd + "</" + p + "endToEndMessageId><" + p + "format>" + Soap.Text(plain, "format") + "</" + p + "format><" + p + "bytes>"
            + payment.Length + "</" + p + "bytes><" + p + "status>Received</" + p + "status>", agreement.Central == "BEC");
    }

    /// <summary>Hands out the agreement's next queued message for the operation, with severalMessages true while more remain.</summary>
    private string Get(Agreement agreement, string operation, XmlDocument request)
    {
        X509Certificate2 customer = SignedBy(agreement, request);
        string p = agreement.Central == "SDC" ? string.Empty : "bc:";
        string folder = Path.Combine(agreement.Folder, operation);
        string[] queued = Directory.Exists(folder) ? Directory.GetFiles(folder).OrderBy(file => file, StringComparer.Ordinal).ToArray() : Array.Empty<string>();
        string content = string.Empty;
        if (queued.Length > 0)
        {
            byte[] message = File.ReadAllBytes(queued[0]);
            File.Delete(queued[0]);
            if (agreement.Compressed)
            {
                using var compressed = new MemoryStream();
                using (var gzip = new GZipStream(compressed, CompressionMode.Compress))
                {
                    gzip.Write(message, 0, message.Length);
                }

                message = compressed.ToArray();
            }

            content = "<" + p + "content>" + Convert.ToBase64String(message) + "</" + p + "content>";
        }

        return Answer(agreement, customer, p, operation + "Response", "corporateMessage",
            "<" + p + "severalMessages>" + (queued.Length > 1 ? "true" : "false") + "</" + p + "severalMessages><" + p + "compressed>" + (agreement.Compressed ? "1" : "0")
            + "</" + p + "compressed>" + content, true);
    }

    /// <summary>
    /// The signed, encrypted answer: the response element (declaring its own namespaces) holds the
    /// message element, tagged with a wsu:Id; the bank signs that element inside the response, or
    /// signs the outer soap:Body, and encrypts the response to the customer certificate.
    /// </summary>
    private string Answer(Agreement agreement, X509Certificate2 customer, string p, string response, string message, string messageContent, bool signInside)
    {
        XmlDocument inner = Soap.Load("<" + p + response + (p.Length > 0 ? " xmlns:bc" : " xmlns") + "=\"" + Soap.BankConnect + "\" xmlns:wsu=\"" + Soap.Wsu + "\"><" + p + message
            + " wsu:Id=\"id-" + Guid.NewGuid() + "\">" + messageContent + "</" + p + message + "></" + p + response + ">");
        if (signInside)
        {
            inner.DocumentElement.AppendChild(Soap.Sign((XmlElement)inner.DocumentElement.FirstChild, BankKey, SignaturePrefix(agreement)));
        }

        XmlDocument document = Soap.Encrypt(inner.OuterXml, customer, agreement.Central == "BD", out XmlElement security, out XmlElement body);
        if (!signInside)
        {
            security.AppendChild(Soap.Sign(body, BankKey, SignaturePrefix(agreement)));
        }

        return document.OuterXml;
    }

    /// <summary>Checks that the request's BinarySecurityToken is a live certificate issued to the agreement and that its signature covers serviceHeader and Body.</summary>
    private static X509Certificate2 SignedBy(Agreement agreement, XmlDocument request)
    {
        XmlElement token = Soap.First(request, "BinarySecurityToken") ?? throw new Fault("The request has no BinarySecurityToken");
        X509Certificate2 certificate = X509CertificateLoader.LoadCertificate(Convert.FromBase64String(token.InnerText));
        string issued = Path.Combine(agreement.Folder, "issued", certificate.SerialNumber + ".cer");
        if (!File.Exists(issued) || !File.ReadAllBytes(issued).SequenceEqual(certificate.RawData))
        {
            throw new Fault("The certificate " + certificate.SerialNumber + " was not issued to agreement " + agreement.Registration + "/" + agreement.Function);
        }

        if (certificate.NotAfter < DateTime.Now)
        {
            throw new Fault("The certificate " + certificate.SerialNumber + " has expired");
        }

        List<string> signedIds = Soap.Verify(request, Soap.First(Soap.First(request, "Security"), "Signature"), certificate);
        foreach (string part in new[] { "serviceHeader", "Body" })
        {
            if (!signedIds.Contains(Soap.First(request, part).GetAttribute("Id", Soap.Wsu)))
            {
                throw new Fault("The signature does not cover the " + part);
            }
        }

        return certificate;
    }

    /// <summary>Decrypts the body and verifies the customer's signature inside it over the named element.</summary>
    private XmlDocument DecryptSigned(XmlDocument request, X509Certificate2 customer, string signedElement)
    {
        XmlDocument plain = Soap.DecryptBody(request, BankKey);
        if (!Soap.Verify(plain, Soap.First(plain, "Signature"), customer).Contains(Soap.First(plain, signedElement)?.GetAttribute("id")))
        {
            throw new Fault("The inner signature does not cover the " + signedElement);
        }

        return plain;
    }

    private static CertificateRequest SigningRequest(XmlDocument plain, string commonName)
    {
        CertificateRequest request = CertificateRequest.LoadSigningRequest(Convert.FromBase64String(Soap.Text(plain, "certificateRequest")),
            HashAlgorithmName.SHA256, CertificateRequestLoadOptions.Default, RSASignaturePadding.Pkcs1);
        if (request.SubjectName.Name != "CN=" + commonName)
        {
            throw new Fault("The certificate request's subject " + request.SubjectName.Name + " is not CN=" + commonName);
        }

        return request;
    }

    private static string SignaturePrefix(Agreement agreement)
    {
        return agreement.Central == "BD" ? string.Empty : "ds";
    }

    /// <summary>Base64 of the root and the given certificate as two PEM blocks, root first.</summary>
    private string Pem(X509Certificate2 certificate)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(root.ExportCertificatePem() + "\n" + certificate.ExportCertificatePem() + "\n"));
    }

    private static byte[] NewSerial()
    {
        byte[] serial = RandomNumberGenerator.GetBytes(16);
        serial[0] = (byte)((serial[0] & 0x3F) | 0x40);
        return serial;
    }

    private X509Certificate2 LoadOrMake(string file, Func<X509Certificate2> make)
    {
        string path = Path.Combine(data, file);
        if (!File.Exists(path))
        {
            File.WriteAllBytes(path, make().Export(X509ContentType.Pfx));
        }

        return X509CertificateLoader.LoadPkcs12FromFile(path, null, X509KeyStorageFlags.Exportable);
    }
}

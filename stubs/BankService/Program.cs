// STAND-IN: a small working replacement of the banks' BankConnect CorporateService, for this
// machine only (the bank's server cannot be reached here). It serves HTTPS on localhost and does
// a bank's work on what Dalrodex.BankConnect.Communication sends: it hands out its bank
// certificate, activates service agreements, renews customer certificates, takes payments and
// hands out queued statuses and files, answering each bank central (BEC, SDC, BD) in that
// central's form. It is no bank: it knows only the agreements in its data folder.
//
//   BankService serve --data DIR --port PORT [--bank-days DAYS]
//   BankService issue --data DIR --registration NUMBER --function ID --password PASSWORD --out FILE.pfx [--days DAYS]
//
// The data folder holds root.pfx, bank.pfx and tls.pfx (made on first start; the bank
// certificate lives --bank-days days, 730 by default), tls.pem (the TLS certificate, for
// `cert-sync --user`) and agreements.txt, a line per agreement:
//   registrationNumber functionIdentification activationCode central [compressed 0|1]
// Per agreement, the folder REGISTRATION_FUNCTION holds issued/ (issued certificates), payments/
// (payments as received) and one folder per get operation (getStatus, getCustomerStatement, ...)
// whose files are handed out one per call in name order.
// `issue` issues a customer certificate for an agreement, as activation would (valid --days days,
// 730 by default), and writes it with its key to a PFX file (3DES/SHA-1, which Mono reads); it prints the serial number.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using BankService;

var options = new Dictionary<string, string>();
for (int i = 1; i + 1 < args.Length; i += 2)
{
    options[args[i].TrimStart('-')] = args[i + 1];
}

var bank = new Bank(options["data"], int.Parse(options.GetValueOrDefault("bank-days", "730")));

if (args[0] == "issue")
{
    Agreement agreement = bank.Find(options["registration"], options["function"]);
    // Mono's certificate store cannot attach a key whose private exponent or CRT values start
    // with a zero byte (their encoding is rejected when the store loads the key), so such a key is drawn again.
    RSA key = RSA.Create(2048);
    for (RSAParameters p = key.ExportParameters(true); p.D[0] == 0 || p.DP[0] == 0 || p.DQ[0] == 0 || p.InverseQ[0] == 0; p = key.ExportParameters(true))
    {
        key = RSA.Create(2048);
    }

    var request = new CertificateRequest("CN=" + agreement.Function + "@" + agreement.ActivationCode, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    X509Certificate2 certificate = bank.IssueCustomer(agreement, request, int.Parse(options.GetValueOrDefault("days", "730"))).CopyWithPrivateKey(key);
    File.WriteAllBytes(options["out"], certificate.ExportPkcs12(Pkcs12ExportPbeParameters.Pkcs12TripleDesSha1, options["password"]));
    Console.WriteLine(certificate.SerialNumber);
    return;
}

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(kestrel => kestrel.ListenLocalhost(int.Parse(options["port"]), listen => listen.UseHttps(bank.Tls)));
var app = builder.Build();
app.MapPost("/{**path}", async context =>
{
    string action = context.Request.Headers["SOAPAction"].ToString().Trim('"');
    string body = await new StreamReader(context.Request.Body, Encoding.UTF8).ReadToEndAsync();
    string answer = bank.Handle(action.Substring(action.LastIndexOf(':') + 1), body);
    context.Response.ContentType = "text/xml; charset=utf-8";
    await context.Response.WriteAsync(answer);
});
app.Run();

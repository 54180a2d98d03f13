// The ERP system's part, as an example: keeps the certificates document in a file between runs
// and calls one public .NET method of BCCommunication per command, printing the XML it returns.
//
//   mono Example.exe [NAME=VALUE ...] bank-certificate
//   mono Example.exe [NAME=VALUE ...] activate ACTIVATIONCODE PASSWORD
//   mono Example.exe [NAME=VALUE ...] renew PASSWORD
//   mono Example.exe [NAME=VALUE ...] transfer PAYMENTFILE FORMAT
//   mono Example.exe [NAME=VALUE ...] get GETTYPE FORMAT
//
// NAME=VALUE overrides a setting of App.config's appSettings (MainRegistrationNumber, ...).
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml;
using Dalrodex.BankConnect.Communication;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            NameValueCollection settings = new NameValueCollection(ConfigurationManager.AppSettings);
            string[] command = args.SkipWhile(arg => arg.Contains("=")).ToArray();
            foreach (string setting in args.TakeWhile(arg => arg.Contains("=")))
            {
                settings[setting.Substring(0, setting.IndexOf('='))] = setting.Substring(setting.IndexOf('=') + 1);
            }

            string erpSystem = settings["ErpSystem"], erpVersion = settings["ErpVersion"], countryCode = settings["CountryCode"];
            string registration = settings["MainRegistrationNumber"], function = settings["FunctionIdentification"];
            string certificatesFile = settings["CertificatesFile"];
            XmlDocument certificates = null;
            if (File.Exists(certificatesFile))
            {
                certificates = new XmlDocument();
                certificates.Load(certificatesFile);
            }

            BCCommunication communication = new BCCommunication();
            string endToEndId = Guid.NewGuid().ToString("N").Substring(0, 30);
            XmlDocument result;
            switch (command.Length > 0 ? command[0] : string.Empty)
            {
                case "bank-certificate" when command.Length == 1:
                    result = communication.GetBankCertificate(DateTime.Now, endToEndId, erpSystem, erpVersion, countryCode, registration, function);
                    certificates = result;
                    break;
                case "activate" when command.Length == 3:
                    result = communication.GetCustomerCertificate(certificates, DateTime.Now, endToEndId, erpSystem, erpVersion, countryCode, registration, function, command[1], command[2]);
                    certificates = result;
                    break;
                case "renew" when command.Length == 2:
                    result = communication.RenewCertificate(ref certificates, "xml", DateTime.Now, endToEndId, erpSystem, erpVersion, countryCode, registration, function, command[1]);
                    break;
                case "transfer" when command.Length == 3:
                    XmlDocument payment = new XmlDocument();
                    payment.Load(command[1]);
                    result = communication.TransferPayment(ref certificates, payment, command[2], DateTime.Now, endToEndId, erpSystem, erpVersion, countryCode, registration, function);
                    break;
                case "get" when command.Length == 3:
                    result = communication.GetMethod(ref certificates, command[1], command[2], DateTime.Now, endToEndId, erpSystem, erpVersion, countryCode, registration, function);
                    break;
                default:
                    Console.Error.WriteLine("usage: Example.exe [NAME=VALUE ...] bank-certificate | activate CODE PASSWORD | renew PASSWORD | transfer FILE FORMAT | get GETTYPE FORMAT");
                    return 2;
            }

            // The ERP keeps the certificates document that the call returned or replaced.
            if (certificates != null && certificates.DocumentElement.Name == "certificates")
            {
                certificates.Save(certificatesFile);
            }

            Console.WriteLine(result.OuterXml);
            return result.DocumentElement.Name == "error" ? 1 : 0;
        }
    }
}

using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dalrodex.BankConnect.Communication.Tests
{
    /// <summary>A service agreement that the stand-in bank knows.</summary>
    public class Agreement
    {
        public string Registration;
        public string Function;
        public string ActivationCode;
        public string Central;
        public string Folder;
    }

    /// <summary>Starts the stand-in bank (stubs/BankService) on the port of the library's endpoint setting, with a fresh data folder, and makes Mono trust its TLS certificate.</summary>
    public sealed class BankFixture : IDisposable
    {
        private static int agreements;
        private readonly string data = Path.Combine(Path.GetTempPath(), "bankconnect-" + Guid.NewGuid().ToString("N"));
        private readonly string bankService;
        private readonly Process bank;

        public BankFixture()
        {
            string output = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            string configuration = new DirectoryInfo(output).Parent.Name;
            bankService = Path.GetFullPath(Path.Combine(output, "..", "..", "..", "..", "stubs", "BankService", "bin", configuration, "net10.0", "BankService.dll"));
            var settings = (ClientSettingsSection)ConfigurationManager.GetSection("applicationSettings/Dalrodex.BankConnect.Communication.Properties.Settings");
            string endPoint = settings.Settings.Get("EndPoint").Value.ValueXml.InnerText;
            int port = new Uri(endPoint).Port;
            // Mono's settings provider reads only the entry assembly's .config, and a test domain has
            // none, so the library's setting is given the value of this App.config as .NET would.
            ((ApplicationSettingsBase)typeof(BCCommunication).Assembly.GetType("Dalrodex.BankConnect.Communication.Properties.Settings")
                .GetProperty("Default").GetValue(null))["EndPoint"] = endPoint;

            Directory.CreateDirectory(data);
            bank = Process.Start(new ProcessStartInfo("dotnet", "\"" + bankService + "\" serve --data \"" + data + "\" --port " + port) { UseShellExecute = false });
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    new TcpClient("localhost", port).Close();
                    break;
                }
                catch (SocketException) when (attempt < 600)
                {
                    Thread.Sleep(100);
                }
            }

            Run("cert-sync", "--user \"" + Path.Combine(data, "tls.pem") + "\"");
        }

        /// <summary>Adds a service agreement with the given bank central to the bank's agreements file.</summary>
        public Agreement NewAgreement(string central, bool compressed = false)
        {
            int number = Interlocked.Increment(ref agreements);
            Agreement agreement = new Agreement { Registration = (10000000 + number).ToString(), Function = central + "FUNC", ActivationCode = "CODE" + number, Central = central };
            agreement.Folder = Path.Combine(data, agreement.Registration + "_" + agreement.Function);
            File.AppendAllText(Path.Combine(data, "agreements.txt"), string.Join(" ", agreement.Registration, agreement.Function, agreement.ActivationCode, central, compressed ? "1" : "0") + "\n");
            return agreement;
        }

        /// <summary>
        /// The certificates document of an active agreement: the bank certificate fetched by the
        /// library, and a customer certificate valid for the given days that the bank issued and the key-store helper installed.
        /// </summary>
        public XmlDocument Activated(Agreement agreement, int days = 730)
        {
            XmlDocument certificates = BankCertificate(agreement);
            string pfx = Path.Combine(data, agreement.Registration + ".pfx");
            Run("dotnet", "\"" + bankService + "\" issue --data \"" + data + "\" --registration " + agreement.Registration + " --function " + agreement.Function + " --password pw --out \"" + pfx + "\" --days " + days);
            certificates.GetElementsByTagName("custcertificate")[0].InnerText = MonoKeyStore.Program.Install(pfx, "pw");
            return certificates;
        }

        /// <summary>The certificates document that the library's GetBankCertificate returns for the agreement.</summary>
        public XmlDocument BankCertificate(Agreement agreement)
        {
            return new BCCommunication().GetBankCertificate(DateTime.Now, "e2e-bank", "ERP", "1", "DK", agreement.Registration, agreement.Function);
        }

        public void Dispose()
        {
            bank.Kill();
            bank.WaitForExit();
            Directory.Delete(data, true);
        }

        private static void Run(string program, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }
    }

    [CollectionDefinition("bank")]
    public class BankCollection : ICollectionFixture<BankFixture>
    {
    }
}

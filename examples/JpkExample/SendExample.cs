using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using PrilaDex.JPK.ApplicationLayer.Domain;
using PrilaDex.JPK.ApplicationLayer.Interface;

namespace JpkExample
{
    /// <summary>
    /// Sending the exported JPK_V7M with authorisation data (SendManager) to the gateway at the given address, e.g. the
    /// JpkGate stand-in started with `mono stubs/JpkGate/bin/Debug/net48/JpkGate.exe 8085` (address http://127.0.0.1:8085/);
    /// prints the reference number and the gateway's status with the UPO.
    /// </summary>
    internal static class SendExample
    {
        /// <summary>The user's answer in the authorisation data window (the name and NIP come from the report).</summary>
        private class AuthorizationDataProvider : IAuthorizationDataProvider
        {
            public bool? CompleteAuthorizationData(string fileName, IAuthorizationData authorizationData)
            {
                authorizationData.DateOfBirth = new DateTime(1980, 5, 1);
                authorizationData.Amount = 120000m;
                return true;
            }
        }

        public static void Run(string folder, string gateUrl)
        {
            // the JpkGateUrl setting of this program's config file points SendService at the given gateway
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove("JpkGateUrl");
            config.AppSettings.Settings.Add("JpkGateUrl", gateUrl);
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
            // Mono's RefreshSection keeps the configuration it has already read: drop that cache too
            var system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null);
            system?.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(system, null);

            var settingsService = new JpkSettingsService();
            // the stand-in's own encryption certificate (the real gateways' certificates ship in SendResource)
            using (var web = new WebClient())
            {
                var certificate = new X509Certificate2(web.DownloadData(gateUrl + "certificate"));
                SendService.GetInstance().SetCertificateForJpkGate(SendService.GetGateUrl(settingsService.ReadSettings().GateType), certificate);
            }

            var file = Directory.GetFiles(folder, "JPK_V7M_*.xml").First();
            var record = new JpkReportRecord
            {
                FileName = Path.GetFileNameWithoutExtension(file), FilePath = folder, FullFilePath = file,
                InternalState = JpkStatus.Created, TaxPayerNip = "5260250274", ImiePierwsze = "Jan", Nazwisko = "Kowalski"
            };
            var manager = new SendManager(settingsService, new AuthorizationDataProvider());
            var finished = new ManualResetEventSlim();
            JpkReportState state = null;
            manager.ProgresInfo += (s, e) => { if (e.JpkReportState != null) state = e.JpkReportState; };
            manager.Finalize += (s, e) => finished.Set();
            manager.SendWithAuthorizationData(new[] { record });
            finished.Wait();

            Console.WriteLine("Sent {0}: {1}, reference number {2} {3}", record.FileName, state.InternalState, state.ReferenceNumber, state.Description);
            if (!string.IsNullOrEmpty(state.ReferenceNumber))
            {
                var status = manager.GetStatus(state.ReferenceNumber);
                Console.WriteLine("Status {0}: {1}\n{2}", status.Code, status.Description, status.Upo);
            }
        }
    }
}

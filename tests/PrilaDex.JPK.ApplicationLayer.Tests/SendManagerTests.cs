/*
 * Runs SendManager end to end against a Gate process shared by all tests of the class through
 * GateFixture. Each test writes a minimal JPK_V7M file into its own temporary folder and starts
 * one of the sending paths: authorisation data, a certificate, or ePUAP metadata signed outside
 * the manager. It then blocks in Wait until the manager's Finalize event fires. ProgresInfo events
 * fill the states list, whose last entry is taken as the outcome. AssertSentWithUpo then asks the
 * gateway for the status and UPO of the reference number the sending produced. The cancellation
 * tests stop the queue either from a progress message or from a line the gateway writes to the
 * console.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using JpkGate;
using PrilaDex.Internal.Tools;
using PrilaDex.JPK.ApplicationLayer.Domain;
using PrilaDex.JPK.ApplicationLayer.Interface;
using Xunit;

namespace PrilaDex.JPK.ApplicationLayer.Tests
{
    /// <summary>Starts the stand-in gateway on a free loopback port and points the JpkGateUrl setting at it.</summary>
    public class GateFixture : IDisposable
    {
        /// <summary>
        /// The running gateway; its Url and Certificate are what the setting and SendService are
        /// pointed at, and the last test compares against both.
        /// </summary>
        public Gate Gate { get; }

        public GateFixture()
        {
            // Port 0 lets the operating system choose; the listener only reads the number back and
            // is stopped so that the Gate can bind that port itself.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Gate = new Gate(port);
            Gate.Start();

            // the run's JpkGateUrl setting, written into the test host's config file and reloaded
            // (Mono's RefreshSection keeps its cached configuration, so that cache is dropped as well)
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Removing first leaves exactly one JpkGateUrl entry, holding this run's address,
            // whatever an earlier run saved in the file.
            config.AppSettings.Settings.Remove("JpkGateUrl");
            config.AppSettings.Settings.Add("JpkGateUrl", Gate.Url);
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
            // Each GetField returns null where the runtime has no such private field, and the ?.
            // chain then leaves the configuration as it is instead of throwing.
            var system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static)?.GetValue(null);
            system?.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance)?.SetValue(system, null);
            // Ties the gateway's certificate to the address the Test gate type now resolves to;
            // the last test reads that key back through GetRSAParametersForJpkGate.
            SendService.GetInstance().SetCertificateForJpkGate(SendService.GetGateUrl(GateType.Test), Gate.Certificate);
        }

        public void Dispose() => Gate.Dispose();
    }

    /// <summary>
    /// xUnit builds a new instance for each test, so the folder, states, event and manager below
    /// belong to one test while the fixture's gateway is shared.
    /// </summary>
    public class SendManagerTests : IClassFixture<GateFixture>, IDisposable
    {
        /// <summary>
        /// The header's kodSystemowy "JPK_V7M (2)" is what AssertSentWithUpo expects back in the
        /// UPO's systemCode attribute; the register has zero sales rows.
        /// </summary>
        private const string Jpk = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<JPK xmlns=\"http://crd.gov.pl/wzor/2021/12/27/11148/\">"
            + "<Naglowek><KodFormularza kodSystemowy=\"JPK_V7M (2)\" wersjaSchemy=\"1-0E\">JPK_VAT</KodFormularza><WariantFormularza>2</WariantFormularza></Naglowek>"
            + "<Podmiot1 rola=\"Podatnik\"><OsobaNiefizyczna><NIP>5260250274</NIP><PelnaNazwa>Firma Testowa</PelnaNazwa></OsobaNiefizyczna></Podmiot1>"
            + "<Ewidencja><SprzedazCtrl><LiczbaWierszySprzedazy>0</LiczbaWierszySprzedazy><PodatekNalezny>0</PodatekNalezny></SprzedazCtrl></Ewidencja></JPK>";

        /// <summary>
        /// Unique per test instance, so metadata and package files of one test never meet
        /// another's; Dispose deletes the folder with everything in it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "jpk_send_" + Guid.NewGuid().ToString("N"));
        private readonly Settings settings;
        private readonly Provider provider = new Provider();
        /// <summary>
        /// Filled from ProgresInfo in arrival order; tests take the last entry as the record's
        /// final state.
        /// </summary>
        private readonly List<JpkReportState> states = new List<JpkReportState>();
        /// <summary>
        /// Set by Finalize and reset by Wait, so one test can wait for two sendings in turn, as the
        /// ePUAP test does.
        /// </summary>
        private readonly ManualResetEventSlim finished = new ManualResetEventSlim();
        private SendFinalizeEventArgs finalized;
        private readonly SendManager manager;
        private readonly GateFixture fixture;

        public SendManagerTests(GateFixture fixture)
        {
            this.fixture = fixture;
            Directory.CreateDirectory(folder);
            // Both metadata paths point at the scratch folder, where the ePUAP test expects the
            // generated metadata file and AssertSentWithUpo expects no leftover zip files.
            settings = new Settings(new SendJpkSettings
            {
                GateType = GateType.Test, ControlType = ControlType.JPK, Authorization = AuthorizationType.AuthorizationData,
                MetadataDocumentsPath = folder, SignedMetadataDocumentsPath = folder
            });
            manager = new SendManager(settings, provider);
            // Progress events without a JpkReportState, such as plain status messages, are not
            // recorded.
            manager.ProgresInfo += (s, e) => { if (e.JpkReportState != null) states.Add(e.JpkReportState); };
            manager.Finalize += (s, e) => { finalized = e; finished.Set(); };
        }

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// Hands the manager fixed settings; SaveSettings discards what it is given.
        /// </summary>
        private class Settings : IJpkSettingsService
        {
            private readonly SendJpkSettings value;
            public Settings(SendJpkSettings value) => this.value = value;
            public SendJpkSettings ReadSettings() => value;
            public void SaveSettings(SendJpkSettings value) { }
        }

        /// <summary>The user's answer in the authorisation data window.</summary>
        private class Provider : IAuthorizationDataProvider
        {
            /// <summary>
            /// Null keeps whatever identifier the authorisation data already holds; the
            /// refused-request test sets a value that the gateway answers with code 135.
            /// </summary>
            public string Identifier;
            public bool? CompleteAuthorizationData(string fileName, IAuthorizationData data)
            {
                if (Identifier != null)
                    data.Identifier = Identifier;
                data.DateOfBirth = new DateTime(1980, 5, 1);
                data.Amount = 12345.678m;
                return true;
            }
        }

        /// <summary>
        /// Writes the JPK text to &lt;name&gt;.xml in the scratch folder and returns a record in
        /// the Created state; Control starts Undefined, and AssertSentWithUpo later expects JPK,
        /// the control type from the settings.
        /// </summary>
        private JpkReportRecord Record(string name)
        {
            File.WriteAllText(Path.Combine(folder, name + ".xml"), Jpk);
            return new JpkReportRecord
            {
                FileName = name, FilePath = folder, FullFilePath = Path.Combine(folder, name + ".xml"), FormCode = "JPK_VAT",
                InternalState = JpkStatus.Created, Control = ControlType.Undefined,
                TaxPayerNip = "5260250274", ImiePierwsze = "Jan", Nazwisko = "Kowalski"
            };
        }

        /// <summary>
        /// Fails the test if Finalize does not fire within 60 seconds; the reset re-arms the event
        /// for a further sending.
        /// </summary>
        private void Wait()
        {
            Assert.True(finished.Wait(TimeSpan.FromSeconds(60)), "the sending did not finish");
            finished.Reset();
        }

        /// <summary>
        /// Checks the final state against the gateway's own record: the reference number of the
        /// last progress state must also be on the record, and the UPO fetched for it must name
        /// this file and carry its digest.
        /// </summary>
        private void AssertSentWithUpo(JpkReportRecord record)
        {
            var state = states[states.Count - 1];
            Assert.Equal(SendStatus.Completed, finalized.Status);
            Assert.True(state.InternalState == JpkStatus.Sent, state.InternalState + ": " + state.Description);
            Assert.Equal((short)200, state.Code);
            Assert.Equal(ControlType.JPK, state.Control);
            Assert.Equal(32, state.ReferenceNumber.Length);
            Assert.Equal(state.ReferenceNumber, record.ReferenceNumber);

            var status = manager.GetStatus(state.ReferenceNumber);
            Assert.Equal("200", status.Code);
            var upo = XElement.Parse(status.Upo);
            Assert.Equal(state.ReferenceNumber, (string)upo.Element("NumerReferencyjny"));
            var document = upo.Element("Dokument");
            Assert.Equal(record.FileName + ".xml", (string)document.Element("NazwaPliku"));
            // The digest is the SHA-256 of the file bytes written by Record, Base64-encoded,
            // compared as text with SkrotDokumentu.
            using (var sha = SHA256.Create())
                Assert.Equal(Convert.ToBase64String(sha.ComputeHash(File.ReadAllBytes(record.FullFilePath))), (string)document.Element("SkrotDokumentu"));
            Assert.Equal("JPK_V7M (2)", (string)document.Element("KodFormularza").Attribute("systemCode"));
            // Any file with .zip in its name still in the folder means the upload package was left
            // behind after sending.
            Assert.Empty(Directory.GetFiles(folder, "*.zip*"));
        }

        [Fact]
        public void SendWithAuthorizationData_EndsSentWithReferenceNumberAndUpo()
        {
            var record = Record("JPK_V7M_auth");
            manager.SendWithAuthorizationData(new[] { record });
            Wait();
            AssertSentWithUpo(record);
        }

        [Fact]
        public void Send_WithCertificate_SignsMetadataAndEndsSent()
        {
            var record = Record("JPK_V7M_cert");
            manager.Send(new[] { record }, SelfSignedCertificate.Create("Jan Kowalski"));
            Wait();
            AssertSentWithUpo(record);
        }

        /// <summary>
        /// GenerateMetadataEpuap writes &lt;name&gt;_metadata.xml and finishes without sending; the
        /// test signs that file itself, overwrites it in place, and SendWithEpuap then sends the
        /// record.
        /// </summary>
        [Fact]
        public void Epuap_GeneratesMetadataThenSendsItSignedOutside()
        {
            var record = Record("JPK_V7M_epuap");
            manager.GenerateMetadataEpuap(new[] { record });
            Wait();
            Assert.Equal(Path.Combine(folder, "JPK_V7M_epuap_metadata.xml"), record.MetadataFilename);
            // No signed metadata file exists yet under any of the record's candidate names, which
            // FindSignedMetadataFilename reports as an empty string.
            Assert.Equal(string.Empty, SendService.FindSignedMetadataFilename(record.GetPossibleMetadataFilenameList(folder)));

            var metadata = new XmlDocument();
            metadata.Load(record.MetadataFilename);
            File.WriteAllText(record.MetadataFilename, CryptographyHelper.SignXml(metadata, SelfSignedCertificate.Create("Jan Kowalski (ePUAP)")));
            manager.SendWithEpuap(new[] { record });
            Wait();

            AssertSentWithUpo(record);
            Assert.False(File.Exists(Path.Combine(folder, "JPK_V7M_epuap_metadata.xml")));
        }

        [Fact]
        public void Cancel_StopsTheQueue()
        {
            var first = Record("JPK_V7M_first");
            var second = Record("JPK_V7M_second");
            // This handler is added after the constructor's handlers. It cancels on the first
            // "Wysyłanie..." message, so neither record gets a reference number.
            manager.ProgresInfo += (s, e) => { if (e.Message == "Wysyłanie...") manager.Cancel(); };
            manager.SendWithAuthorizationData(new[] { first, second });
            Wait();

            Assert.Equal(SendStatus.Cancel, finalized.Status);
            Assert.Equal(SendStatus.Cancel, manager.Status);
            Assert.Null(first.ReferenceNumber);
            Assert.Null(second.ReferenceNumber);
            Assert.False(manager.IsJpkReportRecordInQueue(second));
        }

        /// <summary>Cancels the sending when the stand-in gateway logs the given request, i.e. while it is being answered.</summary>
        private class CancelOnRequest : StringWriter
        {
            private readonly string request;
            private readonly Action cancel;
            public CancelOnRequest(string request, Action cancel) { this.request = request; this.cancel = cancel; }
            /// <summary>
            /// Writes the line first so the text is kept, then cancels on every line that contains
            /// the request.
            /// </summary>
            public override void WriteLine(string value)
            {
                base.WriteLine(value);
                if (value != null && value.Contains(request))
                    cancel();
            }
        }

        [Fact]
        public void Cancel_BeforeThePartsAreUploaded_DoesNotEndSent()
        {
            var record = Record("JPK_V7M_cancelled");
            var output = Console.Out;
            // Console.Out is process-wide, so it is restored in finally even when Wait fails;
            // otherwise later tests would still be cancelled on this request.
            Console.SetOut(new CancelOnRequest("POST api/Storage/InitUploadSigned", manager.Cancel));
            try
            {
                manager.SendWithAuthorizationData(new[] { record });
                Wait();
            }
            finally
            {
                Console.SetOut(output);
            }

            var state = states[states.Count - 1];
            Assert.True(state.InternalState != JpkStatus.Sent, state.InternalState + ": " + state.Code + " " + state.Description);
            // Cancelling while the upload is being initialised leaves the record with the upload
            // error text instead of the Sent state.
            Assert.Contains("Błąd wrzucenia plików", state.Description);
        }

        /// <summary>
        /// Finalize still reports Completed because the queue ran to its end. The refusal shows
        /// only in the record's state: AuthorizationError with the gateway's code 135, and no
        /// reference number.
        /// </summary>
        [Fact]
        public void RefusedRequest_BecomesAuthorizationErrorWithTheGatewayCode()
        {
            provider.Identifier = "526025";
            var record = Record("JPK_V7M_refused");
            manager.SendWithAuthorizationData(new[] { record });
            Wait();

            var state = states[states.Count - 1];
            Assert.Equal(SendStatus.Completed, finalized.Status);
            Assert.True(state.InternalState == JpkStatus.AuthorizationError, state.InternalState + ": " + state.Description);
            Assert.Equal((short)135, state.Code);
            Assert.Contains("Nieprawidłowe dane autoryzujące", state.Description);
            Assert.Null(record.ReferenceNumber);
        }
    
        /// <summary>
        /// The JpkGateUrl setting also overrides the address for the MF gate type. Each address
        /// resolves to its own public key, and an address with no registered certificate throws
        /// ArgumentException.
        /// </summary>
        [Fact]
        public void GateAddressAndCertificates_SettingWinsAndEachAddressHasItsOwnKey()
        {
            var service = SendService.GetInstance();
            Assert.Equal(fixture.Gate.Url, SendService.GetGateUrl(GateType.MF));
            // Only the RSA modulus is compared, which is enough to tell two keys apart.
            var gateKey = ((RSACryptoServiceProvider)fixture.Gate.Certificate.PublicKey.Key).ExportParameters(false);
            Assert.Equal(gateKey.Modulus, service.GetRSAParametersForJpkGate(fixture.Gate.Url).Modulus);
            Assert.NotEqual(gateKey.Modulus, service.GetRSAParametersForJpkGate("https://e-dokumenty.mf.gov.pl/").Modulus);
            var ex = Assert.Throws<ArgumentException>(() => service.GetRSAParametersForJpkGate("http://127.0.0.1:1/"));
            Assert.Contains("Brak certyfikatu", ex.Message);
        }
    }
}

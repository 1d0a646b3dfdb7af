/*
 * Tests JpkSettingsService through the same SettingsService store that the test reads and writes
 * directly under the key "JpkSettings". The constructor removes that entry, so every test starts
 * with nothing stored. Dir only builds path strings under a random temporary folder. Paths renders
 * the archival list as sorted "path:active" strings, so comparisons ignore list order. The tests
 * cover the save/read round trip, the defaults, the older XML layout, and how archival paths are
 * added and cleaned up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using PrilaDex.JPK.ApplicationLayer.Domain;
using Xunit;

namespace PrilaDex.JPK.ApplicationLayer.Tests
{
    // Settings go to the application data folder (the test run points it under /tmp, see test.runsettings);
    // they share it and the report path cache with ReportsPathCacheTests, hence one collection.
    [Collection("JpkSettings")]
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// Created and deleted per test; most subfolders named in the settings are never created on
        /// disk.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly SettingsService store = new SettingsService(new ApplicationFolders());
        readonly JpkSettingsService service = new JpkSettingsService();

        public SettingsTests()
        {
            Directory.CreateDirectory(folder);
            // Without this, settings saved by an earlier test in the shared data folder would be
            // read back here.
            if (store.IsExist("JpkSettings"))
                store.RemoveSettings("JpkSettings");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        string Dir(params string[] parts)
        {
            return Path.Combine(new[] { folder }.Concat(parts).ToArray());
        }

        static string[] Paths(SendJpkSettings settings)
        {
            // Example: an entry for Dir("old") with Active 0 becomes "<folder>/old:0"; the sort
            // makes the result independent of list order.
            return settings.DocumentsPathsArchivalList.Select(p => $"{p.Path}:{p.Active}").OrderBy(p => p).ToArray();
        }

        [Fact]
        public void SavedSettingsReadBackEqual_AndArchivalPathSettingsSaveThroughTheService()
        {
            service.SaveSettings(new SendJpkSettings
            {
                DocumentsPath = Dir("docs"),
                MetadataDocumentsPath = Dir("meta"),
                SignedMetadataDocumentsPath = Dir("signed"),
                Authorization = AuthorizationType.AuthorizationData,
                GateType = GateType.Test,
                ControlType = ControlType.JPKAH,
                StoreLocation = StoreLocation.LocalMachine,
                StoreName = StoreName.Root,
                DocumentsPathsArchivalList = new List<ArchivalPath> { new ArchivalPath { Path = Dir("old"), Active = 0 } }
            });

            var read = service.ReadSettings();
            Assert.Equal(Dir("docs"), read.DocumentsPath);
            Assert.Equal(Dir("meta"), read.MetadataDocumentsPath);
            Assert.Equal(Dir("signed"), read.SignedMetadataDocumentsPath);
            Assert.Equal(AuthorizationType.AuthorizationData, read.Authorization);
            Assert.Equal(GateType.Test, read.GateType);
            Assert.Equal(ControlType.JPKAH, read.ControlType);
            Assert.Equal(StoreLocation.LocalMachine, read.StoreLocation);
            Assert.Equal(StoreName.Root, read.StoreName);
            Assert.Equal(new[] { Dir("old") + ":0" }, Paths(read));

            // Adding to ArchivalPathList and saving merges with the stored old entry rather than
            // replacing it, as the check below shows.
            var archival = new JpkArchivalPathSettings(service);
            archival.ArchivalPathList.Add(new ArchivalPath { Path = Dir("arch"), Active = 1 });
            Assert.True(archival.Save());
            Assert.Equal(new[] { Dir("arch") + ":1", Dir("old") + ":0" }, Paths(service.ReadSettings()));
        }

        [Fact]
        public void DefaultSettings_CreateTheDocumentsFolder_AndUnknownAuthorizationIsReadAsQualified()
        {
            // GetDefaultSettings creates the documents folder on disk as a side effect, which the
            // next assertion checks.
            var read = service.GetDefaultSettings();

            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Sage", "Jpk"), read.DocumentsPath);
            Assert.True(Directory.Exists(read.DocumentsPath));
            Assert.Equal(AuthorizationType.Qualified, read.Authorization);
            Assert.Equal(GateType.MF, read.GateType);
            Assert.Equal(ControlType.JPK, read.ControlType);
            Assert.Equal(StoreLocation.CurrentUser, read.StoreLocation);
            Assert.Equal(StoreName.My, read.StoreName);
            Assert.Empty(read.DocumentsPathsArchivalList);

            // An Unknown authorisation type is saved, but ReadSettings returns Qualified for it.
            service.SaveSettings(new SendJpkSettings { DocumentsPath = Dir("docs"), Authorization = AuthorizationType.Unknown });
            Assert.Equal(AuthorizationType.Qualified, service.ReadSettings().Authorization);
        }

        [Fact]
        public void LegacyXmlSettings_AreLoadedAndStoredAgainInTheCurrentFormat()
        {
            // Older layout: enum names as text, GateType as the number 1 (read back as Test), no
            // archival list, and an Unknown element that reading must ignore.
            var legacy = $"<?xml version=\"1.0\"?><SendJpkSettings><DocumentsPath>{Dir("docs")}</DocumentsPath>"
                + $"<MetadataDocumentsPath>{Dir("meta")}</MetadataDocumentsPath><Authorization>ePUAP</Authorization>"
                + "<GateType>1</GateType><ControlType>JPKAH</ControlType><StoreLocation>LocalMachine</StoreLocation>"
                + "<StoreName>Root</StoreName><Unknown>x</Unknown></SendJpkSettings>";
            store.SaveSettings("JpkSettings", new MemoryStream(Encoding.UTF8.GetBytes(legacy)));

            var read = service.ReadSettings();

            Assert.Equal(Dir("docs"), read.DocumentsPath);
            Assert.Equal(Dir("meta"), read.MetadataDocumentsPath);
            Assert.Equal(AuthorizationType.ePUAP, read.Authorization);
            Assert.Equal(GateType.Test, read.GateType);
            Assert.Equal(ControlType.JPKAH, read.ControlType);
            Assert.Equal(StoreLocation.LocalMachine, read.StoreLocation);
            Assert.Equal(StoreName.Root, read.StoreName);
            Assert.Empty(read.DocumentsPathsArchivalList);
            // Reading the entry directly as SendJpkSettings after ReadSettings shows that it was
            // stored again in the current format.
            Assert.Equal(Dir("docs"), store.ReadSettings<SendJpkSettings>("JpkSettings").DocumentsPath);
        }

        [Fact]
        public void AddNewArchivalPath_AddsAPathOnce_FoldsDocumentsSubfoldersAndReactivates()
        {
            service.SaveSettings(new SendJpkSettings
            {
                DocumentsPath = Dir("docs"),
                DocumentsPathsArchivalList = new List<ArchivalPath> { new ArchivalPath { Path = Dir("old"), Active = 0 } }
            });

            // Trace: arch is added as active. ARCH differs only in case and adds nothing.
            // docs/FIRMA1/HM lies under the documents folder and is recorded as the docs folder
            // itself. old, stored inactive, becomes active. docs2 only shares a name prefix with
            // docs and stays a separate entry.
            service.AddNewArchivalPath(Dir("arch"));
            service.AddNewArchivalPath(Dir("ARCH"));
            service.AddNewArchivalPath(Dir("docs", "FIRMA1", "HM"));
            service.AddNewArchivalPath(Dir("old"));
            service.AddNewArchivalPath(Dir("docs2"));

            Assert.Equal(new[] { Dir("arch") + ":1", Dir("docs") + ":1", Dir("docs2") + ":1", Dir("old") + ":1" }.OrderBy(p => p), Paths(service.ReadSettings()));
        }

        [Fact]
        public void CleanupSettings_KeepsTopActiveFoldersAndBannedOnesNotActive()
        {
            var sep = Path.DirectorySeparatorChar;
            // Trailing separators, a subfolder of an active folder, one folder listed both active
            // and inactive, and a documents subfolder are what the cleanup has to resolve.
            var settings = new SendJpkSettings
            {
                DocumentsPath = Dir("docs") + sep,
                DocumentsPathsArchivalList = new List<ArchivalPath>
                {
                    new ArchivalPath { Path = Dir("arch", "2023"), Active = 1 },
                    new ArchivalPath { Path = Dir("arch") + sep, Active = 1 },
                    new ArchivalPath { Path = Dir("docs", "FIRMA1"), Active = 1 },
                    new ArchivalPath { Path = Dir("arch"), Active = 0 },
                    new ArchivalPath { Path = Dir("old") + sep, Active = 0 }
                }
            };

            // Cleanup also saves, since the result is read back from storage. arch/2023 disappears
            // under the active arch, arch with and without a separator merges into one active
            // entry, docs/FIRMA1 folds into the documents folder, old stays inactive, and the
            // documents path loses its trailing separator.
            service.CleanupSettings(settings);

            var read = service.ReadSettings();
            Assert.Equal(Dir("docs"), read.DocumentsPath);
            Assert.Equal(new[] { Dir("arch") + ":1", Dir("docs") + ":1", Dir("old") + ":0" }, Paths(read));
        }
    }
}

/*
 * Exercises the JPK_SF application layer through a fresh SfReports object per test. The tests
 * cover choosing a schema by version and kind, saving and reloading a report's .cfg settings,
 * identifying a report and resolving its schema, config redirection and display names, conversion
 * from 1-0 to 1-2, namespace prefix rewriting, CSV import of amounts and company data, and the
 * same-company check. Most tests write a 1-0 report with WriteReport10, then load it with
 * XDocument or pass its path to the service under test. The two nested classes supply company data
 * and a CSV file choice without a real UI.
 */
using PrilaDex.JPK_SF.ApplicationLayer.Repositories;
using PrilaDex.JPK_SF.ApplicationLayer.Services;
using PrilaDex.JPK_SF.ApplicationLayer.ViewModel;
using PrilaDex.JPK_SF.Interfaces.DTO;
using PrilaDex.JPK_SF.Interfaces.Exceptions;
using PrilaDex.JPK_SF.Interfaces.Repositories;
using PrilaDex.JPK_SF.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using System.Xml.Schema;
using Xunit;

namespace PrilaDex.JPK_SF.ApplicationLayer.Tests
{
    /// <summary>Jobs F1, F5-F10 and the rules they rest on</summary>
    public class SfCoreTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of this class for every test, so each test works on its own
        /// SfReports object, and Dispose runs after that test.
        /// </summary>
        private readonly SfReports sf = new SfReports();

        public void Dispose() => sf.Dispose();

        [Fact]
        public void F1_SchemasForNewStatement_HighestVersionPerKind()
        {
            // Assert.Equal compares sequences element by element, so the versions must be exactly
            // 1-0 and 1-2, in that order.
            Assert.Equal(new[] { "1-0", "1-2" }, sf.SchemaUse.GetAllAvailableSchemasVersions());

            var schemas = sf.SchemaUse.GetAllSchemasInHighestAvailableVersion();
            // Assert.Single fails on zero or several matches, so exactly one schema in the
            // highest-version list presents amounts in zloty.
            var zl = Assert.Single(schemas, s => s.AmountPresentation == AmountPresentationStatus.Zloty);
            Assert.Equal(("JednostkaInna", "1-2"), (zl.Kind.Kind, zl.Version));
            // The list keeps the 1-2 schemas and holds no 1-0 entry.
            Assert.DoesNotContain(schemas, s => s.Version == "1-0");

            // Kind and amount status both come from a single schema file: the 1-2
            // JednostkaInnaWTysiacach file still gives kind JednostkaInna, with status
            // ThousandPLN.
            var kind = sf.SchemaUse.GetJPKCompanyKindFromSchema(sf.Xsd("1-2", "JednostkaInnaWTysiacach"));
            Assert.Equal("JednostkaInna", kind.Kind);
            Assert.Equal(AmountPresentationStatus.ThousandPLN, sf.SchemaUse.GetJPKAmountStatusFromSchema(sf.Xsd("1-2", "JednostkaInnaWTysiacach")));
            // GetSchemaFilePath combines kind, amount status and a version folder: Zloty in the
            // 1-0 folder gives the same path as Xsd("1-0"), and InThousands in the 1-2 folder
            // gives the JednostkaInnaWTysiacach file.
            Assert.Equal(sf.Xsd("1-0"), sf.SchemaUse.GetSchemaFilePath(kind, AmountPresentationStatus.Zloty, Path.Combine(sf.Schemas.SchemaBaseDirectoryPath, "1-0")));
            Assert.Equal(sf.Xsd("1-2", "JednostkaInnaWTysiacach"), sf.SchemaUse.GetSchemaFilePath(kind, AmountPresentationStatus.InThousands, Path.GetDirectoryName(sf.Xsd("1-2"))));
        }

        [Fact]
        public void F5_ReportSettingsFile_SavedAndLoadedBack()
        {
            // The fresh report has no settings file yet, so HasContext starts false.
            var xml = sf.WriteReport10();
            Assert.False(sf.DocumentContext.HasContext(xml));
            // The parameters fill every group that must survive the round trip: paths, kind,
            // amount status, period, one element choice and one repeat threshold.
            var cp = new JPK_SF_CreationParameters
            {
                XMLFilePath = xml, XSDFilePath = sf.Xsd("1-0"), CompanyKind = "JednostkaInna", AmountStatus = AmountPresentationStatus.ThousandPLN,
                AccountingPeriod = new AccountingPeriod { StartDate = new DateTime(2023, 1, 1), EndDate = new DateTime(2023, 12, 31), Name = "2023" },
                Choices = { new ElementChoice("RZiS", "Wersja", "RZiSKalk", "RZiS") },
                ElementsThresholds = { new MultipleElement("InformacjaDodatkowa", 2) },
            };
            // One selected-sheet tuple checks that print options are stored alongside the creation
            // parameters.
            var po = new JPK_SF_PrintCustomOptions { SelectedSheets = { Tuple.Create("Bilans", true, 1) }, UseOptionsToAllSheets = true };

            // The settings go next to the report, at the report path plus .cfg, which the next
            // line opens directly.
            sf.DocumentContext.SaveContext(xml, cp, po, sf.Xsd("1-0"));

            var cfg = XDocument.Load(xml + ".cfg");
            // The root is named JednostkaInnaWZlotych although AmountStatus was ThousandPLN, and
            // it binds the dtsf prefix to the 1-0 definitions namespace.
            Assert.Equal("JednostkaInnaWZlotych", cfg.Root.Name.LocalName);
            Assert.Equal("urn:jpk-sf:DefinicjeTypySprawozdaniaFinansowe:1-0", cfg.Root.Attribute(XNamespace.Xmlns + "dtsf").Value);

            // A second context with its own config cache reads the file back, so the values
            // checked below come from disk and not from the object that saved them.
            var context = new JPK_SF_DocumentContext(new XmlConfigRepositoryCache(sf.Schemas), sf.NamespaceConverter);
            Assert.True(context.LoadContext(xml));
            var loaded = context.CreationParameters;
            Assert.Equal((AmountPresentationStatus.ThousandPLN, new DateTime(2023, 12, 31), "2023"), (loaded.AmountStatus, loaded.AccountingPeriod.EndDate, loaded.AccountingPeriod.Name));
            Assert.Equal("RZiSKalk", Assert.Single(loaded.Choices).Choice);
            Assert.Equal(2, Assert.Single(loaded.ElementsThresholds).Threshold);
            Assert.Equal(Tuple.Create("Bilans", true, 1), Assert.Single(context.PrintOptions.SelectedSheets));

            // SaveContext with no arguments rewrites the same file, and the fixture's context then
            // loads the new BilansSchema from it.
            context.CreationParameters.BilansSchema = "B1";
            context.SaveContext();
            Assert.True(sf.DocumentContext.LoadContext(xml));
            Assert.Equal("B1", sf.DocumentContext.CreationParameters.BilansSchema);

            // After Unload the parameters are null, and LoadContext returns false rather than
            // throwing for a report that does not exist.
            sf.DocumentContext.Unload();
            Assert.Null(sf.DocumentContext.CreationParameters);
            Assert.False(sf.DocumentContext.LoadContext(Path.Combine(sf.Dir, "none.xml")));
        }

        [Fact]
        public void F6_IdentifyReport_FindSchemaAndConfigs()
        {
            var xml = sf.WriteReport10();

            // GetJpkReportIdent reads a loaded document; the tuple compares all six identity
            // values in one assertion.
            var ident = sf.Reports.GetJpkReportIdent(XDocument.Load(xml));
            Assert.Equal(("SprFinJednostkaInnaWZlotych", "1", "1-0", "SFJINZ (1)", "JednostkaInna", AmountPresentationStatus.Zloty),
                (ident.KodSprawozdania, ident.WariantSprawozdania, ident.WersjaSchemy, ident.KodSystemowy, ident.RodzajJednostki, ident.StatusPrezentacjiKwot));
            // Both the schema path and the company kind are found from the report's file path
            // alone.
            Assert.Equal(sf.Xsd("1-0"), sf.SchemaUse.GetXmlSchemaPath(xml));
            Assert.Equal("JednostkaInna", sf.SchemaUse.GetJPKCompanyKind4Xml(xml).Kind);

            // the schema compiles with its import read offline from Imports/
            var set = sf.SchemaSetSource.GetSchemaSet(sf.Xsd("1-0"));
            // GlobalTypes of an XmlSchemaSet is filled only after compilation, so finding
            // TKwotyPozycji shows the set compiled.
            Assert.Contains(set.GlobalTypes.Names.Cast<System.Xml.XmlQualifiedName>(), n => n.Name == "TKwotyPozycji");
            Assert.Equal(Path.Combine(sf.Schemas.SchemaBaseDirectoryPath, "1-0", "Imports", "T.xsd"),
                new OfflineXmlResolver(sf.Xsd("1-0")).ResolveUri(new Uri("http://example.org/"), "http://example.org/a/T.xsd").LocalPath);

            // schema config: redirected from the WTysiacach config to the WZlotych one of the same version
            var configName = JPK_SF_FileNameService.GetSchemaConfigName(sf.Xsd("1-2", "JednostkaInnaWTysiacach"));
            // The config name is the schema file name with .cfg appended.
            Assert.EndsWith("JednostkaInnaWTysiacach.xsd.cfg", configName);
            // config and element are passed by ref because GetRedirection may replace them; true
            // means a redirection was followed.
            IXMLConfigRepository config = sf.ConfigCache.Get(configName);
            string element = null;
            Assert.True(sf.Redirection.GetRedirection(string.Empty, ref config, ref element));
            // After the call config points at the WZlotych config in the same 1-2 folder, and its
            // single validated field is the NIP XPath.
            Assert.Equal(Path.Combine(Path.GetDirectoryName(sf.Xsd("1-2")), "JednostkaInnaWZlotych.xsd.cfg"), config.XmlFilePath);
            Assert.Equal("//tns:P_1D/dtsf:NIP", config.GetObject<XmlValidationParams>("/XmlValidationParams").FieldsToValidate.Single().NIP);
            // a config named without folder or version: found in the newest version folder that has it
            Assert.Equal(Path.Combine(Path.GetDirectoryName(sf.Xsd("1-2")), "JednostkaInnaWZlotych.xsd.cfg"), sf.ConfigCache.Get("JednostkaInnaWZlotych.xsd.cfg").XmlFilePath);

            // names shown to the user: common UIElementsMap.cfg of the highest version
            var names = sf.NamesMap.GetUINamesMap4Schema(sf.Xsd("1-0"));
            // The map gives a display name per single element and, per group, the schema names to
            // choose between; the first group offers RZiSPor, then RZiSKalk.
            Assert.Equal("Jednostka inna", names.SingleElements.First(e => e.SchemaElementName == "JednostkaInna").UIElementName);
            Assert.Equal(new[] { "RZiSPor", "RZiSKalk" }, names.GroupElements.First().ChoiceSchemaElementNames);
        }

        /// <summary>
        /// Each row gives the wersjaSchemy written, the variant, the header tag carrying the code,
        /// and the expected folder: 1-2E maps to 1-2, variant 2 gives 2-1-0, and a KodFormularza
        /// header resolves like KodSprawozdania.
        /// </summary>
        [Theory]
        [InlineData("1-0", "1", "KodSprawozdania", "1-0")]
        [InlineData("1-2E", "1", "KodSprawozdania", "1-2")]
        [InlineData("1-0", "2", "KodSprawozdania", "2-1-0")]
        [InlineData("1-0", "1", "KodFormularza", "1-0")]
        public void Rule_VersionFolder_FromCodeVersionAndVariant(string wersja, string wariant, string kodTag, string folder)
        {
            var xml = sf.WriteReport10(wersja: wersja, wariant: wariant, kodTag: kodTag);
            // For the KodFormularza row the variant element is renamed as well, in the root's
            // namespace, so the header uses the Formularza names throughout.
            if (kodTag == "KodFormularza")
            {
                var doc = XDocument.Load(xml);
                doc.Descendants().Single(e => e.Name.LocalName == "WariantSprawozdania").Name = doc.Root.Name.Namespace + "WariantFormularza";
                doc.Save(xml);
            }
            Assert.Equal(folder, sf.Schemas.GetSchemaVersionForJpkReport(xml));
        }

        [Fact]
        public void Rule_UnknownReport_IsNotSupported()
        {
            var other = Path.Combine(sf.Dir, "other.xml");
            // A header naming JPK_FA in an unrelated namespace must raise
            // JpkReportNotSupportedException.
            File.WriteAllText(other, "<Faktura xmlns=\"urn:x\"><Naglowek><KodFormularza>JPK_FA</KodFormularza></Naglowek></Faktura>");
            Assert.Throws<JpkReportNotSupportedException>(() => sf.Schemas.GetSchemaDirectoryPathForJpkReport(other));

            // Variant 3 is rejected too, and the message must quote the variant as '3'.
            var variant3 = sf.WriteReport10(wariant: "3");
            var ex = Assert.Throws<JpkReportNotSupportedException>(() => sf.SchemaUse.GetXmlSchemaPath(variant3));
            Assert.Contains("'3'", ex.Message);
        }

        [Fact]
        public void F7_ConvertReport10To12()
        {
            var report = XDocument.Load(sf.WriteReport10());
            // A 1-0 report is not in the highest version, yet a conversion is offered for it.
            Assert.False(sf.Conversion.IsReportInHighestAvailableVersion(report));
            Assert.True(sf.Conversion.IsConversionAvailable(report));

            var converted = sf.Conversion.Convert(report);

            // The converted report moves to the 1-2 namespace and gets wersjaSchemy 1-2. Amounts
            // such as 1500.25 are kept, now in the 1-2 definitions namespace.
            Assert.Equal("urn:jpk-sf:JednostkaInnaWZlotych:1-2", converted.Root.Name.NamespaceName);
            Assert.Equal("1-2", converted.Descendants().Single(e => e.Name.LocalName == "KodSprawozdania").Attribute("wersjaSchemy").Value);
            Assert.Equal("1500.25", converted.Descendants(XName.Get("KwotaA", "urn:jpk-sf:DefinicjeTypySprawozdaniaFinansowe:1-2")).First().Value);
            // The handler throws on the first validation problem, so any mismatch with the 1-2
            // schema fails the test at once.
            converted.Validate(sf.SchemaSetSource.GetSchemaSet(sf.Xsd("1-2")), (s, e) => throw e.Exception);
            Assert.True(sf.Conversion.IsReportInHighestAvailableVersion(converted));
            // Convert returns null for a document already in the highest version.
            Assert.Null(sf.Conversion.Convert(converted));

            // a statement kind that the newest version folder has no schema for: no conversion to offer
            var small = XDocument.Load(sf.WriteReport10(file: "mala.xml"));
            // The root name and KodSprawozdania are both changed, so the report names
            // JednostkaMala in both places.
            small.Root.Name = small.Root.Name.Namespace + "JednostkaMalaWZlotych";
            small.Descendants().Single(e => e.Name.LocalName == "KodSprawozdania").Value = "SprFinJednostkaMalaWZlotych";
            Assert.False(sf.Conversion.IsConversionAvailable(small));
        }

        [Fact]
        public void F8_NamespaceConverter_DeclaresSchemaPrefixes()
        {
            var xml = Path.Combine(sf.Dir, "p.xml");
            var doc = XDocument.Load(sf.WriteReport10());
            // The root is rewritten to use a default namespace instead of tns, p1 instead of dtsf,
            // and an explicit xsi declaration.
            doc.Root.Attribute(XNamespace.Xmlns + "tns").Remove();
            doc.Root.Add(new XAttribute("xmlns", "urn:jpk-sf:JednostkaInnaWZlotych:1-0"), new XAttribute(XNamespace.Xmlns + "xsi", "http://www.w3.org/2001/XMLSchema-instance"));
            doc.Root.Attribute(XNamespace.Xmlns + "dtsf").Remove();
            doc.Root.Add(new XAttribute(XNamespace.Xmlns + "p1", "urn:jpk-sf:DefinicjeTypySprawozdaniaFinansowe:1-0"));
            doc.Save(xml);

            var converted = sf.NamespaceConverter.LoadXmlDocAndConvert(xml, sf.Xsd("1-0"));

            // A default namespace declaration has the local name xmlns, so the xmlns key below
            // checks that it was removed.
            var declared = converted.Root.Attributes().Where(a => a.IsNamespaceDeclaration).ToDictionary(a => a.Name.LocalName, a => a.Value);
            Assert.Equal("urn:jpk-sf:JednostkaInnaWZlotych:1-0", declared["tns"]);
            Assert.Equal("urn:jpk-sf:DefinicjeTypySprawozdaniaFinansowe:1-0", declared["dtsf"]);
            Assert.True(declared.ContainsKey("xsi"));
            Assert.False(declared.ContainsKey("p1"));
            Assert.False(declared.ContainsKey("xmlns"));
            // Serialising the root shows the element is now written with the tns prefix.
            Assert.StartsWith("<tns:JednostkaInnaWZlotych", converted.Root.ToString());

            // a schema that declares the xsi prefix too: the report's xsi declaration stays, once
            var xsd = Path.Combine(sf.Dir, Path.GetFileName(sf.Xsd("1-0")));
            // A copy of the 1-0 schema that also declares xsi is placed in the test folder, with
            // its Imports copied beside it so they can still be found offline.
            File.WriteAllText(xsd, File.ReadAllText(sf.Xsd("1-0")).Replace("<xsd:schema ", "<xsd:schema xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" "));
            Directory.CreateDirectory(Path.Combine(sf.Dir, "Imports"));
            foreach (var import in Directory.GetFiles(Path.Combine(Path.GetDirectoryName(sf.Xsd("1-0")), "Imports")))
                File.Copy(import, Path.Combine(sf.Dir, "Imports", Path.GetFileName(import)));
            converted = sf.NamespaceConverter.LoadXmlDocAndConvert(xml, xsd);
            // Single fails on a duplicate, so xsi must be declared exactly once with the standard
            // instance namespace.
            Assert.Equal("http://www.w3.org/2001/XMLSchema-instance", converted.Root.Attributes().Single(a => a.IsNamespaceDeclaration && a.Name.LocalName == "xsi").Value);
            Assert.Equal("urn:jpk-sf:JednostkaInnaWZlotych:1-0", converted.Root.GetNamespaceOfPrefix("tns").NamespaceName);
        }

        /// <summary>
        /// Writes the lines to dane.csv in Windows-1250, so the Polish letters are stored in that
        /// code page; each call overwrites the same file.
        /// </summary>
        private string WriteCsv(params string[] lines)
        {
            var path = Path.Combine(sf.Dir, "dane.csv");
            File.WriteAllLines(path, lines, Encoding.GetEncoding("Windows-1250"));
            return path;
        }

        [Fact]
        public void F9_CsvOfAmountsAndCompanyData()
        {
            var csv = WriteCsv("parametry;okresod;2023-01-01", "parametry;okresdo;2023-06-30", "parametry;tysiace;1",
                "danefirmy;nazwafirmy;Zakład Łąka Sp. z o.o.", "danefirmy;nip;111-111-11-11", "danefirmy;adres.miejscowosc;Łódź",
                "bilans;A;1500,25;1000;0;Aktywa trwałe", "bilans;B;200;100;0;Aktywa obrotowe", "rzis;A;-10,5;20;0;Przychody", "kapital;I;7;8;9;Kapitał");
            var culture = Thread.CurrentThread.CurrentCulture;
            // pl-PL makes the comma the decimal separator; the original culture is restored in
            // finally.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pl-PL");
            try
            {
                var reader = new JpkSFCsvReader();
                reader.ReadAll(csv);
                Assert.Equal((new DateTime(2023, 6, 30), true), (reader.Params.PeriodTo.Value, reader.Params.InThousands.Value));
                Assert.Equal(("Zakład Łąka Sp. z o.o.", "111-111-11-11", "Łódź"), (reader.CompanyData.Name, reader.CompanyData.Nip, reader.CompanyData.Address.Place));
                Assert.Equal(new[] { 1500.25m, 200m }, reader.BalanacePositions.Select(p => p.CurrentValue));
                Assert.Equal(("A", -10.5m, 20m, "Przychody"), (reader.ProfitLossPositions[0].PositionNumber, reader.ProfitLossPositions[0].CurrentValue, reader.ProfitLossPositions[0].PreviousValue, reader.ProfitLossPositions[0].PositionDescription));
                Assert.Equal(9m, reader.ChangesInEquityPositions.Single().TransformedPreviousValue);
                // Two bilans rows, one rzis row and one kapital row make 4 positions, and all 4
                // are counted as not imported.
                Assert.Equal((4, 4), (reader.AllPositionsCount, reader.NotImportedPositionsCount));

                // a statement for the whole year in zloty: other period, other rounding
                var xml = sf.WriteReport10();
                // Only amount status and a full-year period are saved, with null print options.
                // Validate returns the period message before the rounding message.
                sf.DocumentContext.SaveContext(xml, new JPK_SF_CreationParameters
                {
                    AmountStatus = AmountPresentationStatus.Zloty,
                    AccountingPeriod = new AccountingPeriod { StartDate = new DateTime(2023, 1, 1), EndDate = new DateTime(2023, 12, 31) }
                }, null);
                Assert.Equal(new[] { ServicesResText("ImportDifferentPeriod"), ServicesResText("ImportDifferentRoundAmount") }, reader.Validate(sf.DocumentContext));

                // the company data repository reads the same file, asking the UI for it
                var repo = new CompanyDataFileRepository(sf.DocumentContext, new FileUI(csv)) { AskForData = true };
                Assert.Equal("Zakład Łąka Sp. z o.o.", repo.GetCompanyData().Name);
                Assert.Equal(csv, repo.FilePath);

                // the same file read on a system whose decimal separator is a dot
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                var dotReader = new JpkSFCsvReader();
                dotReader.ReadAll(csv);
                Assert.Equal(new[] { 1500.25m, 200m }, dotReader.BalanacePositions.Select(p => p.CurrentValue));
                Assert.Equal(-10.5m, dotReader.ProfitLossPositions[0].CurrentValue);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void Rule_CsvRowTooShort_StopsTheImport()
        {
            // The second bilans row has only three fields, so ReadAll throws
            // IndexOutOfRangeException; an empty path makes GetCompanyDataFromCsv throw
            // ArgumentException.
            var csv = WriteCsv("bilans;A;100;50;0;Aktywa", "bilans;B;100");
            Assert.Throws<IndexOutOfRangeException>(() => new JpkSFCsvReader().ReadAll(csv));
            Assert.Throws<ArgumentException>(() => JpkSFCsvReader.GetCompanyDataFromCsv(string.Empty, sf.DocumentContext));
        }

        [Fact]
        public void F10_SameCompany_AndAnotherCompanysReport()
        {
            var xml = sf.WriteReport10(nip: "1111111111");
            // The ERP NIP has a leading space and dashes, while the report holds plain digits.
            var erp = new Company { Data = new CompanyData { Name = "Zakład Łąka Sp. z o.o.", Nip = " 111-111-11-11" } };
            var dataService = new JPK_SF_DataService(sf.ConfigCache, sf.Redirection);
            var check = new XmlInitialDataValidationService(erp, dataService);

            // The match succeeds despite the spaces and dashes, and the check records the report's
            // NIP in the data service.
            Assert.True(check.IsSameCompany(xml, sf.Xsd("1-0")));
            Assert.Equal("1111111111", dataService.CompanyNIPForOpenedDocument);

            var other = sf.WriteReport10(name: "Inna Firma S.A.", nip: "2222222222", file: "other.xml");
            // With only the name matching the result stays false; once the NIP matches too, the
            // other report counts as the same company.
            Assert.False(check.IsSameCompany(other, sf.Xsd("1-0")));
            erp.Data.Name = "Inna Firma S.A.";
            Assert.False(check.IsSameCompany(other, sf.Xsd("1-0")));
            erp.Data.Nip = "2222222222";
            Assert.True(check.IsSameCompany(other, sf.Xsd("1-0")));
        }

        /// <summary>
        /// Reads a text from the ServicesRes resources of the assembly holding JpkSFCsvReader,
        /// using the current UI culture.
        /// </summary>
        private static string ServicesResText(string name)
            => new System.Resources.ResourceManager("PrilaDex.JPK_SF.ApplicationLayer.Services.ServicesRes", typeof(JpkSFCsvReader).Assembly).GetString(name);

        /// <summary>
        /// Returns whatever Data holds at call time, so a test can change name or NIP between
        /// checks.
        /// </summary>
        private sealed class Company : ICompanyDataRepository
        {
            public CompanyData Data;
            public CompanyData GetCompanyData() => Data;
        }

        /// <summary>
        /// Only OpenFile gives an answer; every other member returns null or false, or does
        /// nothing.
        /// </summary>
        private sealed class FileUI : IJPK_SFEditorUIService
        {
            private readonly string file;
            public FileUI(string file) { this.file = file; }
            public string OpenFile(string filter, string defaultExt) => defaultExt == "csv" ? file : null;
            public string SaveFile(string filter, string defaultExt, string fileName) => null;
            public JPK_SF_CreationResult CreateNewJPK_SF() => null;
            public JPK_SF_EditingResult LoadExistingJPK_SF() => null;
            public JPK_SF_ImportSFParam ImportExternalJPK_SF(Func<string, string> getMainElementDescription, JPK_SF_CreationParameters creationParameters) => null;
            public bool ShowJPK_SFProperties(JPK_SF_CreationParameters creationParameters) => false;
            public IEnumerable<JPK_SF_Attachment> SelectAttachments(bool multiselect) => null;
            public void PreviewAttachment(JPK_SF_Attachment attachment) { }
        }
    }
}

/*
 * Builds, for each test, the same chain of statement services the editor uses, over the schema
 * folder that ships with the program, plus a scratch folder for report files. The constructor
 * wires the services in dependency order, so each one receives services already built.
 * WriteReport10 writes a small schema-1-0 statement into that folder, and Xsd points at a schema
 * file by version. Dispose calls CloseAll on the config cache and then deletes the scratch folder
 * with everything written to it.
 */
using PrilaDex.JPK_SF.ApplicationLayer.Repositories;
using PrilaDex.JPK_SF.ApplicationLayer.Services;
using PrilaDex.JPK_SF.ApplicationLayer.ViewModel;
using System;
using System.IO;

namespace PrilaDex.JPK_SF.ApplicationLayer.Tests
{
    /// <summary>
    /// The part 002 services joined as the editor joins them, on the shipped schema folder, with a scratch folder for reports.
    /// </summary>
    public sealed class SfReports : IDisposable
    {
        /// <summary>
        /// A new Guid in "N" format gives 32 hex digits with no hyphens, so each instance gets its
        /// own temp folder and parallel test instances never share files.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "jpksf_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body, so Reports and SchemaSetSource
        /// already exist when the constructor passes them on.
        /// </summary>
        public readonly JPK_SF_ReportsRepository Reports = new JPK_SF_ReportsRepository();
        public readonly SchemaSetSource SchemaSetSource = new SchemaSetSource();
        public readonly JPK_SFVersionedSchemaRepository Schemas;
        public readonly XmlConfigRepositoryCache ConfigCache;
        public readonly XmlConfigRedirectionService Redirection;
        public readonly JPK_SF_NamespaceConverter NamespaceConverter;
        public readonly JPK_SF_DocumentContext DocumentContext;
        public readonly JPK_SFSchemaNamesMapRepository NamesMap;
        public readonly JPK_SFSchemaUseService SchemaUse;
        public readonly JPK_SF_ReportConversionService Conversion;

        public SfReports()
        {
            // The folder is created before any service is built, so it exists for every later
            // write.
            Directory.CreateDirectory(Dir);
            // Order matters: each following line passes in services built on the lines above it,
            // so moving a line up would hand a null to a constructor.
            Schemas = new JPK_SFVersionedSchemaRepository(new JPK_SFSchemaRepository(), Reports);
            ConfigCache = new XmlConfigRepositoryCache(Schemas);
            Redirection = new XmlConfigRedirectionService(ConfigCache);
            NamespaceConverter = new JPK_SF_NamespaceConverter(SchemaSetSource);
            DocumentContext = new JPK_SF_DocumentContext(ConfigCache, NamespaceConverter);
            NamesMap = new JPK_SFSchemaNamesMapRepository(ConfigCache, Schemas);
            SchemaUse = new JPK_SFSchemaUseService(Schemas, SchemaSetSource, DocumentContext, NamesMap, ConfigCache, Redirection);
            Conversion = new JPK_SF_ReportConversionService(Reports, Schemas, SchemaUse);
        }

        /// <summary>
        /// For example, version "1-2" gives
        /// &lt;SchemaBaseDirectoryPath&gt;/1-2/JednostkaInnaWZlotych_v1-2.xsd.
        /// </summary>
        public string Xsd(string version, string kind = "JednostkaInnaWZlotych")
            => Path.Combine(Schemas.SchemaBaseDirectoryPath, version, kind + "_v" + version + ".xsd");

        /// <summary>A JednostkaInnaWZlotych statement of schema version 1-0, written to the scratch folder</summary>
        public string WriteReport10(string name = "Zakład Łąka Sp. z o.o.", string nip = "1111111111", string file = "sf.xml",
            string wersja = "1-0", string wariant = "1", string kodTag = "KodSprawozdania")
        {
            // Builds one amount pair; k("10", "20") gives
            // <dtsf:KwotaA>10</dtsf:KwotaA><dtsf:KwotaB>20</dtsf:KwotaB>.
            string k(string a, string b) => $"<dtsf:KwotaA>{a}</dtsf:KwotaA><dtsf:KwotaB>{b}</dtsf:KwotaB>";
            // Parameters go into the markup as raw text, so callers must pass text that is already
            // valid XML. The namespaces stay at 1-0 whatever wersja says, and kodTag renames the
            // header code element, so a test can produce mismatched headers. The totals add up:
            // 500.25 + 1000 = 1500.25 and 1200.25 + 300 = 1500.25 in column A, and 400 + 600 = 800
            // + 200 = 1000 in column B.
            var xml = $@"<?xml version=""1.0"" encoding=""UTF-8""?>
<tns:JednostkaInnaWZlotych xmlns:tns=""urn:jpk-sf:JednostkaInnaWZlotych:1-0"" xmlns:dtsf=""urn:jpk-sf:DefinicjeTypySprawozdaniaFinansowe:1-0"">
<tns:Naglowek><tns:{kodTag} kodSystemowy=""SFJINZ (1)"" wersjaSchemy=""{wersja}"">SprFinJednostkaInnaWZlotych</tns:{kodTag}>
<tns:WariantSprawozdania>{wariant}</tns:WariantSprawozdania><tns:OkresOd>2023-01-01</tns:OkresOd><tns:OkresDo>2023-12-31</tns:OkresDo>
<tns:DataSporzadzenia>2024-03-01</tns:DataSporzadzenia></tns:Naglowek>
<tns:WprowadzenieDoSprawozdaniaFinansowego><tns:P_1><tns:P_1A><dtsf:NazwaFirmy>{name}</dtsf:NazwaFirmy><dtsf:Siedziba>
<dtsf:Wojewodztwo>MAZOWIECKIE</dtsf:Wojewodztwo><dtsf:Powiat>Warszawa</dtsf:Powiat><dtsf:Gmina>Warszawa</dtsf:Gmina><dtsf:Miejscowosc>Warszawa</dtsf:Miejscowosc>
</dtsf:Siedziba></tns:P_1A><tns:P_1D><dtsf:NIP>{nip}</dtsf:NIP></tns:P_1D></tns:P_1>
<tns:P_3><dtsf:DataOd>2023-01-01</dtsf:DataOd><dtsf:DataDo>2023-12-31</dtsf:DataDo></tns:P_3></tns:WprowadzenieDoSprawozdaniaFinansowego>
<tns:Bilans><tns:Aktywa>{k("1500.25", "1000")}<tns:Aktywa_A>{k("500.25", "400")}</tns:Aktywa_A><tns:Aktywa_B>{k("1000", "600")}</tns:Aktywa_B></tns:Aktywa>
<tns:Pasywa>{k("1500.25", "1000")}<tns:Pasywa_A>{k("1200.25", "800")}</tns:Pasywa_A><tns:Pasywa_B>{k("300", "200")}</tns:Pasywa_B></tns:Pasywa></tns:Bilans>
<tns:RZiS><tns:RZiSKalk><tns:A>{k("10", "20")}</tns:A><tns:B>{k("5", "6")}</tns:B></tns:RZiSKalk></tns:RZiS>
</tns:JednostkaInnaWZlotych>";
            var path = Path.Combine(Dir, file);
            // File.WriteAllText replaces any existing file of that name and writes UTF-8 without a
            // BOM, which matches the declared encoding.
            File.WriteAllText(path, xml);
            return path;
        }

        public void Dispose()
        {
            // CloseAll is called on the config cache before the folder is removed.
            ConfigCache.CloseAll();
            // The true argument deletes recursively, which also removes the .cfg files the
            // services write next to each report.
            Directory.Delete(Dir, true);
        }
    }
}

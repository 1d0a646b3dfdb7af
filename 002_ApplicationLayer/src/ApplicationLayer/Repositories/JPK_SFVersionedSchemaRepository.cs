/*
 * Maps JPK reports and schema directories to schema version strings. Versions are the names of
 * subdirectories under the base directory of the underlying schema repository. A report's version
 * is built from the identifier that the reports repository reads from the XML (the schema version
 * attribute plus the variant). GetSchemaDirectoryPathForJpkReport combines both and throws for
 * versions that have no directory.
 */
using PrilaDex.JPK_SF.Interfaces.DTO;
using PrilaDex.JPK_SF.Interfaces.Exceptions;
using PrilaDex.JPK_SF.Interfaces.Repositories;
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace PrilaDex.JPK_SF.ApplicationLayer.Repositories
{
    public class JPK_SFVersionedSchemaRepository : IJPK_SFVersionedSchemaRepository
    {
        private readonly IJPK_SFSchemaRepository _schemaRepository;
        private readonly IJPK_SF_ReportsRepository _reportsRepository;

        public string SchemaBaseDirectoryPath => _schemaRepository.SchemaBaseDirectoryPath;

        /// <summary>
        /// Picks the greatest subdirectory path by string comparison, not numeric order, e.g.
        /// "...\1-1" over "...\1-0". It is null when there are no subdirectories.
        /// </summary>
        public string UIElementsConfigDirectoryPath => Directory.EnumerateDirectories(SchemaBaseDirectoryPath).Max();

        public JPK_SFVersionedSchemaRepository(IJPK_SFSchemaRepository schemaRepository, IJPK_SF_ReportsRepository reportsRepository)
        {
            _schemaRepository = schemaRepository;
            _reportsRepository = reportsRepository;
        }

        /// <summary>
        /// Accepts either a version directory or an .xsd path inside one and returns the last path
        /// segment, e.g. "C:\s\2-1\a.xsd" gives "2-1"; null gives null.
        /// </summary>
        public string GetSchemaVersionFromDirectory(string schemaDirectoryPath)
        {
            if (schemaDirectoryPath == null) { return null; }
            if (schemaDirectoryPath.EndsWith(".xsd"))
            {
                schemaDirectoryPath = Path.GetDirectoryName(schemaDirectoryPath);
            }
            return Path.GetFileName(schemaDirectoryPath);
        }

        public string GetSchemaDirectoryPathForVersion(string version)
        {
            // Null or empty is rejected, since combining it would just return the base directory.
            if (string.IsNullOrEmpty(version))
            {
                throw new ArgumentException("Niepoprawna wartość parametru 'version'", "version");
            }

            return Path.Combine(SchemaBaseDirectoryPath, version);
        }

        public string GetSchemaVersionForJpkReport(string reportPath)
        {
            var xmlDoc = XDocument.Load(reportPath);
            var reportIdent = _reportsRepository.GetJpkReportIdent(xmlDoc);
            return GetSchemaVersionForJpkReportIdent(reportIdent);
        }

        /// <summary>
        /// Example: WersjaSchemy "1-2E" with WariantSprawozdania "2" becomes "1-2" and then
        /// "2-1-2"; with variant "1" the result stays "1-2".
        /// </summary>
        public string GetSchemaVersionForJpkReportIdent(JPK_SF_ReportIdent reportIdent)
        {
            var schemaVersion = reportIdent.WersjaSchemy;
            // Only a single trailing "E" is removed; WersjaSchemy must not be null.
            if (schemaVersion.EndsWith("E"))
            {
                schemaVersion = schemaVersion.Substring(0, schemaVersion.Length - 1);
            }

            if (reportIdent.WariantSprawozdania != "1")
            {
                schemaVersion = string.Join("-", new[] { reportIdent.WariantSprawozdania, schemaVersion });
            }

            return schemaVersion;
        }

        public string GetSchemaDirectoryPathForJpkReport(string reportPath)
        {
            var xmlDoc = XDocument.Load(reportPath);
            var reportIdent = _reportsRepository.GetJpkReportIdent(xmlDoc);
            var schemaVersion = GetSchemaVersionForJpkReportIdent(reportIdent);

            // This is the same base path that SchemaBaseDirectoryPath exposes.
            var schemaDirectoryPath = Path.Combine(_schemaRepository.SchemaBaseDirectoryPath, schemaVersion);
            // The existence of a version directory is what marks a report as supported.
            if (!Directory.Exists(schemaDirectoryPath))
            {
                throw new JpkReportNotSupportedException($"Sprawozdanie '{reportIdent.KodSprawozdania}' w wariancie '{reportIdent.WariantSprawozdania}' i wersji '{reportIdent.WersjaSchemy}' nie jest obsługiwane.");
            }

            return schemaDirectoryPath;
        }
    }
}

/*
 * Upgrades JPK reports to newer schema versions with XSLT. GetConversions finds the report's
 * current version and walks all available schema versions in ascending string order. For each
 * version after the current one, it loads an XSLT string from an embedded resource keyed by the
 * report code. Convert applies these transforms in list order, feeding each output into the next,
 * and passes the target version as the XSLT parameter "Version". The two Is... methods compare the
 * report with the highest available schema for the same entity kind and amount-presentation
 * status.
 */
using PrilaDex.JPK_SF.Interfaces.DTO;
using PrilaDex.JPK_SF.Interfaces.Exceptions;
using PrilaDex.JPK_SF.Interfaces.Repositories;
using PrilaDex.JPK_SF.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;

namespace PrilaDex.JPK_SF.ApplicationLayer.Services
{
    public class JPK_SF_ReportConversionService : IJPK_SF_ReportConversionService
    {
        private readonly IJPK_SF_ReportsRepository _reportsRepository;
        private readonly IJPK_SFVersionedSchemaRepository _versionedSchemaRepository;
        private readonly IJPK_SFSchemaUseService _schemaUseService;

        public JPK_SF_ReportConversionService(IJPK_SF_ReportsRepository reportsRepository, IJPK_SFVersionedSchemaRepository versionedSchemaRepository,
            IJPK_SFSchemaUseService schemaUseService)
        {
            _reportsRepository = reportsRepository;
            _versionedSchemaRepository = versionedSchemaRepository;
            _schemaUseService = schemaUseService;
        }

        /// <summary>
        /// Performs the report conversion. Note, that XslCompiledTransform may not perform proper conversion, if all attributes values are not specified - eg. it does not use default attribute values from Schema (XSD).
        /// </summary>
        /// <param name="report"></param>
        /// <param name="conversions">Optional list of calculated conversions.</param>
        /// <returns></returns>
        public XDocument Convert(XDocument report, List<JPK_SF_ReportConversion> conversions = null)
        {
            if (conversions == null)
            {
                // Without a precomputed list, the conversions are worked out from the report
                // itself.
                conversions = GetConversions(report);
            }
            if (conversions == null || conversions.Count == 0)
            {
                // Callers get null, not the unchanged report, when there is nothing to apply.
                return null;
            }

            foreach (var conversion in conversions)
            {
                // Each step writes into a fresh document, which is complete only after the writer
                // is disposed at the end of the using block.
                var targetXdoc = new XDocument();
                using (var wtr = targetXdoc.CreateWriter())
                {
                    using (var rdr = XmlReader.Create(new StringReader(conversion.XsltTransform)))
                    {
                        var xsltArgs = new XsltArgumentList();
                        // The stylesheet receives the target version as a top-level parameter
                        // named "Version" in the empty namespace.
                        xsltArgs.AddParam("Version", "", conversion.Version);

                        // A new compiled transform is built for every step; nothing is cached
                        // between calls.
                        var xslt = new XslCompiledTransform();
                        xslt.Load(rdr);
                        xslt.Transform(report.CreateReader(), xsltArgs, wtr);
                    }
                }

                // The output of this step becomes the input of the next, so list order must go
                // from lowest to highest version.
                report = targetXdoc;
            }

            return report;
        }

        public List<JPK_SF_ReportConversion> GetConversions(XDocument report)
        {
            var conversions = new List<JPK_SF_ReportConversion>();
            var reportIdent = _reportsRepository.GetJpkReportIdent(report);
            var actualSchemaVersion = _versionedSchemaRepository.GetSchemaVersionForJpkReportIdent(reportIdent);

            var kodSprawozdania = reportIdent.KodSprawozdania;
            // Versions are collected only after the report's own version has been passed in the
            // sorted list; if that version is not in the list, nothing is collected.
            var older = false;
            // Sorted as strings, e.g. available "1-0", "1-1", "2-1-0" with a report at "1-0" gives
            // candidates "1-1" and "2-1-0".
            var availableVersions = _schemaUseService.GetAllAvailableSchemasVersions().OrderBy(v => v).ToList();
            foreach (var version in availableVersions)
            {
                if (older)
                {
                    //Wyszukanie wszystkich plików tłumaczeń z wersji wyższej (newer) do raportu niż jest przekazana wersja raportu (report)
                    try
                    {
                        var thisAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                        // Each version has its own resource set named
                        // "<assembly>.Conversions._<version>.Conversion" with '-' turned into '_',
                        // e.g. "1-1" becomes "._1_1.Conversion".
                        var resource = new ResourceManager(thisAssembly.GetName().Name + ".Conversions._" + version.Replace('-', '_') + ".Conversion", thisAssembly);
                        if (resource != null)
                        {

                            // The entry name is the report code; a missing entry gives null and
                            // that version is skipped.
                            var conversionXslt = resource.GetString(kodSprawozdania); ;
                            if (!string.IsNullOrEmpty(conversionXslt))
                            {
                                conversions.Add(new JPK_SF_ReportConversion() { Version = version, XsltTransform = conversionXslt });
                            }
                        }
                    }
                    catch
                    {
                        // Any failure while reading a version's resources, such as no resource set
                        // existing for it, skips only that version.
                        continue;
                    }

                    continue;
                }

                if (String.Equals(actualSchemaVersion, version))
                {
                    older = true;
                }
            }

            return conversions;
        }

        public bool IsReportInHighestAvailableVersion(XDocument report)
        {
            var reportIdent = _reportsRepository.GetJpkReportIdent(report);
            var actualSchemaVersion = _versionedSchemaRepository.GetSchemaVersionForJpkReportIdent(reportIdent);
            if (string.IsNullOrEmpty(actualSchemaVersion))
            {
                throw new JpkReportNotSupportedException();
            }
            // Matching is by entity kind and amount status; with no matching schema the result is
            // false.
            var highestVersionSchemaToApply = _schemaUseService.GetAllSchemasInHighestAvailableVersion().FirstOrDefault(si => si.Kind.Kind == reportIdent.RodzajJednostki && si.AmountPresentation == reportIdent.StatusPrezentacjiKwot);
            return highestVersionSchemaToApply != null && highestVersionSchemaToApply.Version == actualSchemaVersion;
        }

        public bool IsConversionAvailable(XDocument report)
        {
            var reportIdent = _reportsRepository.GetJpkReportIdent(report);
            var highestAvailableSchemaVersions = _schemaUseService.GetAllSchemasInHighestAvailableVersion();
            var highestVersionSchemaToApply = highestAvailableSchemaVersions
                .FirstOrDefault(si => si.Kind.Kind == reportIdent.RodzajJednostki && si.AmountPresentation == reportIdent.StatusPrezentacjiKwot);

            var availableConversions = GetConversions(report);
            // GetConversions is recomputed here; the result is true only if one conversion targets
            // exactly the highest version string.
            return availableConversions != null && highestVersionSchemaToApply != null && availableConversions.Any(c => c.Version == highestVersionSchemaToApply.Version);
        }
    }
}

/*
 * Loads a statement and prints its identification and schema path. When a newer schema version is
 * reachable, it converts the statement, saves it and validates the result against the schema found
 * for the saved file. The services share one XmlConfigRepositoryCache, whose files are closed in
 * the finally block whatever the outcome.
 */
using PrilaDex.JPK_SF.ApplicationLayer.Repositories;
using PrilaDex.JPK_SF.ApplicationLayer.Services;
using PrilaDex.JPK_SF.ApplicationLayer.ViewModel;
using System;
using System.IO;
using System.Xml.Linq;
using System.Xml.Schema;

namespace JpkSfExample
{
    /// <summary>
    /// Identifies a 1-0 statement (argument 1, default: the sample beside the program), converts it to the newest schema version
    /// by the shipped XSLT and writes it (argument 2, default: beside the program).
    /// </summary>
    internal static class ConvertReportExample
    {
        public static void Run(string[] args)
        {
            // The default path comes from the program's base directory, not from the working
            // directory.
            var reportPath = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sprawozdanie_1-0.xml");

            var reportsRepository = new JPK_SF_ReportsRepository();
            var schemaRepository = new JPK_SFVersionedSchemaRepository(new JPK_SFSchemaRepository(), reportsRepository);
            // This single cache instance goes to the redirection service, the document context,
            // the names map repository and the schema use service. They all work on it until
            // CloseAll releases it at the end.
            var configCache = new XmlConfigRepositoryCache(schemaRepository);
            var redirection = new XmlConfigRedirectionService(configCache);
            var schemaSetSource = new SchemaSetSource();
            var documentContext = new JPK_SF_DocumentContext(configCache, new JPK_SF_NamespaceConverter(schemaSetSource));
            var schemaUseService = new JPK_SFSchemaUseService(schemaRepository, schemaSetSource, documentContext,
                new JPK_SFSchemaNamesMapRepository(configCache, schemaRepository), configCache, redirection);
            var conversionService = new JPK_SF_ReportConversionService(reportsRepository, schemaRepository, schemaUseService);

            try
            {
                var report = XDocument.Load(reportPath);
                var ident = reportsRepository.GetJpkReportIdent(report);
                Console.WriteLine($"Statement {Path.GetFileName(reportPath)}: {ident.KodSprawozdania} ({ident.KodSystemowy}), variant {ident.WariantSprawozdania}, schema version {ident.WersjaSchemy}");
                Console.WriteLine($"  entity kind {ident.RodzajJednostki}, amounts {ident.StatusPrezentacjiKwot}, schema {schemaUseService.GetXmlSchemaPath(reportPath)}");

                // The run stops when the statement is already in the newest version or no
                // conversion exists for it. The finally block still runs.
                if (conversionService.IsReportInHighestAvailableVersion(report) || !conversionService.IsConversionAvailable(report))
                {
                    Console.WriteLine("  no conversion to do");
                    return;
                }

                var converted = conversionService.Convert(report);
                // For example, without a second argument Sprawozdanie_1-0.xml becomes
                // Sprawozdanie_1-0_converted.xml beside the program.
                var convertedPath = args.Length > 1 ? args[1]
                    : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.GetFileNameWithoutExtension(reportPath) + "_converted.xml");
                converted.Save(convertedPath);

                var newIdent = reportsRepository.GetJpkReportIdent(converted);
                // The schema is looked up by the path of the saved file, so saving has to come
                // first.
                var xsdPath = schemaUseService.GetXmlSchemaPath(convertedPath);
                // The handler rethrows on the first validation error or warning, so the run ends
                // with an exception instead of a printed line.
                converted.Validate(schemaSetSource.GetSchemaSet(xsdPath), (s, e) => throw e.Exception);
                Console.WriteLine($"Converted to schema version {newIdent.WersjaSchemy}, written to {convertedPath}");
                Console.WriteLine($"  valid against {xsdPath}");
            }
            finally
            {
                configCache.CloseAll();
            }
        }
    }
}

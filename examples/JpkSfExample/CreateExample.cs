/*
 * Creates a new JPK_SF statement. It wires repositories and services that share one
 * XmlConfigRepositoryCache and one SchemaSetSource. It takes the first highest-version schema with
 * amounts in zloty and checks every optional section. Each unbounded element is set to two
 * occurrences, and all of this is copied into creation parameters for the generator. The written
 * XML is validated against a schema set from the same source and read back into parameters.
 * Finally the config cache is closed and the file's path is returned.
 */
using PrilaDex.JPK_SF.ApplicationLayer.Repositories;
using PrilaDex.JPK_SF.ApplicationLayer.Services;
using PrilaDex.JPK_SF.ApplicationLayer.ViewModel;
using PrilaDex.JPK_SF.Interfaces.DTO;
using PrilaDex.JPK_SF.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;

namespace JpkSfExample
{
    /// <summary>
    /// Creates a new JPK_SF statement from the shipped schema folder (options tree, parameters, generator),
    /// checks it against its XSD and reads its parameters back.
    /// </summary>
    public static class CreateExample
    {
        /// <returns>Path of the new statement</returns>
        public static string Run(string directory)
        {
            // The construction order follows the constructor dependencies. configs and
            // schemaSetSource are single instances passed to every service, so all of them see the
            // same cached configs and schemas.
            var reports = new JPK_SF_ReportsRepository();
            var schemaSetSource = new SchemaSetSource();
            var schemas = new JPK_SFVersionedSchemaRepository(new JPK_SFSchemaRepository(), reports);
            var configs = new XmlConfigRepositoryCache(schemas);
            var redirection = new XmlConfigRedirectionService(configs);
            var documentContext = new JPK_SF_DocumentContext(configs, new JPK_SF_NamespaceConverter(schemaSetSource));
            var schemaUse = new JPK_SFSchemaUseService(schemas, schemaSetSource, documentContext, new JPK_SFSchemaNamesMapRepository(configs, schemas), configs, redirection);
            var creator = new JPK_SF_CreatorService(configs, documentContext, schemaSetSource, schemaUse, new Accounting(), redirection);

            // First throws InvalidOperationException when no schema presents amounts in zloty.
            var schema = schemaUse.GetAllSchemasInHighestAvailableVersion().First(s => s.AmountPresentation == AmountPresentationStatus.Zloty);
            Console.WriteLine($"New statement: {schema.Kind.Kind}, schema version {schema.Version} ({Path.GetFileName(schema.FilePath)})");

            // options tree: all optional sections, default choices, two additional notes
            var options = schemaUse.GetSchemaUIElements(schema.FilePath).ToList();
            foreach (var option in options)
            {
                // The |= keeps sections that are already checked and adds every optional one; it
                // never unchecks a section.
                option.Checked |= option.Optional;
                if (option.IsUnbounded)
                    option.UnboundedOccurence = 2;
                // An option with no selected item prints an empty name.
                Console.WriteLine($"  option {option.UIName}{(option.Optional ? " (optional)" : "")}: {string.Join(", ", option.Choices.Select(c => c.SelectedItem?.Name))}");
            }

            // With the single 2023 financial year from Accounting, the period runs from 2023-01-01
            // to 2023-12-31.
            var cp = new JPK_SF_CreationParameters
            {
                XMLFilePath = Path.Combine(directory, "nowe_sprawozdanie.xml"),
                XSDFilePath = schema.FilePath,
                CompanyKind = schema.Kind.Kind,
                AmountStatus = schema.AmountPresentation,
                AccountingPeriod = new AccountingPeriod(new Accounting().GetFinancialYears().First()),
            };
            cp.InjectChoices(options);
            // This must follow InjectChoices, because FindElementsByTypeName is given the
            // cp.Choices that InjectChoices has just filled.
            cp.InjectChoiceByType(schemaUse.FindElementsByTypeName(schema.FilePath, "TIdentyfikatorPodmiotu", cp.Choices));
            cp.InjectElementThresholds(options);
            creator.CreateNewXML(cp);

            var errors = new List<string>();
            // Passing a handler makes Validate collect every error instead of throwing at the
            // first one.
            XDocument.Load(cp.XMLFilePath).Validate(schemaSetSource.GetSchemaSet(schema.FilePath), (s, e) => errors.Add(e.Message));
            Console.WriteLine($"Written {cp.XMLFilePath} and its settings file; XSD validation: {(errors.Any() ? string.Join("; ", errors) : "valid")}");

            var restored = creator.RestoreCreationParametersFromXml(cp.XMLFilePath);
            Console.WriteLine($"Read back: {restored.CompanyKind}, {restored.AccountingPeriod.StartDate:yyyy-MM-dd}..{restored.AccountingPeriod.EndDate:yyyy-MM-dd} ({restored.AccountingPeriod.Name}), " +
                $"choices {string.Join(", ", restored.Choices.Select(c => c.Parent + "=" + c.Choice))}, " +
                $"occurrences {string.Join(", ", restored.ElementsThresholds.Select(t => t.ElementName + "=" + t.Threshold))}");

            // Called only after the read-back, which is the last use of the creator built on this
            // cache.
            configs.CloseAll();
            return cp.XMLFilePath;
        }

        /// <summary>The ERP's financial years (handed in by the application)</summary>
        private class Accounting : IJPK_SFAccountingService
        {
            /// <summary>
            /// A single year, so the First() that builds the accounting period takes it.
            /// </summary>
            public IEnumerable<FinancialYear> GetFinancialYears() => new[] { new FinancialYear { Id = 1, Name = "2023", StartDate = new DateTime(2023, 1, 1), EndDate = new DateTime(2023, 12, 31) } };
            /// <summary>
            /// Returns no schemas for any year id.
            /// </summary>
            public IEnumerable<RZiSSchema> GetRZiSSchemas(int financialYearId) => new RZiSSchema[0];
            public IEnumerable<BilansSchema> GetBilansSchemas(int financialYearId) => new BilansSchema[0];
        }
    }
}

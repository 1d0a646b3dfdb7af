/*
 * Tests the creator service, the schema options tree and the parameters dialog view model against
 * the 1-2 JednostkaInnaWZlotych schema. The class stands in for the accounting service, the editor
 * work context and the declaration-parameters repository. It supplies one financial year (Id 7,
 * "2023"), empty RZiS and balance-sheet schema lists, and a "Porównawczy" profit-and-loss variant,
 * and it passes itself into the services. xUnit creates a new instance for each test and disposes
 * it afterwards, so every test gets fresh services and its own scratch folder. Statements are
 * created on disk, then loaded, validated and read back.
 */
using PrilaDex.JPK_SF.ApplicationLayer.Services;
using PrilaDex.JPK_SF.ApplicationLayer.ViewModel;
using PrilaDex.JPK_SF.Interfaces;
using PrilaDex.JPK_SF.Interfaces.DTO;
using PrilaDex.JPK_SF.Interfaces.Repositories;
using PrilaDex.JPK_SF.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;
using Xunit;

namespace PrilaDex.JPK_SF.ApplicationLayer.Tests
{
    /// <summary>Jobs F2-F4: options tree, new statement and its parameters, parameters dialog</summary>
    public class XmlGenTests : IDisposable, IJPK_SFAccountingService, IJPK_SFEditorWorkContext, IDeclarationParametersRepository
    {
        private readonly SfReports sf = new SfReports();
        private readonly JPK_SF_CreatorService creator;

        public XmlGenTests()
        {
            // The test instance is passed in as one of the collaborators, so the creator reads the
            // financial years and declaration parameters defined below.
            creator = new JPK_SF_CreatorService(sf.ConfigCache, sf.DocumentContext, sf.SchemaSetSource, sf.SchemaUse, this, sf.Redirection);
        }

        public void Dispose() => sf.Dispose();

        // ERP and application data the caller hands in
        public IEnumerable<FinancialYear> GetFinancialYears() => new[] { new FinancialYear { Id = 7, Name = "2023", StartDate = new DateTime(2023, 1, 1), EndDate = new DateTime(2023, 12, 31) } };
        /// <summary>
        /// No RZiS or balance-sheet schemas are offered, so generation gets none from these two
        /// methods.
        /// </summary>
        public IEnumerable<RZiSSchema> GetRZiSSchemas(int financialYearId) => new RZiSSchema[0];
        public IEnumerable<BilansSchema> GetBilansSchemas(int financialYearId) => new BilansSchema[0];
        public bool FetchingFKDataAllowed => true;
        /// <summary>
        /// The tests expect RZiSPor whenever no RZiS choice is given, while the bare options tree
        /// selects RZiSKalk by default.
        /// </summary>
        public XDocument ReadDeclarationParameters() => new XDocument(new XElement("Parameters", new XElement("TypeOfVariantOfProfitAndLossAccount", "Porównawczy")));

        /// <summary>
        /// Every statement targets schema 1-2 in zlotys for calendar 2023. FinancialYearId is not
        /// set here, yet restoring reports Id 7 and name "2023", values that only GetFinancialYears
        /// supplies.
        /// </summary>
        private JPK_SF_CreationParameters NewParameters(string file) => new JPK_SF_CreationParameters
        {
            XMLFilePath = Path.Combine(sf.Dir, file),
            XSDFilePath = sf.Xsd("1-2"),
            CompanyKind = "JednostkaInna",
            AmountStatus = AmountPresentationStatus.Zloty,
            AccountingPeriod = new AccountingPeriod { StartDate = new DateTime(2023, 1, 1), EndDate = new DateTime(2023, 12, 31) },
        };

        private List<string> Validate(XDocument doc)
        {
            var errors = new List<string>();
            // Because a handler is passed, schema errors are collected instead of thrown; an empty
            // list means the document is valid against 1-2.
            doc.Validate(sf.SchemaSetSource.GetSchemaSet(sf.Xsd("1-2")), (s, e) => errors.Add(e.Message));
            return errors;
        }

        /// <summary>
        /// Uses local names only, so the namespace does not matter when checking whether an element
        /// is present or counting it.
        /// </summary>
        private static IEnumerable<string> Names(XDocument doc) => doc.Descendants().Select(e => e.Name.LocalName);

        [Fact]
        public void F3_NewStatement_ValidatesAndReadsBackItsParameters()
        {
            var cp = NewParameters("new.xml");
            creator.CreateNewXML(cp);

            var doc = XDocument.Load(cp.XMLFilePath);
            Assert.Empty(Validate(doc));
            var ns = doc.Root.Name.Namespace;
            Assert.Equal("2023-12-31", doc.Root.Element(ns + "Naglowek").Element(ns + "OkresDo").Value);
            Assert.Equal("2023-01-01", doc.Descendants().Single(e => e.Name.LocalName == "DataOd").Value);
            Assert.Contains("RZiSPor", Names(doc));
            Assert.DoesNotContain("PozycjaUszczegolawiajaca", Names(doc));
            // Creating a statement also writes a companion file with ".cfg" appended to the XML
            // path.
            Assert.True(File.Exists(cp.XMLFilePath + ".cfg"));
            Assert.False(creator.IsXMLSigned(doc));

            Assert.True(sf.DocumentContext.LoadContext(cp.XMLFilePath));
            // True here, where no parameters were given; the shaped test below supplies a choice,
            // a left-out element and a threshold, and gets false.
            Assert.True(creator.HasMissingParameters(sf.DocumentContext));

            var restored = creator.RestoreCreationParametersFromXml(cp.XMLFilePath);
            Assert.Equal(("JednostkaInna", AmountPresentationStatus.Zloty, cp.XSDFilePath), (restored.CompanyKind, restored.AmountStatus, restored.XSDFilePath));
            Assert.Equal((new DateTime(2023, 1, 1), new DateTime(2023, 12, 31), 7, "2023"),
                (restored.AccountingPeriod.StartDate, restored.AccountingPeriod.EndDate, restored.AccountingPeriod.FinancialYearId, restored.AccountingPeriod.Name));
            Assert.Contains(restored.Choices, c => c.Parent == "RZiS" && c.Choice == "RZiSPor");
            Assert.Contains(restored.Choices, c => c.Parent == "TIdentyfikatorPodmiotu" && c.Choice == "NIP");
            // No threshold was given, yet InformacjaDodatkowa comes back with threshold 1.
            Assert.Equal(1, restored.ElementsThresholds.Single(t => t.ElementName == "InformacjaDodatkowa").Threshold);
            Assert.True(restored.Restored);

            // Adding an xmldsig Signature element to the root and saving is enough for Signed to
            // read true, while IsXMLSigned was false before.
            doc.Root.Add(new XElement(XName.Get("Signature", "http://www.w3.org/2000/09/xmldsig#")));
            doc.Save(cp.XMLFilePath);
            Assert.True(creator.RestoreCreationParametersFromXml(cp.XMLFilePath).Signed);
        }

        [Fact]
        public void F3_ChoiceLeftOutElementAndThreshold_ShapeTheStatement()
        {
            var cp = NewParameters("shaped.xml");
            cp.Choices.Add(new ElementChoice("RZiS", "Wersja", "RZiSKalk", "RZiS"));
            cp.Choices.Add(new ElementChoice("TIdentyfikatorPodmiotu", "P_1D", "KRS", "TIdentyfikatorPodmiotu"));
            cp.DoNotProcessElements.Add("RachPrzeplywow");
            cp.ElementsThresholds.Add(new MultipleElement("InformacjaDodatkowa", 3));
            // Each kind of parameter is set before creation: two choices, one left-out section and
            // a repeat count of 3.
            creator.CreateNewXML(cp);

            var doc = XDocument.Load(cp.XMLFilePath);
            Assert.Empty(Validate(doc));
            Assert.Contains("RZiSKalk", Names(doc));
            Assert.DoesNotContain("RZiSPor", Names(doc));
            // P_1D holds exactly one child, and it is KRS rather than NIP.
            Assert.Equal("KRS", doc.Descendants().Single(e => e.Name.LocalName == "P_1D").Elements().Single().Name.LocalName);
            Assert.DoesNotContain("RachPrzeplywow", Names(doc));
            // A threshold of 3 produces three InformacjaDodatkowa elements, and restoring reports
            // 3 again.
            Assert.Equal(3, Names(doc).Count(n => n == "InformacjaDodatkowa"));

            sf.DocumentContext.LoadContext(cp.XMLFilePath);
            Assert.False(creator.HasMissingParameters(sf.DocumentContext));
            var restored = creator.RestoreCreationParametersFromXml(cp.XMLFilePath);
            Assert.Contains("RachPrzeplywow", restored.DoNotProcessElements);
            Assert.Equal(3, restored.ElementsThresholds.Single(t => t.ElementName == "InformacjaDodatkowa").Threshold);
        }

        [Fact]
        public void F2_OptionsTree_ListsOptionalSectionsAndChoices()
        {
            var tree = sf.SchemaUse.GetSchemaUIElements(sf.Xsd("1-2")).ToList();

            var flows = tree.Single(e => e.Name == "RachPrzeplywow");
            Assert.True(flows.Optional);
            Assert.Equal("Rachunek przepływów pieniężnych", flows.UIName);
            // Items keep schema order, and the second one, PrzeplywyPosr, is the default
            // selection.
            Assert.Equal(new[] { "PrzeplywyBezp", "PrzeplywyPosr" }, flows.Choices.Single().Items.Select(i => i.Name));
            Assert.Equal("PrzeplywyPosr", flows.Choices.Single().SelectedItem.Name);
            Assert.True(tree.Single(e => e.Name == "DodatkoweInformacjeIObjasnienia").Optional);
            var rzis = tree.Single(e => e.Name == "RZiS");
            Assert.False(rzis.Optional);
            Assert.Equal(("Wariant rachunku zysków i strat", "RZiSKalk"), (rzis.Choices.Single().UIGroup, rzis.Choices.Single().SelectedItem.Name));
            Assert.True(tree.Single(e => e.Name == "InformacjaDodatkowa").IsUnbounded);
            // Bilans and Naglowek are not in the tree.
            Assert.DoesNotContain(tree, e => e.Name == "Bilans" || e.Name == "Naglowek");

            var existing = NewParameters("x.xml");
            existing.DoNotProcessElements.Add("RachPrzeplywow");
            existing.Choices.Add(new ElementChoice("RZiS", "RZiS", "RZiSPor", "RZiS"));
            existing.ElementsThresholds.Add(new MultipleElement("InformacjaDodatkowa", 4));
            // The tree is changed in place; the flows and rzis objects taken earlier now show the
            // existing parameters.
            sf.SchemaUse.InjectExistingParameters2List(tree, existing);
            // The excluded section is unchecked, and an optional section not listed as excluded is
            // checked.
            Assert.Equal((false, true), (flows.Checked, tree.Single(e => e.Name == "DodatkoweInformacjeIObjasnienia").Checked));
            Assert.Equal("RZiSPor", rzis.Choices.Single().SelectedItem.Name);
            Assert.Equal(4, tree.Single(e => e.Name == "InformacjaDodatkowa").UnboundedOccurence);

            var byType = sf.SchemaUse.FindElementsByTypeName(sf.Xsd("1-2"), "TIdentyfikatorPodmiotu", null);
            Assert.Equal("TIdentyfikatorPodmiotu", byType.Item1);
            var p1d = Assert.Single(byType.Item2);
            // ItemsSignature joins the choice item names with "|".
            Assert.Equal(("P_1D", "NIP|KRS"), (p1d.Name, p1d.Choices.Single().ItemsSignature));
            Assert.True(sf.SchemaUse.IsPeriodableCompany(sf.Xsd("1-2")));
        }

        [Fact]
        public void F4_ParametersDialog_RefusesEndDateBeforeStartDate()
        {
            // The test instance fills three collaborator slots, and two arguments are null.
            var vm = new JPK_SFDocParamsViewModel(null, sf.Schemas, sf.SchemaUse, this, this, null, sf.SchemaSetSource, sf.NamesMap, this);
            // Load with no argument sets up a new statement; the defaults come from the single
            // company kind and the single financial year.
            vm.Load();

            Assert.Equal(("JednostkaInna", "2023"), (vm.SelectedCompanyKind.Name, vm.SelectedPeriod.Name));
            Assert.Equal(new DateTime(2023, 1, 1), vm.StartDate);
            vm.EndDate = new DateTime(2022, 12, 31);
            // The indexer returns the validation message for a property name; while it is set,
            // SaveCommand cannot run.
            Assert.Equal("Data 'do' powinna być nie mniejsza od daty 'od'", vm["EndDate"]);
            Assert.False(vm.SaveCommand.CanExecute(null));

            vm.EndDate = new DateTime(2023, 6, 30);
            Assert.Equal(string.Empty, vm.Error);
            // Only this optional section is checked, so DodatkoweInformacjeIObjasnienia, left
            // unchecked, ends up in DoNotProcessElements.
            vm.SchemaUIElements.Single(e => e.Name == "RachPrzeplywow").Checked = true;
            vm.SaveCommand.Execute(null);

            var result = vm.CreationResult;
            Assert.Equal((sf.Xsd("1-2"), new DateTime(2023, 6, 30), 7), (result.XSDFilePath, result.AccountingPeriod.EndDate, result.AccountingPeriod.FinancialYearId));
            Assert.Contains(result.Choices, c => c.Parent == "RZiS" && c.Choice == "RZiSPor");
            // Including the flows section brings its default choice, PrzeplywyPosr, into the
            // result.
            Assert.Contains(result.Choices, c => c.Parent == "RachPrzeplywow" && c.Choice == "PrzeplywyPosr");
            Assert.Contains(result.Choices, c => c.Parent == "TIdentyfikatorPodmiotu");
            Assert.Contains("DodatkoweInformacjeIObjasnienia", result.DoNotProcessElements);

            var existing = new JPK_SFDocParamsViewModel(null, sf.Schemas, sf.SchemaUse, this, this, null, sf.SchemaSetSource, sf.NamesMap, this);
            // Loading saved parameters reopens the dialog for an existing statement: the button
            // reads "Zapisz", save starts disabled, no tree element is enabled, and the excluded
            // section stays unchecked.
            existing.Load(result);
            Assert.Equal(("Zapisz", new DateTime(2023, 6, 30)), (existing.SaveButtonText, existing.EndDate));
            Assert.False(existing.SaveCommand.CanExecute(null));
            Assert.DoesNotContain(existing.SchemaUIElements, e => e.Enabled);
            Assert.False(existing.SchemaUIElements.Single(e => e.Name == "DodatkoweInformacjeIObjasnienia").Checked);
        }
    }
}

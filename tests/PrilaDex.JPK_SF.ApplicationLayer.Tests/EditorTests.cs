/*
 * Drives JPK_SF_EditorViewModel through its commands, with the test class itself implementing
 * every service the view model calls back into. Fields such as ExistingStatement, ImportParam,
 * OpenedFile and Selected are what its dialogs return, printed records the print and preview
 * calls, and Balance holds the ERP values. A typical test creates a statement with the creator
 * service, opens it, edits DataRow values, runs SaveXMLCommand, and checks the file on disk with
 * Text and XsdErrors. SchemaCopy lets a test alter the shipped schema or its settings first. Run
 * waits out the view model's loading after each command, and every user message is recorded and
 * answered with the current answer.
 */
using DevExpress.Spreadsheet;
using PrilaDex.JPK_SF.ApplicationLayer.DTO;
using PrilaDex.JPK_SF.ApplicationLayer.Repositories;
using PrilaDex.JPK_SF.ApplicationLayer.Services;
using PrilaDex.JPK_SF.ApplicationLayer.ViewModel;
using PrilaDex.JPK_SF.Interfaces.DTO;
using PrilaDex.JPK_SF.Interfaces.Repositories;
using PrilaDex.JPK_SF.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using Xunit;

namespace PrilaDex.JPK_SF.ApplicationLayer.Tests
{
    /// <summary>Jobs V1-V8: the statement editor view model driven through its commands, with the view's services played by the test</summary>
    public class EditorTests : IDisposable, IJPK_SFEditorUIService, IJPK_SF_PrintService, IJPK_SFEditorWorkContext, IJPK_SFAccountingService,
        ICalculateFinancialStatementService, IExternalData<IEnumerable<FinancialStatementValue>>
    {
        /// <summary>
        /// Supplies the contexts, caches, schemas and the scratch folder Dir shared by every
        /// service here; it is disposed after the view model.
        /// </summary>
        private readonly SfReports sf = new SfReports();
        private readonly JPK_SF_EditorViewModel vm;
        /// <summary>
        /// Errors raised by the view model; most tests end by asserting the list is empty.
        /// </summary>
        private readonly List<Exception> errors = new List<Exception>();
        private readonly List<UserMessage> messages = new List<UserMessage>();
        /// <summary>
        /// The reply given to every user message; it stays Yes unless a test changes it before
        /// running a command.
        /// </summary>
        private UserResponse answer = UserResponse.Yes;
        private readonly CompanyDataFileRepository companyData;
        private readonly List<string> printed = new List<string>();

        public EditorTests()
        {
            // Gives the view model a SynchronizationContext to capture; the base class's Post runs
            // callbacks on the thread pool, so no UI message loop is needed.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            // Kept in a field so the CSV import and full-calculation tests can read the company
            // data it holds.
            companyData = new CompanyDataFileRepository(sf.DocumentContext, this);
            vm = new JPK_SF_EditorViewModel(this, sf.DocumentContext, sf.ConfigCache, sf.SchemaSetSource, sf.Redirection, null,
                new ICompanyDataFormulaRepository[] { companyData }, new ICalculateFinancialStatementService[] { this }, this, sf.Conversion, sf.SchemaUse,
                sf.Schemas, sf.Reports, sf.NamespaceConverter, sf.NamesMap);
            // Print commands call back into the print methods below, which only record in printed
            // what was asked.
            vm.InitializePrinting(this);
            // No formulas by default; the save test replaces this to hand over a worksheet formula
            // keyed by its cell's XPath.
            vm.GetAllFormulas = () => new Dictionary<string, string>();
            vm.Error += (s, e) => errors.Add(e.GetException());
            // Each message is recorded and answered at once through UserResponse.
            vm.UserMessage += (s, e) => { messages.Add(e.Message); e.UserResponse = answer; };
        }

        public void Dispose()
        {
            vm.Dispose();
            sf.Dispose();
        }

        // the view's windows and print engine
        public JPK_SF_CreationResult NewStatement;
        public JPK_SF_EditingResult ExistingStatement;
        public JPK_SF_ImportSFParam ImportParam;
        public string OpenedFile, SavedFile;
        public JPK_SF_Attachment[] Selected;
        /// <summary>
        /// Filter, extension and file name are ignored; the call returns whatever OpenedFile or
        /// SavedFile holds, null when a test left it unset.
        /// </summary>
        public string OpenFile(string filter, string defaultExt) => OpenedFile;
        public string SaveFile(string filter, string defaultExt, string fileName) => SavedFile;
        public JPK_SF_CreationResult CreateNewJPK_SF() => NewStatement;
        public JPK_SF_EditingResult LoadExistingJPK_SF() => ExistingStatement;
        public JPK_SF_ImportSFParam ImportExternalJPK_SF(Func<string, string> getMainElementDescription, JPK_SF_CreationParameters creationParameters) => ImportParam;
        /// <summary>
        /// Sets OptionalKwotaB1Remove and returns true, the value of the assignment; V7 checks that
        /// this choice reaches the statement's .cfg file and drops KwotaB1 on save.
        /// </summary>
        public bool ShowJPK_SFProperties(JPK_SF_CreationParameters creationParameters) => creationParameters.OptionalKwotaB1Remove = true;
        public IEnumerable<JPK_SF_Attachment> SelectAttachments(bool multiselect) => Selected;
        /// <summary>
        /// Only the attachment's name is recorded, so V6 compares against the file name rather than
        /// the full path.
        /// </summary>
        public void PreviewAttachment(JPK_SF_Attachment attachment) => printed.Add("preview " + attachment.Name);
        public void Print() => printed.Add("print");
        public bool CanPrint() => true;
        public void PrintPreview() => printed.Add("preview");
        public bool CanPrintPreview() => true;
        public void ShowPrintOptions() => printed.Add("options");
        public bool CanShowPrintOptions() => true;
        public void ShowPageSetup() => printed.Add("page setup");
        public bool CanShowPageSetup() => true;
        // the ERP's balance sheet values for the worksheet formulas
        public List<FinancialStatementValue> Balance = new List<FinancialStatementValue>();
        public string FinancialStatementType => "BalanceSheet";
        /// <summary>
        /// Clear and SetData replace the list that V7 expects to be empty after a full calculation.
        /// </summary>
        public void Clear() => Balance.Clear();
        public void SetData(IEnumerable<FinancialStatementValue> data) => Balance = data.ToList();
        public bool FetchingFKDataAllowed => false;
        public IEnumerable<FinancialYear> GetFinancialYears() => new FinancialYear[0];
        public IEnumerable<RZiSSchema> GetRZiSSchemas(int financialYearId) => new RZiSSchema[0];
        public IEnumerable<BilansSchema> GetBilansSchemas(int financialYearId) => new BilansSchema[0];

        /// <summary>A new statement written by the creator service, as the parameters dialog would have it written</summary>
        private string CreateStatement(string file, string version = "1-2", ElementChoice choice = null)
        {
            // A statement for 2023 with amounts in zloty, which is why opened statements show
            // OkresDo as 2023-12-31; a choice, when given, is added before the file is written.
            var cp = new JPK_SF_CreationParameters
            {
                XMLFilePath = Path.Combine(sf.Dir, file),
                XSDFilePath = sf.Xsd(version),
                CompanyKind = "JednostkaInna",
                AmountStatus = AmountPresentationStatus.Zloty,
                AccountingPeriod = new AccountingPeriod { StartDate = new DateTime(2023, 1, 1), EndDate = new DateTime(2023, 12, 31) },
            };
            if (choice != null)
                cp.Choices.Add(choice);
            new JPK_SF_CreatorService(sf.ConfigCache, sf.DocumentContext, sf.SchemaSetSource, sf.SchemaUse, this, sf.Redirection).CreateNewXML(cp);
            return cp.XMLFilePath;
        }

        /// <summary>A copy of the shipped 1-2 schema folder in the scratch folder, its files (path relative to the folder) changed as given; returns the copy's XSD</summary>
        private string SchemaCopy(string name, params (string file, Func<string, string> change)[] changes)
        {
            // Every file under the shipped folder is copied, subfolders such as Imports included.
            // A change applies only when its file name equals the path relative to that folder, so
            // a change to an imported schema must name it as Path.Combine("Imports", ...).
            var source = Path.GetDirectoryName(sf.Xsd("1-2"));
            var target = Path.Combine(sf.Dir, name, "1-2");
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                // Example: <source>/Imports/x.xsd becomes Imports/x.xsd once the source path and
                // its separator are cut off.
                var relative = file.Substring(source.Length + 1);
                var copy = Path.Combine(target, relative);
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                var text = File.ReadAllText(file);
                foreach (var change in changes.Where(c => c.file == relative))
                    text = change.change(text);
                File.WriteAllText(copy, text);
            }
            // Returns the XSD inside the copy, which keeps the shipped schema's file name.
            return Path.Combine(target, Path.GetFileName(sf.Xsd("1-2")));
        }

        /// <summary>
        /// The schema's settings file and the 1-2 schema, named exactly as SchemaCopy must match
        /// them.
        /// </summary>
        private const string Cfg = "JednostkaInnaWZlotych.xsd.cfg", Xsd12 = "JednostkaInnaWZlotych_v1-2.xsd";

        /// <summary>The settings with a main element's View replaced by a plain table of names and values</summary>
        private static string PlainTable(string cfg, string mainElement) =>
            System.Text.RegularExpressions.Regex.Replace(cfg, "<" + mainElement + ">.*?</" + mainElement + ">",
                "<" + mainElement + "><View><MinElementLevel>1</MinElementLevel><Columns><Column Name=\"Nazwa\" Title=\"Pozycja\" /><Column Name=\"Wartosc\" Title=\"Wartość\" />" +
                "<Column Name=\"Akcje\" Type=\"System.Object\" /></Columns><Presentation><WorksheetTables><WorksheetTable Type=\"Main\" /></WorksheetTables></Presentation></View></" + mainElement + ">",
                System.Text.RegularExpressions.RegexOptions.Singleline);

        /// <summary>
        /// Asserts the command is enabled, runs it, and waits up to 30 seconds for loading to stop
        /// with data loaded, failing on timeout. This means the next step never sees a half-loaded
        /// view.
        /// </summary>
        private void Run(System.Windows.Input.ICommand command, object parameter = null)
        {
            Assert.True(command.CanExecute(parameter));
            command.Execute(parameter);
            Assert.True(SpinWait.SpinUntil(() => !vm.LoadingData && vm.IsDataLoaded, 30000));
        }

        /// <summary>
        /// Always pairs the file with the shipped 1-2 schema, so tests using another schema set
        /// ExistingStatement themselves; the empty-errors check limits it to files expected to load
        /// cleanly.
        /// </summary>
        private void Open(string xmlPath)
        {
            ExistingStatement = new JPK_SF_EditingResult { XMLFilePath = xmlPath, XSDFilePath = sf.Xsd("1-2") };
            Run(vm.OpenXMLCommand);
            Assert.Empty(errors);
        }

        private MainElementData Main(string name) => vm.MainElements.Single(m => m.Name == name);

        /// <summary>
        /// Single over XRows with that name: once an element occurs twice, as P_2 does after adding
        /// an occurrence, this throws, so tests take the first row beforehand.
        /// </summary>
        private DataRow Row(string mainElement, string rowName) =>
            Main(mainElement).XRows.Single(x => x.Name == rowName).DataRow;

        /// <summary>
        /// Reads the file on disk, not vm.XmlDoc; V7 relies on the difference, since the saved file
        /// lacks KwotaB1 while the in-memory document keeps it.
        /// </summary>
        private XDocument Saved() => XDocument.Load(vm.xmlFilePath);

        private static string Text(XDocument doc, params string[] path)
        {
            // Walks down by local name from the root, ignoring namespaces, and Single demands
            // exactly one element at the end. Example: Text(doc, "Bilans", "Aktywa", "Aktywa_A",
            // "KwotaA") reads the amount under Aktywa_A.
            IEnumerable<XElement> elements = new[] { doc.Root };
            foreach (var step in path)
                elements = elements.Elements().Where(e => e.Name.LocalName == step);
            return elements.Single().Value;
        }

        private List<string> XsdErrors(XDocument doc)
        {
            var found = new List<string>();
            // Validates against the schema set for the view model's current XSD, so a statement
            // opened with a schema copy is checked against that copy; an empty list means valid.
            doc.Validate(sf.SchemaSetSource.GetSchemaSet(vm.xsdFilePath), (s, e) => found.Add(e.Message));
            return found;
        }

        /// <summary>A worksheet cell of the main element's sheet carrying the cell info the view tagged it with</summary>
        private static Cell SheetCell(MainElementData main, CellInfo cellInfo)
        {
            // A new sheet tagged with the main element. The cell sits at the row's index in the
            // element's table, column 0. Cell and cell info point at each other, so a command
            // given the cell can reach both.
            var sheet = new Worksheet { Tag = main };
            var cell = sheet[main.Table.Rows.IndexOf(cellInfo.DataRow), 0];
            cell.Tag = cellInfo;
            cellInfo.Cell = cell;
            return cell;
        }

        /// <summary>
        /// The first cell info of the row in the view's name column; tests pass this cell to
        /// commands that act on a row.
        /// </summary>
        private static CellInfo NameCell(MainElementData main, DataRow row) =>
            main.Cells.First(c => c.DataRow == row && c.Column == main.ViewParams.NameOfNameColumn);

        [Fact]
        public void V1_Open_FillsMainElements_BrokenFileRaisesError()
        {
            Open(CreateStatement("open.xml"));

            Assert.Equal(new[] { "Naglowek", "WprowadzenieDoSprawozdaniaFinansowego", "Bilans", "RZiS", "RachPrzeplywow", "DodatkoweInformacjeIObjasnienia" }, vm.MainElements.Select(m => m.Name));
            Assert.Equal("2023-12-31", Row("Naglowek", "OkresDo")["Wartosc"]);
            var bilans = Main("Bilans");
            Assert.Equal(new[] { "Aktywa", "A. Aktywa_A", "B. Aktywa_B", "Pasywa", "A. Pasywa_A", "B. Pasywa_B" }, bilans.XRows.Select(x => x.NumberWithName));
            Assert.Equal(typeof(double), bilans.Table.Columns["KwotaA"].DataType);
            Assert.Equal("=FK.POZ.BIL(\"A.A\")", bilans.Cells.Single(c => c.DataRow == Row("Bilans", "Aktywa_A") && c.Column == "KwotaA").Formula);
            var choice = Main("WprowadzenieDoSprawozdaniaFinansowego").ChoiceParents.Single();
            // The identifier choice opens with NIP selected and KRS not.
            Assert.Equal(new[] { ("NIP", true), ("KRS", false) }, choice.ChoiceElements.Select(c => (c.InstElem.QualifiedName.Name, c.Selected)));
            Assert.True(vm.IsDataLoaded);

            var broken = Path.Combine(sf.Dir, "broken.xml");
            // The file breaks off inside the root tag. Copying open.xml's .cfg beside it gives it
            // settings too, so the error is an XmlException from the XML itself.
            File.WriteAllText(broken, "<tns:JednostkaInnaWZlotych");
            File.Copy(broken.Replace("broken", "open") + ".cfg", broken + ".cfg");
            ExistingStatement = new JPK_SF_EditingResult { XMLFilePath = broken, XSDFilePath = sf.Xsd("1-2") };
            Run(vm.OpenXMLCommand);
            Assert.IsType<XmlException>(errors.Single());
            Assert.Null(vm.XmlDoc);
        }

        [Fact]
        public void V1_Load_WithoutSchemaPath_And_MainElementWithoutSettings()
        {
            // no schema path given: the schema is the one of the statement's version
            var path = CreateStatement("noschema.xml");
            // With a null XSD path, the view model takes the schema from the statement's version,
            // as the next assertions show.
            vm.SetXmlXsdFilePaths(path, null, false);
            vm.LoadData();
            Assert.True(SpinWait.SpinUntil(() => !vm.LoadingData && vm.IsDataLoaded, 30000));
            Assert.Empty(errors);
            Assert.Equal(sf.Xsd("1-2"), vm.xsdFilePath);
            Assert.Equal(6, vm.MainElements.Count);

            // a main element with no entry in the schema's settings: the statement opens all the same
            var xsd = SchemaCopy("nosettings", (Cfg, c => System.Text.RegularExpressions.Regex.Replace(c, "<RachPrzeplywow>.*?</RachPrzeplywow>", "",
                System.Text.RegularExpressions.RegexOptions.Singleline)));
            ExistingStatement = new JPK_SF_EditingResult { XMLFilePath = path, XSDFilePath = xsd };
            Run(vm.OpenXMLCommand);
            Assert.Empty(errors);
            // RachPrzeplywow still comes up as a main element although its settings entry was
            // removed.
            Assert.Contains(vm.MainElements, m => m.Name == "RachPrzeplywow");
            Assert.Equal("2023-12-31", Row("Naglowek", "OkresDo")["Wartosc"]);
            Assert.Equal(6, Main("Bilans").XRows.Count);
        }

        /// <summary>
        /// New marks the document as new. Reload, answered OK at its one warning, discards the grid
        /// edit (back to the created 0.0) and clears that mark. ReloadData called directly is
        /// awaited through ReloadActionEnd.
        /// </summary>
        [Fact]
        public void V2_New_And_Reload()
        {
            NewStatement = new JPK_SF_CreationResult { XMLFilePath = CreateStatement("new.xml"), XSDFilePath = sf.Xsd("1-2") };
            Run(vm.NewXMLCommand);
            Assert.True(vm.IsNewDocument);
            Row("Bilans", "Aktywa")["KwotaA"] = 5.0;

            answer = UserResponse.OK;
            Run(vm.ReloadXMLCommand);
            Assert.Equal(MessageType.Warning, messages.Single().Type);
            Assert.False(vm.IsNewDocument);
            Assert.Equal(0.0, Row("Bilans", "Aktywa")["KwotaA"]);

            var ended = false;
            vm.ReloadActionEnd += (s, e) => ended = true;
            Row("Bilans", "Aktywa")["KwotaA"] = 5.0;
            vm.ReloadData();
            Assert.True(SpinWait.SpinUntil(() => ended, 30000));
            Assert.Equal(0.0, Row("Bilans", "Aktywa")["KwotaA"]);
            Assert.Empty(errors);
        }

        /// <summary>
        /// Trace: 1234.5 is saved as "1234.50", and the emptied optional P_2 disappears from the
        /// file. The formula handed over for the KwotaA cell's XPath survives and comes back on
        /// reopening. Saving asks one question, answered Yes, and raises no XmlValidated event.
        /// </summary>
        [Fact]
        public void V4_Save_KeepsDecimalValueAndFormula_RemovesEmptyOptionalElement_Validates()
        {
            Open(CreateStatement("save.xml"));
            Row("Bilans", "Aktywa_A")["KwotaA"] = 1234.5;
            Row("WprowadzenieDoSprawozdaniaFinansowego", "P_2")["Wartosc"] = "";
            var validated = 0;
            vm.XmlValidated += (s, r) => validated++;
            var kwotaA = Main("Bilans").Cells.Single(c => c.DataRow == Row("Bilans", "Aktywa_A") && c.Column == "KwotaA");
            vm.GetAllFormulas = () => new Dictionary<string, string> { { kwotaA.XPath, "=1000+234.5" } };

            Run(vm.SaveXMLCommand);

            var doc = Saved();
            Assert.Equal("1234.50", Text(doc, "Bilans", "Aktywa", "Aktywa_A", "KwotaA"));
            Assert.DoesNotContain(doc.Descendants(), e => e.Name.LocalName == "P_2");
            Assert.Equal(MessageType.Question, messages.Single().Type);
            Assert.Empty(XsdErrors(doc));
            Assert.Equal(0, validated);
            Assert.Empty(errors);

            Open(vm.xmlFilePath);
            Assert.Equal("=1000+234.5", Main("Bilans").Cells.Single(c => c.DataRow == Row("Bilans", "Aktywa_A") && c.Column == "KwotaA").Formula);
        }

        /// <summary>
        /// Runs once with the invariant culture (the name "" gives it) and once with pl-PL. The
        /// grid shows 12.00 or 12,00, the user types the amount in that culture, and the file
        /// always gets a point, as in -7.25.
        /// </summary>
        [Fact]
        public void V4_Save_ValueColumnDecimals_InEachCulture_KeepsFilledPartOfOptionalElement()
        {
            // amounts and the attachment's file shown as rows of names and values
            var xsd = SchemaCopy("plain", (Cfg, c => PlainTable(PlainTable(c, "RachPrzeplywow"), "DodatkoweInformacjeIObjasnienia")));
            // The process-wide default culture and this thread's culture are both saved, then
            // restored in finally, because they outlive the test.
            var (culture, threadCulture) = (System.Globalization.CultureInfo.DefaultThreadCurrentCulture, Thread.CurrentThread.CurrentCulture);
            try
            {
                foreach (var name in new[] { "", "pl-PL" })
                {
                    var c = System.Globalization.CultureInfo.GetCultureInfo(name);
                    System.Globalization.CultureInfo.DefaultThreadCurrentCulture = Thread.CurrentThread.CurrentCulture = c;
                    // The RachPrzeplywow choice selects PrzeplywyPosr, whose KwotaA and KwotaB the
                    // test then fills in the file directly.
                    var path = CreateStatement("plain" + name + ".xml", choice: new ElementChoice("RachPrzeplywow", "RachPrzeplywow", "PrzeplywyPosr", "RachPrzeplywow"));
                    var doc = XDocument.Load(path);
                    XElement Leaf(XDocument d, string parent, string leaf) =>
                        d.Descendants().First(e => e.Name.LocalName == parent).Elements().Single(e => e.Name.LocalName == leaf);
                    Leaf(doc, "PrzeplywyPosr", "KwotaA").Value = "12";
                    Leaf(doc, "PrzeplywyPosr", "KwotaB").Value = "-3.5";
                    // Emptying the attachment's content leaves its Nazwa filled; saving must keep
                    // that filled part of the optional element.
                    Leaf(doc, "Plik", "Zawartosc").Value = "";
                    doc.Save(path);
                    ExistingStatement = new JPK_SF_EditingResult { XMLFilePath = path, XSDFilePath = xsd };
                    Run(vm.OpenXMLCommand);
                    Assert.Empty(errors);

                    // Rows are found by element name because the plain table view puts each amount
                    // on its own row with a Wartosc column.
                    DataRow Value(string leaf) => Main("RachPrzeplywow").XRows.Single(x => x.XElem.Name.LocalName == leaf).DataRow;
                    Assert.Equal(name == "" ? "12.00" : "12,00", Value("KwotaA")["Wartosc"]);
                    Assert.Equal(name == "" ? "-3.50" : "-3,50", Value("KwotaB")["Wartosc"]);
                    Value("KwotaB")["Wartosc"] = name == "" ? "-7.25" : "-7,25";
                    Run(vm.SaveXMLCommand);

                    var saved = Saved();
                    Assert.Equal(("12.00", "-7.25"), (Leaf(saved, "PrzeplywyPosr", "KwotaA").Value, Leaf(saved, "PrzeplywyPosr", "KwotaB").Value));
                    Assert.Equal("Nazwa", Leaf(saved, "Plik", "Nazwa").Value);
                    // messages is shared by both passes, so neither pass may raise any message.
                    Assert.Empty(messages);
                    Assert.Empty(XsdErrors(saved));
                    Assert.Empty(errors);
                }
            }
            finally
            {
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = culture;
                Thread.CurrentThread.CurrentCulture = threadCulture;
            }
        }

        /// <summary>
        /// The schema copy makes P_1 and the firm's name optional, lists P_1A beside P_1D in the
        /// settings, and shows NazwaFirmy as a field. With NazwaFirmy removed from the file, the
        /// view still has a row for it without an element, and saving keeps both P_1A and P_1D
        /// filled.
        /// </summary>
        [Fact]
        public void V4_Save_OptionalElementWithAllChoices_ChildRowWithoutElement()
        {
            // P_1 optional and checked as an element with all choices; its firm's name optional, shown as a field and missing from the statement
            var xsd = SchemaCopy("choices",
                (Xsd12, x => x.Replace("<xsd:element name=\"P_1\">", "<xsd:element name=\"P_1\" minOccurs=\"0\">")),
                (Path.Combine("Imports", "StrukturyDanychSprFin_v1-2.xsd"), x => x.Replace("<xsd:element name=\"NazwaFirmy\" type=\"dtsf:TTekst\"/>",
                    "<xsd:element name=\"NazwaFirmy\" type=\"dtsf:TTekst\" minOccurs=\"0\"/>")),
                (Cfg, c => c.Replace("<string>P_1D</string>", "<string>P_1D</string><string>P_1A</string>").Replace(
                    "<Presentation><WorksheetTables><WorksheetTable Type=\"Main\" /></WorksheetTables></Presentation>\n    </View>\n  </WprowadzenieDoSprawozdaniaFinansowego>",
                    "<Presentation><WorksheetTables><WorksheetTable Type=\"Main\" /></WorksheetTables><Fields><Field XmlElement=\"NazwaFirmy\" /></Fields></Presentation>\n    </View>\n  </WprowadzenieDoSprawozdaniaFinansowego>")));
            // The settings change above matches fixed newlines and indentation; if the shipped
            // settings were laid out differently, that Replace would change nothing.
            var path = CreateStatement("choices.xml");
            var doc = XDocument.Load(path);
            doc.Descendants().Single(e => e.Name.LocalName == "NazwaFirmy").Remove();
            doc.Save(path);
            ExistingStatement = new JPK_SF_EditingResult { XMLFilePath = path, XSDFilePath = xsd };
            Run(vm.OpenXMLCommand);
            Assert.Empty(errors);
            Assert.Contains(Main("WprowadzenieDoSprawozdaniaFinansowego").XRows, x => x.Name == "NazwaFirmy" && x.XElem == null);

            Run(vm.SaveXMLCommand);

            Assert.Empty(errors);
            Assert.Equal("Gmina", Text(Saved(), "WprowadzenieDoSprawozdaniaFinansowego", "P_1", "P_1A", "Siedziba", "Gmina"));
            Assert.Equal("1111111111", Text(Saved(), "WprowadzenieDoSprawozdaniaFinansowego", "P_1", "P_1D", "NIP"));
            Assert.Empty(XsdErrors(Saved()));
        }

        /// <summary>
        /// An invalid NIP gives exactly one error, whose row is the NIP DataRow, and the results
        /// are marked as not coming from a validation before saving.
        /// </summary>
        [Fact]
        public void V4_ValidateWithXsd_ReportsInvalidValue()
        {
            Open(CreateStatement("invalid.xml"));
            var nip = Row("WprowadzenieDoSprawozdaniaFinansowego", "NIP");
            nip["Wartosc"] = "12-34";
            XmlValidationResults results = null;
            vm.XmlValidated += (s, r) => results = r;

            Run(vm.ValidateWithXsdCommand);

            var result = Assert.Single(results);
            Assert.Equal(XmlSeverityType.Error, result.ValidationEventResult.Severity);
            Assert.Same(nip, result.XElementRow.DataRow);
            Assert.False(results.BeforeSaveValidation);
        }

        /// <summary>
        /// The statement is made and opened with the 1-0 schema. Converting saves it in place in
        /// the 1-2 format, switching namespace, wersjaSchemy, the view model's XSD path and
        /// version, while the amount is kept both in the file and in the grid.
        /// </summary>
        [Fact]
        public void V4_ConvertAndSave_1_0_To_1_2()
        {
            var path = CreateStatement("old.xml", "1-0");
            ExistingStatement = new JPK_SF_EditingResult { XMLFilePath = path, XSDFilePath = sf.Xsd("1-0") };
            Run(vm.OpenXMLCommand);
            Row("Bilans", "Aktywa_B")["KwotaB"] = 42.0;

            Run(vm.ConvertAndSaveXMLCommand);

            Assert.Empty(errors);
            var doc = XDocument.Load(path);
            Assert.Equal("urn:jpk-sf:JednostkaInnaWZlotych:1-2", doc.Root.Name.NamespaceName);
            Assert.Equal("1-2", doc.Root.Descendants().First(e => e.Name.LocalName == "KodSprawozdania").Attribute("wersjaSchemy").Value);
            Assert.Equal("42.00", Text(doc, "Bilans", "Aktywa", "Aktywa_B", "KwotaB"));
            Assert.Equal(sf.Xsd("1-2"), vm.xsdFilePath);
            Assert.Equal("1-2", vm.version);
            Assert.Equal(42.0, Row("Bilans", "Aktywa_B")["KwotaB"]);
        }
        [Fact]
        public void V3_AddAndDeleteDetailsRow_SeenInSavedXml()
        {
            Open(CreateStatement("details.xml"));
            var bilans = Main("Bilans");
            var inserted = new List<(int, int)>();
            vm.ElementInserting += (me, sheet, from, to, copy) => inserted.Add((from, to));

            // Aktywa_A is table row 1, after Aktywa, so the basic detail row goes in at index 2
            // and ElementInserting reports (2, 2).
            Run(vm.AddBasicDetailsRowCommand, SheetCell(bilans, NameCell(bilans, Row("Bilans", "Aktywa_A"))));

            var detail = bilans.XRows.Single(x => x.AdditionalElementType == AdditionalElementType.Basic);
            Assert.Equal(bilans.XRows.IndexOf(bilans.XRows.Single(x => x.Name == "Aktywa_A")) + 1, bilans.XRows.IndexOf(detail));
            Assert.Equal(new[] { (2, 2) }, inserted);
            detail.DataRow["Nazwa"] = "Środki trwałe";
            detail.DataRow["KwotaA"] = 100.5;
            detail.DataRow["KwotaB"] = 80.0;
            Run(vm.AddUserDetailsRowCommand, SheetCell(bilans, NameCell(bilans, Row("Bilans", "Pasywa_A"))));
            // The second Other row on the same parent is refused with the single message checked
            // next.
            for (var i = 0; i < 2; i++)
                Run(vm.AddOtherDetailsRowCommand, SheetCell(bilans, NameCell(bilans, Row("Bilans", "Pasywa_B"))));
            Assert.Equal("Element może zawierać tylko jedną pozycję 'Pozostałe'.", messages.Single().Message);
            var user = bilans.XRows.Single(x => x.AdditionalElementType == AdditionalElementType.User);
            var other = bilans.XRows.Single(x => x.AdditionalElementType == AdditionalElementType.Other);
            user.DataRow["Nazwa"] = "Rezerwy";
            user.DataRow["KwotaA"] = 7.0;
            other.DataRow["KwotaB"] = 3.0;
            Run(vm.SaveXMLCommand);
            // Saving twice must not duplicate the detail elements; Text's Single would fail if it
            // did.
            Run(vm.SaveXMLCommand);

            var doc = Saved();
            Assert.Equal("Środki trwałe", Text(doc, "Bilans", "Aktywa", "Aktywa_A", "PozycjaUszczegolawiajaca", "NazwaPozycji"));
            Assert.Equal("100.50", Text(doc, "Bilans", "Aktywa", "Aktywa_A", "PozycjaUszczegolawiajaca", "KwotyPozycji", "KwotaA"));
            Assert.Equal("Rezerwy", Text(doc, "Bilans", "Pasywa", "Pasywa_A", "PozycjaUzytkownika", "NazwaPozycji"));
            Assert.Equal("7.00", Text(doc, "Bilans", "Pasywa", "Pasywa_A", "PozycjaUzytkownika", "KwotaA"));
            Assert.Equal("3.00", Text(doc, "Bilans", "Pasywa", "Pasywa_B", "Pozostale", "KwotaB"));
            Assert.Empty(XsdErrors(doc));

            Open(vm.xmlFilePath);
            bilans = Main("Bilans");
            (string, object)[] Shown(AdditionalElementType type) =>
                bilans.XRows.Where(x => x.AdditionalElementType == type).Select(x => (x.DataRow["Nazwa"].ToString(), x.DataRow[type == AdditionalElementType.Other ? "KwotaB" : "KwotaA"])).ToArray();
            // After reopening, the Other row carries the fixed name Pozostałe and shows KwotaB,
            // while the other types show KwotaA.
            Assert.Equal(new[] { ("Środki trwałe", (object)100.5) }, Shown(AdditionalElementType.Basic));
            Assert.Equal(new[] { ("Rezerwy", (object)7.0) }, Shown(AdditionalElementType.User));
            Assert.Equal(new[] { ("Pozostałe", (object)3.0) }, Shown(AdditionalElementType.Other));
            // A user row named Grunty under Aktywa_A, so the deletions below cover two user rows.
            Run(vm.AddUserDetailsRowCommand, SheetCell(bilans, NameCell(bilans, Row("Bilans", "Aktywa_A"))));
            bilans.XRows.First(x => x.AdditionalElementType == AdditionalElementType.User).DataRow["Nazwa"] = "Grunty";
            Run(vm.SaveXMLCommand);
            Assert.Empty(XsdErrors(Saved()));

            // Each pass deletes the first remaining row of a type. RowInfo gives the detail's
            // XPath as parent and, as LastChild, the row after its parent (none for Other, under
            // the last row Pasywa_B). The order is the basic row and Grunty under Aktywa_A,
            // Rezerwy under Pasywa_A, then Other.
            foreach (var (type, next) in new[] { (AdditionalElementType.Basic, "Aktywa_B"), (AdditionalElementType.User, "Aktywa_B"), (AdditionalElementType.User, "Pasywa_B"), (AdditionalElementType.Other, null) })
            {
                detail = bilans.XRows.First(x => x.AdditionalElementType == type);
                var deleteCell = SheetCell(bilans, NameCell(bilans, detail.DataRow));
                deleteCell.RowInfo = new RowInfo { ParentElement = detail.XPath, LastChild = bilans.XRows.SingleOrDefault(x => x.Name == next)?.XPath };
                Run(vm.DeleteDetailsRowCommand, deleteCell);
                Assert.DoesNotContain(detail, bilans.XRows);
            }
            Run(vm.SaveXMLCommand);

            // Back to the six base rows, with no detail elements left in the file.
            Assert.Equal(6, bilans.Table.Rows.Count);
            Assert.DoesNotContain(Saved().Descendants(), e => new[] { "PozycjaUszczegolawiajaca", "PozycjaUzytkownika", "Pozostale" }.Contains(e.Name.LocalName));
            Assert.Empty(errors);
        }
        /// <summary>
        /// P_2 offers the add-occurrence button. Adding inserts a second P_2 directly below the
        /// first, reports the new row's index as both from and to, and both values are saved in
        /// order.
        /// </summary>
        [Fact]
        public void V3_AddOccurRow_InsertsNextOccurrence()
        {
            Open(CreateStatement("occur.xml"));
            var intro = Main("WprowadzenieDoSprawozdaniaFinansowego");
            var first = Row("WprowadzenieDoSprawozdaniaFinansowego", "P_2");
            Assert.Equal(RowActionsCellInfo.RowActionsTypes.ButtonTemplateAddOccur, first["Akcje"]);
            var inserted = new List<(int, int)>();
            vm.ElementInserting += (me, sheet, from, to, copy) => inserted.Add((from, to));

            Run(vm.AddOccurRowCommand, SheetCell(intro, NameCell(intro, first)));

            var rows = intro.XRows.Where(x => x.Name == "P_2").ToList();
            Assert.Equal(2, rows.Count);
            Assert.Equal(intro.Table.Rows.IndexOf(first) + 1, intro.Table.Rows.IndexOf(rows[1].DataRow));
            Assert.Equal(new[] { (rows[1].DataRow.Table.Rows.IndexOf(rows[1].DataRow), rows[1].DataRow.Table.Rows.IndexOf(rows[1].DataRow)) }, inserted);
            first["Wartosc"] = "pierwsza";
            rows[1].DataRow["Wartosc"] = "druga";
            Run(vm.SaveXMLCommand);

            var saved = Saved().Descendants().Where(e => e.Name.LocalName == "P_2").Select(e => e.Value);
            Assert.Equal(new[] { "pierwsza", "druga" }, saved);
            Assert.Empty(XsdErrors(Saved()));
            Assert.Empty(errors);
        }

        /// <summary>
        /// The same as above with the repetition moved onto a sequence around P_2, which the row
        /// exposes as SequenceElement.
        /// </summary>
        [Fact]
        public void V3_AddOccurRow_OfRepeatedSequence()
        {
            // P_2 repeated as a sequence instead of as an element
            var xsd = SchemaCopy("sequence", (Xsd12, x => x.Replace("<xsd:element name=\"P_2\" type=\"dtsf:TTekst\" minOccurs=\"0\" maxOccurs=\"unbounded\"/>",
                "<xsd:sequence minOccurs=\"0\" maxOccurs=\"unbounded\"><xsd:element name=\"P_2\" type=\"dtsf:TTekst\"/></xsd:sequence>")));
            ExistingStatement = new JPK_SF_EditingResult { XMLFilePath = CreateStatement("sequence.xml"), XSDFilePath = xsd };
            Run(vm.OpenXMLCommand);
            Assert.Empty(errors);
            var intro = Main("WprowadzenieDoSprawozdaniaFinansowego");
            var first = Row("WprowadzenieDoSprawozdaniaFinansowego", "P_2");
            Assert.NotNull(intro.XRows.Single(x => x.Name == "P_2").SequenceElement);

            Run(vm.AddOccurRowCommand, SheetCell(intro, NameCell(intro, first)));

            var rows = intro.XRows.Where(x => x.Name == "P_2").ToList();
            Assert.Equal(2, rows.Count);
            first["Wartosc"] = "pierwsza";
            rows[1].DataRow["Wartosc"] = "druga";
            Run(vm.SaveXMLCommand);

            Assert.Equal(new[] { "pierwsza", "druga" }, Saved().Descendants().Where(e => e.Name.LocalName == "P_2").Select(e => e.Value));
            Assert.Empty(XsdErrors(Saved()));
            Assert.Empty(errors);
        }

        /// <summary>
        /// The NIP row's name cell is a choice selector. Passing it with the KRS choice replaces
        /// the NIP row with a KRS row, so only KRS is saved under P_1D.
        /// </summary>
        [Fact]
        public void V3_ChoiceSelector_SwitchesNipToKrs()
        {
            Open(CreateStatement("choice.xml"));
            var intro = Main("WprowadzenieDoSprawozdaniaFinansowego");
            var selector = NameCell(intro, Row("WprowadzenieDoSprawozdaniaFinansowego", "NIP"));
            Assert.Equal(TemplateType.ChoiceSelector, selector.TemplateType);
            var krs = selector.ChoiceParent.ChoiceElements.Single(c => c.InstElem.QualifiedName.Name == "KRS");

            // The command takes the cell and the chosen element together as an object array.
            Run(vm.ChoiceSelectorChangedCommand, new object[] { SheetCell(intro, selector), krs });
            Row("WprowadzenieDoSprawozdaniaFinansowego", "KRS")["Wartosc"] = "0000012345";
            Run(vm.SaveXMLCommand);

            Assert.DoesNotContain(Main("WprowadzenieDoSprawozdaniaFinansowego").XRows, x => x.Name == "NIP");
            var doc = Saved();
            Assert.Equal("0000012345", Text(doc, "WprowadzenieDoSprawozdaniaFinansowego", "P_1", "P_1D", "KRS"));
            Assert.DoesNotContain(doc.Descendants(), e => e.Name.LocalName == "NIP");
            Assert.Empty(XsdErrors(doc));
            Assert.Empty(errors);
        }
        /// <summary>
        /// The first child of Aktywa_A in the source is set to 777.00. Importing the KwotaA path,
        /// written with the tns and dtsf prefixes, puts 777.0 into the grid without asking
        /// anything.
        /// </summary>
        [Fact]
        public void V5_ImportStatement_AmountsInGrid()
        {
            var source = XDocument.Load(CreateStatement("source.xml"));
            source.Descendants().Single(e => e.Name.LocalName == "Aktywa_A").Elements().First().Value = "777.00";
            Open(CreateStatement("target.xml"));
            ImportParam = new JPK_SF_ImportSFParam { DocumentSource = source };
            ImportParam.SourceElemPaths.Add(new JPK_SF_ImportSourceElementParam
            {
                ElementPath = "/tns:JednostkaInnaWZlotych/tns:Bilans/tns:Aktywa/tns:Aktywa_A/dtsf:KwotaA", ElementName = "KwotaA", ParentName = "Aktywa_A"
            });

            Run(vm.ImportXMLCommand);

            Assert.Equal(777.0, Row("Bilans", "Aktywa_A")["KwotaA"]);
            Assert.Empty(messages);
            Assert.Empty(errors);
        }

        /// <summary>
        /// With RachPrzeplywow removed from the target, importing it asks a yes/no question naming
        /// the element; answered No, nothing fails.
        /// </summary>
        [Fact]
        public void V5_ImportStatement_MainElementMissingInTarget_UserAsked()
        {
            var source = XDocument.Load(CreateStatement("source.xml"));
            var target = CreateStatement("target.xml");
            var doc = XDocument.Load(target);
            doc.Root.Elements().Single(e => e.Name.LocalName == "RachPrzeplywow").Remove();
            doc.Save(target);
            Open(target);
            ImportParam = new JPK_SF_ImportSFParam { DocumentSource = source };
            ImportParam.SourceElemPaths.Add(new JPK_SF_ImportSourceElementParam
            {
                ElementPath = "/tns:JednostkaInnaWZlotych/tns:RachPrzeplywow", ElementName = "RachPrzeplywow", ParentName = "JednostkaInnaWZlotych"
            });
            answer = UserResponse.No;

            Run(vm.ImportXMLCommand);

            var question = messages.Single();
            Assert.Equal((MessageType.Question, PossibleActions.YesNo), (question.Type, question.PossibleActions));
            Assert.Contains("RachPrzeplywow", question.Message);
            Assert.Empty(errors);
        }

        /// <summary>
        /// danefirmy lines set the company name and NIP; each bilans line gives a position with its
        /// current and previous amount. Only A and A.A match a cell formula, and the single message
        /// is expected to contain "(2 z 3)". A dane_*.log file is written next to the CSV.
        /// </summary>
        [Fact]
        public void V5_ImportCsv_AmountsInGridAndCompanyData()
        {
            Open(CreateStatement("csv.xml"));
            OpenedFile = Path.Combine(sf.Dir, "dane.csv");
            File.WriteAllLines(OpenedFile, new[]
            {
                "danefirmy;nazwafirmy;Kwiat Sp. z o.o.", "danefirmy;nip;5252525252",
                "bilans;A;300;200;0;Aktywa", "bilans;A.A;100;50;0;Aktywa trwałe", "bilans;Z;1;1;0;Pozycja spoza sprawozdania"
            }, System.Text.Encoding.GetEncoding("Windows-1250"));
            // the worksheet's formula engine: FK.POZ.BIL("position") takes the current or previous value by column
            vm.CalculateFull = workbook =>
            {
                // A cell whose formula is FK.POZ.BIL("<position>") gets the current value in
                // KwotaA and the previous value in any other column, and the position is marked
                // imported. Example: position A sets Aktywa's KwotaA to 300 and KwotaB to 200.
                foreach (var cell in vm.MainElements.SelectMany(m => m.Cells).Where(c => c.Formula != null))
                {
                    var position = Balance.FirstOrDefault(v => cell.Formula == "=FK.POZ.BIL(\"" + v.PositionNumber + "\")");
                    if (position == null) continue;
                    cell.DataRow[cell.Column] = cell.Column == "KwotaA" ? position.CurrentValue : position.PreviousValue;
                    ((ImportedObject)position).Imported = true;
                }
            };

            Run(vm.ImportCSVCommand);

            Assert.Equal((300.0, 200.0), ((double)Row("Bilans", "Aktywa")["KwotaA"], (double)Row("Bilans", "Aktywa")["KwotaB"]));
            Assert.Equal(100.0, Row("Bilans", "Aktywa_A")["KwotaA"]);
            Assert.Equal(("Kwiat Sp. z o.o.", "5252525252"), (companyData.GetCompanyData().Name, companyData.GetCompanyData().Nip));
            var message = messages.Single();
            Assert.Contains("(2 z 3)", message.Message);
            Assert.Single(Directory.GetFiles(sf.Dir, "dane_*.log"));
        }

        /// <summary>
        /// The sheet carries the DodatkoweInformacjeIObjasnienia element, and RowDataCreated hands
        /// back the new cells so the first can be previewed, which passes only the file name. The
        /// saved InformacjaDodatkowa holds the description, the file name and the content text
        /// unchanged.
        /// </summary>
        [Fact]
        public void V6_AddAttachment_SavedAsAdditionalInformation()
        {
            Open(CreateStatement("attachment.xml"));
            var info = Main("DodatkoweInformacjeIObjasnienia");
            var workbook = new Workbook();
            workbook.Worksheets.Add(new Worksheet { Tag = info });
            Selected = new[] { new JPK_SF_Attachment { Description = "Polityka rachunkowości", PathName = "/dokumenty/polityka.pdf", Content = "UERGLTEuNA==" } };
            var shown = new List<CellInfo>();
            vm.RowDataCreated += (s, cells, me) => shown.AddRange(cells);

            Run(vm.AddAttachmentsCommand, workbook);
            Run(vm.ShowAttachmentCommand, SheetCell(info, shown[0]));
            Run(vm.SaveXMLCommand);

            Assert.Equal(new[] { "preview polityka.pdf" }, printed);
            var added = Saved().Descendants().Where(e => e.Name.LocalName == "InformacjaDodatkowa").Last();
            Assert.Equal(new[] { "Polityka rachunkowości", "polityka.pdf", "UERGLTEuNA==" }, added.Descendants().Where(e => !e.HasElements).Select(e => e.Value));
            Assert.Empty(XsdErrors(Saved()));
            Assert.Empty(errors);
        }

        /// <summary>
        /// The header's date is shown as a field, not as a row. Delete sets its value to null, Add
        /// sets it to an empty string, and Show records no print call; the typed value is saved as
        /// DataSporzadzenia.
        /// </summary>
        [Fact]
        public void V6_Field_ClearedAddedEditedAndSaved()
        {
            Open(CreateStatement("field.xml"));
            var header = Main("Naglowek");
            var field = header.ViewPresentationParams.Fields.Single();
            Assert.Equal(Text(vm.XmlDoc, "Naglowek", "DataSporzadzenia"), field.Value);
            Assert.DoesNotContain(header.XRows, x => x.Name == "DataSporzadzenia" && x.DataRow != null);
            var cell = new Worksheet { Tag = header }[0, 0];
            // The FieldCellInfo tag is what ties the cell to this field for the field commands.
            cell.Tag = new FieldCellInfo(field);

            Run(vm.FieldDeleteCommand, cell);
            Assert.Null(field.Value);
            Run(vm.FieldAddCommand, cell);
            Assert.Equal(string.Empty, field.Value);
            field.Value = "2024-03-31";
            Run(vm.FieldShowCommand, cell);
            Run(vm.SaveXMLCommand);

            Assert.Empty(printed);
            Assert.Equal("2024-03-31", Text(Saved(), "Naglowek", "DataSporzadzenia"));
            Assert.Empty(XsdErrors(Saved()));
            Assert.Empty(errors);
        }

        /// <summary>
        /// With DataSporzadzenia optional and absent, the field comes up null and saving does not
        /// add the element.
        /// </summary>
        [Fact]
        public void V6_Field_OfOptionalElementMissingFromStatement()
        {
            var xsd = SchemaCopy("optionalfield", (Xsd12, x => x.Replace("<xsd:element name=\"DataSporzadzenia\" type=\"xsd:date\"/>",
                "<xsd:element name=\"DataSporzadzenia\" type=\"xsd:date\" minOccurs=\"0\"/>")));
            var path = CreateStatement("nodate.xml");
            var doc = XDocument.Load(path);
            doc.Descendants().Single(e => e.Name.LocalName == "DataSporzadzenia").Remove();
            doc.Save(path);
            ExistingStatement = new JPK_SF_EditingResult { XMLFilePath = path, XSDFilePath = xsd };

            Run(vm.OpenXMLCommand);
            Assert.Empty(errors);
            Assert.Null(Main("Naglowek").ViewPresentationParams.Fields.Single().Value);
            Assert.Equal("2023-12-31", Row("Naglowek", "OkresDo")["Wartosc"]);
            Run(vm.SaveXMLCommand);

            Assert.DoesNotContain(Saved().Descendants(), e => e.Name.LocalName == "DataSporzadzenia");
            Assert.Empty(XsdErrors(Saved()));
            Assert.Empty(errors);
        }

        [Fact]
        public void V7_Print_PassesOptions_PropertiesSaved_ExportAndCalculateCallView()
        {
            Open(CreateStatement("print.xml"));
            // Sheet tuples are (name, selected, order); the dialog lists sheets by order, so
            // Naglowek comes first.
            var options = new JPK_SF_PrintCustomOptions { SelectedSheets = { Tuple.Create("Bilans", true, 2), Tuple.Create("Naglowek", true, 1) } };
            var dialog = new JPK_SF_PrintOptionsViewModel(options, this);
            Assert.Equal(new[] { "Naglowek", "Bilans" }, dialog.SheetList.Select(x => x.Name));
            dialog.SheetList[1].IsSelected = false;
            dialog.AdjustSheetFormatToPaperWidth = true;
            dialog.PageSetupCommand.Execute(null);
            // OK writes the choices back into options: Bilans deselected and paper-width
            // adjustment switched on.
            dialog.OkCommand.Execute(null);
            Run(vm.ShowPrintOptionsCommand);
            Run(vm.PrintPreviewCommand);
            Run(vm.PrintCommand);

            Assert.True(dialog.IsAccepted && options.AdjustSheetFormatToPaperWidth);
            Assert.Equal(new[] { ("Naglowek", true, 1), ("Bilans", false, 2) }, options.SelectedSheets.Select(x => (x.Item1, x.Item2, x.Item3)));
            // "page setup" comes from the dialog; the other three come from the view model's
            // commands, in the order they were run.
            Assert.Equal(new[] { "page setup", "options", "preview", "print" }, printed);

            Run(vm.ShowXMLPropertiesCommand);
            // The properties dialog's OptionalKwotaB1Remove ends up in the statement's .cfg file;
            // saving then leaves KwotaB1 out of the file while vm.XmlDoc still holds it.
            Assert.True(XDocument.Load(vm.xmlFilePath + ".cfg").Descendants("OptionalKwotaB1Remove").Single().Value == "true");
            Run(vm.SaveXMLCommand);
            Assert.DoesNotContain(Saved().Descendants(), e => e.Name.LocalName == "KwotaB1");
            Assert.Contains(vm.XmlDoc.Descendants(), e => e.Name.LocalName == "KwotaB1");

            SavedFile = Path.Combine(sf.Dir, "print.xlsx");
            var exported = new List<string>();
            // ExportToExcel receives the file name that SaveFile returned, and one Information
            // message follows.
            vm.ExportToExcel = (workbook, file) => exported.Add(file);
            Run(vm.ExportToExcelCommand, new Workbook());
            Assert.Equal(new[] { SavedFile }, exported);
            Assert.Equal(MessageType.Information, messages.Single().Type);

            // full calculation: only with an ERP data source chosen; the ERP's values are fetched anew, the view's formula engine recalculates
            var book = new Workbook();
            object calculated = null;
            vm.CalculateFull = workbook => calculated = workbook;
            // Disabled until a balance sheet schema is chosen in the creation parameters.
            Assert.False(vm.CalculateFullCommand.CanExecute(book));
            sf.DocumentContext.CreationParameters.BilansSchema = "B1";
            Balance.Add(new FinancialStatementValue { PositionNumber = "A" });
            companyData.SetData(new CompanyData { Name = "Kwiat Sp. z o.o." });
            Run(vm.CalculateFullCommand, book);
            Assert.Same(book, calculated);
            // The Balance entry and company data set just before are gone after the full
            // calculation.
            Assert.Empty(Balance);
            Assert.Null(companyData.GetCompanyData());
        }

        /// <summary>
        /// The source has RachPrzeplywow with PrzeplywyPosr, while the target was created without
        /// that choice. The single question names "- KwotaA", and answering No imports neither
        /// value, so Aktywa_A's KwotaA stays 0.0.
        /// </summary>
        [Fact]
        public void V8_QuestionAnsweredNo_StopsImport()
        {
            var source = XDocument.Load(CreateStatement("source.xml", choice: new ElementChoice("RachPrzeplywow", "RachPrzeplywow", "PrzeplywyPosr", "RachPrzeplywow")));
            source.Descendants().Single(e => e.Name.LocalName == "Aktywa_A").Elements().First().Value = "777.00";
            Open(CreateStatement("target.xml"));
            ImportParam = new JPK_SF_ImportSFParam { DocumentSource = source };
            ImportParam.SourceElemPaths.Add(new JPK_SF_ImportSourceElementParam
            {
                ElementPath = "/tns:JednostkaInnaWZlotych/tns:Bilans/tns:Aktywa/tns:Aktywa_A/dtsf:KwotaA", ElementName = "KwotaA", ParentName = "Aktywa_A"
            });
            ImportParam.SourceElemPaths.Add(new JPK_SF_ImportSourceElementParam
            {
                ElementPath = "/tns:JednostkaInnaWZlotych/tns:RachPrzeplywow/tns:PrzeplywyPosr/dtsf:KwotaA", ElementName = "KwotaA", ParentName = "PrzeplywyPosr"
            });
            answer = UserResponse.No;

            Run(vm.ImportXMLCommand);

            var question = messages.Single();
            Assert.Equal((MessageType.Question, PossibleActions.YesNo), (question.Type, question.PossibleActions));
            Assert.Contains("- KwotaA", question.Message);
            Assert.Equal(0.0, Row("Bilans", "Aktywa_A")["KwotaA"]);
            Assert.DoesNotContain(vm.XmlDoc.Descendants(), e => e.Value == "777.00");
        }
    }
}

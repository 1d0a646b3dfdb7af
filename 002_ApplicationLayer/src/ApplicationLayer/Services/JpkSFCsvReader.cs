/*
 * Reads a CSV export into four things: import parameters, company data, and four lists of
 * financial statement positions. It can then check those parameters against a document context and
 * write a log of positions that were not imported. ReadAll does the parsing. It reads the file
 * line by line, chooses a parser from the lowercased first column and fills the private fields,
 * which the public properties expose directly. Params and CompanyData stay null until a matching
 * row is read, and calling ReadAll again on the same instance adds to the same lists. The static
 * helpers each run a fresh reader over the whole file and return a single section.
 */
using PrilaDex.JPK_SF.ApplicationLayer.DTO;
using PrilaDex.JPK_SF.Interfaces.DTO;
using PrilaDex.JPK_SF.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace PrilaDex.JPK_SF.ApplicationLayer.Services
{
    public class JpkSFCsvReader
    {
        #region CONST

        //Data access type [columns]
        private const string DataType_Params = "parametry"; // [1-nazwa, 2-wartosc]

        /// <summary>
        /// These keys are matched against column 1 of a parametry row after lowercasing; column 2
        /// holds the value.
        /// </summary>
        private const string DataType_Params_PeriodFrom = "okresod";
        private const string DataType_Params_PeriodTo = "okresdo";
        private const string DataType_Params_InThousands = "tysiace"; //1/0
        private const string DataType_Params_WithBuffer = "bufor"; //1/0

        /// <summary>
        /// All four statement row types share one layout, parsed by ParseFinancialStatementData.
        /// The row type in column 0 only decides which list receives the position.
        /// </summary>
        private const string DataType_Balance = "bilans"; // [1-symbol, 2-wartosc biezaca, 3-wartosc poprzedzajaca, 4-wartosc przeksztalcona poprzednia, 5-opis]
        private const string DataType_ProfitLoss = "rzis"; // jw.
        private const string DataType_CashFlow = "przeplywy"; // jw.
        private const string DataType_ChangesInEquity = "kapital"; // jw.

        /// <summary>
        /// danefirmy rows carry the key in column 1 and the value in column 2.
        /// </summary>
        private const string DataType_Company = "danefirmy"; // [1-nazwa dane, 2-wartosc]

        private const string DataType_Company_Nip = "nip";
        private const string DataType_Company_Name = "nazwafirmy";

        /// <summary>
        /// This is not a row type. It is a prefix of column 1 in danefirmy rows, such as
        /// adres.ulica, and the part after the dot names the address field.
        /// </summary>
        private const string DataType_CompanyAddress = "adres"; // [1-nazwa dane, 2-wartosc]

        private const string DataType_CompanyAddress_Country = "kodkraju";
        private const string DataType_CompanyAddress_Province = "wojewodztwo";
        private const string DataType_CompanyAddress_District = "powiat";
        private const string DataType_CompanyAddress_Commune = "gmina";
        private const string DataType_CompanyAddress_Street = "ulica";
        private const string DataType_CompanyAddress_HouseNo = "nrdomu";
        private const string DataType_CompanyAddress_ApartmentNo = "nrlokalu";
        private const string DataType_CompanyAddress_Place = "miejscowosc";
        private const string DataType_CompanyAddress_PostCode = "kodpocztowy";
        private const string DataType_CompanyAddress_PostOffice = "poczta";

        #endregion

        #region Private variables

        /// <summary>
        /// Created on the first parametry row; null means the file had none.
        /// </summary>
        private ImportParams _params = null;
        /// <summary>
        /// Created as ImportedCompanyData on the first danefirmy row; null means the file had none.
        /// </summary>
        private CompanyData _companyData = null;

        /// <summary>
        /// One list per statement section, filled in file order. ReadAll only appends and never
        /// clears them.
        /// </summary>
        private List<FinancialStatementValue> _balanaceValues = new List<FinancialStatementValue>();
        private List<FinancialStatementValue> _profitLossValues = new List<FinancialStatementValue>();
        private List<FinancialStatementValue> _cashFlowValues = new List<FinancialStatementValue>();
        private List<FinancialStatementValue> _changesInEquityValues = new List<FinancialStatementValue>();

        #endregion

        #region Public properties

        /// <summary>
        /// Znak separatora kolumn wg. składni CSV (2008)
        /// </summary>
        public char Separator { get; set; }

        /// <summary>
        /// Strona kodowa pliku CSV (kodowanie znaków)
        /// </summary>
        public Encoding Encoding { get; set; }

        /// <summary>
        /// Parametry importu (uzupełniane po zakończeniu odczytu danych)
        /// </summary>
        public ImportParams Params { get => _params; }
        /// <summary>
        /// Dane informacyjne o jednostce (uzupełniane po zakończeniu odczytu danych)
        /// </summary>
        public CompanyData CompanyData { get => _companyData; }
        /// <summary>
        /// Sekcja: pozycje bilansu
        /// </summary>
        public List<FinancialStatementValue> BalanacePositions { get => _balanaceValues; }
        /// <summary>
        /// Sekcja: pozycje RZiS
        /// </summary>
        public List<FinancialStatementValue> ProfitLossPositions { get => _profitLossValues; }
        /// <summary>
        /// Sekcja: pozycje Rachunku przepływów
        /// </summary>
        public List<FinancialStatementValue> CashFlowPositions { get => _cashFlowValues; }
        /// <summary>
        /// Sekcja: pozycje zmian w kapitale
        /// </summary>
        public List<FinancialStatementValue> ChangesInEquityPositions { get => _changesInEquityValues; }

        /// <summary>
        /// Liczba wszystkich pozycji (bilans, RZiS, cash flow, zmiany w kapitale)
        /// </summary>
        public int AllPositionsCount
        {
            get
            {
                // Sums all four sections whether or not each position was imported.
                return BalanacePositions.Count + ProfitLossPositions.Count + CashFlowPositions.Count + ChangesInEquityPositions.Count;
            }
        }

        /// <summary>
        /// Liczba niezaimportowanych pozycji (bilans, RZiS, cash flow, zmiany w kapitale)
        /// </summary>
        public int NotImportedPositionsCount
        {
            get
            {
                // Counts only positions that are ImportedObject with Imported false, as
                // GetNotImportedCount decides for each section.
                return GetNotImportedCount(BalanacePositions) + GetNotImportedCount(ProfitLossPositions)
                    + GetNotImportedCount(CashFlowPositions) + GetNotImportedCount(ChangesInEquityPositions);
            }
        }

        #endregion

        #region Ctor

        public JpkSFCsvReader()
        {
            // These defaults suit a semicolon-separated file in the Central European Windows code
            // page. Callers may change both before ReadAll, but the static helpers always use
            // these defaults.
            Separator = ';';
            Encoding =  Encoding.GetEncoding("Windows-1250");
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Wybiera plik z dysku
        /// </summary>
        /// <returns>Wybrany plik lub pusty string</returns>
        public static string GetCsvFilePath(IJPK_SFEditorUIService uiService)
        {
            // The first argument is the file-dialog filter in label|pattern form, and the second
            // is the default extension.
            return uiService.OpenFile("CSV (rozdzielony średnikami)|*.csv", "csv");
        }

        /// <summary>
        /// Wczytuje dane bilansowe z pliku CSV
        /// </summary>
        public static IEnumerable<FinancialStatementValue> GetBalanceDataFromCsv(string filePath, IJPK_SF_DocumentContext documentContext)
        {
            // A null or empty path is rejected before any file access; other path problems surface
            // from StreamReader inside ReadAll.
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException(ServicesRes.EmptyCsvFilePath);
            }

            // A fresh reader parses every section of the file, even though only the balance list
            // is returned.
            JpkSFCsvReader reader = new JpkSFCsvReader();
            reader.ReadAll(filePath);

            return reader.BalanacePositions;
        }

        /// <summary>
        /// Wczytuje dane RZiS z pliku CSV
        /// </summary>
        public static IEnumerable<FinancialStatementValue> GetProfitLossDataFromCsv(string filePath, IJPK_SF_DocumentContext documentContext)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException(ServicesRes.EmptyCsvFilePath);
            }

            // As with the balance helper, the whole file is parsed and only the RZiS list is kept.
            JpkSFCsvReader reader = new JpkSFCsvReader();
            reader.ReadAll(filePath);

            return reader.ProfitLossPositions;
        }

        /// <summary>
        /// Wczytuje dane o przepływach pieniężnych z pliku CSV
        /// </summary>
        public static IEnumerable<FinancialStatementValue> GetCashFlowDataFromCsv(string filePath, IJPK_SF_DocumentContext documentContext)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException(ServicesRes.EmptyCsvFilePath);
            }

            // The whole file is parsed and only the cash flow list is kept.
            JpkSFCsvReader reader = new JpkSFCsvReader();
            reader.ReadAll(filePath);

            return reader.CashFlowPositions;
        }

        /// <summary>
        /// Wczytuje dane o zmianach w kapitale z pliku CSV
        /// </summary>
        public static IEnumerable<FinancialStatementValue> GetChangesInEquityDataFromCsv(string filePath, IJPK_SF_DocumentContext documentContext)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException(ServicesRes.EmptyCsvFilePath);
            }

            // The whole file is parsed and only the changes-in-equity list is kept.
            JpkSFCsvReader reader = new JpkSFCsvReader();
            reader.ReadAll(filePath);

            return reader.ChangesInEquityPositions;
        }

        /// <summary>
        /// Wczytuje dane o firmie z pliku CSV
        /// </summary>
        public static CompanyData GetCompanyDataFromCsv(string filePath, IJPK_SF_DocumentContext documentContext)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentException(ServicesRes.EmptyCsvFilePath);
            }

            JpkSFCsvReader reader = new JpkSFCsvReader();
            reader.ReadAll(filePath);

            // Null when the file has no danefirmy rows.
            return reader.CompanyData;
        }

        /// <summary>
        /// Validates the import data against the specified document context.
        /// </summary>
        /// <param name="documentContext">The document context.</param>
        //throws: ArgumentNullException
        public string[] Validate(IJPK_SF_DocumentContext documentContext)
        {
            List<string> resultList = new List<string>();

            // Checked before any comparison. A null context is an error, while missing parameters
            // are not.
            if(documentContext == null)
            {
                throw new ArgumentNullException(nameof(documentContext));
            }

            // With no parametry rows there is nothing to compare, so an empty array is returned.
            if (Params != null)
            {
                // Runs only when both dates were parsed. The context dates are cut to their date
                // part, so a parsed date that carries a time of day also counts as a different
                // period.
                if(Params.PeriodFrom.HasValue && Params.PeriodTo.HasValue
                    && (Params.PeriodFrom != documentContext.CreationParameters.AccountingPeriod.StartDate.Date
                        || Params.PeriodTo != documentContext.CreationParameters.AccountingPeriod.EndDate.Date))
                {
                    resultList.Add(ServicesRes.ImportDifferentPeriod);
                }

                // InThousands is a nullable bool compared with whether the context shows amounts
                // in thousands. For example, parametry;tysiace;1 checked against a context in full
                // units adds the rounding message.
                if (Params.InThousands.HasValue && Params.InThousands != (documentContext.CreationParameters.AmountStatus == Interfaces.DTO.AmountPresentationStatus.InThousands))
                {
                    resultList.Add(ServicesRes.ImportDifferentRoundAmount);
                }
            }

            // Messages come in check order, period first and then rounding; an empty array means
            // no mismatch was found.
            return resultList.ToArray();
        }

        /// <summary>
        /// Wczytuje wszystkie sekcje z pliku CSV.
        /// </summary>
        public void ReadAll(string csvFilePath)
        {
            // The third argument lets a byte order mark in the file override Encoding; without one
            // the file is decoded with Encoding.
            using (var csv = new StreamReader(csvFilePath, this.Encoding, true))
            {
                string line;
                while ((line = csv.ReadLine()) != null)
                {
                    // Each line is split on Separator alone, with no quote handling. An empty line
                    // yields one empty column, which the switch ignores.
                    var cols = line.Split(Separator);
                    // The row type is matched case-insensitively. Rows with any other first
                    // column, such as a header row, fall through and are skipped.
                    switch (cols[0].ToLowerInvariant())
                    {
                        case DataType_Params:
                            this.ParseParams(cols);
                            break;
                        case DataType_Company:
                            this.ParseCompanyData(cols);
                            break;
                        case DataType_Balance:
                            _balanaceValues.Add(this.ParseFinancialStatementData(cols));
                            break;
                        case DataType_ProfitLoss:
                            _profitLossValues.Add(this.ParseFinancialStatementData(cols));
                            break;
                        case DataType_CashFlow:
                            _cashFlowValues.Add(this.ParseFinancialStatementData(cols));
                            break;
                        case DataType_ChangesInEquity:
                            _changesInEquityValues.Add(this.ParseFinancialStatementData(cols));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Liczy ile obiektów nie zaimportowano
        /// </summary>
        public int GetNotImportedCount(IEnumerable<FinancialStatementValue> statementValues)
        {
            // Items that are not ImportedObject are never counted, whatever their state.
            return statementValues
                .Where(x => x is ImportedObject && (x as ImportedObject).Imported == false)
                .Count();
        }

        /// <summary>
        /// Zapisuje do pliku log z pozycjami, które nie zostały zaimportowane
        /// </summary>
        public void WriteNotImportedToLog(string logPath)
        {
            // Passing false overwrites any existing log, and the log is written in the same
            // Encoding as the CSV.
            using (StreamWriter logFile = new StreamWriter(logPath, false, Encoding))
            {
                // Sections are written in a fixed order, and a section with no missing positions
                // writes nothing.
                WriteNotImportedValuesToLog(logFile, BalanacePositions, "BILANS");
                WriteNotImportedValuesToLog(logFile, ProfitLossPositions, "RZiS");
                WriteNotImportedValuesToLog(logFile, CashFlowPositions, "RACHUNEK PRZEPŁYWÓW");
                WriteNotImportedValuesToLog(logFile, ChangesInEquityPositions, "ZMIANY W KAPITALE");
                // The closing rule is 46 + 8 + 46 = 100 characters wide, matching the dashed rules
                // of the sections.
                logFile.WriteLine("".PadRight(46, '=') + " KONIEC " + "".PadRight(46, '='));
            }
        }

        private void WriteNotImportedValuesToLog(StreamWriter logFile, IEnumerable<FinancialStatementValue> statementValues, string statementName)
        {
            // This query is deferred, so it is evaluated again by each Count() call and by the
            // foreach.
            var missingValues = statementValues
                .Where(x => x is ImportedObject && (x as ImportedObject).Imported == false);

            if (missingValues.Count() > 0)
            {
                logFile.WriteLine("".PadRight(100, '-'));
                // For example, "RZiS: ... (3/40)" means 3 of the 40 RZiS rows were not imported.
                logFile.WriteLine(string.Format("{0}: pozycje, które nie zostały zaimportowane ({1}/{2})", statementName, missingValues.Count(), statementValues.Count()));
                logFile.WriteLine("".PadRight(100, '-'));
                // The header puts the name left-aligned in 25 characters, the three amounts
                // right-aligned in 15 each, then the description. Item rows use the same format so
                // the columns line up.
                logFile.WriteLine(string.Format("{0,-25} {1,15} {2,15} {3,15}    {4}", "Nazwa pozycji", "Okres bieżący", "Okres poprzedni", "Przekształcone", "Opis pozycji"));
                logFile.WriteLine("".PadRight(100, '-'));
                foreach (var item in missingValues)
                {
                    // Amounts are formatted with the current culture's default decimal format, not
                    // with pl-PL.
                    logFile.WriteLine(string.Format("{0,-25} {1,15} {2,15} {3,15}    {4}", item.PositionNumber, item.CurrentValue, item.PreviousValue, item.TransformedPreviousValue, item.PositionDescription));
                }
                logFile.WriteLine();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Handles one parametry row, which needs at least three columns. Column 1 is the key,
        /// matched case-insensitively, and column 2 is the value. Unknown keys and unparsable
        /// values leave the current setting unchanged, and a later row with the same key overwrites
        /// an earlier one.
        /// </summary>
        private void ParseParams(string[] columns)
        {
            if (_params == null)
            {
                _params = new ImportParams();
            }

            string dataType = columns[1];
            string value = columns[2];

            switch (dataType.ToLower())
            {
                case DataType_Params_PeriodFrom:

                    DateTime periodFrom;
                    // Dates parse with Polish culture rules, such as the day.month.year form, and
                    // keep any time of day given.
                    if (DateTime.TryParse(value, new CultureInfo("pl-PL", false), DateTimeStyles.None, out periodFrom))
                    {
                        _params.PeriodFrom = periodFrom;
                    }
                    break;

                case DataType_Params_PeriodTo:

                    DateTime periodTo;
                    if (DateTime.TryParse(value, new CultureInfo("pl-PL", false), DateTimeStyles.None, out periodTo))
                    {
                        _params.PeriodTo = periodTo;
                    }
                    break;

                case DataType_Params_InThousands:

                    int inThousands;
                    // Any non-zero integer means true: 1 gives true and 0 gives false. A
                    // non-number such as tak is ignored and leaves the value unset.
                    if(int.TryParse(value, out inThousands))
                    {
                        _params.InThousands = inThousands != 0;
                    }
                    break;

                case DataType_Params_WithBuffer:

                    int withBuffer;
                    if (int.TryParse(value, out withBuffer))
                    {
                        _params.WithBuffer = withBuffer != 0;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds one position from a statement row of at least six columns. Column 1 is the
        /// position symbol, columns 2 to 4 are the current, previous and transformed previous
        /// amounts, and column 5 is the description.
        /// </summary>
        private FinancialStatementValue ParseFinancialStatementData(string[] columns)
        {
            var value = new ImportedFinancialStatementValue();
            value.PositionNumber = columns[1];
            decimal dValue = 0;
            // Amounts parse with Polish rules and NumberStyles.Any, so 1234,56 gives 1234.56. An
            // empty or unparsable cell leaves that amount at its default, because dValue is copied
            // only on success.
            if (decimal.TryParse(columns[2], NumberStyles.Any, new CultureInfo("pl-PL", false), out dValue))
            {
                value.CurrentValue = dValue;
            }
            if (decimal.TryParse(columns[3], NumberStyles.Any, new CultureInfo("pl-PL", false), out dValue))
            {
                value.PreviousValue = dValue;
            }
            if (decimal.TryParse(columns[4], NumberStyles.Any, new CultureInfo("pl-PL", false), out dValue))
            {
                value.TransformedPreviousValue = dValue;
            }
            value.PositionDescription = columns[5];
            return value;
        }

        /// <summary>
        /// Handles one danefirmy row. Keys starting with adres go to Address, which is created on
        /// first use. Other keys are matched against nazwafirmy and nip, and unknown keys are
        /// ignored.
        /// </summary>
        private void ParseCompanyData(string[] columns)
        {
            if (_companyData == null)
            {
                _companyData = new ImportedCompanyData();
            }

            string dataType = columns[1];
            string value = columns[2];

            if (dataType.ToLower().StartsWith(DataType_CompanyAddress))
            {
                if(_companyData.Address == null)
                {
                    _companyData.Address = new Address();
                }

                // The field name is the text after the first dot, so Adres.Miejscowosc sets
                // Address.Place. Any text after a second dot is dropped, and the key must contain
                // a dot.
                string addressDataType = dataType.Split(new char[] { '.' })[1].ToLower();

                switch (addressDataType)
                {
                    case DataType_CompanyAddress_Country:
                        _companyData.Address.Country = value;
                        break;

                    case DataType_CompanyAddress_Province:
                        _companyData.Address.Province = value;
                        break;

                    case DataType_CompanyAddress_District:
                        _companyData.Address.District = value;
                        break;

                    case DataType_CompanyAddress_Commune:
                        _companyData.Address.Commune = value;
                        break;

                    case DataType_CompanyAddress_Street:
                        _companyData.Address.Street = value;
                        break;

                    case DataType_CompanyAddress_HouseNo:
                        _companyData.Address.HouseNo = value;
                        break;

                    case DataType_CompanyAddress_ApartmentNo:
                        _companyData.Address.ApartmentNo = value;
                        break;

                    case DataType_CompanyAddress_Place:
                        _companyData.Address.Place = value;
                        break;

                    case DataType_CompanyAddress_PostCode:
                        _companyData.Address.PostCode = value;
                        break;

                    case DataType_CompanyAddress_PostOffice:
                        _companyData.Address.PostOffice = value;
                        break;

                    default:
                        break;
                }
            }
            else
            {
                switch (dataType.ToLower())
                {
                    case DataType_Company_Name:
                        _companyData.Name = value;
                        break;

                    case DataType_Company_Nip:
                        _companyData.Nip = value;
                        break;

                    default:
                        break;
                }
            }
        }

        #endregion
    }
}

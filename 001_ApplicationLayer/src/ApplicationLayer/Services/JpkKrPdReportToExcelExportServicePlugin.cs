/*
 * Reads a JPK_KR_PD XML report forward once and writes it into an .xlsx workbook through a
 * SAX-style OpenXmlWriter. ExportReportToExcel creates the package, and WriteWorkbook walks the
 * elements, routing each to a row writer. WriteWorkbook opens a new worksheet whenever the element
 * name changes, or when the current sheet has passed the row limit. Podmiot1 and Dziennik have
 * their own writers because they flatten nested children: Podmiot1 into one row, Dziennik into a
 * header row plus one row per KontoZapis. GetSheetColumns supplies the column layout that the
 * sheet start and every row writer share.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using PrilaDex.JPK.ApplicationLayer.Domain;
using PrilaDex.JPK.ApplicationLayer.Helpers;
using PrilaDex.JPK.ApplicationLayer.Interface;
using System;
using System.IO;
using System.Xml;

namespace PrilaDex.JPK.ApplicationLayer.Services
{
	public class JpkKrPdReportToExcelExportServicePlugin : IJpkReportToExcelExportServicePlugin
	{
		/// <summary>
		/// Naglowek, Podmiot1, Kontrahent, Dziennik, Ctrl and RPD become sheet names, and
		/// KontoZapis rows go into the Dziennik sheet. The ZOiS element itself is skipped, while
		/// each name starting with ZOiS gets its own sheet.
		/// </summary>
		private const string FieldNameNaglowek = "Naglowek";
		private const string FieldNamePodmiot1 = "Podmiot1";
		private const string FieldNameKontrahent = "Kontrahent";
		private const string FieldNameZOiS = "ZOiS";
		private const string FieldNameDziennik = "Dziennik";
		private const string FieldNameKontoZapis = "KontoZapis";
		private const string FieldNameCtrl = "Ctrl";
		private const string FieldNameRPD = "RPD";

		/// <summary>
		/// {0} receives the local name of the element that no branch handles.
		/// </summary>
		private const string _NotSupportedElement = "Nieobsługiwany element xml: {0} w raporcie JPK_KR_PD.";

		/// <summary>
		/// Once rowIndex passes this value, the next element with the same name starts a
		/// continuation sheet.
		/// </summary>
		private const int _MaxExcelSheetRows = 1_000_000;

		public ReportType SupportedReportType => ReportType.JPK_KR_PD;

		public void ExportReportToExcel(XmlReader xmlReader, Stream xlsxStream)
		{
			// Disposing the document at the end of this block finishes writing the package into
			// xlsxStream.
			using (SpreadsheetDocument document = SpreadsheetDocument.Create(xlsxStream, SpreadsheetDocumentType.Workbook))
			{
				var (workbookPart, sheets) = OpenXmlSaxHelper.CreateWorkbook(document);
				WriteWorkbook(xmlReader, workbookPart, sheets);
				// Saved after WriteWorkbook returns, so the saved workbook lists every sheet it
				// appended.
				workbookPart.Workbook.Save();
			}
		}

		private static void WriteWorkbook(XmlReader reader, WorkbookPart workbookPart, Sheets sheets)
		{
			// Worksheet ids start at 1 and grow for every sheet, continuation sheets included.
			uint sheetId = 1;
			// Row 1 of each sheet is left to the sheet start, so data rows begin at 2.
			uint rowIndex = 1;

			// Zero for a name's first sheet, then 1, 2 and so on as the suffix of its continuation
			// sheets.
			uint sheetPartNumber = 0;

			OpenXmlWriter writer = null;
			SheetColumns sheetColumns = null;

			string sheetName = null;
			// sheetName picks the columns, while actualSheetName adds the _N suffix that the
			// workbook shows.
			string actualSheetName = null;

			// MoveToContent stops on the root element, so the first Read steps inside it and the
			// root never becomes a sheet.
			reader.MoveToContent();
			try
			{
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						var eleName = reader.LocalName;
						// The wrapper writes no row, and reading continues into its content; names
						// starting with ZOiS are handled in the default branch.
						if (eleName == FieldNameZOiS)
						{
							continue; // ignore
						}
						// Trace: a sheet's simple rows fill indices 2 to 1,000,001. When the next
						// same-named element arrives, 1,000,001 > 1,000,000, so it goes to Name_1,
						// and later to Name_2. The check runs only as an element begins, so one
						// Dziennik entry with many KontoZapis rows can take a sheet past the
						// limit.
						var fixedPart = sheetName == eleName && rowIndex > _MaxExcelSheetRows;
						if (sheetName != eleName || fixedPart)
						{
							if (writer != null)
							{
								// The previous sheet is closed before the next one starts; the
								// last argument is true once rowIndex has gone past 2.
								OpenXmlSaxHelper.WriteEndSheet(writer, sheetColumns, rowIndex > 2);
							}
							sheetName = eleName;
							if (fixedPart)
							{
								sheetPartNumber++;
								actualSheetName = $"{sheetName}_{sheetPartNumber}";
							}
							else
							{
								sheetPartNumber = 0;
								actualSheetName = sheetName;
							}

							// Columns come from the base name, so continuation sheets keep the
							// first sheet's layout.
							sheetColumns = GetSheetColumns(sheetName);
							// Dziennik, Kontrahent and ZOiS-prefixed sheets freeze one row; the
							// others freeze none.
							uint freezeRows = (sheetName == FieldNameDziennik || sheetName.StartsWith(FieldNameZOiS) || sheetName == FieldNameKontrahent) ? 1u : 0u;
							writer = OpenXmlSaxHelper.WriteStartSheet(workbookPart, sheets, sheetColumns, actualSheetName, sheetId, sheetName == FieldNameDziennik, freezeRows);
							// skip first row
							rowIndex = 1;
							// new worksheet id
							sheetId++;
						}
						// Each top-level element takes the next row index; Dziennik can advance
						// rowIndex further through its ref parameter.
						rowIndex++;
						switch (eleName)
						{
							case FieldNameNaglowek:
							case FieldNameKontrahent:
							case FieldNameCtrl:
							case FieldNameRPD:
								OpenXmlSaxHelper.WriteSheetRow(reader, writer, sheetColumns, rowIndex);
								break;
							case FieldNamePodmiot1:
								WritePodmiot1Row(reader, writer, sheetColumns, rowIndex);
								break;
							case FieldNameDziennik:
								// header
								WriteDziennikAndZapisyRows(reader, writer, sheetColumns, ref rowIndex);
								break;
							// Names with no case that do not start with ZOiS stop the export with
							// NotSupportedException.
							default:
								if (eleName.StartsWith(FieldNameZOiS))
								{
									OpenXmlSaxHelper.WriteSheetRow(reader, writer, sheetColumns, rowIndex);
								}
								else
								{
									throw new NotSupportedException(String.Format(_NotSupportedElement, eleName));
								}
								break;
						}
					}
				}
			}
			finally
			{
				// This runs on success and on exceptions alike, so the sheet that was open when
				// reading stopped still gets closed.
				if (writer != null)
				{
					OpenXmlSaxHelper.WriteEndSheet(writer, sheetColumns, rowIndex > 2);
				}
			}
		}

		/// <summary>
		/// Flattens one Podmiot1 into a single row placed by the Podmiot1 columns. The row holds
		/// the identifier cells, the cells of AdresPol or AdresZagr under Adres, and the two marker
		/// cells. Other children are passed over without error. An empty Podmiot1 writes no row,
		/// although rowIndex has already advanced.
		/// </summary>
		private static void WritePodmiot1Row(XmlReader reader, OpenXmlWriter writer, SheetColumns sheetColumns, uint rowIndex)
		{
			if (!reader.IsEmptyElement)
			{
				using (var podmiot1Reader = reader.ReadSubtree())
				{
					// The subtree reader starts before Podmiot1; this Read lands on it, so the
					// loop visits only its descendants.
					podmiot1Reader.Read(); // move to start of the row
					// The row opens once here and closes after the loop, so every cell below lands
					// in the same row.
					writer.WriteStartElement(OpenXmlSaxHelper.CreateRow(rowIndex));
					while (podmiot1Reader.Read())
					{
						if (podmiot1Reader.NodeType == XmlNodeType.Element)
						{
							var eleName = podmiot1Reader.LocalName;
							if (eleName == "IdentyfikatorPodmiotu")
							{
								using (var r = reader.ReadSubtree())
								{
									r.Read(); // move to start of the row
									OpenXmlSaxHelper.WriteSheetCells(r, writer, sheetColumns, rowIndex);
								}
							}
							else if (eleName == "Adres")
							{
								using (var r = podmiot1Reader.ReadSubtree())
								{
									r.Read(); // move to start of the row
									while(r.Read())
									{
										if (r.NodeType == XmlNodeType.Element)
										{
											// Children of Adres other than these two produce no
											// cells.
											if (r.LocalName == "AdresPol" || r.LocalName == "AdresZagr")
											{
												OpenXmlSaxHelper.WriteSheetCellsWithOrder(r, writer, sheetColumns, rowIndex);
											}
										}
									}
								}
							}
							else if (eleName == "Znacznik_EST" || eleName == "Znacznik_MSSF")
							{
								OpenXmlSaxHelper.WriteSheetCell(podmiot1Reader, writer, sheetColumns, rowIndex);
							}
						}
					}
					writer.WriteEndElement(); // write the end of the row
				}
			}
		}

		/// <summary>
		/// Writes one Dziennik entry as a header row of D_ cells, followed by one row per
		/// KontoZapis, and advances the caller's rowIndex through ref. Example: entered with
		/// rowIndex 5 and three KontoZapis children, it writes rows 5, 6, 7 and 8 and leaves
		/// rowIndex at 8. An empty Dziennik writes nothing.
		/// </summary>
		private static void WriteDziennikAndZapisyRows(XmlReader reader, OpenXmlWriter writer, SheetColumns sheetColumns, ref uint rowIndex)
		{
			if (reader.IsEmptyElement)
			{
				return;
			}
			// The header row stays open until the first KontoZapis or the end of the entry, so D_
			// children fall inside it only if they come before any KontoZapis.
			writer.WriteStartElement(OpenXmlSaxHelper.CreateRow(rowIndex, true));
			using (var dziennikReader = reader.ReadSubtree())
			{
				if (dziennikReader.Read() == false) // move to start of the row
				{
					throw new InvalidOperationException("Błąd odczytu elementu xml");
				}
				uint kontoZapisCount = 0;
				while (dziennikReader.Read())
				{
					// Empty children are skipped whatever their name, so only non-empty unknown
					// children reach the exception.
					if (dziennikReader.NodeType == XmlNodeType.Element && dziennikReader.IsEmptyElement == false)
					{
						var eleName = dziennikReader.LocalName;
						if (eleName.StartsWith("D_"))
						{
							// write Dziennik_row_fixed_part
							OpenXmlSaxHelper.WriteSheetCell(dziennikReader, writer, sheetColumns, rowIndex, true);
						}
						else if (eleName == FieldNameKontoZapis)
						{
							using (var r = reader.ReadSubtree())
							{
								if (r.Read() == false) // move to start of the row
								{
									throw new InvalidOperationException("Błąd odczytu elementu xml");
								}
								// Rows cannot nest, so the first KontoZapis closes the header row
								// before opening its own.
								if (kontoZapisCount == 0)
								{
									writer.WriteEndElement();
								}
								rowIndex++;
								OpenXmlSaxHelper.WriteSheetRow(r, writer, sheetColumns, rowIndex, false, 1, true);

								kontoZapisCount++;
							}
						}
						else
						{
							throw new NotSupportedException(String.Format(_NotSupportedElement, eleName));
						}
					}
				}
				// With no KontoZapis the header row is still open and is closed here.
				if (kontoZapisCount == 0)
				{
					writer.WriteEndElement(); // write the end of the row
				}
			}
		}

		/// <summary>
		/// Maps each child element name to its zero-based column and a paired CLR type. In the
		/// Dziennik layout the D_ fields take columns 0 to 11 and the KontoZapis Z_ fields take 12
		/// to 20, so header and posting rows share one sheet. Every ZOiS-prefixed name gets the
		/// same S_ layout, and any other unknown name throws.
		/// </summary>
		protected static SheetColumns GetSheetColumns(string sheetName)
		{
			if (sheetName == FieldNameNaglowek)
			{
				// InformacjaNaglowek
				return new SheetColumns()
				{
					{ "KodFormularza", (  0, typeof(string) ) },
					{ "WariantFormularza", (  1, typeof(sbyte) ) },
					{ "CelZlozenia", (  2, typeof(sbyte) ) },
					{ "DataWytworzeniaJPK", (  3, typeof(DateTime) ) },
					{ "DataOd", (  4, typeof(DateTime) ) },
					{ "DataDo", (  5, typeof(DateTime) ) },
					{ "RokDataOd", (  6, typeof(DateTime) ) },
					{ "RokDataDo", (  7, typeof(DateTime) ) },
					{ "RokPdDataOd", (  8, typeof(DateTime) ) },
					{ "RokPdDataDo", (  9, typeof(DateTime) ) },
					{ "DomyslnyKodWaluty", ( 10, typeof(string) ) },
					{ "KodUrzedu", ( 11, typeof(string) ) }
				};
			}
			else if (sheetName == FieldNamePodmiot1)
			{
				return new SheetColumns()
				{
					{ "NIP", (  0, typeof(string) ) },
					{ "PelnaNazwa", (  1, typeof(string) ) },
					{ "REGON", (  2, typeof(string) ) },
					{ "KodKraju", (  3, typeof(string) ) },
					{ "Wojewodztwo", (  4, typeof(string) ) },
					{ "Powiat", (  5, typeof(string) ) },
					{ "Gmina", (  6, typeof(string) ) },
					{ "Ulica", (  7, typeof(string) ) },
					{ "NrDomu", (  8, typeof(string) ) },
					{ "NrLokalu", (  9, typeof(string) ) },
					{ "Miejscowosc", ( 10, typeof(string) ) },
					{ "KodPocztowy", ( 11, typeof(string) ) },
					{ "Znacznik_EST", ( 12, typeof(byte) ) },
					{ "Znacznik_MSSF", ( 13, typeof(byte) ) }
				};
			}
			else if (sheetName == FieldNameKontrahent)
			{
				return new SheetColumns()
				{
					{ "T_1", (  0, typeof(string) ) },
					{ "T_2", (  1, typeof(string) ) },
					{ "T_3", (  2, typeof(string) ) }
				};
			}
			else if (sheetName.StartsWith(FieldNameZOiS))
			{
				return new SheetColumns()
				{
					{ "S_1", (  0, typeof(string) ) },
					{ "S_2", (  1, typeof(string) ) },
					{ "S_3", (  2, typeof(string) ) },
					{ "S_4", (  3, typeof(decimal) ) },
					{ "S_5", (  4, typeof(decimal) ) },
					{ "S_6", (  5, typeof(decimal) ) },
					{ "S_7", (  6, typeof(decimal) ) },
					{ "S_8", (  7, typeof(decimal) ) },
					{ "S_9", (  8, typeof(decimal) ) },
					{ "S_10", (  9, typeof(decimal) ) },
					{ "S_11", ( 10, typeof(decimal) ) },
					{ "S_12_1", ( 11, typeof(string) ) },
					{ "S_12_2", ( 12, typeof(string) ) },
					{ "S_12_3", ( 13, typeof(string) ) }
				};
			}
			else if (sheetName == FieldNameDziennik)
			{
				return new SheetColumns()
				{
					{ "D_1", (  0, typeof(string) ) },
					{ "D_2", (  1, typeof(string) ) },
					{ "D_3", (  2, typeof(string) ) },
					{ "D_4", (  3, typeof(string) ) },
					{ "D_5", (  4, typeof(string) ) },
					{ "D_6", (  5, typeof(DateTime) ) },
					{ "D_7", (  6, typeof(DateTime) ) },
					{ "D_8", (  7, typeof(DateTime) ) },
					{ "D_9", (  8, typeof(string) ) },
					{ "D_10", (  9, typeof(string) ) },
					{ "D_11", ( 10, typeof(decimal) ) },
					{ "D_12", ( 11, typeof(string) ) },
					{ "Z_1", ( 12, typeof(string) ) },
					{ "Z_2", ( 13, typeof(string) ) },
					{ "Z_3", ( 14, typeof(string) ) },
					{ "Z_4", ( 15, typeof(decimal) ) },
					{ "Z_5", ( 16, typeof(decimal) ) },
					{ "Z_6", ( 17, typeof(string) ) },
					{ "Z_7", ( 18, typeof(decimal) ) },
					{ "Z_8", ( 19, typeof(decimal) ) },
					{ "Z_9", ( 20, typeof(string) ) }
				};
			}
			else if (sheetName == FieldNameCtrl)
			{
				// InformacjaKontrolna
				return new SheetColumns()
				{
					{ "C_1", (  0, typeof(uint) ) },
					{ "C_2", (  1, typeof(decimal) ) },
					{ "C_3", (  2, typeof(uint) ) },
					{ "C_4", (  3, typeof(decimal) ) },
					{ "C_5", (  4, typeof(decimal) ) }
				};
			}
			else if (sheetName == FieldNameRPD)
			{
				// RozliczenieResultatu
				return new SheetColumns()
				{
					{ "K_1", (  0, typeof(decimal) ) },
					{ "K_2", (  1, typeof(decimal) ) },
					{ "K_3", (  2, typeof(decimal) ) },
					{ "K_4", (  3, typeof(decimal) ) },
					{ "K_5", (  4, typeof(decimal) ) },
					{ "K_6", (  5, typeof(decimal) ) },
					{ "K_7", (  6, typeof(decimal) ) },
					{ "K_8", (  7, typeof(decimal) ) }
				};
			}
			throw new NotSupportedException(String.Format(_NotSupportedElement, sheetName));
		}
	}
}

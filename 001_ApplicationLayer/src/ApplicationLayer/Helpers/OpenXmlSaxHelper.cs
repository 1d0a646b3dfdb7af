/*
 * Builds an .xlsx workbook by streaming worksheet XML through OpenXmlWriter instead of building a
 * full DOM, filling rows from an XmlReader whose child element names select the target columns.
 * The expected call order is CreateWorkbook once, then for each sheet WriteStartSheet, one
 * WriteSheetRow per source element with row indices from 2 upward, and finally WriteEndSheet.
 * SheetColumns maps a header/element name to a zero-based index and a value type, and that mapping
 * drives the header row, column widths, cell placement and type conversion. Every StyleIndex used
 * by the row and cell factories is a position in the cell format list built by AddStylesheet, so
 * the two must change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace PrilaDex.JPK.ApplicationLayer.Helpers
{
    public static class OpenXmlSaxHelper
    {
        /// <summary>
        /// Message for the InvalidOperationException thrown when an XmlReader cannot advance past
        /// the element it is positioned on.
        /// </summary>
        public const string ErrorReadingXml = "Błąd odczytu elementu xml";

        /// <summary>
        /// Adds the workbook part, attaches the fixed stylesheet, and creates the empty Sheets
        /// collection that WriteStartSheet appends to; both are returned because each new sheet
        /// needs the part and the collection.
        /// </summary>
        public static (WorkbookPart workbookPart, Sheets sheets) CreateWorkbook(SpreadsheetDocument document)
        {
            WorkbookPart workbookPart = document.AddWorkbookPart();
            workbookPart.Workbook = new Workbook();

            AddStylesheet(workbookPart);

            Sheets sheets = workbookPart.Workbook.AppendChild(new Sheets());
            return (workbookPart, sheets);
        }

        /// <summary>
        /// Writes the worksheet prologue in SpreadsheetML schema order (sheetPr, sheetViews, cols,
        /// sheetData), since writing these out of order yields a file that spreadsheet applications
        /// reject. The returned writer is left inside an open SheetData element, so the caller must
        /// write rows with it and then pass it to WriteEndSheet, which closes the elements and
        /// disposes it.
        /// </summary>
        public static OpenXmlWriter WriteStartSheet(WorkbookPart workbookPart, 
            Sheets sheets, 
            SheetColumns sheetColumns, 
            string sheetName,
            uint sheetId,
            bool enableRowsGrouping = false,
            uint freezeRows = 0)
        {
            WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
            // The Sheet entry links to the worksheet part through its relationship id; sheetId and
            // sheetName are taken as given, so the caller keeps them unique within the workbook.
            Sheet sheet = new Sheet() { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = sheetId, Name = sheetName };
            sheets.AppendChild(sheet);

            OpenXmlWriter writer = OpenXmlWriter.Create(worksheetPart);
            writer.WriteStartElement(new Worksheet());

            if (enableRowsGrouping)
            {
                WriteSheetAndOutlineProperties(writer);
            }

            if (freezeRows > 0)
            {
                WriteFreezeHeaderRows(writer, freezeRows);
            }

            // Widths are assigned to columns 1, 2, 3… in the enumeration order of
            // sheetColumns.Values, one Column element per entry.
            Columns columns = PrepareWorksheetColumns(sheetColumns.Values.Select(v => v.type).ToList());
            writer.WriteElement(columns);

            writer.WriteStartElement(new SheetData());
            // The header always occupies row 1, which is why data rows start at 2 and why
            // freezeRows = 1 keeps exactly the header visible.
            writer.WriteStartElement(new Row { RowIndex = 1 });

            foreach (var col in sheetColumns)
            {
                // The stored index is zero-based while cell references are one-based, so index 0
                // becomes column A and index 2 becomes column C.
                Cell c = CreateHeaderCell(col.Value.index + 1, 1, col.Key);
                writer.WriteElement(c);
            }

            // Closes only the header Row; SheetData stays open for the data rows.
            writer.WriteEndElement();

            return writer;
        }

        /// <summary>
        /// Closes SheetData, optionally writes autoFilter, which the schema places after sheetData,
        /// then closes Worksheet and disposes the writer, which finishes the part; the writer
        /// cannot be used after this call.
        /// </summary>
        public static void WriteEndSheet(OpenXmlWriter writer, SheetColumns sheetColumns, bool addAutoFilter)
        {
            writer.WriteEndElement();

            if (addAutoFilter)
            {
                AppendAutoFilter((uint)sheetColumns.Count, writer);
            }

            writer.WriteEndElement();
            writer.Dispose();
        }

        public static void WriteSheetRow(XmlReader reader, 
            OpenXmlWriter writer, 
            SheetColumns sheetColumns, 
            uint rowIndex, 
            byte outlineLevel = 0,
            bool hidden = false)
        {
            // Row parity selects the shading: odd indices (3, 5, …) get the alternate background
            // and even ones (2, 4, …) stay plain; row 1 never comes through here because the
            // header has its own style.
            WriteSheetRow(reader, writer, sheetColumns, rowIndex, (rowIndex % 2) == 1, outlineLevel, hidden);
        }

        /// <summary>
        /// Expects the reader to be positioned on the element that represents one row; each
        /// non-empty child element of it becomes a cell.
        /// </summary>
        public static void WriteSheetRow(XmlReader reader, 
            OpenXmlWriter writer, 
            SheetColumns sheetColumns, 
            uint rowIndex, 
            bool altBkgColor,
            byte outlineLevel = 0,
            bool hidden = false)
        {
            // An empty row element produces no Row at all, so that row index stays blank in the
            // sheet unless the caller reuses it.
            if (reader.IsEmptyElement)
            {
                return;
            }

            writer.WriteStartElement(CreateRow(rowIndex, altBkgColor, outlineLevel, hidden));

            // ReadSubtree confines reading to this row element, and disposing it advances the
            // outer reader to the row's end tag, so the caller's own loop continues with the next
            // sibling.
            using (XmlReader subtree = reader.ReadSubtree())
            {
                // The first Read positions the subtree reader on the row element itself, so the
                // cell loop below starts from its children.
                if (!subtree.Read())
                {
                    throw new InvalidOperationException(ErrorReadingXml);
                }

                WriteSheetCells(subtree, writer, sheetColumns, rowIndex, altBkgColor);
            }

            writer.WriteEndElement();
        }

        public static void WriteSheetCells(XmlReader subtree, OpenXmlWriter writer, SheetColumns sheetColumns, uint rowIndex)
        {
            WriteSheetCells(subtree, writer, sheetColumns, rowIndex, (rowIndex % 2) == 1);
        }

        /// <summary>
        /// Emits cells in the order the child elements appear in the XML; empty child elements are
        /// skipped, which leaves those columns blank in the row.
        /// </summary>
        public static void WriteSheetCells(XmlReader subtree, OpenXmlWriter writer, SheetColumns sheetColumns, uint rowIndex, bool altBkgColor)
        {
            while (subtree.Read())
            {
                if (subtree.NodeType == XmlNodeType.Element)
                {
                    if (!subtree.IsEmptyElement)
                    {
                        WriteSheetCell(subtree, writer, sheetColumns, rowIndex, altBkgColor);
                    }
                }
            }
        }

        public static void WriteSheetCellsWithOrder(XmlReader subtree, OpenXmlWriter writer, SheetColumns sheetColumns, uint rowIndex)
        {
            WriteSheetCellsWithOrder(subtree, writer, sheetColumns, rowIndex, (rowIndex % 2) == 1);
        }

        /// <summary>
        /// Buffers cells by element name and then writes them by ascending column index, so the
        /// source children may appear in any order while the row still lists its cells left to
        /// right as spreadsheet readers require.
        /// </summary>
        public static void WriteSheetCellsWithOrder(XmlReader subtree, OpenXmlWriter writer, SheetColumns sheetColumns, uint rowIndex, bool altBkgColor)
        {
            var cells = new Dictionary<string, Cell>();
            while (subtree.Read())
            {
                if (subtree.NodeType == XmlNodeType.Element)
                {
                    if (!subtree.IsEmptyElement)
                    {
                        var cell = ReadAndCreateSheetCell(subtree, sheetColumns, rowIndex, altBkgColor);
                        if (cell.Item2 != null)
                        {
                            // Dictionary.Add throws ArgumentException if the same element name
                            // appears twice inside one row.
                            cells.Add(cell.Item1, cell.Item2);
                        }
                    }
                }
            }

            // Columns with no matching element are skipped, leaving a gap rather than an empty
            // cell.
            foreach (var col in sheetColumns.OrderBy(c => c.Value.index).ToList())
            {
                if (cells.TryGetValue(col.Key, out Cell cell))
                {
                    writer.WriteElement(cell);
                }
            }
        }

        public static void WriteSheetCell(XmlReader subtree, OpenXmlWriter writer, SheetColumns sheetColumns, uint rowIndex)
        {
            WriteSheetCell(subtree, writer, sheetColumns, rowIndex, (rowIndex % 2) == 1);
        }

        /// <summary>
        /// Writes the cell for the element the reader is on, or nothing when that element holds no
        /// direct text.
        /// </summary>
        public static void WriteSheetCell(XmlReader subtree, OpenXmlWriter writer, SheetColumns sheetColumns, uint rowIndex, bool altBkgColor)
        {
            var cell = ReadAndCreateSheetCell(subtree, sheetColumns, rowIndex, altBkgColor);
            if (cell.Item2 != null)
            {
                writer.WriteElement(cell.Item2);
            }
        }

        /// <summary>
        /// Takes the element name, advances one node, and only when that node is text converts it
        /// with XmlConverter.ToType to the column's declared type and builds the cell; the reader
        /// is left on the text node, which the caller's next Read moves past. Any other first
        /// child, such as a nested element or a comment, yields (null, null) and no cell.
        /// </summary>
        public static (string, Cell) ReadAndCreateSheetCell(XmlReader subtree, SheetColumns sheetColumns, uint rowIndex, bool altBkgColor)
        {
            string elem = subtree.LocalName;
            if (!subtree.Read())
            {
                throw new InvalidOperationException(ErrorReadingXml);
            }

            if (subtree.NodeType == XmlNodeType.Text)
            {   
                var column = sheetColumns[elem];
                object value = XmlConverter.ToType(subtree.Value, column.type);
                uint colIndex = column.index + 1;
                return (elem, CreateCell(colIndex, rowIndex, value, altBkgColor));
            }

            return (null, null);
        }

        public static Row CreateRow(uint rowIndex, byte outlineLevel = 0, bool hidden = false)
        {
            return CreateRow(rowIndex, (rowIndex % 2) == 1, outlineLevel, hidden);
        }

        /// <summary>
        /// Alternate rows get StyleIndex 9 (fill 3 only) with CustomFormat set, so the shading also
        /// covers empty cells in the row; OutlineLevel and Hidden are set only when needed, so
        /// plain rows carry neither attribute.
        /// </summary>
        public static Row CreateRow(uint rowIndex, bool altBkgColor, byte outlineLevel = 0, bool hidden = false)
        {
            Row row;
            if (altBkgColor)
            {
                row = new Row() { RowIndex = rowIndex, StyleIndex = 9, CustomFormat = true };
            }
            else
            {
                row = new Row() { RowIndex = rowIndex };
            }

            if (outlineLevel > 0)
            {
                row.OutlineLevel = outlineLevel;
            }
            if (hidden)
            {
                row.Hidden = true;
            }

            return row;
        }

        /// <summary>
        /// Style 10 combines the bold header font 1, the solid fill 2 and number format 49 (text
        /// "@").
        /// </summary>
        public static Cell CreateHeaderCell(uint colIndex, uint rowIndex, string text)
        {
            return new Cell
            {
                CellReference = GetCellReference(colIndex, rowIndex),
                DataType = CellValues.String,
                CellValue = new CellValue(text),
                StyleIndex = 10,
            };
        }

        public static Cell CreateCell(uint colIndex, uint rowIndex, object value)
        {
            return CreateCell(colIndex, rowIndex, value, (rowIndex % 2) == 1);
        }

        /// <summary>
        /// Chooses the cell type and a base style from the runtime type of value: 1 (format "0")
        /// for int, uint, byte and sbyte, 2 (format "0.00") for double and decimal, 3 (built-in
        /// date format 14) for DateTime, 6 (text "@") for string, and none for bool.
        /// </summary>
        public static Cell CreateCell(uint colIndex, uint rowIndex, object value, bool altBkgColor)
        {
            Cell cell = new Cell { CellReference = GetCellReference(colIndex, rowIndex) };

            if (value is int)
            {
                int intValue = (int)value;
                cell.CellValue = new CellValue(intValue);
                cell.DataType = CellValues.Number;
                cell.StyleIndex = 1;
            }
            else if (value is uint)
            {
                uint uintValue = (uint)value;
                // The uint is cast to int, so in an unchecked context a value above int.MaxValue
                // becomes negative.
                cell.CellValue = new CellValue((int)uintValue);
                cell.DataType = CellValues.Number;
                cell.StyleIndex = 1;
            }
            else if (value is byte)
            {
                byte byteValue = (byte)value;
                cell.CellValue = new CellValue((int)byteValue);
                cell.DataType = CellValues.Number;
                cell.StyleIndex = 1;
            }
            else if (value is sbyte)
            {
                sbyte sbyteValue = (sbyte)value;
                cell.CellValue = new CellValue((int)sbyteValue);
                cell.DataType = CellValues.Number;
                cell.StyleIndex = 1;
            }
            else if (value is double)
            {
                double doubleValue = (double)value;
                cell.CellValue = new CellValue(doubleValue);
                cell.DataType = CellValues.Number;
                cell.StyleIndex = 2;
            }
            else if (value is decimal)
            {
                decimal decimalValue = (decimal)value;
                cell.CellValue = new CellValue(decimalValue);
                cell.DataType = CellValues.Number;
                cell.StyleIndex = 2;
            }
            else if (value is string)
            {
                string stringValue = (string)value;
                cell.CellValue = new CellValue(stringValue);
                cell.DataType = CellValues.String;
                cell.StyleIndex = 6;
            }
            else if (value is bool)
            {
                bool boolValue = (bool)value;
                cell.CellValue = new CellValue(boolValue);
                cell.DataType = CellValues.Boolean;
            }
            else if (value is DateTime)
            {
                DateTime dateValue = (DateTime)value;
                // The Date cell type stores the value as a date string rather than a serial
                // number, while style 3 supplies the display format.
                cell.CellValue = new CellValue(dateValue);
                cell.DataType = CellValues.Date;
                cell.StyleIndex = 3;
            }
            else
            {
                // A null value matches none of the type tests, so value.GetType() throws
                // NullReferenceException here instead of this exception.
                throw new InvalidOperationException(string.Format("Unsupported type: {0}", value.GetType()));
            }

            if (altBkgColor)
            {
                // Shaded styles are the base index plus 10, which relies on formats 11–16
                // repeating 1–6 with fill 3; for example a decimal on row 5 gets 2 + 10 = 12. A
                // bool has no base style and gets 9, the fill-only format.
                cell.StyleIndex = cell.StyleIndex == null ? 9U : cell.StyleIndex + 10;
            }

            return cell;
        }

        /// <summary>
        /// Creates one Column per type, with Min = Max = i as the one-based column number and the
        /// width taken from that type.
        /// </summary>
        public static Columns PrepareWorksheetColumns(IList<Type> dataTypes)
        {
            Columns columns = new Columns();

            for (uint i = 1; i <= dataTypes.Count; i++)
            {
                Column col = new Column()
                {
                    Min = i,
                    Max = i,
                    CustomWidth = true,
                    Width = GetColumnWidth(dataTypes[(int)i - 1]),
                };

                columns.AppendChild(col);
            }

            return columns;
        }

        /// <summary>
        /// Widths are in character units; only string columns are wider (20), and every other type,
        /// including types not listed, gets 16.
        /// </summary>
        static double GetColumnWidth(Type type)
        {
            switch (type)
            {
                case Type intType when intType == typeof(int): return 16;
                case Type sbyteType when sbyteType == typeof(sbyte): return 16;
                case Type doubleType when doubleType == typeof(double): return 16;
                case Type decimalType when decimalType == typeof(decimal): return 16;
                case Type dateTimeType when dateTimeType == typeof(DateTime): return 16;
                case Type stringType when stringType == typeof(string): return 20;
                default: return 16;
            }
        }

        /// <summary>
        /// The filter range covers only the header row, from A to the last column; for example 5
        /// columns give "A1:E1".
        /// </summary>
        public static void AppendAutoFilter(uint columnsCount, OpenXmlWriter writer)
        {
            string columnName = GetColumnName(columnsCount);

            string autoFilterRef = $"A1:{columnName}1";

            writer.WriteElement(new AutoFilter() { Reference = autoFilterRef });
        }

        public static string GetCellReference(uint colIndex, uint rowIndex)
        {
            string columnName = GetColumnName(colIndex);
            return string.Format("{0}{1}", columnName, rowIndex);
        }

        /// <summary>
        /// Converts a one-based column number to bijective base-26 letters by decrementing before
        /// each modulo. For 28: 27 % 26 = 1 gives B and 27 / 26 = 1, then 0 % 26 = 0 gives A, so
        /// the result is "AB"; 26 gives "Z", and 0 gives an empty string.
        /// </summary>
        public static string GetColumnName(uint colIndex)
        {
            string columnName = string.Empty;
            while (colIndex > 0)
            {
                colIndex--;  // Adjust for zero-based indexing
                columnName = (char)('A' + (colIndex % 26)) + columnName;
                colIndex /= 26;
            }
            return columnName;
        }

        /// <summary>
        /// Writes sheetPr with outline settings so grouped rows show the +/- controls; with
        /// summaryBelow false, the summary row of a group is placed above its detail rows. It must
        /// come before SheetViews, which is why WriteStartSheet calls it first.
        /// </summary>
        static void WriteSheetAndOutlineProperties(OpenXmlWriter writer,
            bool summaryBelow = false,
            bool summaryRight = true,
            bool applyStyles = false)
        {
            writer.WriteStartElement(new SheetProperties());

            writer.WriteElement(new OutlineProperties
            {
                SummaryBelow = summaryBelow,
                SummaryRight = summaryRight,
                ApplyStyles = applyStyles,
                ShowOutlineSymbols = true   // symbols + -
            });
            writer.WriteEndElement();
        }

        /// <summary>
        /// Freezes the top rows by splitting the view with a frozen pane: VerticalSplit is the
        /// number of frozen rows and TopLeftCell is the first scrolling row, so freezeRows = 1
        /// gives "A2" with the header pinned.
        /// </summary>
        static void WriteFreezeHeaderRows(OpenXmlWriter writer, uint freezeRows)
        {
            writer.WriteStartElement(new SheetViews());
            writer.WriteStartElement(new SheetView() { WorkbookViewId = 0U, TabSelected = true });
            writer.WriteElement(new Pane()
            {
                VerticalSplit = freezeRows,
                TopLeftCell = string.Format("A{0}", freezeRows + 1),
                ActivePane = PaneValues.BottomLeft,
                State = PaneStateValues.Frozen,
            });
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Builds the fixed stylesheet whose list positions are the style numbers hard-coded above:
        /// fonts 0 default, 1 bold white header, 2 Calibri 11 body; fills 0–3; one empty border;
        /// and 17 cell formats.
        /// </summary>
        public static void AddStylesheet(WorkbookPart workbookPart)
        {
            Stylesheet stylesheet = new Stylesheet();

            Fonts fonts = new Fonts();
            fonts.AppendChild(new Font());    // Default

            // Header font
            fonts.AppendChild(new Font
            {
                FontName = new FontName { Val = "Calibri" },
                FontSize = new FontSize { Val = 11 },
                Bold = new Bold(),
                Color = new Color { Rgb = "FFFFFFFF" },
            });

            fonts.AppendChild(new Font
            {
                FontName = new FontName { Val = "Calibri" },
                FontSize = new FontSize { Val = 11 },
            });

            Fills fills = new Fills();

            // default fill
            fills.AppendChild(new Fill { PatternFill = new PatternFill { PatternType = PatternValues.None } });
            // Fills 0 (none) and 1 (gray125) occupy the two reserved slots that spreadsheet
            // applications expect first, so the custom fills start at 2.
            fills.AppendChild(new Fill { PatternFill = new PatternFill { PatternType = PatternValues.Gray125 } });
            // Fill 2, the solid header background used by format 10.
            fills.AppendChild(new Fill 
            { 
                PatternFill = new PatternFill 
                { 
                    PatternType = PatternValues.Solid,
                    ForegroundColor = new ForegroundColor { Rgb = "FF009000" },
                    BackgroundColor = new BackgroundColor { Indexed = 64 },
                } 
            });
            // Fill 3, the solid background used for alternate rows by format 9 and formats 11–16.
            fills.AppendChild(new Fill
            {
                PatternFill = new PatternFill
                {
                    PatternType = PatternValues.Solid,
                    ForegroundColor = new ForegroundColor { Rgb = "FFC0F0C0" },
                    BackgroundColor = new BackgroundColor { Indexed = 64 },
                }
            });

            Borders borders = new Borders();
            borders.AppendChild(new Border());

            CellStyleFormats cellStyleFormats = new CellStyleFormats();
            cellStyleFormats.AppendChild(new CellFormat());   // Default cell format

            // Formats 1–6 apply built-in number formats (1 "0", 2 "0.00", 14 short date, 9
            // percent, 44 accounting, 49 text), and 11–16 repeat them with fill 3 in the same
            // order; CreateCell's +10 offset depends on this alignment.
            CellFormats cellFormats = new CellFormats();
            cellFormats.AppendChild(new CellFormat());                                                                         // 0
            cellFormats.AppendChild(new CellFormat { NumberFormatId = 1, ApplyNumberFormat = true });                          // 1
            cellFormats.AppendChild(new CellFormat { NumberFormatId = 2, ApplyNumberFormat = true });                          // 2
            cellFormats.AppendChild(new CellFormat { NumberFormatId = 14, ApplyNumberFormat = true });                         // 3
            cellFormats.AppendChild(new CellFormat { NumberFormatId = 9, ApplyNumberFormat = true });                          // 4
            cellFormats.AppendChild(new CellFormat { NumberFormatId = 44, ApplyNumberFormat = true });                         // 5
            cellFormats.AppendChild(new CellFormat { NumberFormatId = 49, ApplyNumberFormat = true });                         // 6
            cellFormats.AppendChild(new CellFormat());                                                                         // 7
            // Format 8, a plain placeholder that keeps the list aligned so that the alternate-row
            // format lands at index 9.
            cellFormats.AppendChild(new CellFormat());
            cellFormats.AppendChild(new CellFormat { FillId = 3, ApplyFill = true });                                           // 9    // alt background color for row
            cellFormats.AppendChild(new CellFormat { NumberFormatId = 49, ApplyNumberFormat = true,
                FontId = 1, ApplyFont = true, FillId = 2, ApplyFill = true  });                                                  // 10   // Header row
            cellFormats.AppendChild(new CellFormat { NumberFormatId = 1, ApplyNumberFormat = true,
                FillId = 3, ApplyFill = true });                                                                                 // 11
            cellFormats.AppendChild(new CellFormat { NumberFormatId = 2, ApplyNumberFormat = true,
                FillId = 3, ApplyFill = true });                                                                                 // 12
            cellFormats.AppendChild(new CellFormat { NumberFormatId = 14, ApplyNumberFormat = true,
                FillId = 3, ApplyFill = true });                                                                                 // 13
            cellFormats.AppendChild(new CellFormat { NumberFormatId = 9, ApplyNumberFormat = true,
                FillId = 3, ApplyFill = true });                                                                                 // 14
            cellFormats.AppendChild(new CellFormat { NumberFormatId = 44, ApplyNumberFormat = true,
                FillId = 3, ApplyFill = true });                                                                                 // 15
            cellFormats.AppendChild(new CellFormat { NumberFormatId = 49, ApplyNumberFormat = true,
                FillId = 3, ApplyFill = true });                                                                                 // 16

            // Runs after all formats are added, so every format without an explicit font,
            // including 0, 7 and 8, uses the Calibri 11 body font 2, while the header format keeps
            // font 1.
            foreach (CellFormat cf in cellFormats.Elements<CellFormat>())
            {
                if (cf.FontId == null)
                {
                    cf.FontId = 2;
                    cf.ApplyFont = true;
                }
            }

            CellStyles cellStyles = new CellStyles();
            // The single Normal style points at cellStyleFormats entry 0, which every cell format
            // inherits from by default.
            cellStyles.AppendChild(new CellStyle { Name = "Normal", FormatId = 0, BuiltinId = 0 });                             // 0

            stylesheet.Fonts = fonts;
            stylesheet.Fills = fills;
            stylesheet.Borders = borders;
            stylesheet.CellStyleFormats = cellStyleFormats;
            stylesheet.CellFormats = cellFormats;
            stylesheet.CellStyles = cellStyles;
            // Empty differential formats and table styles are included so the styles part contains
            // these collections even though no entries are defined.
            stylesheet.DifferentialFormats = new DifferentialFormats();
            stylesheet.TableStyles = new TableStyles();

            var stylesheetPart = workbookPart.AddNewPart<WorkbookStylesPart>();
            stylesheetPart.Stylesheet = stylesheet;
            // Save writes the stylesheet into its part immediately, because the worksheets are
            // streamed separately and do not save the workbook DOM.
            stylesheetPart.Stylesheet.Save();
        }
    }
}

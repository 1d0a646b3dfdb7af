/*
 * Converts a JPK_KR_PD XML report into an XLSX workbook with DevExpress Spreadsheet, reading the
 * XML once, forward-only, with XmlReader. ProcessXml dispatches on recognised element names to
 * handlers that read that element's subtree and write each leaf text value into a worksheet. Two
 * dictionaries shared by all handlers track, per sheet, the column given to each element name (its
 * header goes in row 0 when first seen) and the current 1-based row. Naglowek, Podmiot1, Ctrl and
 * RPD fill a single row, while Kontrahent, ZOiS children and Dziennik entries add rows per record,
 * and selected amount fields are stored as decimals. After reading, FinalizeWorkbook adds filters
 * and colouring, activates Naglowek and removes the first sheet before the workbook is saved.
 */
using PrilaDex.JPK.ApplicationLayer.Domain;
using PrilaDex.JPK.ApplicationLayer.Interface;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Xml;
using DevExpress.Spreadsheet;

namespace PrilaDex.JPK.ApplicationLayer.Services
{
    /// <summary>
    /// Exporter for ReportType.JPK_KR_PD; its per-export state lives in instance fields, so every
    /// ExportReportToExcel call clears that state before reading.
    /// </summary>
    public class JpkKrPdReportToExcelExportDevExpressServicePlugin : IJpkReportToExcelExportServicePlugin
    {
        /// <summary>
        /// Element local names matched in ProcessXml; except ZOiS, whose sheets take their
        /// children's names, each also names the worksheet its data goes to.
        /// </summary>
        private const string FieldNameNaglowek = "Naglowek";
        private const string FieldNamePodmiot1 = "Podmiot1";
        private const string FieldNameKontrahent = "Kontrahent";
        private const string FieldNameZOiS = "ZOiS";
        private const string FieldNameDziennik = "Dziennik";
        private const string FieldNameCtrl = "Ctrl";
        private const string FieldNameRPD = "RPD";

        /// <summary>
        /// Sheet name → (element local name → 0-based column). A name gets the next free index,
        /// equal to the map's current count, the first time it carries text, so column order
        /// follows first appearance. FinalizeWorkbook walks this map to find the sheets to format.
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> sheetColumns = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// Sheet name → 1-based row number of the record being written; the 0-based cell row is
        /// this minus one. Each entry starts at 2 so data begins under the header, and only the
        /// record-based handlers advance it.
        /// </summary>
        private Dictionary<string, int> currentRow = new Dictionary<string, int>();
        /// <summary>
        /// Fills used by ApplyWorkbookFormatting: this one for the header row, the next for every
        /// other data row.
        /// </summary>
        private static readonly Color HeaderColor = Color.FromArgb(78, 167, 46);
        private static readonly Color AlternateRowColor = Color.FromArgb(218, 242, 208);

        public ReportType SupportedReportType
        {
            get { return ReportType.JPK_KR_PD; }
        }

        public void ExportReportToExcel(XmlReader xmlReader, Stream xlsxStream)
        {
            // The workbook is disposed after it has been saved to the caller's stream.
            using (var workbook = new Workbook())
            {
                // BeginUpdate and EndUpdate bracket all cell writes so the workbook batches them;
                // the maps are cleared so a reused instance starts without columns or rows from an
                // earlier export.
                workbook.BeginUpdate();
                this.sheetColumns.Clear();
                this.currentRow.Clear();

                ProcessXml(xmlReader, workbook);
                // Finalizing needs the final column counts and row positions, so it has to run
                // after the whole document has been read.
                FinalizeWorkbook(workbook);
            
                workbook.EndUpdate();
                workbook.SaveDocument(xlsxStream, DevExpress.Spreadsheet.DocumentFormat.Xlsx);
            }
        }

        private void ProcessXml(XmlReader reader, Workbook workbook)
        {
            // MoveToContent places the reader on the root element, so the root itself is never
            // dispatched. Each handler consumes its section through ReadSubtree, which leaves the
            // reader on that section's end tag, so the section's descendants are not visited again
            // by this loop.
            reader.MoveToContent();
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    string elementName = reader.LocalName;
                    switch (elementName)
                    {
                        case FieldNameNaglowek:
                            ProcessSection(reader, workbook, FieldNameNaglowek);
                            break;

                        // Podmiot1 is flattened: its identifier block and both address variants
                        // all go into the one Podmiot1 row, and the flag elements are written
                        // field by field.
                        case FieldNamePodmiot1:
                            {
                                if (reader.IsEmptyElement) break;
                                using (var subtree = reader.ReadSubtree())
                                {
                                    subtree.Read(); // Move to Podmiot1 element

                                    while (subtree.Read()) // Loop through children
                                    {
                                        if (subtree.NodeType == XmlNodeType.Element)
                                        {
                                            string childName = subtree.LocalName;
                                            if (childName == "IdentyfikatorPodmiotu")
                                            {
                                                // This call creates the Podmiot1 column map and row
                                                // entry. ProcessPodmiotZnacznik reads that map
                                                // without checking for it, so a flag element reached
                                                // before this point finds no map.
                                                ProcessSection(subtree, workbook, FieldNamePodmiot1);
                                            }
                                            else if (childName == "Adres")
                                            {
                                                // Flatten both AdresPol and AdresZagr into the Podmiot1 sheet
                                                using (var adresSubtree = subtree.ReadSubtree())
                                                {
                                                    adresSubtree.Read(); // Move to Adres element
                                                    while (adresSubtree.Read())
                                                    {
                                                        if (adresSubtree.NodeType == XmlNodeType.Element)
                                                        {
                                                            if (adresSubtree.LocalName == "AdresPol" || adresSubtree.LocalName == "AdresZagr")
                                                            {
                                                                ProcessSection(adresSubtree, workbook, FieldNamePodmiot1);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            else if (childName == "Znacznik_EST" || childName == "Znacznik_MSSF")
                                            {
                                                ProcessPodmiotZnacznik(subtree, workbook);
                                            }
                                        }
                                    }
                                }
                                break;
                            }

                        case FieldNameKontrahent:
                            ProcessKontrahent(reader, workbook);
                            break;

                        case FieldNameZOiS:
                            ProcessZOiS(reader, workbook);
                            break;

                        // A Dziennik entry can span several rows. Advancing after it makes the
                        // next entry start on a fresh row.
                        case FieldNameDziennik:
                            ProcessDziennik(reader, workbook, FieldNameDziennik);
                            currentRow[FieldNameDziennik]++;
                            break;

                        case FieldNameCtrl:
                            ProcessSection(reader, workbook, FieldNameCtrl);
                            break;

                        case FieldNameRPD:
                            ProcessSection(reader, workbook, FieldNameRPD);
                            break;

                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes each descendant element's text to the row currentRow points to, without advancing
        /// it. Repeated calls for the same sheet, as for Podmiot1's identifier and address blocks,
        /// therefore fill one row, and a later value with an already-seen name overwrites the
        /// earlier one.
        /// </summary>
        private void ProcessSection(XmlReader reader, Workbook workbook, string sheetName)
        {
            // An empty section creates neither the sheet nor its map entries.
            if (reader.IsEmptyElement) return;

            var sheet = GetOrCreateSheet(workbook, sheetName);
            if (!sheetColumns.ContainsKey(sheetName))
            {
                sheetColumns[sheetName] = new Dictionary<string, int>();
                currentRow[sheetName] = 2; // Start at row 2 (after header)
            }

            using (var subtree = reader.ReadSubtree())
            {
                subtree.Read(); // Move to section element

                while (subtree.Read())
                {
                    // Only elements whose first child node is text produce a cell; empty elements,
                    // and elements whose content starts with any other node, are passed over.
                    if (subtree.NodeType == XmlNodeType.Element && !subtree.IsEmptyElement)
                    {
                        string elementName = subtree.LocalName;

                        // After a text node, the loop's next Read reaches this element's end tag.
                        subtree.Read(); // move to text node
                        if (subtree.NodeType == XmlNodeType.Text)
                        {
                            string value = subtree.Value;
                            
                            // get column index
                            if (!sheetColumns[sheetName].ContainsKey(elementName))
                            {
                                // Example: with one column already mapped, Count is 1, so a second
                                // distinct name gets column 1 and its name is written to cell (0,
                                // 1).
                                int colIndex = sheetColumns[sheetName].Count;
                                sheetColumns[sheetName][elementName] = colIndex;
                                // write header
                                sheet.Cells[0, colIndex].Value = elementName;
                            }
                        
                            int col = sheetColumns[sheetName][elementName];
                            // Example: currentRow 2 → cell row 1, the first row below the header.
                            int row = currentRow[sheetName] - 1; // 0-based index for cell

                            // Write cell (typed)
                            // numeric Ctrl fields
                            bool isCtrlNumeric = sheetName == FieldNameCtrl && 
                                                 (elementName == "C_2" || elementName == "C_4" || elementName == "C_5");
                            
                            // specific check for RPD Kwoty
                            bool isRpdAmount = sheetName == FieldNameRPD && 
                                                elementName.StartsWith("K_") && 
                                                int.TryParse(elementName.Substring(2), out int kIdx) && 
                                                kIdx >= 1 && kIdx <= 8;

                            // A value that fails to parse is kept as text, so nothing is lost; a
                            // parsed amount gets a two-decimal display format.
                            if (isCtrlNumeric || isRpdAmount)
                            {
                                decimal? dec = TryParseDecimal(value);
                                if (dec.HasValue)
                                {
                                    sheet.Cells[row, col].Value = dec.Value;
                                    sheet.Cells[row, col].NumberFormat = "0.00";
                                }
                                else
                                {
                                    sheet.Cells[row, col].Value = value;
                                }
                            }
                            else
                            {
                                sheet.Cells[row, col].Value = value;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes one flag element's text into row 1 of the Podmiot1 sheet, the same row
        /// ProcessSection fills for Podmiot1. It uses the Podmiot1 column map directly, so that map
        /// must already exist.
        /// </summary>
        private void ProcessPodmiotZnacznik(XmlReader reader, Workbook workbook)
        {
            if (reader.IsEmptyElement) return;

            var sheet = GetOrCreateSheet(workbook, FieldNamePodmiot1);
            string elementName = reader.LocalName; // e.g. Znacznik_EST

            // This reads on the caller's subtree reader; after the text node, the caller's next
            // Read reaches the flag's end tag.
            reader.Read(); // move to text node
            if (reader.NodeType == XmlNodeType.Text)
            {
                string value = reader.Value;

                // Ensure known column or add
                if (!sheetColumns[FieldNamePodmiot1].ContainsKey(elementName))
                {
                    int colIndex = sheetColumns[FieldNamePodmiot1].Count;
                    sheetColumns[FieldNamePodmiot1][elementName] = colIndex;
                    sheet.Cells[0, colIndex].Value = elementName;
                }

                int col = sheetColumns[FieldNamePodmiot1][elementName];
                int row = 1; // All fields go on the same row for Podmiot1

                sheet.Cells[row, col].Value = value;
            }
        }

        /// <summary>
        /// Writes one Kontrahent record as one row, taking text from its descendants at any depth,
        /// then advances the row so the next record goes below it. It has no empty-element check,
        /// so an empty Kontrahent still creates the sheet and uses up a blank row.
        /// </summary>
        private void ProcessKontrahent(XmlReader reader, Workbook workbook)
        {
            var sheet = GetOrCreateSheet(workbook, FieldNameKontrahent);
            
            if (!sheetColumns.ContainsKey(FieldNameKontrahent))
            {
                sheetColumns[FieldNameKontrahent] = new Dictionary<string, int>();
                currentRow[FieldNameKontrahent] = 2; // Start at row 2 (after header)
            }

            // The row is fixed once for the whole record, so every field of this contractor goes
            // to it.
            int row = currentRow[FieldNameKontrahent] - 1;

            using (var subtree = reader.ReadSubtree())
            {
                subtree.Read(); // Move to Kontrahent element

                while (subtree.Read())
                {
                    if (subtree.NodeType == XmlNodeType.Element && !subtree.IsEmptyElement)
                    {
                        string elementName = subtree.LocalName;
                        
                        subtree.Read(); 
                        if (subtree.NodeType == XmlNodeType.Text)
                        {
                            string value = subtree.Value;
                            if (!sheetColumns[FieldNameKontrahent].ContainsKey(elementName))
                            {
                                int colIndex = sheetColumns[FieldNameKontrahent].Count;
                                sheetColumns[FieldNameKontrahent][elementName] = colIndex;
                                sheet.Cells[0, colIndex].Value = elementName;
                            }

                            int col = sheetColumns[FieldNameKontrahent][elementName];
                            sheet.Cells[row, col].Value = value;
                        }
                    }
                }
            }
            currentRow[FieldNameKontrahent]++;
        }

        /// <summary>
        /// Each descendant whose name starts with ZOiS becomes one row in a sheet named after that
        /// element. Differently named children therefore go to separate sheets, each with its own
        /// columns and row counter.
        /// </summary>
        private void ProcessZOiS(XmlReader reader, Workbook workbook)
        {
            if (reader.IsEmptyElement) return;
            
            using (var subtree = reader.ReadSubtree())
            {
                subtree.Read(); // Move to ZOiS element

                while (subtree.Read())
                {
                    // child elements whose names start with ZOiS
                    if (subtree.NodeType == XmlNodeType.Element && subtree.LocalName.StartsWith(FieldNameZOiS))
                    {
                        string sheetName = subtree.LocalName; // One sheet per child element name
                        var sheet = GetOrCreateSheet(workbook, sheetName);

                        if (!sheetColumns.ContainsKey(sheetName))
                        {
                            sheetColumns[sheetName] = new Dictionary<string, int>();
                            currentRow[sheetName] = 2; // Start at row 2 (after header)
                        }
                        
                        int row = currentRow[sheetName] - 1;

                        using (var zoisSubtree = subtree.ReadSubtree())
                        {
                            zoisSubtree.Read(); // Move to child element

                            while (zoisSubtree.Read())
                            {
                                if (zoisSubtree.NodeType == XmlNodeType.Element && !zoisSubtree.IsEmptyElement)
                                {
                                    string elementName = zoisSubtree.LocalName;
                                    
                                    zoisSubtree.Read();
                                    if (zoisSubtree.NodeType == XmlNodeType.Text)
                                    {
                                        string value = zoisSubtree.Value;
                                        
                                        if (!sheetColumns[sheetName].ContainsKey(elementName))
                                        {
                                            int colIndex = sheetColumns[sheetName].Count;
                                            sheetColumns[sheetName][elementName] = colIndex;
                                            sheet.Cells[0, colIndex].Value = elementName;
                                        }

                                        int col = sheetColumns[sheetName][elementName];
                                        
                                        // ZOiS S_4 to S_11 are numeric
                                        if (elementName.StartsWith("S_") && 
                                            int.TryParse(elementName.Substring(2), out int sIdx) && 
                                            sIdx >= 4 && sIdx <= 11)
                                        {
                                            decimal? dec = TryParseDecimal(value);
                                            if (dec.HasValue)
                                            {
                                                sheet.Cells[row, col].Value = dec.Value;
                                                sheet.Cells[row, col].NumberFormat = "0.00";
                                            }
                                            else
                                            {
                                                sheet.Cells[row, col].Value = value;
                                            }
                                        }
                                        else
                                        {
                                            sheet.Cells[row, col].Value = value;
                                        }
                                    }
                                }
                            }
                        }
                        // Advances after each ZOiS child, so the next child with the same name
                        // goes to the row below.
                        currentRow[sheetName]++;
                    }
                }
            }
        }

        /// <summary>
        /// Writes one Dziennik entry, which can hold several groups that each start with Z_2.
        /// D-prefixed fields seen before the second Z_2 are buffered and copied onto every row the
        /// entry produces, so each group's row carries the entry's shared D data.
        /// </summary>
        private void ProcessDziennik(XmlReader reader, Workbook workbook, string sheetName)
        {
            if (reader.IsEmptyElement) return;

            var sheet = GetOrCreateSheet(workbook, sheetName);

            if (!sheetColumns.ContainsKey(sheetName))
            {
                sheetColumns[sheetName] = new Dictionary<string, int>();
                currentRow[sheetName] = 2; // Start at row 2 (after header)
            }

            // isDType stays true until the second Z_2 is seen; while it is true, D-prefixed values
            // go into the buffer as well as the sheet.
            bool isDType = true;
            Dictionary<string, string> dictZKRecord = new Dictionary<string, string>();

            using (var subtree = reader.ReadSubtree())
            {
                // Throws if the subtree cannot be advanced to the entry element or to an element's
                // value.
                if (!subtree.Read())
                    throw new Exception("Nie można przejść do pierwszego elementu");
                int tipZRecordCount = 0;
                while (subtree.Read())
                {
                    if (subtree.NodeType == XmlNodeType.Element && !subtree.IsEmptyElement)
                    {
                        string elementName = subtree.LocalName;
                        // The first Z_2 is only counted; the second and each later one turn
                        // buffering off and, below, start a new row.
                        if (elementName == "Z_2")
                        {
                            if (tipZRecordCount > 0)
                                isDType = false;

                            tipZRecordCount++;
                        }
                        if (!subtree.Read())
                            throw new Exception("Nie można przejść do wartości elementu");
                        if (subtree.NodeType == XmlNodeType.Text)
                        {
                            string value = subtree.Value;

                            if (isDType && elementName.StartsWith("D"))
                            {
                                // Add throws if the same D name appears twice before the second
                                // Z_2.
                                dictZKRecord.Add(elementName, value);
                            }
                            else
                            { 
                                // Example: D_1, D_2, Z_1, Z_2, Z_3, Z_2, Z_3 → row r gets D_1
                                // through Z_3; the second Z_2 moves to row r+1, copies D_1 and D_2
                                // there, then writes Z_2 and Z_3. Z_1 is not repeated.
                                if (elementName == "Z_2" && !isDType)
                                    currentRow[FieldNameDziennik]++;

                                foreach (var item in dictZKRecord)
                                {
                                    // Each buffered key already has a column, because it was
                                    // assigned one when its value was first written below.
                                    int colIndex = sheetColumns[sheetName][item.Key];
                                    int rowIndex = currentRow[sheetName] - 1; // 0-based index for cell

                                    sheet.Cells[rowIndex, colIndex].Value = item.Value;
                                }
                            }

                            // get column index
                            if (!sheetColumns[sheetName].ContainsKey(elementName))
                            {
                                int colIndex = sheetColumns[sheetName].Count;
                                sheetColumns[sheetName][elementName] = colIndex;
                                // write header
                                sheet.Cells[0, colIndex].Value = elementName;
                            }

                            int col = sheetColumns[sheetName][elementName];
                            int row = currentRow[sheetName] - 1; // 0-based index for cell

                            sheet.Cells[row, col].Value = value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks the sheet up by name so repeated sections reuse it; a new sheet is added to the
        /// end of the collection.
        /// </summary>
        private Worksheet GetOrCreateSheet(Workbook workbook, string sheetName)
        {
            if (workbook.Worksheets.Contains(sheetName))
                return workbook.Worksheets[sheetName];
            return workbook.Worksheets.Add(sheetName);
        }

        /// <summary>
        /// Only sheets that received a column map are formatted; a sheet whose handler returned
        /// early on an empty element is not in the map.
        /// </summary>
        private void FinalizeWorkbook(Workbook workbook)
        {
            foreach (var sheetEntry in sheetColumns)
            {
                string sheetName = sheetEntry.Key;
                var colsMap = sheetEntry.Value;
                if (workbook.Worksheets.Contains(sheetName))
                {
                    var sheet = workbook.Worksheets[sheetName];
                    // For sheets written on a single row, currentRow is still 2, so lastRow is 1
                    // (the data row) and no filter is added. For record sheets it is the row after
                    // the last one written: three Kontrahent records → currentRow 5 → lastRow 4.
                    int lastRow = currentRow[sheetName] - 1;
                    int lastCol = colsMap.Count - 1;

                    // The filter range runs from the header row through lastRow and across every
                    // mapped column.
                    if (lastRow > 1 && lastCol >= 0)
                    {
                        var filterRange = sheet.Range.FromLTRB(0, 0, lastCol, lastRow);
                        sheet.AutoFilter.Apply(filterRange);
                    }

                    ApplyWorkbookFormatting(sheet, lastRow, lastCol);

                    sheet.FreezeRows(0);
                }
            }

            // Set Naglowek as the active sheet
            if (workbook.Worksheets.Contains(FieldNameNaglowek))
            {
                // Makes Naglowek the sheet shown when the file is opened.
                workbook.Worksheets.ActiveWorksheet = workbook.Worksheets[FieldNameNaglowek];
            }

            // DevExpress creates "Sheet1" by default at index 0, and since we didn't use it
            // (we added specific sheets like Naglowek, Podmiot1), it remains as an empty Sheet1.
            // Remove it here unconditionally now that we are done.
            workbook.Worksheets.RemoveAt(0);
        }

        /// <summary>
        /// Colours the header row and shades the even 0-based rows from 2 up to lastRow − 1.
        /// Example: lastRow 4 → rows 1 to 3 are checked and row 2 is filled.
        /// </summary>
        private void ApplyWorkbookFormatting(Worksheet sheet, int lastRow, int lastCol)
        {
            // A sheet with no columns, or no row past the header, gets no formatting.
            if (lastCol < 0 || lastRow < 1) return;

            // 1. Green header
            var headerRange = sheet.Range.FromLTRB(0, 0, lastCol, 0);
            headerRange.FillColor = HeaderColor;
            headerRange.Font.Bold = true;
            headerRange.Font.Color = System.Drawing.Color.White;

            // 2. Alternating row colors
            if (lastRow > 1)
            {
                for (int r = 1; r < lastRow; r++)
                {
                    if (r % 2 == 0)
                    {
                        var rowRange = sheet.Range.FromLTRB(0, r, lastCol, r);
                        rowRange.FillColor = AlternateRowColor;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for blank text. It tries the invariant culture first, so a dot decimal
        /// separator parses regardless of machine settings, and falls back to the current culture
        /// only if that fails; NumberStyles.Number also accepts a sign, surrounding spaces and
        /// group separators.
        /// </summary>
        private decimal? TryParseDecimal(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return null;
            if (decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal res))
                return res;
            if (decimal.TryParse(value, NumberStyles.Number, CultureInfo.CurrentCulture, out res))
                return res;
            return null;
        }
    }
}

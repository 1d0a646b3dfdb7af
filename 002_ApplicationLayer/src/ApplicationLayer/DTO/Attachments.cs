/*
 * Keeps attachments as rows of a DataTable, shows them to the user through CellInfo entries, and
 * writes them back into XML. Create builds the columns from the attachments definition and adds a
 * hint row that stands in for an empty list. AddAll and the Add overloads read attachment elements
 * from XML into rows, and Replace writes the rows back under a parent element. Real rows are told
 * apart from the hint row by the AttachmentsData map. Validate checks each attachment element
 * against the schema and collects the results in the caller's list.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using System.Data;
using System.Xml.Linq;
using System.Xml.XPath;
using PrilaDex.JPK_SF.Interfaces.DTO;
using PrilaDex.JPK_SF.ApplicationLayer.XMLGenerator;
using System.Xml.Schema;
using PrilaDex.JPK_SF.ApplicationLayer.Extensions;

namespace PrilaDex.JPK_SF.ApplicationLayer.DTO
{
    public class Attachments : DataTable
    {
        /// <summary>
        /// Base of the table name; the constructor adds the element name and a 1-based index, so
        /// Name "X" with Index 0 gives "Attachments_X_1".
        /// </summary>
        private static readonly string dafaultTableName = "Attachments";
        /// <summary>
        /// Fills an attachment description that would otherwise be empty, and the single element
        /// written when there are no attachments.
        /// </summary>
        private static readonly string defaultDescriptionValue = "BRAK";

        private MainElementData MainElementData;

        /// <summary>
        /// The list is held by MainElementData, so cells added or removed here change it for every
        /// user; Add and Delete keep it in step with Rows.
        /// </summary>
        private List<CellInfo> Cells { get { return MainElementData.Cells; } }
        private AttachmentsDefinition Definition { get { return MainElementData.ViewParams.Attachments; } }

        /// <summary>
        /// A missing column makes the indexer return null, and IndexOf then gives -1; Create checks
        /// all three of these against that value.
        /// </summary>
        private int DescriptionColumn { get { return this.Columns.IndexOf(this.Columns["Description"]); } }
        private int FileNameColumn { get { return this.Columns.IndexOf(this.Columns["FileName"]); } }
        private int ButtonColumn { get { return this.Columns.IndexOf(this.Columns["+/-"]); } }

        /// <summary>
        /// Counts only real attachments, so a table showing just the hint row is empty.
        /// </summary>
        public bool IsEmpty { get { return AttachmentsData.Count == 0; } }

        /// <summary>
        /// Keyed by row reference; the hint row never gets an entry, which is how it is told apart
        /// from attachment rows.
        /// </summary>
        private Dictionary<DataRow, JPK_SF_Attachment> AttachmentsData = new Dictionary<DataRow, JPK_SF_Attachment>();
        /// <summary>
        /// Content equal to this string is read as no content.
        /// </summary>
        private string FakeContent = "Base64BinaryContent1234=";
        private XmlValidationResults xmlValidationResults = new XmlValidationResults();

        public Attachments(MainElementData mainElementData) :
            base(mainElementData != null ? string.Format("{0}_{1}_{2}", dafaultTableName, mainElementData.Name, mainElementData.Index + 1) : dafaultTableName)
        {
            this.MainElementData = mainElementData;
        }

        /// <summary>
        /// Columns come from the definition in its order, then one hint row is added; the result is
        /// false when any of the three required columns is missing.
        /// </summary>
        public bool Create()
        {
            foreach (DataTableColumn dtc in Definition.Columns)
            {
                DataColumn dc = new DataColumn(dtc.Name, dtc.GetColumnType()) { Caption = dtc.Title };
                Columns.Add(dc);
            }
            Add((JPK_SF_Attachment)null, null);
            return DescriptionColumn >= 0 && FileNameColumn >= 0 && ButtonColumn >= 0;
        }

        public List<CellInfo> Add(JPK_SF_Attachment attachment, IEnumerable<XElemRow> xElemRows)
        {
            // One row with no stored attachments means that row is the hint row, and it is
            // replaced once the new row is in.
            DataRow oldEmptyRow = this.Rows.Count == 1 && !this.AttachmentsData.Any() ? this.Rows[0] : null;

            List<CellInfo> ci = new List<CellInfo>();
            DataRow newRow = this.NewRow();
            if (attachment != null)
            {
                // An attachment with all four fields empty is shown as the hint text and is not
                // stored, so it is not written back.
                if (string.IsNullOrEmpty(attachment.Description) && string.IsNullOrEmpty(attachment.Name) && string.IsNullOrEmpty(attachment.Content) && string.IsNullOrEmpty(attachment.PathName))
                {
                    newRow[DescriptionColumn] = "Aby dodać nowy załącznik wybierz funkcję \"Dodaj załączniki...\"";
                }
                else
                {
                    // This writes the default into the caller's attachment object, not just into
                    // the row.
                    if (string.IsNullOrEmpty(attachment.Description) && string.IsNullOrEmpty(attachment.Name))
                    {
                        attachment.Description = defaultDescriptionValue;
                    }
                    newRow[DescriptionColumn] = attachment.Description;
                    newRow[FileNameColumn] = attachment.Name;
                    newRow[ButtonColumn] = TemplateType.AttachmentOperationsElement;
                    this.AttachmentsData[newRow] = attachment;
                }
            }
            else
            {
                newRow[DescriptionColumn] = "Aby dodać nowy załącznik wybierz funkcję \"Dodaj załączniki...\"";
            }
            // Cell i takes the XPath of the XElemRow whose ChildOrderNumber is i, so the column
            // order must match XElemRows (0 description, 1 file name, 2 content). The third
            // argument is false only for the description cell when an attachment object was
            // passed.
            for (int i = 0; i < Columns.Count; i++)
            {
                XElemRow xElemRow = xElemRows != null ? xElemRows.Where(x => x.ChildOrderNumber == i).FirstOrDefault() : null;
                DataColumn dc = Columns[i];
                ci.Add(new CellInfo(Definition.Columns[i].Name, newRow,
                    i != this.DescriptionColumn || attachment == null,
                    dc.DataType, null,
                    i == ButtonColumn ? TemplateType.AttachmentOperationsElement : TemplateType.NoTemplate,
                    xElemRow?.XPath));
            }
            // The new cells and row go in before the old hint row and its cells are removed;
            // AcceptChanges commits the delete, so the hint row leaves Rows.
            Cells.AddRange(ci);
            Rows.Add(newRow);
            Cells.RemoveAll(x => oldEmptyRow != null && x.DataRow == oldEmptyRow);
            oldEmptyRow?.Delete();
            AcceptChanges();
            return ci;
        }

        /// <summary>
        /// Returns null when none of the three elements was found, so AddAll counts only groups
        /// that held something. The file name element is stored as PathName.
        /// </summary>
        private List<CellInfo> Add(XElement description, XElement fileName, XElement content, IEnumerable<XElemRow> xElemRows)
        {
            if (description == null && fileName == null && content == null)
            {
                return null;
            }
            JPK_SF_Attachment attachment = new JPK_SF_Attachment();
            attachment.Description = description != null ? description.Value : string.Empty;
            attachment.PathName = fileName != null ? fileName.Value : string.Empty;
            attachment.Content = (content != null && !string.Equals(content.Value, FakeContent)) ? content.Value : string.Empty;
            return Add(attachment, xElemRows);
        }

        public List<CellInfo> Add(XElement element, IEnumerable<XElemRow> xElemRows)
        {
            // The definition XPaths use the "dtsf" prefix, so it is bound to the namespace in
            // scope at the element.
            XNamespace dtsfNS = element.GetNamespaceOfPrefix("dtsf");
            XmlNamespaceManager xnm = new XmlNamespaceManager(new NameTable());
            xnm.AddNamespace("dtsf", dtsfNS.NamespaceName);
            return Add(
                element.XPathSelectElement(Definition.Description, xnm),
                element.XPathSelectElement(Definition.FileName, xnm),
                element.XPathSelectElement(Definition.Content, xnm),
                xElemRows);
        }

        /// <summary>
        /// Every segment of each definition path is tested, so an element whose path matches an
        /// outer step of a path also counts as an attachment item.
        /// </summary>
        public bool IsItem(string xPath)
        {
            return Definition.Description.Split('/').Any(x => xPath.CheckIfEndsWith(x)) ||
                   Definition.FileName.Split('/').Any(x => xPath.CheckIfEndsWith(x)) ||
                   Definition.Content.Split('/').Any(x => xPath.CheckIfEndsWith(x));
        }

        /// <summary>
        /// Walks all descendant elements of xFirst's parent in document order. Non-matching
        /// elements are skipped until the first item; the next non-matching one ends the walk. A
        /// Description element closes the pending group. For D1,F1,C1,D2,F2 the group D1,F1,C1 is
        /// added at D2, and D2,F2 is added after the loop, giving 2.
        /// </summary>
        public int AddAll(XNode xFirst, IEnumerable<XElemRow> xElemRows)
        {
            XElement xDescription = null;
            XElement xFileName = null;
            XElement xContent = null;
            bool getNext = false;
            int result = 0;
            foreach (XElement x in xFirst.Parent.DescendantNodes().Where(x => x is XElement).Select(x => x as XElement))
            {
                string xPaht = x.GetXPath();
                if (!IsItem(xPaht))
                {
                    if (getNext)
                        break;
                    else
                        continue;
                }
                getNext = true;
                // Only a new Description starts a new row; a repeated file name or content element
                // overwrites the pending one.
                if (xDescription != null || xFileName != null || xContent != null)
                {
                    if (xPaht.CheckIfEndsWith(Definition.Description))
                    {
                        if (this.Add(xDescription, xFileName, xContent, xElemRows) != null)
                        {
                            result++;
                        }
                        xContent = null;
                        xFileName = null;
                        xDescription = null;
                    }
                }
                if (xPaht.CheckIfEndsWith(Definition.Description))
                {
                    xDescription = x;
                }
                if (xPaht.CheckIfEndsWith(Definition.FileName))
                {
                    xFileName = x;
                }
                if (xPaht.CheckIfEndsWith(Definition.Content))
                {
                    xContent = x;
                }
            }
            // The last group has no Description after it, so it is added here.
            if (xDescription != null || xFileName != null || xContent != null)
            {
                if (this.Add(xDescription, xFileName, xContent, xElemRows) != null)
                {
                    result++;
                }
            }
            return result;
        }

        /// <summary>
        /// Clones a template made by xmlGen once per stored row, in row order. Rows without content
        /// lose the element that encloses the file name. With no stored rows, one template holding
        /// the default description is written. The first child with the configured local name is
        /// replaced by the new elements, and further children with that name are dropped.
        /// </summary>
        private void ReplaceWithSchemaElements(XElement parent, XmlGenerator xmlGen)
        {
            XmlNamespaceManager xnm = new XmlNamespaceManager(new NameTable());
            XNamespace tnsNS = parent.GetNamespaceOfPrefix("tns");
            xnm.AddNamespace("dtsf", parent.GetNamespaceOfPrefix("dtsf").NamespaceName);
            InstanceElement ie = this.MainElementData.InstElem.GetChild(Definition.XmlElement) as InstanceElement;
            XElement elem = XElement.Parse(xmlGen.GetElementXMLText(ie));
            if (elem == null)
            {
                throw new Exception(string.Format("Błąd zapisu załącznika '{0}'", Definition.XmlElement));
            }
            List<XElement> xAttachments = new List<XElement>();
            for (int i = 0; i < Rows.Count; i++)
            {
                DataRow row = Rows[i];
                if (AttachmentsData.ContainsKey(row))
                {
                    JPK_SF_Attachment jPK_SF_Attachment = AttachmentsData[row];
                    XElement x1 = new XElement(elem);
                    if (x1 == null)
                    {
                        throw new Exception("Błędna konfiguracja - brak definicji załączników.");
                    }
                    // Moves the clone into the "tns" namespace and keeps its local name.
                    x1.Name = tnsNS.GetName(x1.Name.LocalName);
                    XElement x2 = x1.XPathSelectElement(Definition.Description, xnm);
                    if (x2 != null)
                    {
                        x2.Value = row[DescriptionColumn].ToString();
                    }
                    // Whether content exists decides if the file name and content are filled in or
                    // removed.
                    if (!string.IsNullOrEmpty(jPK_SF_Attachment.Content))
                    {
                        x2 = x1.XPathSelectElement(Definition.FileName, xnm);
                        if (x2 != null)
                        {
                            x2.Value = row[FileNameColumn].ToString();
                        }
                        x2 = x1.XPathSelectElement(Definition.Content, xnm);
                        if (x2 != null)
                        {
                            x2.Value = jPK_SF_Attachment.Content;
                        }
                    }
                    else
                    {
                        x2 = x1.XPathSelectElement(Definition.FileName, xnm);
                        if (x2 != null)
                        {
                            x2 = x2.Parent;
                            x2.Remove();
                        }
                    }
                    xAttachments.Add(x1);
                }
            }
            if (xAttachments.Count == 0)
            {
                XElement x1 = new XElement(elem);
                x1.Name = tnsNS.GetName(x1.Name.LocalName);
                XElement xDescription = x1.XPathSelectElement(Definition.Description, xnm);
                xDescription.Value = defaultDescriptionValue;
                XElement xFileName = x1.XPathSelectElement(Definition.FileName, xnm);
                if (xFileName != null && xFileName.Parent != null)
                {
                    xFileName = xFileName.Parent;
                    xFileName.Remove();
                }
                xAttachments.Add(x1);
            }

            // Rebuilds the child list so the attachments keep the position of the first old
            // attachment element.
            List<XElement> xs = new List<XElement>();
            foreach (XElement x1 in parent.Elements())
            {
                if (string.Equals(x1.Name.LocalName, Definition.XmlElement))
                {
                    if (xAttachments != null)
                    {
                        xs.AddRange(xAttachments);
                        xAttachments = null;
                    }
                }
                else
                {
                    xs.Add(x1);
                }
            }
            // No old attachment element was found, so the attachments go first.
            if (xAttachments != null)
            {
                xs.InsertRange(0, xAttachments);
            }
            //zmieniamy kolejność elementów w parent
            parent.ReplaceNodes(xs);
        }

        /// <summary>
        /// Used when no XML element name is configured, so the template is looked up as a config
        /// descendant named "_dummy". The children of the filled template are inserted in place of
        /// the first run of attachment items found in the parent. An exception is thrown when the
        /// template or the run is missing.
        /// </summary>
        private void ReplaceWithConfigElements(XElement parent)
        {
            XmlNamespaceManager ns = new XmlNamespaceManager(new NameTable());
            XNamespace tnsNS = parent.GetNamespaceOfPrefix("tns");
            ns.AddNamespace("dtsf", parent.GetNamespaceOfPrefix("dtsf").NamespaceName);
            ns.AddNamespace("tns", tnsNS.NamespaceName);
            XElement elem = this.MainElementData.ConfigElement.Descendants(string.IsNullOrEmpty(Definition.XmlElement) ? "_dummy" : Definition.XmlElement).FirstOrDefault();
            List<XElement> xAttachments = new List<XElement>();
            for (int i = 0; i < Rows.Count; i++)
            {
                DataRow row = Rows[i];
                if (AttachmentsData.ContainsKey(row))
                {
                    JPK_SF_Attachment jPK_SF_Attachment = AttachmentsData[row];
                    XElement x = elem != null ? new XElement(elem) : null;
                    if (x == null)
                    {
                        throw new Exception("Błędna konfiguracja - brak definicji załączników.");
                    }
                    x.Name = tnsNS.GetName(x.Name.LocalName);
                    XElement x1 = x.XPathSelectElement(Definition.Description, ns);
                    if (x1 != null)
                    {
                        x1.Value = row[DescriptionColumn].ToString();
                    }
                    if (!string.IsNullOrEmpty(jPK_SF_Attachment.Content))
                    {
                        x1 = x.XPathSelectElement(Definition.FileName, ns);
                        if (x1 != null)
                        {
                            x1.Value = row[FileNameColumn].ToString();
                        }
                        x1 = x.XPathSelectElement(Definition.Content, ns);
                        if (x1 != null)
                        {
                            x1.Value = jPK_SF_Attachment.Content;
                        }
                    }
                    else
                    {
                        x1 = x.XPathSelectElement(Definition.FileName, ns);
                        if (x1 != null)
                        {
                            x1 = x1.Parent;
                            x1.Remove();
                        }
                    }
                    // Only the template's direct children are taken; the wrapper element itself is
                    // not inserted.
                    xAttachments.AddRange(x.DescendantNodes().Where(n => n is XElement && n.Parent == x).Select(n => n as XElement));
                }
            }
            if (xAttachments.Count == 0)
            {
                XElement x = new XElement(elem);
                x.Name = tnsNS.GetName(x.Name.LocalName);
                XElement xDescription = x.XPathSelectElement(Definition.Description, ns);
                xDescription.Value = defaultDescriptionValue;
                XElement xFileName = x.XPathSelectElement(Definition.FileName, ns);
                XElement xFileNamePrent = xFileName.Parent;
                xFileNamePrent.Remove();
                xAttachments.AddRange(x.DescendantNodes().Where(x1 => x1 is XElement && x1.Parent == x).Select(x1 => x1 as XElement));
            }
            // The parent's children come first and its grandchildren after, so a run among the
            // children is found before any among the grandchildren.
            List<XElement> levelElements = parent.Elements().ToList();
            IEnumerable<XElement> levelInElements = levelElements.SelectMany(e => e.Elements());
            List<XElement> allElements = levelElements.Concat(levelInElements).ToList();
            XElement remove = null;
            // The first item in the run stays as the insertion anchor and the rest are removed;
            // the first non-item after the run ends the search.
            for (int i = 0; i < allElements.Count; i++)
            {
                XElement xElement = allElements[i];
                string xpath = xElement.GetXPath();
                if (this.IsItem(xpath))
                {
                    if (remove == null)
                    {
                        remove = xElement;
                    }
                    else
                    {
                        xElement.Remove();
                    }
                }
                else if (remove != null)
                {
                    break;
                }
            }
            //zmieniamy kolejność elementów w parent
            if (remove == null)
            {
                throw new Exception("Błędny wejściowy plik xml - brak załączników.");
            }
            // Inserting after the anchor before removing it keeps the position of the old items.
            remove.AddAfterSelf(xAttachments);
            remove.Remove();
        }

        /// <summary>
        /// A configured XML element name selects the schema-template path; otherwise the config
        /// template is used.
        /// </summary>
        public void Replace(XElement parent, XmlGenerator xmlGen)
        {
            if (!string.IsNullOrEmpty(Definition.XmlElement))
            {
                ReplaceWithSchemaElements(parent, xmlGen);
            }
            else
            {
                ReplaceWithConfigElements(parent);
            }
        }

        /// <summary>
        /// The dictionary indexer throws for a cell of the hint row, which has no attachment.
        /// </summary>
        public JPK_SF_Attachment Get(CellInfo ci)
        {
            return AttachmentsData[ci.DataRow];
        }

        /// <summary>
        /// When this is the last row, a hint row is added first. That Add sees a stored attachment,
        /// so it removes nothing. The row's cells are gathered before the delete, and
        /// AttachmentsData is cleared by the same row reference afterwards.
        /// </summary>
        public void Delete(CellInfo ci)
        {
            if (this.Rows.Count == 1)
            {
                this.Add((JPK_SF_Attachment)null, null);
            }
            var cells = Cells.Where(x => x.DataRow == ci.DataRow).ToList();
            ci.DataRow.Delete();
            AcceptChanges();
            this.AttachmentsData.Remove(ci.DataRow);
            foreach (var cell in cells)
            {
                Cells.Remove(cell);
            }
        }

        /// <summary>
        /// Lazily yields one entry per description, file name or content element. Each Description
        /// moves the row index on, so the following file name and content belong to the same row.
        /// ChildOrderNumber matches the column order used in Add.
        /// </summary>
        public IEnumerable<XElemRow> XElemRows(XElement xParent)
        {
            int i = -1;
            foreach (XElement x in xParent.DescendantNodes().Where(x => x is XElement).Select(x => x as XElement))
            {
                int childOrderNumber;
                string xp = x.GetXPath();
                if (xp.CheckIfEndsWith(Definition.Description))
                {
                    i++;
                    childOrderNumber = 0;
                }
                else
                {
                    if (xp.CheckIfEndsWith(Definition.FileName))
                    {
                        childOrderNumber = 1;
                    }
                    else
                    {
                        if (xp.CheckIfEndsWith(Definition.Content))
                        {
                            childOrderNumber = 2;
                        }
                        else
                        {
                            continue;
                        }
                    }
                }

                XElemRow xElemRow = new XElemRow
                {
                    InstElem = this.MainElementData.InstElem.GetChild(x.Name.LocalName) as InstanceElement,
                    XElem = x,
                    XPath = xp,
                    Level = 3,
                    Name = x.Name.LocalName,
                    DataRow = i < Rows.Count ? Rows[i] : null,
                    ChildOrderNumber = childOrderNumber
                };
                yield return xElemRow;
            }
        }

        /// <summary>
        /// Stores the caller's results so the callback can add to them, and sets validatingXRow
        /// around each element so errors are tied to that element; both are cleared afterwards.
        /// </summary>
        public void Validate(XElement xParent, XmlSchemaSet schemaSet, ref XmlValidationResults _xmlValidationResults)
        {
            xmlValidationResults = _xmlValidationResults;
            foreach (XElemRow xElemRow in XElemRows(xParent))
            {
                this.validatingXRow = xElemRow;
                xElemRow.XElem.Validate(xElemRow.InstElem.SchemaElement, schemaSet, XMLSchamaValidationCallBack, true);
                this.validatingXRow = null;
            }
            xmlValidationResults = null;
        }

        private XElemRow validatingXRow;
        /// <summary>
        /// Stops adding at 30 results and keeps at most one result per element row. For example, a
        /// second error on an element that already has a result is dropped.
        /// </summary>
        private void XMLSchamaValidationCallBack(object sender, ValidationEventArgs e)
        {
            if (xmlValidationResults.Count < 30)
            {
                if (this.validatingXRow != null && xmlValidationResults.Any(vr => vr.XElementRow == validatingXRow))
                {
                    return;
                }
                xmlValidationResults.Add(new XmlValidationResult { ValidationEventResult = e, MainElementData = this.MainElementData, XElementRow = validatingXRow });
            }
        }
    }
}

/*
 * Finds optional report elements that have no value and, once the user confirms, removes them;
 * also validates the XML report against its schema set. Each main element (tab) keeps a flat,
 * document-ordered list of XElemRow objects, a DataTable and a list of cells. RemoveXElemRow keeps
 * those structures and the XML tree in step. ValidateXML goes from single rows to whole main
 * elements to the full document, and a shared callback gathers at most 30 results using the
 * validatingMainElement and validatingXRow fields. The KwotaB1 pair detaches column elements and
 * then puts them back where they were, and the small helpers walk rows by Level or edit XPath
 * indexes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.XPath;
using DevExpress.Spreadsheet;
using PrilaDex.JPK_SF.ApplicationLayer.DTO;
using PrilaDex.JPK_SF.ApplicationLayer.XMLGenerator;

namespace PrilaDex.JPK_SF.ApplicationLayer.ViewModel
{
	public partial class JPK_SF_EditorViewModel : INotifyPropertyChanged, IDisposable
	{
		/// <summary>
		/// When elementsWithChildren is true, the method looks at optional rows that have child
		/// elements (MinOccurs &lt;= 0); when false, it looks at optional leaf rows with blank
		/// text. It gathers candidates for every main element, shows them all in one question, and
		/// removes them only if the user does not answer No.
		/// </summary>
		private void RemoveEmptyOptionalElements(bool elementsWithChildren)
		{
			try
			{
				// Each tuple pairs a main element with its rows to remove. The list is created on
				// the first hit, so tabs with no candidates never appear in the message.
				List<Tuple<MainElementData, List<XElemRow>>> candidates = new List<Tuple<MainElementData, List<XElemRow>>>();
				foreach (MainElementData mainElement in mainElements)
				{
					List<XElemRow> emptyRows = null;
					for (int i = 0; i < mainElement.XRows.Count; i++)
					{
						XElemRow xRow = mainElement.XRows[i];
						bool isEmptyOptional = false;
						if (elementsWithChildren)
						{
							if (xRow.XElem != null && xRow.XElem.HasElements && xRow.InstElem.SchemaElement.MinOccurs <= 0m)
							{
								// GetChildrenRows returns every descendant (all deeper rows that
								// follow), not just the direct children.
								List<XElemRow> rows = GetChildrenRows(mainElement.XRows, i).ToList();
								// If a generate-all-choices name matches the grandchild's name,
								// each direct child branch is judged on its own. If either Child
								// is null, the empty string is used, and any entry contains it, so
								// any non-empty list takes this branch.
								if (xmlGen.GenerateAllChoicesForElements.Any((string x) => x.Contains(xRow.InstElem.Child?.Child?.QualifiedName?.Name ?? string.Empty)))
								{
									if (emptyRows == null)
									{
										emptyRows = new List<XElemRow>();
										candidates.Add(new Tuple<MainElementData, List<XElemRow>>(mainElement, emptyRows));
									}
									// Only direct children of xRow are taken here; allRows then
									// holds that child's direct children.
									foreach (XElemRow childRow in rows.Where((XElemRow x) => x.Parent == xRow).ToList())
									{
										List<XElemRow> allRows = rows.Where((XElemRow x) => x.Parent == childRow).ToList();
										IEnumerable<XElemRow> mandatoryChildren = rows.Where((XElemRow x) => x.InstElem.SchemaElement.MinOccurs > 0m && x.Parent == childRow);
										List<XElemRow> optionalChildren = allRows.Where((XElemRow x) => x.InstElem.SchemaElement.MinOccurs == 0m).ToList();
										List<XElemRow> nonOptionalChildren = allRows.Where((XElemRow x) => x.InstElem.SchemaElement.MinOccurs > 0m).ToList();
										// A child whose sub-rows are all blank is listed along
										// with its mandatory sub-rows. All is true for an empty
										// sequence, so a child with no sub-rows is listed too.
										if (allRows.All((XElemRow x) => string.IsNullOrWhiteSpace(x.XElem?.Value)))
										{
											// The row is looked up again by DataRow in the tab's
											// own list, so the stored instance is the one
											// RemoveXElemRow later removes.
											XElemRow foundRow = mainElement.XRows.FirstOrDefault((XElemRow x) => x.DataRow == childRow.DataRow);
											emptyRows.Add(foundRow);
											foreach (XElemRow child in mandatoryChildren)
											{
												foundRow = mainElement.XRows.FirstOrDefault((XElemRow x) => x.DataRow == child.DataRow);
												if (foundRow != null)
												{
													emptyRows.Add(foundRow);
												}
											}
											continue;
										}
										// Otherwise, blank optional sub-rows are listed one by
										// one.
										foreach (XElemRow childOccursVariable in optionalChildren)
										{
											if (childOccursVariable.XElem != null && string.IsNullOrWhiteSpace(childOccursVariable.XElem.Value))
											{
												XElemRow optionalRow = mainElement.XRows.FirstOrDefault((XElemRow x) => x.DataRow == childOccursVariable.DataRow);
												emptyRows.Add(optionalRow);
											}
										}
										// If no mandatory sub-row has a value, the child and its
										// mandatory sub-rows are listed. Example: mandatory A=""
										// and B="" with optional C="5" lists the child, A and B,
										// and removing the child later also takes C as its
										// descendant.
										if (!nonOptionalChildren.Any((XElemRow x) => !string.IsNullOrWhiteSpace(x.XElem?.Value)))
										{
											XElemRow nonOptionalRow = mainElement.XRows.FirstOrDefault((XElemRow x) => x.DataRow == childRow.DataRow);
											emptyRows.Add(nonOptionalRow);
											foreach (XElemRow childNonOptional in nonOptionalChildren)
											{
												nonOptionalRow = mainElement.XRows.FirstOrDefault((XElemRow x) => x.DataRow == childNonOptional.DataRow);
												emptyRows.Add(nonOptionalRow);
											}
										}
									}
								}
								else if (rows.Any() && rows.All((XElemRow r) => string.IsNullOrWhiteSpace(r.XElem?.Value)))
								{
									// A container is listed only if it has at least one descendant
									// and every descendant is blank; its descendants are removed
									// with it later.
									isEmptyOptional = true;
								}
							}
						}
						else if (xRow.XElem != null && !xRow.XElem.HasElements && !(xRow.InstElem.SchemaElement.MinOccurs > 0m) && string.IsNullOrWhiteSpace(xRow.XElem.Value))
						{
							// Leaf mode: the element has no child elements, MinOccurs is at most
							// 0, and its text is blank or whitespace.
							isEmptyOptional = true;
						}
						if (isEmptyOptional)
						{
							if (emptyRows == null)
							{
								emptyRows = new List<XElemRow>();
								candidates.Add(new Tuple<MainElementData, List<XElemRow>>(mainElement, emptyRows));
							}
							emptyRows.Add(xRow);
						}
					}
				}
				if (candidates.Count != 0)
				{
					StringBuilder stringBuilder = new StringBuilder();
					stringBuilder.AppendLine("Poniższe elementy sprawozdania są opcjonalne i nie mają wprowadzonej wartości:");
					foreach (Tuple<MainElementData, List<XElemRow>> entry in candidates)
					{
						stringBuilder.AppendLine();
						// Each tab is headed by its InstElem Documentation. Rows are grouped by
						// Parent, and rows with a parent are indented under the parent's
						// NumberWithName.
						stringBuilder.AppendFormat("Zakładka '{0}':", entry.Item1.InstElem.Documentation).AppendLine();
						foreach (IGrouping<XElemRow, XElemRow> group in from r in entry.Item2
																		group r by r.Parent)
						{
							if (group.Key != null)
							{
								stringBuilder.AppendFormat("->'{0}'", group.Key.NumberWithName).AppendLine();
							}
							foreach (XElemRow row in group)
							{
								if (row.Parent != null)
								{
									stringBuilder.Append("   ");
								}
								stringBuilder.AppendFormat("->'{0}'", row.NumberWithName).AppendLine();
							}
						}
					}
					stringBuilder.AppendLine();
					stringBuilder.AppendLine("Czy chcesz usunąć powyższe elementy sprawozdania?");
					stringBuilder.AppendLine("Uwaga! Operacja jest nieodwracalna!");
					// Only an explicit No skips removal; any other response removes everything
					// listed.
					if (SendMessageToUser(stringBuilder.ToString(), MessageType.Question, PossibleActions.YesNo) != UserResponse.No)
					{
						foreach (Tuple<MainElementData, List<XElemRow>> entry in candidates)
						{
							foreach (XElemRow row in entry.Item2)
							{
								if (elementsWithChildren)
								{
									// The index is looked up at removal time because earlier
									// removals shift positions. A row already removed as someone's
									// descendant gives -1, and its children are skipped.
									int index = entry.Item1.XRows.IndexOf(row);
									if (index >= 0)
									{
										foreach (XElemRow child in GetChildrenRows(entry.Item1.XRows, index))
										{
											RemoveXElemRow(entry.Item1, child);
										}
									}
								}
								// A row can be listed twice or already removed as a descendant.
								// Once its DataRow has left the table it is Detached, which
								// prevents a second removal.
								if (row.DataRow.RowState != DataRowState.Detached)
								{
									RemoveXElemRow(entry.Item1, row);
								}
							}
						}
					}
				}
			}
			catch (XmlSchemaValidationException)
			{
				throw;
			}
		}

		/// <summary>
		/// Follows Parent links up to the root. It returns true if ancestor appears at any level; a
		/// row does not count as its own descendant.
		/// </summary>
		private static bool IsDescendantOf(XElemRow row, XElemRow ancestor)
		{
			for (XElemRow current = row.Parent; current != null; current = current.Parent)
			{
				if (current == ancestor)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The XElement is detached only when it has a parent. Then the DataRow, the XElemRow and
		/// every CellInfo bound to that DataRow are dropped, so the tree, table, row list and cells
		/// stay in step.
		/// </summary>
		private void RemoveXElemRow(MainElementData mainElementData, XElemRow xRow)
		{
			if (xRow.XElem?.Parent != null)
			{
				xRow.XElem.Remove();
			}
			mainElementData.Table.Rows.Remove(xRow.DataRow);
			mainElementData.XRows.Remove(xRow);
			mainElementData.Cells.RemoveAll((CellInfo x) => x.DataRow == xRow.DataRow);
		}

		/// <summary>
		/// Because rows are in document order with a depth Level, descendants are the run after the
		/// parent with greater Level. Example: levels [1,2,3,2,1] from index 0 give indexes 1 to 3.
		/// </summary>
		private List<XElemRow> GetChildrenRows(List<XElemRow> xRows, int parentElemPos)
		{
			XElemRow parentRow = xRows[parentElemPos];
			List<XElemRow> children = new List<XElemRow>();
			for (int i = parentElemPos + 1; i < xRows.Count; i++)
			{
				XElemRow row = xRows[i];
				if (row.Level <= parentRow.Level)
				{
					break;
				}
				children.Add(row);
			}
			return children;
		}

		/// <summary>
		/// Scans backward for the nearest row at the same Level; reaching a shallower row (the
		/// parent) gives -1. Example: levels [1,2,3,2] from index 3 return 1.
		/// </summary>
		private int GetPrevSiblingRowIndex(List<XElemRow> xRows, int idxStart)
		{
			XElemRow startRow = xRows[idxStart];
			for (int idx = idxStart - 1; idx >= 0; idx--)
			{
				if (xRows[idx].Level < startRow.Level)
				{
					return -1;
				}
				if (xRows[idx].Level == startRow.Level)
				{
					return idx;
				}
			}
			return -1;
		}

		/// <summary>
		/// Collects child elements named columnName under each row's element, but only if the tab's
		/// table has that column. Each result is (parent, previous sibling or null, element), which
		/// is enough to reinsert the element in the same place.
		/// </summary>
		protected List<Tuple<XElement, XElement, XElement>> GetEmptyOptionalColumnElements(MainElementData mainElementData, string columnName)
		{
			List<XElement> columnXElements = null;
			List<Tuple<XElement, XElement, XElement>> result = new List<Tuple<XElement, XElement, XElement>>();
			Regex nopValueRegex = new Regex("\\s*0*(\\.0)?0*\\s*", RegexOptions.Compiled);
			columnXElements = new List<XElement>();
			mainElementData.XRows.ForEach(delegate (XElemRow x)
			{
				if (x.XElem != null && x.DataRow != null && mainElementData.Table.Columns.Contains(columnName))
				{
					columnXElements.AddRange(x.XElem.Elements().Where((XElement e) => e.Name.LocalName == columnName));
				}
			});
			// Keeps namespaces whose schema entry is not mandatory. Single throws unless exactly
			// one entry matches each namespace.
			List<string> optionalInNamespaceNamelist = (from e in columnXElements
														select e.Name.NamespaceName).Distinct().Where((string n) => !NamespaceSchemaList.Single((KeyValuePair<string, NamespaceDetails> s) => s.Value.Namespace == n).Value.IsMandatory).ToList();
			if (optionalInNamespaceNamelist.Any())
			{
				foreach (XElement element in columnXElements.Where((XElement c) => optionalInNamespaceNamelist.Contains(c.Name.NamespaceName)).ToList())
				{
					XElement previousElement = null;
					// The last element before this one is its immediate previous sibling; null
					// means it was the first child.
					IEnumerable<XElement> elementsBefore = element.ElementsBeforeSelf();
					if (elementsBefore.Any())
					{
						previousElement = elementsBefore.Last();
					}
					result.Add(new Tuple<XElement, XElement, XElement>(element.Parent, previousElement, element));
				}
			}
			return result;
		}

		/// <summary>
		/// Detaches the collected elements from the XML and returns their positions, which
		/// RestoreOptionalKwotaB1Elements needs to undo the change.
		/// </summary>
		private List<Tuple<XElement, XElement, XElement>> RemoveOptionalKwotaB1Elements()
		{
			List<Tuple<XElement, XElement, XElement>> optionalKwotaB1Elements = new List<Tuple<XElement, XElement, XElement>>();
			mainElements.ForEach(delegate (MainElementData me)
			{
				optionalKwotaB1Elements.AddRange(GetEmptyOptionalColumnElements(me, "KwotaB1"));
			});
			optionalKwotaB1Elements.ForEach(delegate (Tuple<XElement, XElement, XElement> e)
			{
				e.Item3.Remove();
			});
			return optionalKwotaB1Elements;
		}

		private void RestoreOptionalKwotaB1Elements(List<Tuple<XElement, XElement, XElement>> optionalKwotaB1Elements)
		{
			if (optionalKwotaB1Elements != null)
			{
				// Each element is reinserted right after its recorded sibling, or as the parent's
				// first child if it had no sibling; a null list does nothing.
				foreach (Tuple<XElement, XElement, XElement> optionalKwotaB1Element in optionalKwotaB1Elements)
				{
					if (optionalKwotaB1Element.Item2 != null)
					{
						optionalKwotaB1Element.Item2.AddAfterSelf(optionalKwotaB1Element.Item3);
					}
					else
					{
						optionalKwotaB1Element.Item1.AddFirst(optionalKwotaB1Element.Item3);
					}
				}
			}
		}

		/// <summary>
		/// Validation runs only while a handler is attached. The handler decides whether the
		/// results are accepted by setting Accepted.
		/// </summary>
		public event EventHandler<XmlValidationResults> XmlValidated;

		private bool ValidateXML()
		{
			// With no subscriber, nothing is validated and the caller proceeds as if the XML were
			// valid.
			if (this.XmlValidated == null)
			{
				return true;
			}
			try
			{
				xmlValidationResults.Clear();
				xmlValidationResults.Accepted = false;
				ValidateIncorrectCharacters();
				foreach (MainElementData mainElement in mainElements)
				{
					validatingMainElement = mainElement;
					// Pass 0 validates rows with no descendants and pass 1 validates rows with
					// descendants. Pass 1 is skipped if pass 0 produced any result, and both
					// passes stop at 30 results.
					for (int i = 0; i <= 1; i++)
					{
						if (xmlValidationResults.Count >= 30 || (i == 1 && xmlValidationResults.Count > 0))
						{
							break;
						}
						for (int j = 0; j < mainElement.XRows.Count; j++)
						{
							XElemRow xRow = mainElement.XRows[j];
							if (xRow.XElem != null)
							{
								List<XElemRow> childrenRows = GetChildrenRows(mainElement.XRows, j);
								// Pass 0 skips rows that have descendants, and pass 1 skips rows
								// that have none.
								if ((i != 0 || childrenRows.Count <= 0) && (i != 1 || childrenRows.Count != 0))
								{
									try
									{
										// The callback reads validatingXRow to tag results. The
										// finally block clears it, so later whole-element and
										// document results have no row.
										validatingXRow = xRow;
										xRow.XElem.Validate(xRow.InstElem.SchemaElement, schemaSet, XMLSchamaValidationCallBack);
									}
									finally
									{
										validatingXRow = null;
									}
								}
							}
						}
					}
					if (mainElement.Attachments != null)
					{
						// Attachment results go into the same collection, so they count toward the
						// error gates below.
						XElement attachmentsElement = xmlDoc.XPathSelectElement(mainElement.InstElem.XPath, nsmgr);
						mainElement.Attachments.Validate(attachmentsElement, schemaSet, ref xmlValidationResults);
					}
					// The main element is validated as a whole only if no error exists yet from
					// any tab so far.
					if (!xmlValidationResults.Any((XmlValidationResult vr) => vr.ValidationEventResult.Severity == XmlSeverityType.Error))
					{
						XElement mainXElement = xmlDoc.XPathSelectElement(mainElement.XPath, nsmgr);
						if (mainXElement == null)
						{
							throw new Exception("Brak w dokumencie elementu o nazwie " + mainElement.Name);
						}
						mainXElement.Validate(mainElement.InstElem.SchemaElement, schemaSet, XMLSchamaValidationCallBack);
					}
				}
				validatingMainElement = null;
				// The whole document gets the same gate: it is validated only if no errors were
				// collected.
				if (!xmlValidationResults.Any((XmlValidationResult vr) => vr.ValidationEventResult.Severity == XmlSeverityType.Error))
				{
					xmlDoc.Validate(schemaSet, XMLSchamaValidationCallBack);
				}
			}
			catch (XmlSchemaValidationException)
			{
				throw;
			}
			// Any result, even a warning, is shown to the handler, and its Accepted flag becomes
			// the return value.
			if (xmlValidationResults.Any())
			{
				xmlValidationResults.BeforeSaveValidation = true;
				this.XmlValidated(this, xmlValidationResults);
				return xmlValidationResults.Accepted;
			}
			return true;
		}

		private void XMLSchamaValidationCallBack(object sender, ValidationEventArgs e)
		{
			// Stops adding at 30 results. While a row is being validated, only its first result is
			// kept; results with no row are added until the cap.
			if (xmlValidationResults.Count < 30 && (validatingXRow == null || xmlValidationResults.All((XmlValidationResult vr) => vr.XElementRow != validatingXRow)))
			{
				xmlValidationResults.Add(new XmlValidationResult
				{
					ValidationEventResult = e,
					MainElementData = validatingMainElement,
					XElementRow = validatingXRow
				});
			}
		}

		public Action<InstanceElement, Cell> SetCellValidationRules
		{
			get;
			set;
		}

		private void AddBasicDetailsRowCommandExecuted(Cell cell)
		{
			AddDetailsRowCommandExecuted(cell, AdditionalElementType.Basic);
		}

		private void AddUserDetailsRowCommandExecuted(Cell cell)
		{
			AddDetailsRowCommandExecuted(cell, AdditionalElementType.User);
		}

		private void AddOtherDetailsRowCommandExecuted(Cell cell)
		{
			AddDetailsRowCommandExecuted(cell, AdditionalElementType.Other);
		}

		/// <summary>
		/// Removes only a trailing positional index, e.g. "a[2]/b[3]" becomes "a[2]/b".
		/// </summary>
		private string CutLastIdx(string path)
		{
			string pattern = "\\[[0-9]+\\]$";
			return Regex.Replace(path, pattern, "");
		}

		/// <summary>
		/// Removes every positional index, e.g. "a[2]/b[3]" becomes "a/b".
		/// </summary>
		private string CutAllIdx(string path)
		{
			string pattern = "\\[[0-9]+\\]";
			return Regex.Replace(path, pattern, "");
		}

		/// <summary>
		/// Lowers a trailing index by one if it is above 1, e.g. "b[3]" becomes "b[2]"; "b[1]" and
		/// paths with no index are returned unchanged.
		/// </summary>
		private string DecreaseLastIdx(string path)
		{
			string pattern = "\\[[0-9]+\\]$";
			if (Regex.IsMatch(path, pattern))
			{
				// The trailing match has its brackets stripped and is then parsed as an integer.
				if (int.Parse(Regex.Replace(Regex.Match(path, pattern).ToString(), "\\[|\\]", "")) is int num && num > 1)
				{
					path = Regex.Replace(path, pattern, $"[{--num}]");
				}
			}
			return path;
		}
	}
}

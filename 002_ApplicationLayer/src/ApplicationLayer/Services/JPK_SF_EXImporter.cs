/*
 * Copies selected elements from a source XML document into a target document and returns a log of
 * info, error and exception entries. ImportData walks the requested source paths in order and
 * passes each one to CopyElement. If an element exists at the same XPath in the target,
 * CopyElement overwrites its text or sends it down the attachment route. Otherwise
 * TryAddNewElement tries the additional-element, attachment and choice routes in turn. In each
 * attachment group, the first element replaces its target counterpart and later ones are appended,
 * tracked by the shared _firstAttachement flag.
 */
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using PrilaDex.JPK_SF.ApplicationLayer.DTO;
using PrilaDex.JPK_SF.ApplicationLayer.Extensions;
using PrilaDex.JPK_SF.ApplicationLayer.XMLGenerator;
using System;
using System.Collections.Generic;
using System.Linq;
using PrilaDex.JPK_SF.Interfaces.DTO;

namespace PrilaDex.JPK_SF.ApplicationLayer.Services
{
    /// <summary>
    /// ImportData resets _errorInfo and _importMode on every call, but _firstAttachement carries
    /// over between calls until a path with at least three segments resets it.
    /// </summary>
    public class JPK_SF_EXImporter
    {
        private ImportMode _importMode;
        /// <summary>
        /// True while the next attachment element should replace its target counterpart rather than
        /// be appended. ImportData sets it when the third path segment changes, and
        /// AddAttachmentElemen clears it after a replace.
        /// </summary>
        private bool _firstAttachement;
        private XmlNamespaceManager _namespaceManager;
        private XmlGenerator _xmlGen;
        /// <summary>
        /// Schema-derived descriptions whose ViewParams.Attachments, ViewParams.AdditionalElements
        /// and ChoiceParents decide which insertion route an element takes.
        /// </summary>
        public List<MainElementData> _listMainElementData;
        private List<JPK_SF_ImportSFResult> _errorInfo;
        /// <summary>
        /// Scratch result of GetGroupElemName, reset by TryAddNewElement before each lookup.
        /// </summary>
        string elemName = "";

        public enum ImportMode
        {
            TestOnly,
            ImportData
        }

        public JPK_SF_EXImporter(XmlNamespaceManager nsmgr, List<MainElementData> mainElements, XmlGenerator xmlGen)
        {
            _namespaceManager = nsmgr;
            _listMainElementData = mainElements;
            _xmlGen = xmlGen;
            _firstAttachement = true;
        }

        /// <summary>
        /// Each call starts a new log, filled in the order the paths are processed.
        /// </summary>
        public List<JPK_SF_ImportSFResult> ImportData(JPK_SF_ImportSFParam param, ImportMode mode)
        {
            _errorInfo = new List<JPK_SF_ImportSFResult>();
            _importMode = mode;

            // TestOnly works on deep copies made by the XDocument copy constructor, so simulated
            // changes are discarded; ImportData edits the caller's documents in place.
            XDocument docSource, docTarget;
            if (mode == ImportMode.TestOnly)
            {
                docSource = new XDocument(param.DocumentSource);
                docTarget = new XDocument(param.DocumentTarget);
            }
            else
            {
                docSource = param.DocumentSource;
                docTarget = param.DocumentTarget;
            }
            string parentSource = string.Empty;
            foreach (JPK_SF_ImportSourceElementParam element in param.SourceElemPaths)
            {
                // An absolute path splits with an empty first item, so items[2] is the second
                // step: "/R/Grp[2]/X" gives "", "R", "Grp[2]", "X", and a change from "Grp[1]" to
                // "Grp[2]" starts a new attachment group.
                string[] items = element.ElementPath.Split('/');
                if (items.Length > 2 && !string.Equals(parentSource, items[2]))
                {
                    //zmiana załącznika, do zmiennej przypisz nową wartość i zresetuj 
                    parentSource = items[2];
                    _firstAttachement = true;
                }
                // The return value is ignored; outcomes reach the caller only through _errorInfo.
                CopyElement(docSource, docTarget, element);
            }
            return _errorInfo;
        }

        /// <summary>
        /// A path missing in the source logs an Error and returns false. A path present in the
        /// target goes to AddAttachmentElemen when ParentName names an attachment container;
        /// otherwise its text is overwritten. A path absent from the target goes to
        /// TryAddNewElement. Any exception is logged with type Exception.
        /// </summary>
        private bool CopyElement(XDocument documentSource, XDocument documentTarget, JPK_SF_ImportSourceElementParam elementParam)
        {
            bool added = false;
            try
            {
                XElement source = documentSource.XPathSelectElement(elementParam.ElementPath, _namespaceManager);
                if (source == null)
                {
                    _errorInfo.Add(new JPK_SF_ImportSFResult()
                    {
                        ElementDescription = elementParam.ParentName + " : " + elementParam.ElementName,
                        ElementName = elementParam.ElementName,
                        Message = $"Brak elementu '{elementParam.ElementPath}' w dokumencie źródłowym",
                        MessageType = JPK_SF_ImportSFResult.MessageTypeMode.Error
                    });
                    return false;
                }

                XElement target = null;

                if (GetTargetElement(documentSource, documentTarget, elementParam.ElementPath, out target))
                {
                    if (_listMainElementData.Where(e => e.ViewParams.Attachments != null && e.ViewParams.Attachments.XmlElement.Equals(elementParam.ParentName)).Any())
                    {
                        added = AddAttachmentElemen(documentSource, documentTarget, elementParam);
                    }
                    else
                    {
                        added = ChangeElementsValue(source, target);
                    }
                }
                else
                {
                    added = TryAddNewElement(documentSource, documentTarget, elementParam);

                }

            }
            catch (Exception ex)
            {
                _errorInfo.Add(new JPK_SF_ImportSFResult()
                {
                    ElementDescription = elementParam.ParentName + " : " + elementParam.ElementName,
                    ElementName = elementParam.ElementName,
                    Message = ex.Message,
                    MessageType = JPK_SF_ImportSFResult.MessageTypeMode.Exception
                });
            }
            return added;
        }

        /// <summary>
        /// Depth-first search of the instance tree that stores the Documentation of the node whose
        /// XPath equals path. The return only ends the current branch, so when several nodes match
        /// the last one visited wins, and with no match elemName stays unchanged.
        /// </summary>
        void GetGroupElemName(InstanceElement element, string path)
        {
            if (element.XPath.Equals(path))
            {
                elemName = element.Documentation;
                return;
            }
            foreach (var e in element.GetInstanceElements())
                GetGroupElemName(e, path);
        }

        /// <summary>
        /// Tries the additional-element route, then the attachment route, then choice replacement,
        /// and logs ImportError if none succeeds. GetAdditionalElement may rewrite elementParam to
        /// point at a parent element, and both the later steps and the caller's list see the
        /// rewritten values.
        /// </summary>
        private bool TryAddNewElement(XDocument documentSource, XDocument documentTarget, JPK_SF_ImportSourceElementParam elementParam)
        {
            bool added = false;
            if (GetAdditionalElement(documentSource, elementParam))
            {
                added = AddAdditionalElemen(documentSource, documentTarget, elementParam);
            }

            // This check runs even after a successful additional-element insert, so its result can
            // overwrite added.
            if (_listMainElementData.Where(e => e.ViewParams.Attachments != null && e.ViewParams.Attachments.XmlElement.Equals(elementParam.ParentName)).Any())
            {
                added = AddAttachmentElemen(documentSource, documentTarget, elementParam);
            }

            if (!added)
            {
                // Choice replacement is tried only when the element's local name appears among the
                // choice or choice-sequence elements of some main element.
                if (_listMainElementData?.Any(x => x.ChoiceParents?.Any() == true) == true &&
                    _listMainElementData.Any(x => x.ChoiceParents.Any(cp =>
                        cp.ChoiceElements.Any(ce => ce.InstElem.QualifiedName.Name == elementParam.ElementName) ||
                        cp.ChoiceSequenceElements.Any(ce => ce.InstElem.QualifiedName.Name == elementParam.ElementName))))
                {
                    added = TryReplaceChoiceElement(documentSource, documentTarget, elementParam);
                }
            }

            if (!added)
            {
                elemName = "";
                // Only a trailing index is stripped, then the outer slashes: "/R/Faktura[3]"
                // becomes "R/Faktura", the key used to look up the schema node's description.
                var xpath = System.Text.RegularExpressions.Regex.Replace(elementParam.ElementPath, @"\[\d+\]$", "");
                xpath = xpath.Trim('/');
                GetGroupElemName(_xmlGen.InstanceRoot, xpath);

                _errorInfo.Add(new JPK_SF_ImportSFResult()
                {
                    ElementDescription = string.IsNullOrWhiteSpace(elemName) ? elementParam.ElementName : elemName,
                    ElementName = elementParam.ElementName,
                    Message = $"Brak elementu '{elementParam.ElementPath}' w dokumencie docelowym",
                    MessageType = JPK_SF_ImportSFResult.MessageTypeMode.ImportError
                });

            }
            return added;
        }

        /// <summary>
        /// Replaces every child of the target parent found at the source parent's XPath with copies
        /// of the source parent's children. In TestOnly mode nothing changes, but true is still
        /// returned. The method returns false when the source element, its parent or the target
        /// parent is not found.
        /// </summary>
        private bool TryReplaceChoiceElement(XDocument documentSource, XDocument documentTarget, JPK_SF_ImportSourceElementParam elementParam)
        {
            bool replaced = false;
            try
            {
                XElement sourceElement = documentSource.XPathSelectElement(elementParam.ElementPath, _namespaceManager);
                if (sourceElement == null)
                {
                    return false;
                }
                XElement sourceParent = sourceElement.Parent;
                if (sourceParent == null)
                {
                    return false;
                }

                string parentXPath = sourceParent.GetXPath();
                XElement targetParent = documentTarget.XPathSelectElement(parentXPath, _namespaceManager);
                if (targetParent == null)
                {
                    return false;
                }

                if (_importMode == ImportMode.ImportData)
                {
                    targetParent.RemoveNodes();
                    foreach (XElement node in sourceParent.Elements())
                    {
                        // The XElement copy constructor makes a deep copy, leaving the source tree
                        // unchanged.
                        targetParent.Add(new XElement(node));
                    }
                }
                replaced = true;
            }
            catch (Exception ex)
            {
                _errorInfo.Add(new JPK_SF_ImportSFResult()
                {
                    ElementDescription = elementParam.ParentName + " : " + elementParam.ElementName,
                    ElementName = elementParam.ElementName,
                    Message = "Błąd podczas podmiany wariantu choice (sequence): " + ex.Message,
                    MessageType = JPK_SF_ImportSFResult.MessageTypeMode.Exception
                });
            }
            return replaced;
        }

        /// <summary>
        /// Returns true when ParentName is listed in some main element's AdditionalElements.
        /// Otherwise it checks the grandparent: for /A/B/C with A listed, elementParam becomes
        /// ElementName B, ElementPath of B and ParentName A, so the whole B subtree is handled
        /// instead of C.
        /// </summary>
        private bool GetAdditionalElement(XDocument documentSource, JPK_SF_ImportSourceElementParam elementParam)
        {
            bool isAdditionalElement = false;
            if (_listMainElementData.Where(e => e.ViewParams.AdditionalElements.Any(a => a.Name.Equals(elementParam.ParentName))).Any())
            {
                isAdditionalElement = true;
            }
            else
            {
                XElement parent = documentSource.XPathSelectElement(elementParam.ElementPath, _namespaceManager).Parent;
                if (parent?.Parent != null && _listMainElementData.Where(e => e.ViewParams.AdditionalElements.Any(a => a.Name.Equals(parent.Parent.Name.LocalName))).Any())
                {
                    elementParam.ElementName = parent.Name.LocalName;
                    elementParam.ElementPath = parent.GetXPath();
                    elementParam.ParentName = parent.Parent.Name.LocalName;
                    isAdditionalElement = true;
                }
            }
            return isAdditionalElement;
        }

        /// <summary>
        /// The flag is cleared only after a replace, so if no target is found, the next element of
        /// the group still tries to replace.
        /// </summary>
        private bool AddAttachmentElemen(XDocument documentSource, XDocument documentTarget, JPK_SF_ImportSourceElementParam elementParam)
        {
            bool added = false;
            XElement source = null;
            XElement target = null;
            if (GetTargetSourceElementsForAttachmentElements(documentSource, documentTarget, elementParam, out target, out source))
            {
                if (_firstAttachement)
                {
                    added = RepleaceElement(elementParam, source, target);
                    _firstAttachement = false;
                }
                else
                {
                    added = AddElement(elementParam, source, target);
                }
            }
            return added;
        }

        /// <summary>
        /// The message can still read targetElement.Name after the swap because the detached
        /// element keeps its name.
        /// </summary>
        private bool RepleaceElement(JPK_SF_ImportSourceElementParam elementParam, XElement sourceElement, XElement targetElement)
        {
            bool added = false;
            if (targetElement != null && sourceElement != null)
            {
                targetElement.ReplaceWith(sourceElement);
                _errorInfo.Add(new JPK_SF_ImportSFResult()
                {
                    ElementDescription = elementParam.ParentName + " : " + elementParam.ElementName,
                    ElementName = elementParam.ElementName,
                    Message = "Element " + targetElement.Name.LocalName + " został zamieniony na element " + sourceElement.Name.LocalName + " o ścieżce " + elementParam.ElementPath,
                    MessageType = JPK_SF_ImportSFResult.MessageTypeMode.Info
                });
                added = true;
            }
            else
            {
                _errorInfo.Add(new JPK_SF_ImportSFResult()
                {
                    ElementDescription = elementParam.ParentName + " : " + elementParam.ElementName,
                    ElementName = elementParam.ElementName,
                    Message = $"Nie udało się zamienić elementu {sourceElement.Name.LocalName} o ścieżce {elementParam.ElementPath} ponieważ nie odnaleziono odpowiedniego elementu nadrzędnego",
                    MessageType = JPK_SF_ImportSFResult.MessageTypeMode.Success
                });
            }
            return added;
        }

        /// <summary>
        /// The source is the parent of the selected element. For /R/Att[2]/X, the first attachment
        /// targets the element at the XPath of Att[2], which will be replaced. Later attachments
        /// target the element at the XPath of R, which they are appended into.
        /// </summary>
        private bool GetTargetSourceElementsForAttachmentElements(XDocument documentSource, XDocument documentTarget, JPK_SF_ImportSourceElementParam elementParam, out XElement targetElement, out XElement sourceElement)
        {
            bool found = false;
            targetElement = null;
            sourceElement = null;
            sourceElement = documentSource.XPathSelectElement(elementParam.ElementPath, _namespaceManager).Parent;
            string path;
            if (_firstAttachement)
            {
                path = sourceElement.GetXPath();
            }
            else
            {
                path = sourceElement.Parent.GetXPath();
            }

            targetElement = documentTarget.XPathSelectElement(path, _namespaceManager);
            if (sourceElement != null && targetElement != null)
            {
                found = true;
            }
            return found;
        }

        private bool AddAdditionalElemen(XDocument documentSource, XDocument documentTarget, JPK_SF_ImportSourceElementParam elementParam)
        {
            bool added = false;
            XElement source = null;
            XElement target = null;
            if (GetTargetSourceElementsForAdditionalElements(documentSource, documentTarget, elementParam, out target, out source))
            {
                added = AddElement(elementParam, source, target);
            }
            return added;
        }

        /// <summary>
        /// Appends sourceElement as the last child of targetElement and logs Info.
        /// </summary>
        private bool AddElement(JPK_SF_ImportSourceElementParam elementParam, XElement sourceElement, XElement targetElement)
        {
            bool added = false;
            if (targetElement != null && sourceElement != null)
            {
                targetElement.Add(sourceElement);
                _errorInfo.Add(new JPK_SF_ImportSFResult()
                {
                    ElementDescription = elementParam.ParentName + " : " + elementParam.ElementName,
                    ElementName = elementParam.ElementName,
                    Message = "Do elementu " + targetElement.Name.LocalName + " został dołączony element " + sourceElement.Name.LocalName + " o ścieżce " + elementParam.ElementPath,
                    MessageType = JPK_SF_ImportSFResult.MessageTypeMode.Info
                });
                added = true;
            }
            else
            {
                _errorInfo.Add(new JPK_SF_ImportSFResult()
                {
                    ElementDescription = elementParam.ParentName + " : " + elementParam.ElementName,
                    ElementName = elementParam.ElementName,
                    Message = "Nie dodano elementu " + sourceElement.Name.LocalName + " o ścieżce " + elementParam.ElementPath + " ponieważ nie odnaleziono odpowiedniego elementu nadrzędnego",
                    MessageType = JPK_SF_ImportSFResult.MessageTypeMode.Success
                });
            }
            return added;
        }

        /// <summary>
        /// Setting Value replaces all of the target's child content with the source's concatenated
        /// text, so the target's child elements are dropped; the old value survives only in the log
        /// message.
        /// </summary>
        private bool ChangeElementsValue(XElement sourceElement, XElement targetElement)
        {
            bool changed = false;
            if (targetElement != null && sourceElement != null)
            {
                var oldValue = targetElement.Value;
                targetElement.Value = sourceElement.Value;
                _errorInfo.Add(new JPK_SF_ImportSFResult()
                {
                    ElementDescription = targetElement.Name.LocalName + " : " + targetElement.Name.LocalName,
                    ElementName = targetElement.Name.LocalName,
                    Message = "Zmienino wartość elementu: " + targetElement.Name.LocalName + ", z: " + oldValue + " na: " + sourceElement.Value,
                    MessageType = JPK_SF_ImportSFResult.MessageTypeMode.Info
                });
                changed = true;
            }
            return changed;
        }

        /// <summary>
        /// The source is always the listed additional element, and the target is its parent's
        /// counterpart. With ParentName B listed and /A/B/C, the source is B and the target is A;
        /// after GetAdditionalElement rewrites the path to B, the source is A and the target is A's
        /// parent.
        /// </summary>
        private bool GetTargetSourceElementsForAdditionalElements(XDocument documentSource, XDocument documentTarget, JPK_SF_ImportSourceElementParam elementParam, out XElement targetElement, out XElement sourceElement)
        {
            bool found = false;
            targetElement = null;
            sourceElement = null;
            sourceElement = documentSource.XPathSelectElement(elementParam.ElementPath, _namespaceManager).Parent;
            string path = sourceElement.Parent.GetXPath();
            targetElement = documentTarget.XPathSelectElement(path, _namespaceManager);
            if (sourceElement != null && targetElement != null)
            {
                found = true;
            }
            return found;
        }

        /// <summary>
        /// Found when an element exists at the same XPath in the target document.
        /// </summary>
        private bool GetTargetElement(XDocument documentSource, XDocument documentTarget, string path, out XElement targetElement)
        {
            bool found = false;
            targetElement = documentTarget.XPathSelectElement(path, _namespaceManager);
            if (targetElement == null)
            {
                found = false;
            }
            else
            {
                found = true;
            }
            return found;
        }

        /// <summary>
        /// Returns the target element at the XPath of the source element's parent, or null when the
        /// target has none.
        /// </summary>
        private XElement GetNearestElement(XDocument documentSource, XDocument documentTarget, string path)
        {
            path = documentSource.XPathSelectElement(path, _namespaceManager).Parent.GetXPath();
            return documentTarget.XPathSelectElement(path, _namespaceManager);
        }
    }
}

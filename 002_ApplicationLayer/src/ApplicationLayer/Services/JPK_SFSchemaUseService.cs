/*
 * Finds JPK XSD schemas in versioned directories, reads each schema's kind name and amount status,
 * and builds SchemaUIElement lists for a UI from a schema's traced element tree. Version
 * directories under the repository's base path are scanned, and the first directory in descending
 * name order wins for each kind. For UI elements, a schema set from ISchemaSetSource is traced by
 * an XmlGenerator configured with XmlGeneratorParams read from the config cache after redirection.
 * The traced elements are filtered, turned into UI elements with their choice groups, then
 * relabelled from the schema's UI names map. Most failures are swallowed and become null, an empty
 * string, an empty list or a default value.
 */
namespace PrilaDex.JPK_SF.ApplicationLayer.Services
{
    using PrilaDex.JPK_SF.ApplicationLayer.Extensions;
    using PrilaDex.JPK_SF.ApplicationLayer.XMLGenerator;
    using PrilaDex.JPK_SF.Interfaces;
    using PrilaDex.JPK_SF.Interfaces.DTO;
    using PrilaDex.JPK_SF.Interfaces.Exceptions;
    using PrilaDex.JPK_SF.Interfaces.Extensions;
    using PrilaDex.JPK_SF.Interfaces.Helpers;
    using PrilaDex.JPK_SF.Interfaces.Repositories;
    using PrilaDex.JPK_SF.Interfaces.Services;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;

    /// <summary>
    /// We assume here, that there is no namespace clash between xsd schema files int the schema directory.
    /// </summary>
    public class JPK_SFSchemaUseService : IJPK_SFSchemaUseService
    {
        private IJPK_SFVersionedSchemaRepository schemaRepository;
        private ISchemaSetSource schemaSetSource;
        private IJPK_SF_DocumentContext docContext;
        private IJPK_SFSchemaNamesMapRepository schemaNamesMapRepository;
        private IXmlConfigRepositoryCache configRepositoryCache;
        private IXmlConfigRedirectionService xmlConfigRedirectionService;
        /// <summary>
        /// Used to recognise the xs:schema root and xs:element declarations when reading a schema's
        /// kind name.
        /// </summary>
        private const string XsdNs = "http://www.w3.org/2001/XMLSchema";

        public JPK_SFSchemaUseService(IJPK_SFVersionedSchemaRepository schemaRepository,
                                       ISchemaSetSource schemaSetSource,
                                       IJPK_SF_DocumentContext docContext,
                                       IJPK_SFSchemaNamesMapRepository schemaNamesMapRepository,
                                       IXmlConfigRepositoryCache configRepositoryCache,
                                       IXmlConfigRedirectionService xmlConfigRedirectionService)
        {
            this.schemaRepository = schemaRepository;
            this.schemaSetSource = schemaSetSource;
            this.docContext = docContext;
            this.schemaNamesMapRepository = schemaNamesMapRepository;
            this.configRepositoryCache = configRepositoryCache;
            this.xmlConfigRedirectionService = xmlConfigRedirectionService;
        }

        /// <summary>
        /// Return all schemas to be used withing new JPKs creation
        /// If there is similar schema in a newer version version,
        /// given schema in older version will not be included
        /// </summary>
        /// <returns>
        /// Schemas in highest available version
        /// </returns>
        public List<JPK_SF_SchemaInfo> GetAllSchemasInHighestAvailableVersion()
        {
            List<JPK_SF_SchemaInfo> schemasList = new List<JPK_SF_SchemaInfo>();
            // Directory paths are sorted descending by default string comparison, not numerically,
            // so a directory "2" is processed before "10" because "2" sorts after "10" as a
            // string.
            foreach (var d in Directory.EnumerateDirectories(this.schemaRepository.SchemaBaseDirectoryPath, "*", SearchOption.TopDirectoryOnly).OrderByDescending(x => x).ToList())
            {
                // A schema is kept only if its kind is not already in the list; because earlier
                // directories were added first, the first directory in sort order wins for each
                // kind. The filter runs against the list before AddRange, so two schemas of the
                // same kind in one directory are both added.
                var schemasInDirectory = this.GetAllSchemasFromDirectory(d).Where(si => !schemasList.Exists(si2 => si2.Kind.Kind == si.Kind.Kind)).ToList();
                schemasList.AddRange(schemasInDirectory);
            }

            return schemasList;
        }

        /// <summary>
        /// Schema directory is a single version directory containing xsd schema files
        /// </summary>
        /// <param name="schemaDirectoryPath">schema version directory</param>
        /// <returns>
        /// Schemas in directory
        /// </returns>
        protected List<JPK_SF_SchemaInfo> GetAllSchemasFromDirectory(string schemaDirectoryPath)
        {
            var schemaNames = Directory.EnumerateFiles(schemaDirectoryPath, "*.xsd", SearchOption.TopDirectoryOnly).ToList();
            var newList = new List<JPK_SF_SchemaInfo>();
            // The directory's own name, not its full path, becomes the version descriptor stored
            // with each schema.
            string descriptor = Path.GetFileName(schemaDirectoryPath);
            foreach (var schemaName in schemaNames)
            {
                // Any load or parse error, including JpkReportNotSupportedException from the kind
                // lookup, skips that file without stopping the scan.
                try
                {
                    var doc = XDocument.Load(schemaName);
                    var kind = this.GetJPKCompanyKindFromSchema(doc);
                    var status = this.GetJPKAmountStatusFromSchema(doc);
                    if (kind != null)
                        newList.Add(new JPK_SF_SchemaInfo(kind, descriptor, status, schemaName));
                }
                catch
                {
                }
            }

            return newList;
        }

        public List<string> GetAllAvailableSchemasVersions()
        {
            // Returns only the directory names, in ascending string order, which is the reverse of
            // the order used to choose the highest version.
            return Directory.EnumerateDirectories(this.schemaRepository.SchemaBaseDirectoryPath, "*", SearchOption.TopDirectoryOnly).OrderBy(x => x).ToList().Select(dp => Path.GetFileName(dp)).ToList();
        }

        /// <summary>
        /// Gets JPK company kind for JPK content xml
        /// </summary>
        /// <param name="xmlFilePath">Path to Jpk content xml</param>
        /// <returns>
        /// company kind of the matching xsd schema
        /// </returns>
        public JPK_SFCompanyKind GetJPKCompanyKind4Xml(string xmlFilePath)
        {
            // The schema is first matched to the XML by namespace; an empty path from that lookup
            // makes the overload return null.
            return this.GetJPKCompanyKindFromSchema(this.GetXmlSchemaPath(xmlFilePath));
        }

        /// <summary>
        /// Gets JPK company kind from xsd schema
        /// </summary>
        /// <param name="schemaFilePath">Path to xsd schema</param>
        /// <returns>
        /// company kind
        /// </returns>
        public JPK_SFCompanyKind GetJPKCompanyKindFromSchema(string schemaFilePath)
        {
            // A missing file returns null, and an unsupported schema is turned into null by the
            // catch below instead of propagating.
            if (string.IsNullOrEmpty(schemaFilePath) || !File.Exists(schemaFilePath))
                return null;
            try
            {
                var doc = XDocument.Load(schemaFilePath);

                return this.GetJPKCompanyKindFromSchema(doc);
            }
            catch (Exception)
            { }

            return null;
        }

        /// <summary>
        /// Gets JPK amount presentation status from xsd schema
        /// </summary>
        /// <param name="schemaFilePath">Path to xsd schema</param>
        /// <returns>
        /// amount presentation status
        /// </returns>
        public AmountPresentationStatus GetJPKAmountStatusFromSchema(string schemaFilePath)
        {
            // Mirrors the kind lookup: a missing, unreadable or unsupported schema yields
            // NoAmonts.
            if (string.IsNullOrEmpty(schemaFilePath) || !File.Exists(schemaFilePath))
                return AmountPresentationStatus.NoAmonts;
            try
            {
                var doc = XDocument.Load(schemaFilePath);

                return this.GetJPKAmountStatusFromSchema(doc);
            }
            catch (Exception)
            { }

            return AmountPresentationStatus.NoAmonts;
        }

        private JPK_SFCompanyKind GetJPKCompanyKindFromSchema(XDocument doc)
        {
            // The raw name can carry an amount-status suffix; the helper strips it, using the
            // status read from the same document, so Kind and the second constructor argument both
            // hold the bare name.
            var kindName = GetJPKCompanyKindUnprocessedNameFromSchema(doc);
            if (kindName == null)
                return null;

            var amountStatus = GetJPKAmountStatusFromSchema(doc);

            kindName = Interfaces.Helpers.JpkCompanyKindHelper.GetCompanyKindWithoutAmountStatus(kindName, amountStatus);

            return new JPK_SFCompanyKind(kindName, kindName);
        }

        private AmountPresentationStatus GetJPKAmountStatusFromSchema(XDocument doc)
        {
            // Reads the same raw name as the kind lookup again, so one schema is scanned twice
            // when both values are wanted.
            var kindName = GetJPKCompanyKindUnprocessedNameFromSchema(doc);
            if (kindName == null)
                return AmountPresentationStatus.NoAmonts;

            return Interfaces.Helpers.JpkCompanyKindHelper.GetAmountStatusFromUnprocessedCompanyKindName(kindName);
        }

        private static string GetJPKCompanyKindUnprocessedNameFromSchema(XDocument doc)
        {
            // Any document whose root is not xs:schema, including a null document, is rejected
            // with JpkReportNotSupportedException.
            if (doc?.Root?.Name != XName.Get("schema", XsdNs))
                throw new JpkReportNotSupportedException();

            // Descendants returns element declarations in document order at any depth, so an
            // enclosing declaration comes before those nested inside it; only the first 30 are
            // searched.
            var firstFewElements = doc.Root.Descendants().Where(e => e.Name == XName.Get("element", XsdNs)).Take(30).ToList();

            if (!firstFewElements.Any())
                throw new JpkReportNotSupportedException();

            // The first declaration named "Naglowek" anchors the lookup; if it lies beyond the
            // first 30 declarations the schema is rejected.
            var naglowekDirectoryElement = firstFewElements.FirstOrDefault(xe => xe.Attributes("name").Any(a => a.Value == "Naglowek"));
            if (naglowekDirectoryElement == null)
                throw new JpkReportNotSupportedException();

            var elIndex = firstFewElements.IndexOf(naglowekDirectoryElement);
            // The declaration just before "Naglowek" supplies the kind name; for example, if
            // "Naglowek" is at index 3, the name attribute of index 2 is used, and index 0 has no
            // predecessor and is rejected.
            var companyKindElement = elIndex > 0 ? firstFewElements[elIndex - 1] : null;
            // A predecessor without a name attribute, such as a ref-only declaration, gives null
            // and is rejected below.
            var kindName = companyKindElement?.Attributes("name")?.FirstOrDefault()?.Value;
            if (string.IsNullOrEmpty(kindName))
                throw new JpkReportNotSupportedException();

            return kindName;
        }

        // the way to find an xsd path in the strict JPK schema set directory dedicated for the actual document
        public string GetSchemaFilePath(JPK_SFCompanyKind companyStatus, AmountPresentationStatus amountStatus, string schemaDirectoryPath)
        {
            try
            {
                // The amount status's NameTag is appended to the kind unless it is missing or the
                // kind already ends with it; a kind "K" and tag "T" give "K" + "T", while "KT"
                // with tag "T" stays "KT".
                var postfix = PrilaDex.JPK_SF.Interfaces.Extensions.EnumExtesions.GetJPKAmountAttribute(amountStatus)?.NameTag;
                if (postfix == null || companyStatus.Kind.EndsWith(postfix))
                    postfix = string.Empty;

                var kind = companyStatus.Kind + postfix;

                // The first file, in file system enumeration order, whose unprocessed kind name
                // equals the composed name is returned; unreadable or unsupported files are
                // skipped.
                foreach (var schemaName in Directory.EnumerateFiles(schemaDirectoryPath, "*.xsd", SearchOption.TopDirectoryOnly).ToList())
                {
                    try
                    {
                        var typeName = GetJPKCompanyKindUnprocessedNameFromSchema(XDocument.Load(schemaName));
                        if (kind.Equals(typeName))
                            return schemaName;
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }

            return string.Empty;
        }

        public string GetXmlSchemaPath(XDocument doc, string basePath)
        {
            try
            {
                string result = string.Empty;
                string rootNamespace = doc.Root.Name.Namespace.NamespaceName;
                // The root must carry an attribute whose value is its own namespace URI, normally
                // its xmlns declaration; a root without such an attribute gives an empty result.
                XAttribute xa = doc.Root.Attributes().FirstOrDefault(a => a.Value == rootNamespace); // find namespace, depends on version... 2016 for version 3...
                if (xa != null)
                {
                    foreach (var schemaName in Directory.GetFiles(basePath, "*.xsd", SearchOption.TopDirectoryOnly))
                    {
                        // The first schema whose root has any attribute equal to that namespace,
                        // such as targetNamespace, is chosen; a schema that fails to load ends the
                        // whole search through the outer catch.
                        if (XDocument.Load(schemaName).Root.Attributes().Any(att => att.Value == rootNamespace))
                        {
                            result = schemaName;
                            break;
                        }
                    }
                }

                return result;
            }
            catch
            {
            }

            return string.Empty;
        }

        public string GetXmlSchemaPath(string xmlFilePath)
        {
            if (string.IsNullOrEmpty(xmlFilePath) || !File.Exists(xmlFilePath))
                return string.Empty;

            // get the directory path which may be applicable for this document...
            var schemaDirectoryPath = this.schemaRepository.GetSchemaDirectoryPathForJpkReport(xmlFilePath);
            try
            {
                var doc = XDocument.Load(xmlFilePath);                

                return GetXmlSchemaPath(doc, schemaDirectoryPath);
            }
            catch
            {
            }

            return string.Empty;
        }

        public IEnumerable<SchemaUIElement> GetSchemaUIElementsForXml(string xmlFilePath)
        {
            // Null, not an empty sequence, is returned when there is no path or no matching
            // schema.
            if (string.IsNullOrEmpty(xmlFilePath))
                return null;

            // get the directory path which may be applicable for this document...
            var schemaPath = GetXmlSchemaPath(xmlFilePath);

            if (string.IsNullOrEmpty(schemaPath) || !File.Exists(schemaPath))
                return null;

            return GetSchemaUIElements(schemaPath);
        }

        public IEnumerable<SchemaUIElement> GetSchemaUIElements(string schemaPath)
        {
            var sset = this.schemaSetSource.GetSchemaSet(schemaPath);

            List<SchemaUIElement> list = new List<SchemaUIElement>();

            // The generator starts from an empty root name; depth, optional paths and the excluded
            // elements from the schema's generator params are set before ProcessSchemaSet fills
            // TracedElements.
            using (XmlGenerator genr = new XmlGenerator(sset, XmlQualifiedName.Empty, false))
            {
                var genParams = GetGeneratorParams(schemaPath);

                genr.MaxTraceDepth = genParams.OptionalDirectElementPathsMaxDepth;
                genr.OptionalDirectElementPaths = genParams.OptionalDirectElementPaths;
                genr.SetDoNotProcessElements(genParams.OptionalElementsProcessingDirectPaths);
                genr.SetDoNotProcessChildrenElements(genParams.DoNotProcessChildrenElements);
                genr.ProcessSchemaSet();
                var enumeration = genr.TracedElements.Where(e =>
                {
                    // Elements deeper than OptionalElementsProcessingDirectMaxDepth are kept only
                    // when their last three XPath steps contain one of the optional direct paths,
                    // as a plain substring match.
                    if (e.Depth > genParams.OptionalElementsProcessingDirectMaxDepth &&
                        !genr.OptionalDirectElementPaths.Any(path => GetNameWithParent(e.XPath).Contains(path)))
                        return false;

                    // A required, bounded element without choices is kept only when MaxOccurs is
                    // above 1; for example, a required element with MaxOccurs 1 is dropped, while
                    // any optional, unbounded or choice-bearing element is kept.
                    return (e.Required && !e.HasAvailableChoices && !e.IsUnbounded) ? e.MaxOccurs > 1 : true;
                });

                list.AddRange(this._GetSchemaUIElements(enumeration, genr.OptionalDirectElementPaths));
            }

            // Labels are applied after the generator is disposed; the filtered elements were
            // already copied into the list by AddRange.
            this.PrepareElements4UI(list, schemaPath);
            return list;
        }

        private IEnumerable<SchemaUIElement> _GetSchemaUIElements(IEnumerable<InstanceElement> elements, List<string> optionalDirectElementPaths)
        {
            var rootDepth = 0;
            int index = 1;
            List<SchemaUIElement> uiel = new List<SchemaUIElement>();

            // Starting from the first element, walks up the parent chain to the first node that
            // has a "Naglowek" child; its depth becomes the root depth, and 0 is kept if none is
            // found.
            InstanceGroup instanceElement = elements.FirstOrDefault();

            while (instanceElement != null && instanceElement.GetChild("Naglowek") == null)
                instanceElement = instanceElement.Parent;

            var header = instanceElement as InstanceElement;
            if (header != null)
                rootDepth = header.Depth;
            else
            {
                // When the node with the "Naglowek" child is a group rather than an element, the
                // depth of its parent element is used instead.
                var grandpaheader = instanceElement?.Parent as InstanceElement;

                if (grandpaheader != null)
                    rootDepth = grandpaheader.Depth;
            }

            // Top-level candidates are elements at the root depth plus any element whose last
            // three XPath steps contain an optional direct path.
            IEnumerable<InstanceElement> first2Level = elements.Where(e => e.Depth == rootDepth || (optionalDirectElementPaths != null && optionalDirectElementPaths.Any(path => GetNameWithParent(e.XPath).Contains(path))));
            foreach (var l in first2Level)
            {
                // create elements forchoice groups
                foreach (var choiceGroup in l.ChoiceElements)
                {
                    var choice = new SchemaUIElementChoice()
                    {
                        Group = l.QualifiedName.Name,
                        Items = choiceGroup.Select(che => new UIItem()
                        {
                            Name = che.Name,
                            NameUI = che.Name,
                        }).ToArray(),
                        Enabled = true,
                    };

                    // The element's group is taken from choice.Group before it is reassigned
                    // below, so it keeps the element's name; reversing these two steps would give
                    // the element the group "Wersja".
                    var newEl = new SchemaUIElement(l.QualifiedName.Name, index++, choice.Group, !l.Required, false, true, l.IsUnbounded, l.MaxOccurs);
                    // for internal use
                    choice.Group = "Wersja";
                    newEl.Choices.Add(choice);

                    // find case when choice element is one of subchoice
                    foreach (var t in choiceGroup)
                    {
                        // Looks for choices declared directly in the item's complex type, so a
                        // choice item that itself opens a choice becomes a dependent sub-choice.
                        var subChoices = this._FindSubChoices(t);
                        if (subChoices != null)
                        {
                            foreach (var sc in subChoices)
                            {
                                var elUIItem = choice.Items.FirstOrDefault(uiItem => uiItem.Name == t.Name);
                                if (elUIItem != null)
                                {
                                    var sElements = new List<XmlSchemaElement>();
                                    foreach (var item in sc.Items)
                                    {
                                        var se = (XmlSchemaElement)item;
                                        sElements.Add(se);
                                    }

                                    // Sub-choices are matched by the signature of their item
                                    // names; an existing one is reused and the extra outer item is
                                    // added to its ParentChoice list, so one sub-choice can depend
                                    // on several items of the outer choice.
                                    SchemaUIElementChoice parentChoiceExist = newEl.Choices.FirstOrDefault(c => c.ItemsSignature == SchemaUIElementChoice.GetSignature(sElements.Select(se => se.Name)));
                                    if (parentChoiceExist == null)
                                    {
                                        var choiceSub = new SchemaUIElementChoice()
                                        {
                                            Group = elUIItem.Name,
                                            Items = sElements.Select(se => (new UIItem()
                                            {
                                                Name = se.Name,
                                                NameUI = se.Name,
                                            })).ToArray(),
                                            Enabled = true,
                                        };

                                        // The sub-choice records the outer choice and the outer
                                        // item name that enables it.
                                        choiceSub.ParentChoice = new Tuple<SchemaUIElementChoice, List<string>>(choice, new List<string> { elUIItem.Name });
                                        newEl.Choices.Add(choiceSub);
                                    }
                                    else
                                    {
                                        if (parentChoiceExist.ParentChoice != null)
                                            parentChoiceExist.ParentChoice.Item2.Add(elUIItem.Name);
                                    }
                                }
                            }
                        }
                    }

                    uiel.Add(newEl);
                }
            }

            // for not included in first two levels
            foreach (var e in elements.Where(e => e.Depth > rootDepth && !e.QualifiedName.Name.Contains("Siedziba")))
            {
                // Deeper elements already listed as an item of some choice are skipped, as are
                // names containing "Siedziba"; the rest get their own UI element with their own
                // choice groups.
                SchemaUIElement el = uiel.FirstOrDefault(l => l.Choices.Any(c => c.Items != null && c.Items.Any(i => i.Name == e.QualifiedName.Name)));
                if (el == null)
                {
                    // The index counter runs across both loops, giving each UI element a 1-based
                    // ordinal in creation order.
                    el = new SchemaUIElement(e.QualifiedName.Name, index++, e.QualifiedName.Name, !e.Required, false, true, e.IsUnbounded, e.MaxOccurs);
                    foreach (var l in e.ChoiceElements)
                        el.Choices.Add(new SchemaUIElementChoice()
                        {
                            Group = e.QualifiedName.Name,
                            Items = l.Select(se => (new UIItem()
                            {
                                Name = se.Name,
                                NameUI = se.Name,
                            })).ToArray(),
                            Enabled = true,
                        });

                    uiel.Add(el);
                }
            }

            return uiel;
        }

        private IEnumerable<XmlSchemaChoice> _FindSubChoices(XmlSchemaElement element)
        {
            // Element declarations with simple types have no particles, so an empty array is
            // returned rather than null.
            XmlSchemaComplexType schemaType = element.ElementSchemaType as XmlSchemaComplexType;
            if (schemaType == null)
                return new XmlSchemaChoice[] { };

            List<XmlSchemaChoice> result = new List<XmlSchemaChoice>();
            // Only a choice that is the type's top particle, or a choice directly inside a
            // top-level sequence, is found; choices nested deeper are not searched.
            XmlSchemaChoice particle = schemaType.Particle as XmlSchemaChoice;
            if (particle != null) // find choice candidates - XmlSchemaChoice
                result.Add(particle);

            XmlSchemaSequence particle1 = schemaType.Particle as XmlSchemaSequence;
            if (particle1 != null) // find choice candidates - XmlSchemaChoice
            {
                foreach (var i in particle1.Items)
                {
                    particle = i as XmlSchemaChoice;
                    if (particle != null)
                        result.Add(particle);
                }
            }

            return result;
        }

        /// <summary>
        /// Lazily flattens the choices of every element in list order; the caller materialises it
        /// with ToArray.
        /// </summary>
        private IEnumerable<SchemaUIElementChoice> _GetCHoices(List<SchemaUIElement> list)
        {
            foreach (var el in list)
            {
                foreach (var c in el.Choices)
                {
                    yield return c;
                }
            }

            yield break;
        }

        /// <summary>
        /// Lazily flattens the items of the given choices in order.
        /// </summary>
        private IEnumerable<UIItem> _GetCHoiceItems(IEnumerable<SchemaUIElementChoice> choices)
        {
            foreach (var ch in choices)
            {
                foreach (var i in ch.Items)
                {
                    yield return i;
                }
            }

            yield break;
        }

        private void PrepareElements4UI(List<SchemaUIElement> list, string schemaFilePath)
        {
            var uiNamesMap = this.schemaNamesMapRepository.GetUINamesMap4Schema(schemaFilePath);
            if (uiNamesMap == null)
                return;

            foreach (var element in list)
            {
                // An entry marked MainTitle is preferred for an element's label; otherwise any
                // entry with the same schema element name is used.
                var emap = uiNamesMap.SingleElements.FirstOrDefault(s => s.MainTitle && s.SchemaElementName == element.Name)
                    ?? uiNamesMap.SingleElements.FirstOrDefault(s => s.SchemaElementName == element.Name);
                if (emap != null && !string.IsNullOrEmpty(emap.UIElementName))
                {
                    element.UIName = emap.UIElementName;
                    // Unbounded elements use the plural label when the map supplies one, otherwise
                    // they keep the singular label.
                    if (element.IsUnbounded && !string.IsNullOrEmpty(emap.UIElementNameMulti))
                        element.UIName = emap.UIElementNameMulti;
                }
            }

            var choices = _GetCHoices(list).ToArray();
            foreach (var ch in choices)
                this._FindGroupUI(ch, uiNamesMap);

            foreach (var item in _GetCHoiceItems(choices).ToArray())
            {
                // SingleOrDefault throws if the map holds two non-title entries for the same
                // schema element name, and nothing here catches it; title entries are ignored for
                // choice items.
                var smap = uiNamesMap.SingleElements.SingleOrDefault(s => !s.MainTitle && s.SchemaElementName == item.Name);
                if (smap != null && !string.IsNullOrEmpty(smap.UIElementName))
                {
                    item.NameUI = smap.UIElementName;
                    item.Default = smap.Default;
                }
            }

            foreach (var elChoice in choices)
            {
                // The first item flagged Default becomes the selection; a choice with no default
                // keeps its current selection.
                if (elChoice.Items.Any(i => i.Default))
                    elChoice.SelectedItem = elChoice.Items.First(i => i.Default);
            }
        }

        private void _FindGroupUI(SchemaUIElementChoice choice, JPK_SFUINamesMap uiNamesMap)
        {
            // Only map groups with exactly as many names as the choice has items are candidates;
            // the first candidate in map order that matches wins.
            var choiceElementIEn = uiNamesMap.GroupElements.Where(g => g.ChoiceSchemaElementNames.Count == choice.Items.Count());
            foreach (var g in choiceElementIEn)
            {
                // The join keeps one item per matching name, so a full count means every group
                // name was found; for example, group {A, B} against items {A, B} gives 2 and
                // matches, while {A, C} gives 1 and does not.
                var itemsGrp = g.ChoiceSchemaElementNames.Join(choice.Items, labels => labels, items => items.Name, (labels, items) => items);
                if (g.ChoiceSchemaElementNames.Count == itemsGrp.Count())
                {
                    choice.UIGroup = g.UIElementName;
                    return;
                }
            }

            // Choices with no matching group in the map get the label "Wersja".
            choice.UIGroup = "Wersja";
        }

        public Tuple<string, IEnumerable<SchemaUIElement>> FindElementsByTypeName(string schemaFilePath, string name, IEnumerable<ElementChoice> uiChoices)
        {
            if (string.IsNullOrEmpty(schemaFilePath))
                return null;
            var sset = this.schemaSetSource.GetSchemaSet(schemaFilePath);
            var collectedElements = new List<InstanceElement>();

            using (XmlGenerator genr = new XmlGenerator(sset, XmlQualifiedName.Empty, false))
            {
                var genParams = GetGeneratorParams(schemaFilePath);
                // All choice branches are generated so that every element of the requested type is
                // reached, not just one branch.
                genr.GenerateAllChoices = true;
                genr.SetDoNotProcessElements(genParams.OptionalElementsProcessingDirectPaths);
                genr.SetDoNotProcessChildrenElements(genParams.DoNotProcessChildrenElements);
                // Collects elements whose declared type name equals the given name; anonymous
                // types have an empty type name and are only matched by an empty name.
                genr.ProcessSchemaSet(e => ((InstanceElement)e).SchemaElement.SchemaTypeName.Name == name); ;
                if (genr.FoundElements.Count() < 1)
                {
                    return null; // no choices
                }

                // Without UI choices, or with a single match, every found element is used
                // unfiltered.
                if (uiChoices == null || genr.FoundElements.Count() == 1)
                    return Tuple.Create<string, IEnumerable<SchemaUIElement>>(name, this._GetSchemaUIElements(genr.FoundElements, null));

                foreach (var e in genr.FoundElements)
                {
                    // Otherwise only elements whose XPath contains a chosen item of a
                    // "WprowadzenieDoSprawozdaniaFinansowegoJednostka" choice are kept; if none
                    // match, the tuple holds an empty sequence.
                    if (uiChoices.Any(ch => ch.Parent == "WprowadzenieDoSprawozdaniaFinansowegoJednostka" && e.XPath.Contains(ch.Choice)))
                        collectedElements.Add(e);
                }

                return Tuple.Create<string, IEnumerable<SchemaUIElement>>(name, this._GetSchemaUIElements(collectedElements, null));
            }
        }

        public void InjectExistingParameters2List(List<SchemaUIElement> list, JPK_SF_CreationParameters existingJPK_SFParameters)
        {
            if (existingJPK_SFParameters == null)
                return;

            // All optional elements are first checked, then those listed in DoNotProcessElements
            // are unchecked below, so the order of these two steps matters.
            foreach (var opt in list.Where(e => e.Optional))
            {
                opt.Checked = true;
            }

            // Thresholds are matched to elements by name and copied only to unbounded elements;
            // names not in the list are ignored.
            foreach (var el in existingJPK_SFParameters.ElementsThresholds.Join(list, et => et.ElementName, re => re.Name, (et, re) => new { et, re }).Where(a => a.re.IsUnbounded).Select(a => new { Element = a.re, Threshold = a.et.Threshold }))
            {
                el.Element.UnboundedOccurence = el.Threshold;
            }

            if (existingJPK_SFParameters.DoNotProcessElements != null && existingJPK_SFParameters.DoNotProcessElements.Any())
            {
                foreach (var el in existingJPK_SFParameters.DoNotProcessElements.Join(list, dontProcess => dontProcess, element => element.Name, (dontProcess, element) => new { dontProcess, element }).Where(a => a.element.Optional).Select(a => a.element).ToArray())
                {
                    el.Checked = false;
                }
            }

            if (existingJPK_SFParameters.Choices != null && existingJPK_SFParameters.Choices.Any())
            {
                // Saved choices are matched to elements by parent name and then to a choice by
                // group; a saved item name not among the items sets the selection to null.
                foreach (var pair in existingJPK_SFParameters.Choices.Join(list, choice => choice.Parent, element => element.Name, (choice, element) => new { Choice = choice, Element = element }))
                {
                    var choiceEl = pair.Element.Choices.FirstOrDefault(e => e.Group == pair.Choice.Group);
                    if (choiceEl != null)
                        choiceEl.SelectedItem = choiceEl.Items.FirstOrDefault(i => i.Name == pair.Choice.Choice);
                }
            }
        }

        public bool IsPeriodableCompany(string schemaPath)
        {
            // The schema set is requested only for its side effect and the result is discarded,
            // before the generator params are read.
            this.schemaSetSource.GetSchemaSet(schemaPath); // to prepare the redirection..
            // GetGeneratorParams falls back to a default-constructed XmlGeneratorParams, so the
            // value comes from that object when no config can be read.
            return this.GetGeneratorParams(schemaPath)?.PeriodableCompany ?? true;
        }

        private XmlGeneratorParams GetGeneratorParams(string schemaPath)
        {
            XmlGeneratorParams result = null;
            try
            {
                // cache to get generator parameters
                var configName = JPK_SF_FileNameService.GetSchemaConfigName(schemaPath);
                IXMLConfigRepository config = this.configRepositoryCache.Get(configName);

                // schema is given directly or by schematron
                string pn = string.Empty;
                // The redirection service may replace the config with another one; the returned
                // path is discarded.
                this.xmlConfigRedirectionService.GetRedirection(string.Empty, ref config, ref pn); // to get the redirection if any... pn is not important then
                var xel = config.GetElement("/XmlGeneratorParams");
                if (xel != null)
                    result = xel.FromXElement<XmlGeneratorParams>();
            }
            catch
            { }

            // Any failure, or a config without an /XmlGeneratorParams element, gives a
            // default-constructed params object, never null.
            return result ?? new XmlGeneratorParams();
        }

        // Returns the last three XPath steps without their prefixes, joined with '/'.
        private string GetNameWithParent(string xPath)
        {
            List<string> contender = new List<string>();

            // For example, "/p:A/p:B/p:C/p:D" yields "B/C/D".
            foreach (var node in xPath.Split('/').Reverse().Take(3).Reverse())
            {
                // Each step keeps the text after its first colon, which is why XPath steps are
                // expected to carry a prefix.
                var split = node.Split(':');
                contender.Add(split[1]);
            }

            return string.Join("/", contender);
        }
    }
}

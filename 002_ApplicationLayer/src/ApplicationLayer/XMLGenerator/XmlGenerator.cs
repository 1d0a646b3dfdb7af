/*
 * Builds an instance tree from a compiled schema set and writes a whole XML document or
 * single-element fragments from it. The constructor gathers namespace prefixes from the schemas.
 * ApplyParams loads exclusion patterns, proposed values, suggested choices and occurrence
 * thresholds, and discards any tree already built. ProcessSchemaSet finds the root and builds
 * elements and groups recursively through BuildElement and BuildParticle. Write walks the tree,
 * repeating each node Occurs times and emitting required attributes and each element's generated
 * text. Step adds prefixes for namespaces that lack one while the tree is built, and writing uses
 * the same list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;

namespace PrilaDex.JPK_SF.ApplicationLayer.XMLGenerator
{
    /// <summary>
    /// Generator dokumentu Xml ze schematu: buduje drzewo instancji (elementy i grupy schematu w kolejności dokumentu)
    /// i zapisuje z niego dokument z wartościami przykładowymi lub proponowanymi.
    /// Z grupy wyboru powstaje możliwość wskazana w SuggestedChoices (klucz: nazwa elementu zawierającego wybór lub jego typu),
    /// w przeciwnym razie pierwsza; elementy opcjonalne powstają, o ile nie wykluczają ich wzorce DoNotProcessElements.
    /// </summary>
    public class XmlGenerator : IDisposable
    {
        private const string XmlnsNs = "http://www.w3.org/2000/xmlns/";

        private XmlSchemaSet schemaSet;
        private XmlQualifiedName rootName;
        private readonly bool generateValues;
        /// <summary>
        /// Prefix and namespace pairs in first-seen order. Lookups by namespace take the first pair
        /// with that namespace.
        /// </summary>
        private readonly List<XmlQualifiedName> namespaces = new List<XmlQualifiedName>();
        private List<Regex> doNotProcess = new List<Regex>();
        private List<Regex> doNotProcessChildren = new List<Regex>();
        private List<ProposedValue> proposedValues = new List<ProposedValue>();
        private readonly List<InstanceElement> found = new List<InstanceElement>();
        /// <summary>
        /// Set only while ProcessSchemaSet runs and cleared afterwards, so building through
        /// GetElement never adds to FoundElements.
        /// </summary>
        private Func<InstanceGroup, bool> search;

        public XmlGenerator(XmlSchemaSet schemaSet, XmlQualifiedName rootElement, bool generateValues = true)
        {
            this.schemaSet = schemaSet;
            this.rootName = rootElement ?? XmlQualifiedName.Empty;
            this.generateValues = generateValues;

            foreach (XmlSchema schema in schemaSet.Schemas())
            {
                foreach (var qn in schema.Namespaces.ToArray())
                {
                    // The default prefix and the reserved xml and xmlns prefixes are skipped. Only
                    // the first binding of each prefix across all schemas is kept.
                    if (!string.IsNullOrEmpty(qn.Name) && qn.Name != "xml" && qn.Name != "xmlns" && !namespaces.Any(n => n.Name == qn.Name))
                        namespaces.Add(qn);
                }
            }
        }

        #region Properties

        /// <summary>Element główny drzewa instancji (po ProcessSchemaSet)</summary>
        public InstanceElement InstanceRoot { get; private set; }

        /// <summary>Prefiksy (Name) i przestrzenie nazw (Namespace) dokumentu</summary>
        public IEnumerable<XmlQualifiedName> Namespaces => namespaces;

        /// <summary>Głębokość, do której TracedElements zwraca elementy</summary>
        public int MaxTraceDepth { get; set; }

        public List<string> OptionalDirectElementPaths { get; set; } = new List<string>();

        /// <summary>Drzewo zawiera wszystkie możliwości każdego wyboru</summary>
        public bool GenerateAllChoices { get; set; }

        /// <summary>GetElementXMLText zapisuje także opcjonalne elementy złożone</summary>
        public bool WriteOptionalComplexElements { get; set; }

        /// <summary>Wzorce elementów zapisywanych bez wartości</summary>
        public List<string> DoNotGenerateValueElements { get; } = new List<string>();

        /// <summary>Elementy (element/...) z wyborem, dla których drzewo zawiera wszystkie możliwości (zapisywana jest jedna)</summary>
        public List<string> GenerateAllChoicesForElements { get; } = new List<string>();

        /// <summary>
        /// Keys are owner element names or type names, with an empty key for entries that have no
        /// SchemaParent. Values are patterns matched against the local names in a choice's
        /// alternatives.
        /// </summary>
        public Dictionary<string, Regex[]> SuggestedChoices { get; } = new Dictionary<string, Regex[]>();

        /// <summary>Liczba wystąpień elementu o danej nazwie</summary>
        public List<Tuple<string, int>> ElementThresholds { get; } = new List<Tuple<string, int>>();

        /// <summary>
        /// The root has Depth 0, so MaxTraceDepth 0 returns only the root. A new list is built on
        /// every read.
        /// </summary>
        public IEnumerable<InstanceElement> TracedElements =>
            AllElements().Where(e => e.Depth <= MaxTraceDepth).ToList();

        /// <summary>Elementy spełniające warunek ProcessSchemaSet(Func)</summary>
        public IEnumerable<InstanceElement> FoundElements => found;

        #endregion

        /// <summary>Wzorce elementów pomijanych przy budowie drzewa i przy zapisie elementów podrzędnych</summary>
        public void SetDoNotProcessElements(IEnumerable<string> patterns)
        {
            // Patterns are compiled once here and matched with IsMatch against local names. An
            // unanchored pattern matches substrings, so "Kwota" also matches "KwotaA".
            doNotProcess = (patterns ?? Enumerable.Empty<string>()).Select(p => new Regex(p)).ToList();
        }

        /// <summary>Wzorce elementów, których treści się nie rozwija</summary>
        public void SetDoNotProcessChildrenElements(IEnumerable<string> patterns)
        {
            doNotProcessChildren = (patterns ?? Enumerable.Empty<string>()).Select(p => new Regex(p)).ToList();
        }

        public void ApplyParams(XmlGeneratorParams generatorParams)
        {
            SetDoNotProcessElements(generatorParams.DoNotProcessElements);
            SetDoNotProcessChildrenElements(generatorParams.DoNotProcessChildrenElements);
            DoNotGenerateValueElements.Clear();
            DoNotGenerateValueElements.AddRange(generatorParams.DoNotGenerateValueElements);
            GenerateAllChoicesForElements.Clear();
            GenerateAllChoicesForElements.AddRange(generatorParams.GenerateAllChoicesForElements);
            proposedValues = generatorParams.ElementsProposedValues.ToList();

            SuggestedChoices.Clear();
            // Entries with an empty Choice are ignored. Entries sharing a SchemaParent are merged
            // into one array, and each call rebuilds the dictionary.
            foreach (var g in generatorParams.ChoiceElements.Where(c => !string.IsNullOrEmpty(c.Choice)).GroupBy(c => c.SchemaParent ?? string.Empty))
                SuggestedChoices[g.Key] = g.Select(c => new Regex(c.Choice)).ToArray();

            ElementThresholds.Clear();
            ElementThresholds.AddRange(generatorParams.ElementThresholds.Select(et => Tuple.Create(et.ElementName, et.Threshold)));

            // A root given in the constructor takes precedence. A name taken from the parameters
            // has no namespace, so FindRoot accepts it in any namespace.
            if (rootName.IsEmpty && !string.IsNullOrEmpty(generatorParams.RootElement))
                rootName = new XmlQualifiedName(generatorParams.RootElement);

            // Clearing the tree makes the next WriteXml rebuild it with the new parameters.
            InstanceRoot = null;
        }

        public void ProcessSchemaSet()
        {
            ProcessSchemaSet(null);
        }

        /// <summary>Buduje drzewo instancji; elementy spełniające warunek trafiają do FoundElements</summary>
        public void ProcessSchemaSet(Func<InstanceGroup, bool> match)
        {
            found.Clear();
            search = match;
            var root = FindRoot();
            // A parent depth of -1 gives the root Depth 0. The null parent exempts the root from
            // every exclusion rule in BuildElement.
            InstanceRoot = root == null ? null : BuildElement(root, root, null, string.Empty, -1, true, new List<XmlSchemaType>(), false);
            search = null;
        }

        public void WriteXml(XmlWriter writer)
        {
            if (InstanceRoot == null)
                ProcessSchemaSet();

            writer.WriteStartDocument();
            Write(writer, InstanceRoot, namespaces, false);
            writer.WriteEndDocument();
            writer.Flush();
        }

        /// <summary>Tekst Xml jednego wystąpienia elementu, z deklaracjami przestrzeni nazw</summary>
        public string GetElementXMLText(InstanceElement element)
        {
            // Collects the namespaces of the element and all its descendant elements, so the
            // fragment declares only prefixes it may need. This includes descendants that are
            // later skipped while writing.
            var used = new[] { element }.Concat(element.Descendants().OfType<InstanceElement>()).Select(e => e.QualifiedName.Namespace).Distinct().ToList();
            using (var sw = new StringWriter())
            {
                using (var writer = XmlWriter.Create(sw, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    var occurs = element.Occurs;
                    // Occurs is forced to 1 so exactly one occurrence is written, even when the
                    // tree holds 0 or several. The finally block restores it if writing throws.
                    element.Occurs = 1;
                    try
                    {
                        Write(writer, element, namespaces.Where(n => used.Contains(n.Namespace)), !WriteOptionalComplexElements);
                    }
                    finally
                    {
                        element.Occurs = occurs;
                    }
                }

                return sw.ToString();
            }
        }

        /// <summary>Nowe (nie dołączone do drzewa) wystąpienie elementu schematu, w miejscu, które element zajmuje w drzewie</summary>
        public InstanceElement GetElement(XmlSchemaElement schemaElement, bool requiredOnly)
        {
            var existing = AllElements().FirstOrDefault(e => e.SchemaElement == schemaElement);
            // The parent path is the existing XPath minus its last step. An element not in the
            // tree gets an empty path and parent depth -1, so it is built like a root.
            var parentPath = existing == null ? string.Empty : existing.XPath.Substring(0, Math.Max(0, existing.XPath.LastIndexOf('/')));
            // The Parent reference is set, but the result is not added to that parent's children.
            // Required defaults to true when no tree element exists, so requiredOnly still keeps
            // it.
            return BuildElement(existing?.Particle ?? schemaElement, schemaElement, existing?.Parent, parentPath,
                (existing?.Depth ?? 0) - 1, existing?.Required ?? true, new List<XmlSchemaType>(), requiredOnly);
        }

        public void Dispose()
        {
            InstanceRoot = null;
            found.Clear();
            schemaSet = null;
        }

        #region Building

        private IEnumerable<InstanceElement> AllElements()
        {
            return InstanceRoot == null ? Enumerable.Empty<InstanceElement>() : new[] { InstanceRoot }.Concat(InstanceRoot.Descendants().OfType<InstanceElement>());
        }

        // element globalny nieużywany przez inne elementy (lub wskazany w konstruktorze/parametrach)
        private XmlSchemaElement FindRoot()
        {
            var globals = schemaSet.GlobalElements.Values.Cast<XmlSchemaElement>().ToList();
            if (!rootName.IsEmpty)
                return globals.FirstOrDefault(e => e.QualifiedName.Name == rootName.Name && (rootName.Namespace.Length == 0 || e.QualifiedName.Namespace == rootName.Namespace));

            // For auto-detection, element particles are gathered from the types of global
            // elements, from global complex types and from named groups. Only ref particles carry
            // a RefName, so a global element used by reference counts as nested. The first
            // unreferenced global with complex type becomes the root.
            var particles = globals.Select(e => e.ElementSchemaType).Concat(schemaSet.GlobalTypes.Values.Cast<XmlSchemaType>())
                .OfType<XmlSchemaComplexType>().SelectMany(ContentParticles)
                .Concat(schemaSet.Schemas().Cast<XmlSchema>().SelectMany(s => s.Groups.Values.Cast<XmlSchemaGroup>()).Select(g => (XmlSchemaParticle)g.Particle));
            var referenced = new HashSet<XmlQualifiedName>(particles.SelectMany(DeclaredElements).Select(e => e.RefName));
            return globals.FirstOrDefault(e => e.ElementSchemaType is XmlSchemaComplexType && !referenced.Contains(e.QualifiedName));
        }

        private InstanceElement BuildElement(XmlSchemaParticle particle, XmlSchemaElement element, InstanceGroup parent, string parentPath, int parentDepth,
            bool required, List<XmlSchemaType> stack, bool requiredOnly)
        {
            var name = element.QualifiedName;
            var type = element.ElementSchemaType as XmlSchemaComplexType;
            // Non-root elements are skipped when their name matches a doNotProcess pattern, when
            // only required elements are wanted and this one is optional, or when they are
            // optional and their complex type is already on the stack. The last rule stops endless
            // recursion through recursive types.
            if (parent != null && (Matches(doNotProcess, name.Name) || (requiredOnly && !required) || (!required && stack.Contains(type))))
                return null;

            var ie = new InstanceElement(particle, element, parent, (parentPath.Length > 0 ? parentPath + "/" : string.Empty) + Step(name), parentDepth + 1, required);
            var threshold = ElementThresholds.FirstOrDefault(et => et.Item1 == name.Name)?.Item2 ?? 0;
            var min = (int)Math.Min(particle.MinOccurs, 1000);
            // Occurrence count examples: minOccurs 0 and no threshold gives max(0, min(1,
            // MaxOccurs)) = 1. A threshold of 5 with maxOccurs 3 gives 3. minOccurs 2 without a
            // threshold gives 2. minOccurs is capped at 1000, and only the first threshold with
            // the same local name applies.
            ie.Occurs = Math.Max(min, Math.Min(threshold > 0 ? threshold : Math.Max(1, min), ie.MaxOccurs));

            if (search != null && search(ie))
                found.Add(ie);

            // Content is expanded only for complex types not matched by doNotProcessChildren and
            // below 64 nested types. Pushing and popping keeps the stack equal to the current
            // path.
            if (type != null && !Matches(doNotProcessChildren, name.Name) && stack.Count < 64)
            {
                stack.Add(type);
                foreach (var p in ContentParticles(type))
                    BuildParticle(p, ie, ie, true, stack, requiredOnly);
                stack.RemoveAt(stack.Count - 1);
            }

            return ie;
        }

        private void BuildParticle(XmlSchemaParticle particle, InstanceGroup parent, InstanceElement owner, bool required, List<XmlSchemaType> stack, bool requiredOnly)
        {
            var groupRef = particle as XmlSchemaGroupRef;
            if (groupRef != null)
            {
                // A group reference adds no node of its own. Its content is required only if the
                // reference itself has minOccurs above 0.
                BuildParticle(groupRef.Particle, parent, owner, required && groupRef.MinOccurs > 0, stack, requiredOnly);
                return;
            }

            var element = particle as XmlSchemaElement;
            if (element != null)
            {
                // A ref is resolved to its global declaration for name and type, while the local
                // particle is kept for occurrence counts. Path and depth come from the owning
                // element, so groups add no path steps.
                var declaration = element.RefName.IsEmpty ? element : (XmlSchemaElement)schemaSet.GlobalElements[element.RefName];
                var child = BuildElement(element, declaration, parent, owner.XPath, owner.Depth, required && element.MinOccurs > 0, stack, requiredOnly);
                if (child != null)
                    parent.AddChild(child);
                return;
            }

            var group = particle as XmlSchemaGroupBase;
            if (group == null || group.Items.Count == 0)
                return;

            // A group is written at least once, even with minOccurs 0, and at most 1000 times.
            var node = new InstanceGroup(group, parent) { Occurs = Math.Max(1, (int)Math.Min(group.MinOccurs, 1000)) };
            required &= group.MinOccurs > 0;
            var items = group.Items.Cast<XmlSchemaParticle>().ToList();
            var choice = group as XmlSchemaChoice;
            if (choice == null)
            {
                foreach (var item in items)
                    BuildParticle(item, node, owner, required, stack, requiredOnly);
            }
            else
            {
                Regex[] suggested;
                // Suggestions are looked up by the owner's element name, then by its type name.
                // Anonymous types have an empty name, so entries without SchemaParent apply to
                // owners with anonymous types.
                if (!SuggestedChoices.TryGetValue(owner.QualifiedName.Name, out suggested))
                    SuggestedChoices.TryGetValue(owner.SchemaElement.ElementSchemaType.QualifiedName.Name, out suggested);
                // Selection order: the first alternative whose element names match a suggested
                // pattern, then the first not wholly excluded by doNotProcess, then the first. For
                // example, with (A | B), A excluded and no suggestion, B is chosen.
                var selected = items.FirstOrDefault(a => suggested != null && Names(a).Any(n => suggested.Any(r => r.IsMatch(n))))
                    ?? items.FirstOrDefault(a => !Names(a).All(n => Matches(doNotProcess, n))) ?? items[0];
                // All alternatives are built when the global flag is set, or when the owner's name
                // equals the first segment of a GenerateAllChoicesForElements entry.
                var all = GenerateAllChoices || GenerateAllChoicesForElements.Any(x => x.Split('/')[0] == owner.QualifiedName.Name);
                foreach (var item in all ? items : new List<XmlSchemaParticle> { selected })
                {
                    var before = node.NoOfChildren;
                    // Alternatives of a multi-item choice are built as optional. Nodes added for
                    // non-selected alternatives get Occurs 0, so they stay in the tree but are not
                    // written.
                    BuildParticle(item, node, owner, required && items.Count == 1, stack, requiredOnly);
                    for (var i = before; item != selected && i < node.NoOfChildren; i++)
                        node.GetChild(i).Occurs = 0;
                }
            }

            // A group whose content was entirely excluded is not attached.
            if (node.NoOfChildren > 0)
                parent.AddChild(node);
        }

        private string Step(XmlQualifiedName name)
        {
            if (string.IsNullOrEmpty(name.Namespace))
                return name.Name;
            var prefix = namespaces.FirstOrDefault(n => n.Namespace == name.Namespace);
            // A namespace without a prefix gets "ns" plus the current count; with three known
            // pairs it becomes "ns3". Adding it here lets Write reuse the same prefix.
            if (prefix == null)
                namespaces.Add(prefix = new XmlQualifiedName("ns" + namespaces.Count, name.Namespace));
            return prefix.Name + ":" + name.Name;
        }

        private static bool Matches(IEnumerable<Regex> patterns, string name)
        {
            return patterns.Any(r => r.IsMatch(name));
        }

        /// <summary>Cząstki treści typu złożonego (z treścią typu bazowego przy rozszerzeniu)</summary>
        internal static IEnumerable<XmlSchemaParticle> ContentParticles(XmlSchemaComplexType type)
        {
            var extension = type.ContentModel?.Content as XmlSchemaComplexContentExtension;
            var restriction = type.ContentModel?.Content as XmlSchemaComplexContentRestriction;
            var result = new List<XmlSchemaParticle>();
            // With extension, the base content comes first (recursively) and then the extension
            // particle, following XSD's rule that derived content follows base content. A
            // restriction replaces the content entirely.
            if (extension != null)
            {
                var baseType = type.BaseXmlSchemaType as XmlSchemaComplexType;
                if (baseType != null)
                    result.AddRange(ContentParticles(baseType));
                result.Add(extension.Particle);
            }
            else
                result.Add(restriction != null ? restriction.Particle : type.Particle);

            return result.Where(p => p != null);
        }

        /// <summary>Pierwszy element cząstki (element wprost albo pierwszy element grupy)</summary>
        internal static XmlSchemaElement FirstElement(XmlSchemaObject particle)
        {
            return DeclaredElements(particle as XmlSchemaParticle).FirstOrDefault();
        }

        private static IEnumerable<XmlSchemaElement> DeclaredElements(XmlSchemaParticle particle)
        {
            if (particle is XmlSchemaElement)
                return new[] { (XmlSchemaElement)particle };
            var group = particle as XmlSchemaGroupBase;
            // Nested groups are flattened in order. A group reference is not a group base, so it
            // yields no elements here.
            return group == null ? Enumerable.Empty<XmlSchemaElement>() : group.Items.Cast<XmlSchemaParticle>().SelectMany(DeclaredElements);
        }

        private static IEnumerable<string> Names(XmlSchemaParticle particle)
        {
            return DeclaredElements(particle).Select(e => e.QualifiedName.Name);
        }

        #endregion

        #region Writing

        private void Write(XmlWriter writer, InstanceGroup node, IEnumerable<XmlQualifiedName> declarations, bool skipOptionalComplex)
        {
            // Occurs 0 writes nothing, children included. Group nodes emit no tags, only their
            // children, repeated Occurs times.
            for (var k = 0; k < node.Occurs; k++)
            {
                var ie = node as InstanceElement;
                if (ie != null)
                {
                    var name = ie.QualifiedName;
                    // The prefix comes from the first pair with that namespace. Namespace
                    // declarations go only on the top element, because children are written with
                    // null.
                    writer.WriteStartElement(namespaces.FirstOrDefault(n => n.Namespace == name.Namespace)?.Name, name.Name, name.Namespace);
                    foreach (var ns in declarations ?? Enumerable.Empty<XmlQualifiedName>())
                        writer.WriteAttributeString("xmlns", ns.Name, XmlnsNs, ns.Namespace);
                    WriteAttributes(writer, ie);
                    if (ie.ValueGenerator != null)
                        writer.WriteString(Value(ie));
                }

                foreach (var child in node.children.ToList())
                {
                    var childElement = child as InstanceElement;
                    // doNotProcess is applied again at write time. In fragment mode, optional
                    // elements without a generator are skipped, while optional text elements are
                    // still written.
                    if (childElement != null && (Matches(doNotProcess, childElement.QualifiedName.Name) ||
                        (skipOptionalComplex && !childElement.Required && childElement.ValueGenerator == null)))
                        continue;
                    Write(writer, child, null, skipOptionalComplex);
                }

                if (ie != null)
                    writer.WriteEndElement();
            }
        }

        private void WriteAttributes(XmlWriter writer, InstanceElement ie)
        {
            var type = ie.SchemaElement.ElementSchemaType as XmlSchemaComplexType;
            if (type == null)
                return;
            foreach (var attribute in type.AttributeUses.Values.Cast<XmlSchemaAttribute>().Where(a => a.Use == XmlSchemaUse.Required))
            {
                var name = attribute.QualifiedName;
                // Only required attributes are written. The value is the fixed value, else the
                // default, else a generated one.
                var value = attribute.FixedValue ?? attribute.DefaultValue ?? new ValueGenerator(attribute.AttributeSchemaType).Generate(name.Name);
                writer.WriteAttributeString(namespaces.FirstOrDefault(n => n.Namespace == name.Namespace)?.Name, name.Name, name.Namespace, value);
            }
        }

        private string Value(InstanceElement ie)
        {
            var name = ie.QualifiedName.Name;
            if (ie.SchemaElement.FixedValue != null)
                return ie.SchemaElement.FixedValue;
            // A fixed value is returned even when generateValues is false. These patterns are
            // compiled again on every call.
            if (!generateValues || Matches(DoNotGenerateValueElements.Select(p => new Regex(p)), name))
                return string.Empty;

            // Prefixes are stripped from each step; a step without a colon stays whole because
            // IndexOf gives -1. For example, "tns:Bilans/dtsf:Naglowek/dtsf:OkresOd" becomes
            // "Bilans/Naglowek/OkresOd", which matches Name "OkresOd" or "Naglowek/OkresOd" but
            // not "kresOd".
            var path = string.Join("/", ie.XPath.Split('/').Select(s => s.Substring(s.IndexOf(':') + 1)));
            // The last matching entry wins, so later proposed values override earlier ones.
            var proposed = proposedValues.LastOrDefault(p => path == p.Name || path.EndsWith("/" + p.Name));
            if (proposed != null)
                return ie.ValueGenerator.Propose(proposed.Value);

            // The schema default comes before a generated value.
            return ie.SchemaElement.DefaultValue ?? ie.ValueGenerator.Generate(name);
        }

        #endregion
    }
}

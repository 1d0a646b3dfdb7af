/*
 * Builds a tree of serializer nodes from XSD schema text held in resources, then writes an object
 * graph as prefixed XML text by walking that tree. Each node keeps its children in Elements and
 * its fixed attribute values in Attributes. The root also holds Types, a lookup of named simple
 * types filled by ReadSimpleType. A subclass must set the namespaces, the reader and the schema
 * name, and load Types before the element readers run, because SetElementType resolves types
 * through the root's Types while reading. Serialize matches each child node to a public field of
 * the data object by name, through the root reader's alias table, and recurses into it.
 */
using PrilaDex.JPK.ApplicationLayer.Domain;
using PrilaDex.JPK.ApplicationLayer.Serializers.Dictionaries;
using PrilaDex.JPK.ApplicationLayer.Serializers.Enums;
using PrilaDex.JPK.ApplicationLayer.Serializers.Models;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace PrilaDex.JPK.ApplicationLayer.Serializers
{
    public class JpkSerializer
    {
        protected const string xsdPrefix = "xsd";
        protected const string tnsPrefix = "tns";
        protected const string etdPrefix = "etd";
        /// <summary>
        /// Resource key of the main schema. It stays empty until a subclass's SetSchemaName runs,
        /// and ReadElements and ReadNaglowek load their schema from it.
        /// </summary>
        protected string schemaName;

        private string xsdNamespace;
        public string XsdNamespace
        {
            get { return xsdNamespace; }
            protected set { xsdNamespace = value; }
        }

        private string tnsNamespace;
        public string TnsNamespace
        {
            get { return tnsNamespace; }
            protected set { tnsNamespace = value; }
        }

        private string etdNamespace;
        public string EtdNamespace
        {
            get { return etdNamespace; }
            protected set { etdNamespace = value; }
        }

        public string Name;
        public string SchemaType;
        public string Value;

        /// <summary>
        /// Keyed by element name. Serialize emits children in the order this dictionary enumerates
        /// them.
        /// </summary>
        public Dictionary<string, JpkSerializer> Elements = new Dictionary<string, JpkSerializer>();
        public Dictionary<string, string> Attributes = new Dictionary<string, string>();
        /// <summary>
        /// Filled only on the root. Keys carry a prefix such as "etd:" or "tns:", so they can match
        /// the type attribute text used in the schema.
        /// </summary>
        public Dictionary<string, JpkSerializer> Types = new Dictionary<string, JpkSerializer>();

        public string Prefix;
        public bool IsNullable;
        public JpkTemplateReader jpkReader;
        /// <summary>
        /// Element names that count as optional. SetElementNullableProperty consults only the
        /// nearest ancestor whose list is non-empty.
        /// </summary>
        protected List<string> NullableElements = new List<string>();
        public JpkSerializer Parent;

        public JpkSimpleType JpkType;

        /// <summary>
        /// Every node starts as non-nullable with JpkType Empty; ReadElement and SetElementType
        /// then refine these from the schema.
        /// </summary>
        public JpkSerializer(JpkSerializer parent, string prefix = tnsPrefix)
        {
            Parent = parent;
            JpkType = JpkSimpleType.Empty;
            Prefix = prefix;
            IsNullable = false;
        }

        protected virtual void CreateJpkReader(JpkSchemaParams jpkSchemaParams) => jpkReader = null;

        protected virtual void SetSchemaName() => schemaName = "";

        /// <summary>
        /// Any subclass that calls ReadElements must override this to give the XPath that selects
        /// the top-level elements.
        /// </summary>
        protected virtual string GetXmlSchematStructurePath() { throw new NotImplementedException(); }

        /// <summary>
        /// Default resource key of the structures schema that ReadPodmiot loads.
        /// </summary>
        protected virtual string GetXmlPodmiotStrukturaDanych() => "StrukturyDanych_5_0";


        /// <summary>
        /// Walks up from this node to the first node with a non-empty NullableElements list and
        /// checks only that list. For example, if only the root lists "Email", a leaf named Email
        /// becomes nullable. It never resets IsNullable to false.
        /// </summary>
        private void SetElementNullableProperty()
        {
            JpkSerializer p = this;
            while (p != null && p.NullableElements.Count == 0)
            {
                p = p.Parent;
            }

            if (p != null && p.NullableElements.Contains(Name))
            {
                IsNullable = true;
            }
        }

        /// <summary>
        /// Returns null rather than throwing for a name that is not a direct child.
        /// </summary>
        public JpkSerializer GetElement(string name)
        {
            if (!Elements.ContainsKey(name))
            {
                return null;
            }
            return Elements[name];
        }

        /// <summary>
        /// Returns an empty string when no direct child has that name.
        /// </summary>
        public string Serialize(string elementName, Object dataObject)
        {
            JpkSerializer e = GetElement(elementName);
            if (e != null)
            {
                return e.Serialize(dataObject);
            }

            return "";
        }

        /// <summary>
        /// Produces "&lt;prefix:Name attrs&gt;content&lt;/prefix:Name&gt;" or an empty string when
        /// an optional element has nothing to write. Attribute values come from fixed schema values
        /// and are written as stored.
        /// </summary>
        public string Serialize(Object dataObject)
        {            
            StringBuilder singleElement = new StringBuilder();
            StringBuilder manyElement = new StringBuilder();
            StringBuilder Attributes = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in this.Attributes)
            {
                Attributes.Append(string.Format(" {0}=\"{1}\"", pair.Key, pair.Value));
            }
            singleElement.Append($"<{Prefix}:{Name}{Attributes.ToString()}>");

            if (Elements.Count > 0)
            {
                // Each child is looked up as a public field of dataObject, under the alias that
                // the root's reader gives for the child's name. Children with no such field, or
                // with a null value, are skipped.
                foreach (KeyValuePair<string, JpkSerializer> element in Elements)
                {
                    // The alias table lives on the root's jpkReader, so the lookup goes through
                    // GetRoot.
                    var fieldName = GetRoot().GetAlias(element.Value.Name);
                    FieldInfo field = dataObject.GetType().GetField(fieldName);

                    if (field != null)
                    {
                        Object item = field.GetValue(dataObject);

                        if (item != null)
                        {
                            manyElement.Append(element.Value.Serialize(item));
                        }
                    }
                }
                // An optional complex element with no serialized children returns empty so that
                // the parent omits it. A required one is still written as an empty pair of tags.
                if (manyElement.Length == 0 && IsNullable)
                    return String.Empty;
                else
                    singleElement.Append(manyElement.ToString());
            }
            else
            {
                string Content;

                // A fixed Value, taken from a schema enumeration, wins over the data. Otherwise
                // the data object is converted according to JpkType.
                if (string.IsNullOrEmpty(Value))
                {
                    // Nullability is resolved here, just before formatting, because the flag feeds
                    // the decimal formatting call and the empty-content checks below.
                    SetElementNullableProperty();
                    switch (JpkType)
                    {
                        case JpkSimpleType.Decimal:
                            // The cast requires the field to hold a boxed decimal; any other boxed
                            // type throws InvalidCastException.
                            Content = XmlValue.Get((decimal)dataObject, !IsNullable, false);
                            break;
                        case JpkSimpleType.Date:
                            Content = XmlValue.Get((DateTime)dataObject);
                            break;
                        default:
                            Content = XmlValue.Get(dataObject.ToString());
                            if (!String.IsNullOrEmpty(Content))
                            {
                                // XText.ToString escapes markup characters such as < and & in the
                                // data text.
                                Content = new XText(Content).ToString();
                            }
                            // Only required String elements get the literal "BRAK" when empty.
                            // Other types with empty content still produce an empty element.
                            if (JpkType == JpkSimpleType.String && String.IsNullOrEmpty(Content) && !IsNullable)
                            {
                                Content = "BRAK";
                            }
                            break;
                    }
                }
                else
                {
                    Content = Value;
                }
                // Empty optional leaves are omitted rather than written as empty tags.
                if (String.IsNullOrEmpty(Content) && IsNullable)
                    return String.Empty;
                else
                    singleElement.Append(Content);
            }
            singleElement.Append($"</{Prefix}:{Name}>");
            return singleElement.ToString();
        }

        /// <summary>
        /// Loads the main schema resource and reads every node matched by the subclass XPath as a
        /// child of this node. XsdNamespace must already be set, or AddNamespace receives null and
        /// throws.
        /// </summary>
        public void ReadElements()
        {
            string schemaXml = SerializerResource.ResourceManager.GetString(schemaName);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(schemaXml);

            XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(doc.NameTable);
            xmlnsManager.AddNamespace(xsdPrefix, XsdNamespace);

            XmlNodeList xmlElements = doc.SelectNodes(GetXmlSchematStructurePath(), xmlnsManager);
            foreach (XmlNode xmlNode in xmlElements)
            {
                // The new node adds itself to this.Elements inside ReadElement.
                JpkSerializer element = new JpkSerializer(this, tnsPrefix);
                element.ReadElement(xmlNode, this, xmlnsManager);
            }
        }

        /// <summary>
        /// Registers this node in parent.Elements, then either recurses into child elements or
        /// resolves a simple type. A preset Name wins over the schema name attribute, which is how
        /// ReadPodmiot and ReadNaglowek name complex types. A name already present in the parent is
        /// not replaced, so the first node read under that name is kept.
        /// </summary>
        public void ReadElement(XmlNode xmlMainNode, JpkSerializer parent, XmlNamespaceManager nsmgr)
        {
            bool isComplexType = true;
            XmlNode nameNode = xmlMainNode.Attributes.GetNamedItem("name");

            if (nameNode != null)
            {
                if (String.IsNullOrEmpty(Name))
                {
                    Name = nameNode.Value;
                }
                if (!parent.Elements.ContainsKey(Name))
                {
                    parent.Elements.Add(Name, this);
                }
            }

            XmlNode minOccursNode = xmlMainNode.Attributes.GetNamedItem("minOccurs");
            // Only minOccurs="0" marks the node optional. A missing or non-numeric minOccurs
            // leaves the default of false.
            if (minOccursNode != null && int.TryParse(minOccursNode.Value, out int minOccurs) && minOccurs == 0)
            {
                IsNullable = true;
            }

            // Only the first attribute directly under the inline complexType is taken, and only
            // when it has a fixed value.
            XmlNode xAttributeNode = xmlMainNode.SelectSingleNode("xsd:complexType/xsd:attribute", nsmgr);

            if (xAttributeNode != null)
            {
                XmlNode attributeName = xAttributeNode.Attributes.GetNamedItem("name");
                XmlNode attributeValue = xAttributeNode.Attributes.GetNamedItem("fixed");

                if (attributeName != null && attributeValue != null)
                {
                    Attributes.Add(attributeName.Value, attributeValue.Value);
                }
            }

            // Where children get registered. It differs from this only for a sequence node.
            JpkSerializer mainElement = this;
            XmlNodeList xmlSiblingsList;

            if (xmlMainNode.LocalName.CompareTo("complexType") == 0)
            {
                // A named complexType, as passed in by ReadNaglowek and ReadPodmiot, contributes
                // its sequence elements as children of this node.
                xmlSiblingsList = xmlMainNode.SelectNodes("xsd:sequence/xsd:element", nsmgr);
            }
            else if (xmlMainNode.LocalName.CompareTo("sequence") == 0)
            {
                // A nested sequence has no element of its own, so its elements are attached to the
                // parent and the sequence is flattened into the enclosing element.
                xmlSiblingsList = xmlMainNode.SelectNodes("xsd:element", nsmgr);
                mainElement = parent;
            }
            else
            {
                // Children come from the inline complexType: sequence elements, nested sequences
                // (handled by the branch above), and choice members. Every option of a choice
                // becomes a child, and the data object's non-null fields decide which ones are
                // written.
                xmlSiblingsList = xmlMainNode.SelectNodes("xsd:complexType/xsd:sequence/xsd:element | xsd:complexType/xsd:sequence/xsd:sequence | xsd:complexType/xsd:sequence/xsd:choice/xsd:sequence/xsd:element | xsd:complexType/xsd:sequence/xsd:choice/xsd:element", nsmgr);

                // No children means a leaf, whose type is resolved instead of recursing.
                if (xmlSiblingsList.Count == 0)
                {
                    isComplexType = false;
                }
            }

            if (isComplexType)
            {
                foreach (XmlNode node in xmlSiblingsList)
                {
                    // The child's Parent is this node, which is used for root lookups, while
                    // mainElement is where the child is registered.
                    JpkSerializer element = new JpkSerializer(this, Prefix);
                    element.ReadElement(node, mainElement, nsmgr);
                }
            }
            else
            {
                SetElementType(xmlMainNode, nsmgr);
            }
        }

        /// <summary>
        /// Builds a "Podmiot1" node from two complex types of the structures schema, the identifier
        /// and the Polish address. Each is read under one prefix, and then only the wrapper's
        /// Prefix is switched to tns. The children created during reading keep the prefix that was
        /// current at that time, for example etd under the identifier. This requires jpkReader to
        /// be set.
        /// </summary>
        public virtual void ReadPodmiot()
        {
            string schemaXml = SerializerResource.ResourceManager.GetString(GetXmlPodmiotStrukturaDanych());

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(schemaXml);
            XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(doc.NameTable);
            xmlnsManager.AddNamespace(xsdPrefix, XsdNamespace);

            // It is registered under the key "Podmiot" but named "Podmiot1". Serialize looks
            // fields up by Name, so the data object needs a field matching the alias of
            // "Podmiot1".
            var podmiot1 = new JpkSerializer(this) { Name = "Podmiot1" };
            XmlNode node = doc.SelectSingleNode("/xsd:schema/xsd:complexType[@name='TIdentyfikatorOsobyNiefizycznej1']", xmlnsManager);
            JpkSerializer identyfikatorPodmiotu = new JpkSerializer(podmiot1, etdPrefix) { Name = "IdentyfikatorPodmiotu" };
            identyfikatorPodmiotu.ReadElement(node, podmiot1, xmlnsManager);
            identyfikatorPodmiotu.Prefix = tnsPrefix;

            node = doc.SelectSingleNode("/xsd:schema/xsd:complexType[@name='TAdresPolski']", xmlnsManager);
            JpkSerializer adresPodmiotu = new JpkSerializer(podmiot1, jpkReader.SchemaVersion == 1 ? etdPrefix : tnsPrefix) { Name = "AdresPodmiotu" };
            adresPodmiotu.ReadElement(node, podmiot1, xmlnsManager);
            adresPodmiotu.Prefix = tnsPrefix;

            Elements.Add("Podmiot", podmiot1);
        }

        /// <summary>
        /// Builds the subject by hand with three string leaves and no schema read. Only Email is
        /// optional, so an empty NIP or PelnaNazwa is written as "BRAK" unless NullableElements
        /// marks it.
        /// </summary>
        public virtual void ReadShortPodmiot()
        {
            var podmiot1 = new JpkSerializer(this) { Name = "Podmiot1" };
            
            JpkSerializer nip = new JpkSerializer(podmiot1, tnsPrefix) { JpkType = JpkSimpleType.String, Name = "NIP" };
            podmiot1.Elements.Add(nip.Name, nip);

            JpkSerializer pelnaNazwa = new JpkSerializer(podmiot1, tnsPrefix) { JpkType = JpkSimpleType.String, Name = "PelnaNazwa" };
            podmiot1.Elements.Add(pelnaNazwa.Name, pelnaNazwa);

            JpkSerializer email = new JpkSerializer(podmiot1, tnsPrefix) { JpkType = JpkSimpleType.String, Name = "Email", IsNullable = true };
            podmiot1.Elements.Add(email.Name, email);

            Elements.Add("Podmiot", podmiot1);
        }

        /// <summary>
        /// Reads the TNaglowek complex type as a "Naglowek" child of this node.
        /// </summary>
        public virtual void ReadNaglowek()
        {
            string schemaXml = SerializerResource.ResourceManager.GetString(schemaName);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(schemaXml);
            XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(doc.NameTable);
            xmlnsManager.AddNamespace(xsdPrefix, XsdNamespace);

            XmlNode node = doc.SelectSingleNode("/xsd:schema/xsd:complexType[@name='TNaglowek']", xmlnsManager);
            JpkSerializer naglowek = new JpkSerializer(this) { Name = "Naglowek" };
            naglowek.ReadElement(node, this, xmlnsManager);

            // The Value of CelZlozenia is cleared so its content comes from the data object
            // instead of a fixed enumeration value read from the schema.
            JpkSerializer celZlozenia = naglowek.GetElement("CelZlozenia");
            if (celZlozenia != null)
                celZlozenia.Value = null;
        }

        /// <summary>
        /// Handles three cases in order. A type attribute is looked up in the root's Types by its
        /// exact prefixed text. Otherwise an inline simpleContent extension gives the base type and
        /// fixed attributes. Otherwise the first inline enumeration value becomes a fixed Value. A
        /// type not in Types, such as "xsd:decimal" used directly, leaves JpkType Empty, so
        /// Serialize takes its default string branch.
        /// </summary>
        private void SetElementType(System.Xml.XmlNode xmlMainNode, System.Xml.XmlNamespaceManager nsmgr)
        {
            JpkSerializer root = GetRoot();

            XmlNode typeAttribute = xmlMainNode.Attributes.GetNamedItem("type");

            if (typeAttribute != null)
            {
                SchemaType = typeAttribute.Value;
                JpkSerializer type = root.GetType(SchemaType);

                if (type != null)
                {
                    JpkType = type.JpkType;
                    Value = type.Value;
                }
            }
            else
            {
                XmlNode xSimpleExtensionNode = xmlMainNode.SelectSingleNode("xsd:complexType/xsd:simpleContent/xsd:extension", nsmgr);

                if (xSimpleExtensionNode != null)
                {
                    XmlNode xBaseNode = xSimpleExtensionNode.Attributes.GetNamedItem("base");

                    if (xBaseNode != null)
                    {
                        JpkSerializer type = root.GetType(xBaseNode.Value);

                        if (type != null)
                        {
                            JpkType = type.JpkType;
                            Value = type.Value;
                        }
                    }

                    XmlNodeList xAttributeNodes = xSimpleExtensionNode.SelectNodes("xsd:attribute", nsmgr);

                    foreach (XmlNode xAttributeNode in xAttributeNodes)
                    {
                        XmlNode attributeName = xAttributeNode.Attributes.GetNamedItem("name");
                        XmlNode attributeValue = xAttributeNode.Attributes.GetNamedItem("fixed");

                        if (attributeName != null && attributeValue != null)
                        {
                            Attributes.Add(attributeName.Value, attributeValue.Value);
                        }
                    }

                    return;
                }

                // Only the first enumeration is taken, so a restriction with several allowed
                // values fixes the element to the first one.
                xSimpleExtensionNode = xmlMainNode.SelectSingleNode("xsd:simpleType/xsd:restriction/xsd:enumeration", nsmgr);
                if (xSimpleExtensionNode != null)
                {
                    XmlNode xValueNode = xSimpleExtensionNode.Attributes.GetNamedItem("value");
                    Value = xValueNode.Value;
                }
            }
        }

        /// <summary>
        /// Registers each top-level named simpleType that has a restriction base, keyed
        /// "&lt;nameSpace&gt;:&lt;name&gt;", together with its base and its first enumeration
        /// value. When the base is a built-in XSD type, it also copies JpkType and Value to every
        /// already-registered type whose base names this new type. For example, if "tns:A" with
        /// base "tns:B" is registered before "tns:B" with base "xsd:decimal", reading tns:B sets
        /// both to Decimal.
        /// </summary>
        protected void ReadSimpleType(string schema, string nameSpace)
        {
            string schemaXml = SerializerResource.ResourceManager.GetString(schema);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(schemaXml);
            XmlNamespaceManager xmlnsManager = new XmlNamespaceManager(doc.NameTable);
            xmlnsManager.AddNamespace(xsdPrefix, XsdNamespace);

            XmlNodeList nodes = doc.SelectNodes("/xsd:schema/xsd:simpleType", xmlnsManager);

            foreach (XmlNode node in nodes)
            {
                XmlNode nameAttribute = node.Attributes.GetNamedItem("name");
                XmlNode restriction = node.SelectSingleNode("xsd:restriction", xmlnsManager);

                if (nameAttribute != null && restriction != null)
                {
                    XmlNode baseAttribute = restriction.Attributes.GetNamedItem("base");

                    if (baseAttribute != null)
                    {
                        JpkSerializer type = new JpkSerializer(this, tnsPrefix)
                        {
                            Name = $"{nameSpace}:{nameAttribute.Value}",
                            SchemaType = baseAttribute.Value
                        };
                        // Dictionary.Add throws on a repeated key, so each name may appear only
                        // once per prefix.
                        Types.Add(type.Name, type);

                        XmlNode enumeration = restriction.SelectSingleNode("xsd:enumeration", xmlnsManager);

                        if (enumeration != null)
                        {
                            XmlNode valueAttribute = enumeration.Attributes.GetNamedItem("value");
                            type.Value = valueAttribute.Value;
                        }

                        if (JpkTypeChooser.SetJpkType(type))
                        {
                            foreach (JpkSerializer toSet in Types.Values)
                            {
                                if (toSet.SchemaType.CompareTo(type.Name) == 0)
                                {
                                    toSet.JpkType = type.JpkType;
                                    toSet.Value = type.Value;
                                }
                            }
                        }
                    }
                }
            }
        }

        private JpkSerializer GetType(string name)
        {
            if (!Types.ContainsKey(name))
            {
                return null;
            }
            return Types[name];
        }

        /// <summary>
        /// Maps a schema element name to a C# field name through the reader's aliases, or returns
        /// the name unchanged. It needs jpkReader, which only the root has.
        /// </summary>
        private string GetAlias(string name)
        {
            if (this.jpkReader.Aliases.ContainsKey(name))
            {
                return this.jpkReader.Aliases[name];
            }
            return name;
        }

        /// <summary>
        /// Starts from Parent, not from this, so it expects to be called on a node below the root.
        /// </summary>
        private JpkSerializer GetRoot()
        {
            JpkSerializer p = this.Parent;
            while (p.Parent != null)
            {
                p = p.Parent;
            }
            return p;
        }
    }
}

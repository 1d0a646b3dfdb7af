/*
 * Builds an in-memory tree of element descriptions from XSD schema resources and uses it to write
 * data objects as prefixed XML text. JPK_VAT_Serializer is the root of the tree. Its constructor
 * picks a schema version from the template resource, then fills three maps in order: simple types
 * into Types, element-name aliases into Aliases, and the header, subject and main elements into
 * Elements. Each JpkSerializeElement reads its XSD node recursively and keeps a fixed value, fixed
 * attributes, nullability and a JpkSimpleType. Serialize walks the tree and matches child names,
 * through the aliases, to public fields of the data object by reflection; nullable elements that
 * produce no content are left out.
 */
using System;
using System.Text;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Serialization;
using PrilaDex.JPK.ApplicationLayer.Domain;
using PrilaDex.JPK.ApplicationLayer.Schema;
using System.Reflection;
using System.Collections.Generic;


namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    /// <summary>
    /// Passes a new JPK_V7M to the base container, so the base data field starts out holding that
    /// type.
    /// </summary>
    public class ExportV7MDataContainer : ExportV7DataContainer
    {
        public ExportV7MDataContainer() : base(new Schema.JPK_V7M())
        {
        }

        /// <summary>
        /// Uses 'as', so this returns null if the base field holds any other type.
        /// </summary>
        public Schema.JPK_V7M JpkData { get { return data as Schema.JPK_V7M; } }
    }

    public class ExportV7KDataContainer : ExportV7DataContainer
    {
        public ExportV7KDataContainer() : base(new Schema.JPK_V7K())
        {
        }

        /// <summary>
        /// Uses 'as', so this returns null if the base field holds anything other than a JPK_V7K.
        /// </summary>
        public Schema.JPK_V7K JpkData { get { return data as Schema.JPK_V7K; } }
    }

    /// <summary>
    /// One node of the schema tree. A leaf carries a type or a fixed Value; an inner node carries
    /// its children in Elements, keyed by their schema name.
    /// </summary>
    public class JpkSerializeElement
    {
        public string Name;
        public string SchemaType;
        /// <summary>
        /// Fixed text taken from a schema enumeration; when it is set, Serialize writes it and
        /// ignores the data object.
        /// </summary>
        public string Value;
        /// <summary>
        /// Written before Name in both the start and end tags; children created by ReadElement
        /// inherit it.
        /// </summary>
        public string Prefix;
        /// <summary>
        /// Set by minOccurs="0"; a nullable element whose output is empty is left out entirely.
        /// </summary>
        public bool IsNullable;
        public JpkSerializeElement Parent;
        public JpkSimpleType JpkType;

        /// <summary>
        /// Children keyed by name. Dictionary.Add throws on a repeated key, so each name can appear
        /// only once under one parent.
        /// </summary>
        public Dictionary<string, JpkSerializeElement> Elements = new Dictionary<string, JpkSerializeElement>();
        /// <summary>
        /// Fixed attribute values, written into the start tag as name="value".
        /// </summary>
        public Dictionary<string, string> Attributes = new Dictionary<string, string>();

        public JpkSerializeElement(JpkSerializeElement parent, string prefix = "tns")
        {
            Parent = parent;
            JpkType = JpkSimpleType.Empty;
            Prefix = prefix;
            IsNullable = false;
        }

        /// <summary>
        /// Starts from Parent, so it must be called on a node that has one. The top of the chain
        /// must be the JPK_VAT_Serializer, otherwise the cast throws InvalidCastException.
        /// </summary>
        public JPK_VAT_Serializer GetRoot()
        {
            var result = Parent;
            while (result.Parent != null)
                result = result.Parent;
            return (JPK_VAT_Serializer)result;
        }

        public JpkSerializeElement GetElement(string name)
        {
            if (Elements.ContainsKey(name) == false)
                return null;
            else
                return Elements[name];
        }

        /// <summary>
        /// Reads one XSD node into this element and recurses. The parent argument is the element
        /// whose Elements receives this node, and it can differ from Parent because sequences are
        /// flattened. A node reached through an xsd:sequence hands its children to the enclosing
        /// element, so nested sequences add no tree level of their own. A node with neither child
        /// elements nor nested sequences becomes a leaf, and SetElementType resolves its type.
        /// </summary>
        public void ReadElement(XmlNode xmlMainNode, JpkSerializeElement parent, XmlNamespaceManager nsmgr)
        {
            bool serializeChilds = true;

            XmlNode attrName = xmlMainNode.Attributes.GetNamedItem("name");
            if (attrName != null)
            {
                // A name set before the call wins over the schema name. ReadNaglowek sets
                // Naglowek, so the complexType named TNaglowek is stored under Naglowek.
                if (string.IsNullOrEmpty(this.Name))
                {
                    this.Name = attrName.Value;
                }
                // Only named nodes are registered; an unnamed sequence node is never added and
                // only passes its children upward.
                parent.Elements.Add(Name, this);

            }
            XmlNode attribute = xmlMainNode.Attributes.GetNamedItem("minOccurs");
            if (attribute != null)
            {
                int temp = 0;
                // Only an exact 0 makes the element optional; minOccurs="1" or an unparsable value
                // leaves IsNullable false.
                if (int.TryParse(attribute.Value, out temp) && temp == 0)
                {
                    IsNullable = true;
                }
            }

            // Only the first attribute of an inline complexType is checked, and it is kept only
            // when it has both a name and a fixed value.
            attribute = xmlMainNode.SelectSingleNode("xsd:complexType/xsd:attribute", nsmgr);
            if (attribute != null)
            {
                XmlNode attributeName = attribute.Attributes.GetNamedItem("name");
                XmlNode attributeFixed = attribute.Attributes.GetNamedItem("fixed");
                if (attributeName != null && attributeFixed != null)
                {
                    Attributes.Add(attributeName.Value, attributeFixed.Value);
                }
            }

            XmlNodeList nextLevel = null;
            var element = this;

            // A complexType with no sequence elements yields an empty list, so it gets neither
            // children nor a type.
            if (xmlMainNode.LocalName.CompareTo("complexType") == 0)
            {
                nextLevel = xmlMainNode.SelectNodes("xsd:sequence/xsd:element", nsmgr);
            }
            else if (xmlMainNode.LocalName.CompareTo("sequence") == 0)
            {
                nextLevel = xmlMainNode.SelectNodes("xsd:element", nsmgr);
                // Children of a sequence are added to the element that owns the sequence, not to
                // the sequence node.
                element = parent;
            }
            else
            {
                nextLevel = xmlMainNode.SelectNodes("xsd:complexType/xsd:sequence/xsd:element | xsd:complexType/xsd:sequence/xsd:sequence", nsmgr);

                // No child elements and no nested sequences means this node is a leaf.
                if (nextLevel.Count == 0)
                {
                    serializeChilds = false;
                }
            }
            if (serializeChilds)
            {
                foreach (XmlNode xnFan in nextLevel)
                {
                    // Each child copies this node's prefix at creation; a later change to this
                    // node's Prefix does not reach the children.
                    var node = new JpkSerializeElement(this, this.Prefix);
                    node.ReadElement(xnFan, element, nsmgr);
                }
            }
            else
            {
                SetElementType(xmlMainNode, nsmgr);
            }
        }

        /// <summary>
        /// Resolves a leaf's JpkType and fixed Value from one of three schema forms: a type
        /// attribute, a simpleContent extension with a base, or an inline simpleType enumeration.
        /// Lookups go through the root's Types, whose keys all start with etd: or tns:, so a
        /// built-in type such as xsd:string is never found and leaves JpkType Empty.
        /// </summary>
        public void SetElementType(XmlNode xmlMainNode, XmlNamespaceManager nsmgr)
        {
            JPK_VAT_Serializer owner = GetRoot();
            XmlNode attrType = xmlMainNode.Attributes.GetNamedItem("type");
            if (attrType != null)
            {
                SchemaType = attrType.Value;
                JpkSerializeElement type = owner.GetType(SchemaType);
                if (type != null)
                {
                    JpkType = type.JpkType;
                    Value = type.Value;
                }
            }
            else
            {
                XmlNode baseElement = xmlMainNode.SelectSingleNode("xsd:complexType/xsd:simpleContent/xsd:extension", nsmgr);
                if (baseElement != null)
                {
                    XmlNode attrBase = baseElement.Attributes.GetNamedItem("base");
                    if (attrBase != null)
                    {
                        JpkSerializeElement type = owner.GetType(attrBase.Value);
                        if (type != null)
                        {
                            JpkType = type.JpkType;
                            Value = type.Value;
                        }
                    }
                    // Fixed attributes on the extension go into the start tag; for example an
                    // attribute with name a and fixed b is written as a="b".
                    foreach (XmlNode attribute in baseElement.SelectNodes("xsd:attribute", nsmgr))
                    {
                        XmlNode attributeName = attribute.Attributes.GetNamedItem("name");
                        XmlNode attributeFixed = attribute.Attributes.GetNamedItem("fixed");
                        if (attributeName != null && attributeFixed != null)
                        {
                            Attributes.Add(attributeName.Value, attributeFixed.Value);
                        }
                    }
                }
                else
                {
                    // Only the first enumeration value is kept, and it becomes the element's fixed
                    // text.
                    baseElement = xmlMainNode.SelectSingleNode("xsd:simpleType/xsd:restriction/xsd:enumeration", nsmgr);
                    if (baseElement != null)
                    {
                        XmlNode attrValue = baseElement.Attributes.GetNamedItem("value");
                        Value = attrValue.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the element as a string, or an empty string when a nullable element has nothing
        /// to write. Inner nodes recurse into the fields of dataObject; leaves format dataObject by
        /// JpkType unless a fixed Value overrides it.
        /// </summary>
        public string Serialize(object dataObject)
        {
            StringBuilder result = new StringBuilder();
            StringBuilder childElements = new StringBuilder();

            StringBuilder attributes = new StringBuilder();
            foreach (var attribute in this.Attributes)
            {
                attributes.Append(string.Format(" {0}=\"{1}\""
                    , attribute.Key, attribute.Value));
            }
            result.Append(string.Format("<{0}:{1}{2}>", Prefix, this.Name, attributes.ToString()));

            if (this.Elements.Count > 0)
            {
                foreach (var item in Elements)
                {
                    // The child's schema name is mapped through the root's Aliases to a field
                    // name; with no alias the name itself is used. A field missing from the
                    // object, or one holding null, is skipped without error.
                    string alias = GetRoot().GetAlias(item.Value.Name);
                    // GetField(string) finds public fields only, so properties of the data object
                    // are never read.
                    FieldInfo field = dataObject.GetType().GetField(alias);
                    if (field != null)
                    {
                        var itemObject = field.GetValue(dataObject);
                        if (itemObject != null)
                        {
                            childElements.Append(item.Value.Serialize(itemObject));
                        }
                    }
                }
                // A required inner element with no written children still produces an empty start
                // and end tag pair.
                if (childElements.Length == 0 && IsNullable)
                    return string.Empty;
                else
                    result.Append(childElements.ToString());
            }
            else
            {
                string xmlValue = "";
                if (string.IsNullOrEmpty(this.Value))
                {
                    switch (this.JpkType)
                    {
                        case JpkSimpleType.Decimal:
                            // The cast needs a boxed decimal; any other boxed type throws
                            // InvalidCastException.
                            xmlValue = XmlValue.Get((decimal)dataObject, !IsNullable, false);
                            break;
                        case JpkSimpleType.Date:
                            xmlValue = XmlValue.Get((DateTime)dataObject);
                            break;
                        // A DateTime leaf whose value is not a DateTime falls through to the
                        // default branch and is written with ToString.
                        case JpkSimpleType.DateTime when dataObject is DateTime:
                            xmlValue = XmlConvert.ToString((DateTime)dataObject, "yyyy-MM-ddTHH:mm:ss");
                            break;
                        default:
                            xmlValue = XmlValue.Get(dataObject.ToString());
                            if (!string.IsNullOrEmpty(xmlValue))
                            {
                                // XText.ToString escapes markup characters such as & and < in the
                                // text.
                                xmlValue = new XText(xmlValue).ToString();
                            }

                            if (this.JpkType == JpkSimpleType.String
                                && string.IsNullOrEmpty(xmlValue)
                                && IsNullable == false)
                            {
                                // A required String leaf with empty text gets the literal BRAK
                                // instead of an empty element.
                                xmlValue = "BRAK";
                            }
                            break;
                    }
                }
                else
                {
                    // A fixed schema value always wins over the data object.
                    xmlValue = this.Value;
                }

                // For example, an optional leaf with empty text returns an empty string, so no
                // tags appear at all; the same leaf with a non-String type and IsNullable false is
                // written as an empty tag pair.
                if (string.IsNullOrEmpty(xmlValue) && IsNullable)
                    return string.Empty;
                result.Append(xmlValue);
            }
            result.Append(string.Format("</{0}:{1}>", Prefix, this.Name));
            return result.ToString();
        }
    }

    /// <summary>
    /// Input to GetSchemaVersion. Recent picks the newest schema; otherwise Period is compared with
    /// each schema's start date.
    /// </summary>
    public class JpkSchemaChooser
    {
        public DateTime Period
        {
            get; set;
        }
        public bool Recent
        {
            get; set;
        }

        public JpkSchemaChooser(DateTime period, bool recent)
        {
            Period = period;
            Recent = recent;
        }
    }

    /// <summary>
    /// Root of the tree. Its Parent is null, so GetRoot from any descendant stops here. Top-level
    /// Elements are keyed Naglowek, Podmiot and the element names read by ReadElements, and
    /// Serialize(string, object) starts from one of these keys.
    /// </summary>
    public class JPK_VAT_Serializer : JpkSerializeElement
    {
        public int SchemaVersion;

        string schemaName;
        public string xsdNamespace;
        public string tnsNamespace;
        public string etdNamespace;

        /// <summary>
        /// Simple types keyed as prefix:name, for example etd:X or tns:X, which is the same form
        /// the schema's type attributes use.
        /// </summary>
        public Dictionary<string, JpkSerializeElement> Types = new Dictionary<string, JpkSerializeElement>();
        /// <summary>
        /// Maps a schema element name to a data-object field name for the current SchemaVersion.
        /// </summary>
        public Dictionary<string, string> Aliases = new Dictionary<string, string>();
        string tnsPrefix = "tns";
        string etdPrefix = "etd";

        /// <summary>
        /// Passing null as the parent marks this node as the root. The whole tree is loaded before
        /// the constructor returns.
        /// </summary>
        public JPK_VAT_Serializer(JpkSchemaChooser chooser) : base(null)
        {
            SchemaVersion = GetSchemaVersion(chooser);
            Initialize();
        }

        /// <summary>
        /// Reads (date, version) pairs from the template and sorts them newest first. Recent
        /// returns the newest version. Otherwise the first schema whose date is on or before Period
        /// wins, but the search stops at the version numbered one below the newest. Example:
        /// versions 1, 2 and 3 with rising dates, and Period before the start of both 2 and 3.
        /// Version 3 is passed over, version 2 is returned because it equals 3 - 1, and version 1
        /// is never reached.
        /// </summary>
        private int GetSchemaVersion(JpkSchemaChooser chooser)
        {
            Dictionary<DateTime, int> schemas = new Dictionary<DateTime, int>();

            string serializerXml = SerializerResource.ResourceManager.GetString("SerializerTemplate");
            XmlDocument mapDoc = new XmlDocument();
            mapDoc.LoadXml(serializerXml);

            string path = "/template/schema[@type='JPK_VAT']";
            foreach (XmlNode mapNode in mapDoc.SelectNodes(path))
            {
                var dateNode = mapNode.Attributes.GetNamedItem("date");
                var versionNode = mapNode.Attributes.GetNamedItem("version");
                if (dateNode != null && versionNode != null)
                {
                    // Dictionary.Add throws if two schemas share a date; DateTime.Parse uses the
                    // current culture.
                    schemas.Add(DateTime.Parse(dateNode.Value), int.Parse(versionNode.Value));
                }
            }

            var ordered = schemas.OrderByDescending(pair => pair.Key);
            if (chooser.Recent)// Last schema
            {
                // First() throws InvalidOperationException if the template lists no JPK_VAT
                // schema.
                return ordered.First().Value;
            }
            else
            {
                var recentSchema = ordered.First().Value - 1;
                foreach (var item in ordered)
                {
                    if (item.Key <= chooser.Period)
                    {
                        return item.Value;
                    }
                    if (item.Value == recentSchema)
                    {
                        return item.Value;
                    }
                }

                // Other schemas: return earliest
                return ordered.Last().Value;
            }
        }

        /// <summary>
        /// The order of steps matters. Every later XPath lookup uses the xsd namespace read here.
        /// Etd types are loaded before tns types so that tns types based on them can inherit their
        /// JpkType. Naglowek and Podmiot enter Elements before the main elements.
        /// </summary>
        public void Initialize()
        {
            // Example: SchemaVersion 3 loads the resource Schemat_JPK_VAT_3.
            schemaName = string.Format(@"Schemat_JPK_VAT_{0}", SchemaVersion);
            string serializerXml = SerializerResource.ResourceManager.GetString(schemaName);
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(serializerXml);
            var xsdNS = xmlDoc.DocumentElement.Attributes.GetNamedItem("xmlns:xsd");
            if (xsdNS != null)
            {
                xsdNamespace = xsdNS.Value;
            }
            var tnsNS = xmlDoc.DocumentElement.Attributes.GetNamedItem("xmlns:tns");
            if (tnsNS != null)
            {
                tnsNamespace = tnsNS.Value;
            }
            var etdNS = xmlDoc.DocumentElement.Attributes.GetNamedItem("xmlns:etd");
            if (etdNS != null)
            {
                etdNamespace = etdNS.Value;
            }

            ReadSimpleType("ElementarneTypyDanych_4_0", etdPrefix);
            ReadSimpleType(this.schemaName, tnsPrefix);

            ReadAliases();

            ReadNaglowek();
            // From version 3 on, the subject is built by hand with three fields instead of being
            // read from the structure schema.
            if (SchemaVersion >= 3)
            {
                ReadShortPodmiot();
            }
            else
            {
                ReadPodmiot();
            }
            ReadElements();
        }

        private void ReadAliases()
        {
            string serializerXml = SerializerResource.ResourceManager.GetString("SerializerTemplate");

            XmlDocument mapDoc = new XmlDocument();
            mapDoc.LoadXml(serializerXml);

            string path = string.Format("/template/schema[@name='{0}']/element/element"
                , string.Format("JPK_VAT({0})", this.SchemaVersion)
            );
            foreach (XmlNode mapNode in mapDoc.SelectNodes(path))
            {
                var nameNode = mapNode.Attributes.GetNamedItem("name");
                var aliasNode = mapNode.Attributes.GetNamedItem("alias");
                if (nameNode != null && aliasNode != null)
                {
                    Aliases.Add(nameNode.Value, aliasNode.Value);
                }
            }
        }

        public string GetAlias(string name)
        {
            if (Aliases.ContainsKey(name))
                return Aliases[name];
            else
                return name;
        }

        /// <summary>
        /// Loads the TNaglowek complexType and registers its tree in the root under the key
        /// Naglowek.
        /// </summary>
        public void ReadNaglowek()
        {
            string serializerXml = SerializerResource.ResourceManager.GetString(schemaName);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(serializerXml);
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
            nsmgr.AddNamespace("xsd", xsdNamespace);

            XmlNode element = xmlDoc.SelectSingleNode("/xsd:schema/xsd:complexType[@name='TNaglowek']"
                , nsmgr);
            var naglowek = new JpkSerializeElement(this, tnsPrefix);
            naglowek.Name = "Naglowek";
            naglowek.ReadElement(element, this, nsmgr);

            // Read CelZlozenia from file later
            var top = naglowek.GetElement("CelZlozenia");
            if (top != null)
            {
                // With Value cleared, Serialize formats CelZlozenia from the data object by its
                // JpkType instead of writing the schema's enumeration value.
                top.Value = null;
            }
        }

        /// <summary>
        /// Builds the subject by hand. NIP and PelnaNazwa are required Strings, so empty values are
        /// written as BRAK, while an empty Email is left out. The node is stored under the key
        /// Podmiot but writes Podmiot1 tags.
        /// </summary>
        public void ReadShortPodmiot()
        {
            var podmiot = new JpkSerializeElement(this, tnsPrefix);
            podmiot.Name = "Podmiot1";

            var nip = new JpkSerializeElement(podmiot, tnsPrefix);
            nip.JpkType = JpkSimpleType.String;
            nip.Name = "NIP";
            podmiot.Elements.Add(nip.Name, nip);
            var pelnaNazwa = new JpkSerializeElement(podmiot, tnsPrefix);
            pelnaNazwa.JpkType = JpkSimpleType.String;
            pelnaNazwa.Name = "PelnaNazwa";
            podmiot.Elements.Add(pelnaNazwa.Name, pelnaNazwa);

            var email = new JpkSerializeElement(podmiot, tnsPrefix);
            email.JpkType = JpkSimpleType.String;
            email.Name = "Email";
            email.IsNullable = true;
            podmiot.Elements.Add(email.Name, email);

            base.Elements.Add("Podmiot", podmiot);
        }


        /// <summary>
        /// Reads the identifier and the address from StrukturyDanych_5_0, reusing the xsd namespace
        /// of the main schema. Each subtree is read with one prefix, which its leaves keep, and
        /// then only the wrapper is switched to tns. As a result the identifier's leaves are always
        /// etd, and the address's leaves are etd only in version 1.
        /// </summary>
        public void ReadPodmiot()
        {
            string serializerXml = SerializerResource.ResourceManager.GetString("StrukturyDanych_5_0");

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(serializerXml);
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
            nsmgr.AddNamespace("xsd", xsdNamespace);

            var podmiot = new JpkSerializeElement(this, tnsPrefix);
            podmiot.Name = "Podmiot1";

            XmlNode element = xmlDoc.SelectSingleNode("/xsd:schema/xsd:complexType[@name='TIdentyfikatorOsobyNiefizycznej1']"
                , nsmgr);
            var ident = new JpkSerializeElement(podmiot, etdPrefix);
            ident.Name = "IdentyfikatorPodmiotu";
            ident.ReadElement(element, podmiot, nsmgr);

            // Only the wrapper tag changes here; the children already copied etd when they were
            // read.
            ident.Prefix = tnsPrefix;

            element = xmlDoc.SelectSingleNode("/xsd:schema/xsd:complexType[@name='TAdresPolski']"
                , nsmgr);
            var adres = new JpkSerializeElement(podmiot, SchemaVersion == 1 ? etdPrefix : tnsPrefix);
            adres.Name = "AdresPodmiotu";
            adres.ReadElement(element, podmiot, nsmgr);

            adres.Prefix = tnsPrefix;

            base.Elements.Add("Podmiot", podmiot);
        }

        /// <summary>
        /// Returns null for an unknown name; callers then keep their defaults.
        /// </summary>
        public JpkSerializeElement GetType(string name)
        {
            if (Types.ContainsKey(name) == false)
                return null;
            else
                return Types[name];
        }

        /// <summary>
        /// Each element in the nested sequence under the schema's root element becomes a top-level
        /// entry keyed by its name, which Serialize(string, object) can then use.
        /// </summary>
        public void ReadElements()
        {
            string serializerXml = SerializerResource.ResourceManager.GetString(schemaName);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(serializerXml);
            var xmlMainNode = xmlDoc.DocumentElement;
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
            nsmgr.AddNamespace("xsd", xsdNamespace);

            XmlNodeList mainStructure = xmlDoc.SelectNodes("/xsd:schema/xsd:element/xsd:complexType/xsd:sequence/xsd:sequence/xsd:element", nsmgr);
            foreach (XmlNode node in mainStructure)
            {
                var element = new JpkSerializeElement(this, tnsPrefix);
                element.ReadElement(node, this, nsmgr);
            }
        }

        /// <summary>
        /// Registers each named top-level simpleType that has a restriction base. Its JpkType comes
        /// from the base when the base is already in Types, or from SetJpkType when the base is a
        /// built-in xsd type. Once resolved, the type pushes its JpkType and Value to earlier types
        /// that name it as their base, which covers a base declared after its users.
        /// </summary>
        public void ReadSimpleType(string schema, string nameSpace)
        {
            string serializerXml = SerializerResource.ResourceManager.GetString(schema);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(serializerXml);
            var xmlMainNode = xmlDoc.DocumentElement;
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(xmlDoc.NameTable);
            nsmgr.AddNamespace("xsd", xsdNamespace);

            XmlNodeList mainStructure = xmlDoc.SelectNodes("/xsd:schema/xsd:simpleType", nsmgr);
            foreach (XmlNode node in mainStructure)
            {
                XmlNode name = node.Attributes.GetNamedItem("name");
                XmlNode restriction = node.SelectSingleNode("xsd:restriction", nsmgr);
                if (name != null && restriction != null)
                {
                    XmlNode attrSchemaType = restriction.Attributes.GetNamedItem("base");
                    if (attrSchemaType != null)
                    {
                        JpkSerializeElement type = new JpkSerializeElement(this, tnsPrefix);
                        // Example: a simpleType named X read with nameSpace etd is stored as
                        // etd:X.
                        type.Name = string.Format("{0}:{1}", nameSpace, name.Value);

                        type.SchemaType = attrSchemaType.Value;
                        Types.Add(type.Name, type);

                        // Only the first enumeration is read, so a multi-value enumeration leaves
                        // its first value as a fixed Value.
                        XmlNode enumNode = restriction.SelectSingleNode("xsd:enumeration", nsmgr);
                        if (enumNode != null)
                        {
                            XmlNode attrValue = enumNode.Attributes.GetNamedItem("value");
                            type.Value = attrValue.Value;
                        }

                        JpkSerializeElement baseType = GetType(type.SchemaType);
                        if (baseType != null)
                        {
                            type.JpkType = baseType.JpkType;
                        }

                        // A type is only propagated once its JpkType is known from either source.
                        if (SetJpkType(type) || baseType != null)
                        {
                            foreach (var other in Types.Values)
                            {
                                if (other.SchemaType.CompareTo(type.Name) == 0)
                                {
                                    other.JpkType = type.JpkType;
                                    other.Value = type.Value;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// elementName must be a top-level key. An unknown key makes GetElement return null, and
        /// the call then throws NullReferenceException.
        /// </summary>
        public string Serialize(string elementName, object dataObject)
        {
            return GetElement(elementName).Serialize(dataObject);
        }

        /// <summary>
        /// Maps built-in base types to a JpkSimpleType and reports whether it did; any other name
        /// returns false and leaves JpkType unchanged. etd:TData is the one named type treated as
        /// Date.
        /// </summary>
        public bool SetJpkType(JpkSerializeElement element)
        {
            switch (element.SchemaType)
            {
                case "xsd:int":
                case "xsd:integer":
                case "xsd:byte":
                case "xsd:gYear":
                case "xsd:nonNegativeInteger":
                    element.JpkType = JpkSimpleType.Integer;
                    return true;
                case "xsd:decimal":
                    element.JpkType = JpkSimpleType.Decimal;
                    return true;
                case "xsd:token":
                case "xsd:string":
                    element.JpkType = JpkSimpleType.String;
                    return true;
                case "xsd:dateTime":
                    element.JpkType = JpkSimpleType.DateTime;
                    return true;
                case "xsd:date":
                case "etd:TData":
                    element.JpkType = JpkSimpleType.Date;
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Empty means no recognised type; Serialize then writes dataObject.ToString() without the BRAK
    /// substitution.
    /// </summary>
    public enum JpkSimpleType
    {
        Empty,
        String,
        Integer,
        Decimal,
        DateTime,
        Date
    }
    
}

/*
 * Rewrites the namespace declarations on an XML document's root to match those of its schema set.
 * Prefix–namespace pairs are collected from every schema in the set. The root's existing
 * declarations, other than the one named xsi, are removed, and each collected pair with a
 * non-empty prefix is then declared on the root.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace PrilaDex.JPK_SF.ApplicationLayer.Services
{
    public class JPK_SF_NamespaceConverter
    {
        private Interfaces.Services.ISchemaSetSource SchemaSetSource;

        public JPK_SF_NamespaceConverter(Interfaces.Services.ISchemaSetSource schemaSetSource)
        => SchemaSetSource = schemaSetSource;

        public XDocument LoadXmlDocAndConvert(string xmlPath, string xsdPath)
        {
            XDocument xmlDoc = XDocument.Load(xmlPath);
            PreapeareXmlDoc(xmlDoc, xmlPath, xsdPath);
            return xmlDoc;
        }

        public bool PreapeareXmlDoc(XDocument doc, string xmlPath, string xsdPath)
        {
            // Pairs are deduplicated by prefix, so the first schema that declares a prefix decides
            // its namespace.
            var schemaSet = SchemaSetSource.GetSchemaSet(xsdPath);
            List<XmlQualifiedName> xmlSchemaNmsp = new List<XmlQualifiedName>();

            foreach (System.Xml.Schema.XmlSchema schema in schemaSet.Schemas())
            {
                var schemanamespaces = schema.Namespaces.ToArray();
                for (int j = 0; j < schemanamespaces.Length; j++)
                {
                    XmlQualifiedName item = schemanamespaces[j];
                    if (!xmlSchemaNmsp.Exists(x => x == item || x.Name == item.Name))
                    {
                        xmlSchemaNmsp.Add(item);
                    }
                }
            }

            // This also removes a default xmlns declaration, which is not re-added because empty
            // prefixes are skipped below; element names keep their namespaces.
            doc.Root.Attributes().Where(x => x.IsNamespaceDeclaration && x.Name.LocalName != "xsi").Remove();

            foreach (var name in xmlSchemaNmsp)
            {
                if (!string.IsNullOrEmpty(name.Name))
                {
                    doc.Root.SetAttributeValue(XNamespace.Xmlns + name.Name, name.Namespace);
                }
            }

            // Always returns true.
            return true;
        }
    }
}

/*
 * Concrete root serializer for the JPK_VAT schema family. The constructor picks a template reader
 * from the params, chooses the schema resource by the reader's version, and builds the whole node
 * tree at once.
 */
using System.Xml;
using PrilaDex.JPK.ApplicationLayer.Serializers.Models;

namespace PrilaDex.JPK.ApplicationLayer.Serializers
{
    public class JpkVatSerializer : JpkSerializer
    {
        public JpkVatSerializer(JpkSchemaParams chooser) : base(null, tnsPrefix) => Initialize(chooser);

        protected override void SetSchemaName() => schemaName = $"Schemat_JPK_VAT_{jpkReader.SchemaVersion}";

        protected override void CreateJpkReader(JpkSchemaParams jpkSchemaParams) => jpkReader = new JpkTemplateReader(jpkSchemaParams, "JpkVatTemplate", "JPK_VAT", readAliases: true);

        protected override string GetXmlSchematStructurePath() => "/xsd:schema/xsd:element/xsd:complexType/xsd:sequence/xsd:sequence/xsd:element";

        /// <summary>
        /// The order matters. The reader must exist before SetSchemaName reads its version, and the
        /// namespaces must be set before any XPath uses the xsd prefix. Both simple-type sets must
        /// also be in Types before the header and body elements resolve their types.
        /// </summary>
        public void Initialize(JpkSchemaParams chooser)
        {
            CreateJpkReader(chooser);
            SetSchemaName();
            string schemaXml = SerializerResource.ResourceManager.GetString(schemaName);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(schemaXml);

            XmlNode xsdNamespaceUrl = doc.DocumentElement.Attributes.GetNamedItem("xmlns:xsd");

            if (xsdNamespaceUrl != null)
            {
                this.XsdNamespace = xsdNamespaceUrl.Value;
            }

            XmlNode tnsNamespaceUrl = doc.DocumentElement.Attributes.GetNamedItem($"xmlns:{tnsPrefix}");

            if (tnsNamespaceUrl != null)
            {
                this.TnsNamespace = tnsNamespaceUrl.Value;
            }

            XmlNode etdNamespaceUrl = doc.DocumentElement.Attributes.GetNamedItem($"xmlns:{etdPrefix}");

            if (etdNamespaceUrl != null)
            {
                this.EtdNamespace = etdNamespaceUrl.Value;
            }

            ReadSimpleType("ElementarneTypyDanych_4_0", etdPrefix);

            ReadSimpleType(schemaName, tnsPrefix);

            ReadNaglowek();

            // From version 3 on, the subject is the fixed three-field form. Earlier versions read
            // it from the shared structures schema.
            if (jpkReader.SchemaVersion >= 3)
            {
                ReadShortPodmiot();
            }
            else
            {
                ReadPodmiot();
            }

            ReadElements();
        }

    }
}

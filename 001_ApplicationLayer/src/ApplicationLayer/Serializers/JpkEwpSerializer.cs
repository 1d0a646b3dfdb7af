/*
 * Sets up a serializer for the EWP report from an embedded XSD. The template reader is created
 * first because it picks the schema version, and that version names the XSD resource. The root
 * element's namespace declarations are copied into the serializer before simple types, the header,
 * the subject and the remaining elements are read, in that order. The constructor passes null and
 * "tns" to the base class and then runs the whole setup through Initialize.
 */
using System.Xml;
using PrilaDex.JPK.ApplicationLayer.Serializers.Models;

namespace PrilaDex.JPK.ApplicationLayer.Serializers
{
    public class JpkEwpSerializer : JpkSerializer
    {
        public JpkEwpSerializer(JpkSchemaParams chooser)
            : base(null, "tns"
            )
        {
            this.Initialize(chooser);
        }

        protected override void SetSchemaName()
        {
            // Depends on jpkReader, so CreateJpkReader must run first; for example, schema version
            // 2 gives the resource name "Schemat_JPK_EWP_2".
            this.schemaName = string.Format("Schemat_JPK_EWP_{0}", this.jpkReader.SchemaVersion);
        }

        protected override void CreateJpkReader(JpkSchemaParams jpkSchemaParams)
        {
            // The last argument asks the reader to load the name-to-alias map for the chosen
            // version as well.
            this.jpkReader = new JpkTemplateReader(jpkSchemaParams, "JpkEwpTemplate", "JPK_EWP", true);
        }

        protected override string GetXmlSchematStructurePath()
        {
            return "/xsd:schema/xsd:element/xsd:complexType/xsd:sequence/xsd:element";
        }

        public void Initialize(JpkSchemaParams chooser)
        {
            this.NullableElements.AddRange(new string[]
            {
                "KW_10A",
                "KW_10B",
                "KW_10C"
            });
            // The order matters: the reader sets SchemaVersion, which SetSchemaName uses to find
            // the XSD resource loaded just below.
            this.CreateJpkReader(chooser);
            this.SetSchemaName();
            string schema = SerializerResource.ResourceManager.GetString(this.schemaName);
            var xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(schema);
            // A missing xmlns:xsd declaration leaves XsdNamespace unchanged; the tns and etd
            // lookups below follow the same rule.
            XmlNode xsdAttribute =
                xmlDocument.DocumentElement.Attributes.GetNamedItem("xmlns:xsd");
            if (xsdAttribute != null)
            {
                this.XsdNamespace = xsdAttribute.Value;
            }
            XmlNode tnsAttribute =
                xmlDocument.DocumentElement.Attributes.GetNamedItem("xmlns:tns");
            if (tnsAttribute != null)
            {
                this.TnsNamespace = tnsAttribute.Value;
            }
            XmlNode etdAttribute =
                xmlDocument.DocumentElement.Attributes.GetNamedItem("xmlns:etd");
            if (etdAttribute != null)
            {
                this.EtdNamespace = etdAttribute.Value;
            }
            // The shared elementary types are registered under the etd prefix first, then the
            // schema's own simple types under the tns prefix.
            this.ReadSimpleType("ElementarneTypyDanych_4_0", etdPrefix);
            this.ReadSimpleType(this.schemaName, tnsPrefix);
            this.ReadNaglowek();
            this.ReadPodmiotEwp();
            this.ReadElements();
        }

        private void ReadPodmiotEwp()
        {
            this.ReadPodmiot();
            // For schema version 2 and above, the Poczta element is dropped from the subject's
            // address. Every remaining address element, including Poczta on older versions, is
            // given the etd prefix.
            if (this.IsExistElementPoczta())
            {
                if (this.jpkReader.SchemaVersion >= 2)
                    this.Elements["Podmiot"].Elements["AdresPodmiotu"].Elements.Remove("Poczta");

                foreach (var kvp in this.Elements["Podmiot"].Elements["AdresPodmiotu"].Elements)
                    kvp.Value.Prefix = etdPrefix;
            }
        }

        private bool IsExistElementPoczta()
        {
            // Checks each level in turn, so a missing Podmiot or AdresPodmiotu yields false rather
            // than a failed key lookup.
            return Elements.ContainsKey("Podmiot") &&
                   Elements["Podmiot"].Elements.ContainsKey("AdresPodmiotu") &&
                   Elements["Podmiot"].Elements["AdresPodmiotu"].Elements.ContainsKey("Poczta");
        }
    }
}

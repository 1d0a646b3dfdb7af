/*
 * Writes a JPK XML document to a StreamWriter piece by piece. SerializeBegin must come first: it
 * writes the header and the opening tns:JPK tag with namespace declarations, and it stores the tns
 * and etd namespaces that SerializeElement needs. Elements are then written either through
 * XmlSerializer or as raw tags and text, and SerializeEnd closes the root. Each writing method
 * turns any exception into a SaveDataException, and string fields are cleaned by NormalizeString
 * before output.
 */
using System;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.IO;
using PrilaDex.JPK.ApplicationLayer.Helpers;
using System.Text.RegularExpressions;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class JpkToXmlStreamWritter
    {
        public StreamWriter streamWriter;
        /// <summary>
        /// Set by SerializeBegin and null until then.
        /// </summary>
        string currentNamespace;
        string etdNamespace;
        public JpkToXmlStreamWritter(StreamWriter streamWriter)
        {
            this.streamWriter = streamWriter;
        }

        /// <summary>
        /// The namespaces come from the data type's XmlRoot and EtdNamespace attributes when no
        /// serializer is given, or otherwise from the serializer's fields read from its schema.
        /// </summary>
        public void SerializeBegin(Schema.JpkXmlBaseData data, JPK_VAT_Serializer serializer)
        {
            try
            {
                StringBuilder rootStart = new StringBuilder(SerializerResource.ResourceManager.GetString("JPK_versionXmlHeader"));
                if (serializer == null)
                {
                    var rootNode = Attribute.GetCustomAttribute(data.GetType(), typeof(XmlRootAttribute)) as XmlRootAttribute;
                    // A data type lacking either attribute cannot be written; the exception is
                    // converted below.
                    if (rootNode == null) throw new Exception();
                    currentNamespace = rootNode.Namespace;
                    var etdNode = Attribute.GetCustomAttribute(data.GetType(), typeof(Helpers.EtdNamespaceAttribute)) as Helpers.EtdNamespaceAttribute;
                    if (etdNode == null) throw new Exception();
                    etdNamespace = etdNode.EtdNamespace;
                    rootStart.AppendLine(string.Format("<tns:JPK xmlns:xsi=\"{0}\" xmlns:tns=\"{1}\" xmlns:etd=\"{2}\">",
                        SerializerResource.ResourceManager.GetString("JPK_w3orgNamespace"),
                        rootNode.Namespace, etdNode.EtdNamespace));
                }
                else
                {
                    currentNamespace = serializer.tnsNamespace;
                    etdNamespace = serializer.etdNamespace;
                    rootStart.AppendLine(string.Format("<tns:JPK xmlns:xsi=\"{0}\" xmlns:tns=\"{1}\" xmlns:etd=\"{2}\">",
                        serializer.xsdNamespace, serializer.tnsNamespace, serializer.etdNamespace));
                }
                streamWriter.Write(rootStart.ToString());
            }
            catch
            {
                // The original exception is not kept; callers only see SaveDataException.
                throw new SaveDataException();
            }
        }

        public void SerializeEnd()
        {
            try
            {
                streamWriter.Write(string.Format("</tns:JPK>"));
            }
            catch
            {
                throw new SaveDataException();
            }
        }

        /// <summary>
        /// Applies the same defaults and cleaning as SerializeElement but writes nothing.
        /// SetDefaultData is looked up as a public method by name and called with no arguments.
        /// </summary>
        public void PrepareElement(object element)
        {
            try
            {
                var method = element.GetType().GetMethod("SetDefaultData");
                if (method != null)
                {
                    method.Invoke(element, null);
                }
                NormalizeElement(element);
            }
            catch
            {
                throw new SaveDataException();
            }
        }

        /// <summary>
        /// Writes the text exactly as given, with no escaping or cleaning.
        /// </summary>
        public void WriteString(string value)
        {
            try
            {
                streamWriter.Write(value);
            }
            catch
            {
                throw new SaveDataException();
            }
        }

        /// <summary>
        /// Serializes one object with no XML declaration or indentation. It then removes the tns
        /// and etd declarations from the text, because the root tag written by SerializeBegin
        /// already declares them.
        /// </summary>
        public void SerializeElement(object element)
        {
            try
            {
                var method = element.GetType().GetMethod("SetDefaultData");
                if (method != null)
                {
                    method.Invoke(element, null);
                }
                NormalizeElement(element);
                string nmspace = "", prefix = "";
                var jpkPodmiot = element as Schema.JPKPodmiot;
                // A JPKPodmiot with bTnsNamespace false is serialized in the etd namespace; all
                // other objects use tns.
                if (jpkPodmiot != null
                    && !jpkPodmiot.bTnsNamespace
                    )
                {
                    nmspace = etdNamespace;
                    prefix = "etd";
                }
                else
                {
                    nmspace = currentNamespace;
                    prefix = "tns";
                }
                XmlSerializer mySerializer = new XmlSerializer(element.GetType(), nmspace);
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.NamespaceHandling = NamespaceHandling.OmitDuplicates;
                settings.OmitXmlDeclaration = true;
                settings.Indent = false;
                StringBuilder stringBuilder = new StringBuilder();

                using (XmlWriter writer = XmlWriter.Create(stringBuilder, settings))
                {
                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                    ns.Add(prefix, nmspace);
                    ns.Add("etd", etdNamespace);
                    mySerializer.Serialize(writer, element, ns);
                }
                // This is a plain text replacement, so it removes every copy of the exact
                // declaration string.
                stringBuilder.Replace(string.Format(@" xmlns:{0}=""{1}""", prefix, nmspace), @"");
                stringBuilder.Replace(string.Format(@" xmlns:{0}=""{1}""", "etd", etdNamespace), @"");
                // Either way the subject ends up with the same split. The Podmiot1,
                // IdentyfikatorPodmiotu and AdresPodmiotu wrappers carry tns, and with
                // bTnsNamespace set, NIP, PelnaNazwa and REGON are moved to etd.
                if (jpkPodmiot != null)
                {
                    stringBuilder.Replace(@"<etd:Podmiot1>", @"<tns:Podmiot1>");
                    stringBuilder.Replace(@"</etd:Podmiot1>", @"</tns:Podmiot1>");
                    stringBuilder.Replace(@"<etd:IdentyfikatorPodmiotu>", @"<tns:IdentyfikatorPodmiotu>");
                    stringBuilder.Replace(@"</etd:IdentyfikatorPodmiotu>", @"</tns:IdentyfikatorPodmiotu>");
                    stringBuilder.Replace(@"<etd:AdresPodmiotu>", @"<tns:AdresPodmiotu>");
                    stringBuilder.Replace(@"</etd:AdresPodmiotu>", @"</tns:AdresPodmiotu>");
                    if (jpkPodmiot.bTnsNamespace)
                    {
                        stringBuilder.Replace(@"<tns:NIP>", @"<etd:NIP>");
                        stringBuilder.Replace(@"</tns:NIP>", @"</etd:NIP>");
                        stringBuilder.Replace(@"<tns:PelnaNazwa>", @"<etd:PelnaNazwa>");
                        stringBuilder.Replace(@"</tns:PelnaNazwa>", @"</etd:PelnaNazwa>");
                        stringBuilder.Replace(@"<tns:REGON>", @"<etd:REGON>");
                        stringBuilder.Replace(@"</tns:REGON>", @"</etd:REGON>");
                    }
                }
                streamWriter.Write(stringBuilder.ToString());
            }
            catch (Exception)
            {
                throw new SaveDataException();
            }
        }

        /// <summary>
        /// The value is cleaned and then escaped by XText.ToString; a null value throws and
        /// surfaces as SaveDataException.
        /// </summary>
        public void SerializeElementWithValue(string elementName, string value)
        {
            try
            {
                value = new XText(NormalizeString(value)).ToString();
                streamWriter.Write(string.Format("<tns:{0}>{1}</tns:{0}>",
                    elementName, value));
            }
            catch
            {
                throw new SaveDataException();
            }
        }

        /// <summary>
        /// Callers must pair each start with an end; nothing checks the nesting.
        /// </summary>
        public void WriteElementStartOrEnd(string elementName, bool start)
        {
            try
            {
                if (start)
                    streamWriter.Write(string.Format("<tns:{0}>", elementName));
                else
                    streamWriter.Write(string.Format("</tns:{0}>", elementName));
            }
            catch
            {
                throw new SaveDataException();
            }
        }

        /// <summary>
        /// Cleans only the public string fields of the object itself. Properties and nested objects
        /// are left as they are, and null or empty strings are skipped.
        /// </summary>
        public void NormalizeElement(object element)
        {
            foreach (var field in element.GetType().GetFields())
            {
                if (field.FieldType == typeof(String))
                {
                    var value = (string)field.GetValue(element);
                    if (!string.IsNullOrEmpty(value))
                    {
                        field.SetValue(element, NormalizeString(value));
                    }
                }
            }
        }

        /// <summary>
        /// Removes the control characters U+0001 to U+001F, which include tab, line feed and
        /// carriage return, then cuts the text to 256 characters. Example: a 300-character value
        /// with two line breaks becomes 298 characters, and then its first 256 are kept.
        /// </summary>
        public string NormalizeString(string value)
        {
            value = Regex.Replace(value, @"[\u0001-\u001F]", string.Empty);
            if (value.Length > 256)
            {
                value = value.Substring(0, 256);
            }
            return value;
        }
    }
}

/*
 * Writes a JPK XML document in pieces to a StreamWriter. SerializeBegin writes the header and an
 * opening tns:JPK root that declares the xsi, tns and etd namespaces, the element methods append
 * fragments, and SerializeEnd closes the root. The namespaces chosen in SerializeBegin are kept in
 * fields and reused by every later SerializeElement call, so SerializeBegin must run first. Each
 * fragment is serialized on its own, its namespace declarations are stripped, and prefixes are
 * rewritten by string replacement so they resolve against the root's declarations. A failure in
 * any write method is rethrown as SaveDataException, and the original exception is discarded.
 */
using System;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Reflection;
using PrilaDex.JPK.ApplicationLayer.Schema;
using PrilaDex.JPK.ApplicationLayer.Helpers;
using PrilaDex.JPK.ApplicationLayer.Serializers;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class JpkToXmlStreamWriter
    {
        /// <summary>
        /// The writer never flushes or disposes this stream.
        /// </summary>
        public StreamWriter streamWriter;

        /// <summary>
        /// Both are set by SerializeBegin and stay null until then.
        /// </summary>
        private string currentNamespace;
        private string etdNamespace;

        public JpkToXmlStreamWriter(StreamWriter streamWriter)
        {
            this.streamWriter = streamWriter;
        }

        public void SerializeBegin(JpkXmlBaseData data, JpkSerializer serializer)
        {
            try
            {
                StringBuilder sb = new StringBuilder(SerializerResource.JPK_versionXmlHeader);
                // Without a serializer, the namespaces come from the XmlRoot and EtdNamespace
                // attributes on the data's type, and if either is missing the catch turns it into
                // SaveDataException. With a serializer, its XsdNamespace fills the xsi slot.
                if (serializer == null)
                {
                    var schemaRoot = Attribute.GetCustomAttribute(data.GetType(), typeof(XmlRootAttribute)) as XmlRootAttribute;
                    if (schemaRoot == null)
                    {
                        throw new Exception();
                    }
                    currentNamespace = schemaRoot.Namespace;
                    var etdAttribute = Attribute.GetCustomAttribute(data.GetType(), typeof(EtdNamespaceAttribute)) as EtdNamespaceAttribute;
                    if (etdAttribute == null)
                    {
                        throw new Exception();
                    }
                    etdNamespace = etdAttribute.EtdNamespace ;
                    sb.AppendLine(String.Format("<tns:JPK xmlns:xsi=\"{0}\" xmlns:tns=\"{1}\" xmlns:etd=\"{2}\">",
                                                SerializerResource.JPK_w3orgNamespace,
                                                schemaRoot.Namespace,
                                                etdAttribute.EtdNamespace));
                }
                else
                {
                    currentNamespace = serializer.TnsNamespace;
                    etdNamespace = serializer.EtdNamespace;
                    sb.AppendLine(String.Format("<tns:JPK xmlns:xsi=\"{0}\" xmlns:tns=\"{1}\" xmlns:etd=\"{2}\">",
                                                serializer.XsdNamespace,
                                                serializer.TnsNamespace,
                                                serializer.EtdNamespace));
                }

                streamWriter.Write(sb.ToString());
            }
            catch
            {
                throw new SaveDataException();
            }
        }

        public void SerializeEnd()
        {
            try
            {
                // Only closes the root and does not flush.
                streamWriter.Write(String.Format("</{0}>", "tns:JPK"));
            }
            catch
            {
                throw new SaveDataException();
            }
        }

        /// <summary>
        /// Does the same preparation as SerializeElement but writes nothing, for callers that
        /// produce the element's XML themselves.
        /// </summary>
        public void PrepareElement(object element)
        {
            try
            {
                // Any public method named SetDefaultData is called with no arguments, which lets a
                // type fill in defaults just before output.
                MethodInfo setDataMethod = element.GetType().GetMethod("SetDefaultData");
                if (setDataMethod != null)
                {
                    setDataMethod.Invoke(element, null);
                }

                NormalizeElement(element);
            }
            catch
            {
                throw new SaveDataException();
            }
        }

        /// <summary>
        /// The generic overloads box the value and forward it to the object versions.
        /// </summary>
        public void PrepareElement<T>(T element)
        {
            PrepareElement((object)element);
        }

        public void SerializeElement<T>(T element)
        {
            SerializeElement((object)element);
        }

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

        public void SerializeElement(object element)
        {
            try
            {
                MethodInfo setDataMethod = element.GetType().GetMethod("SetDefaultData");
                if (setDataMethod != null)
                {
                    setDataMethod.Invoke(element, null);
                }

                NormalizeElement(element);

                string elementNamespace;
                string elementNamespaceToken;
                // JPKPodmiot is serialized in the etd namespace unless its bTnsNamespace flag is
                // set; every other element goes to tns.
                if (element is JPKPodmiot && !((JPKPodmiot)element).bTnsNamespace)
                {
                    elementNamespace = etdNamespace;
                    elementNamespaceToken = "etd";
                }
                else
                {
                    elementNamespace = currentNamespace;
                    elementNamespaceToken = "tns";
                }
                // A new XmlSerializer is built for each element, with the chosen namespace as its
                // default.
                XmlSerializer xmlSerializer = new XmlSerializer(element.GetType(), elementNamespace);
                XmlWriterSettings settings = new XmlWriterSettings();
                // No XML declaration and no indentation, because the fragment is appended inside
                // the already open root.
                settings.NamespaceHandling = NamespaceHandling.OmitDuplicates;
                settings.OmitXmlDeclaration = true;
                settings.Indent = false;

                StringBuilder stringBuilder = new StringBuilder();
                using (XmlWriter xmlWriter = XmlWriter.Create(stringBuilder, settings))
                {
                    XmlSerializerNamespaces xmlSerializerNamespaces = new XmlSerializerNamespaces();
                    // Registering both prefixes makes the serializer emit tns and etd rather than
                    // prefixes it would generate itself.
                    xmlSerializerNamespaces.Add(elementNamespaceToken, elementNamespace);
                    xmlSerializerNamespaces.Add("etd", etdNamespace);
                    xmlSerializer.Serialize(xmlWriter, element, xmlSerializerNamespaces);
                }
                // Strips the fragment's own namespace declarations, matched exactly with the
                // leading space, so its prefixes resolve against the root written in
                // SerializeBegin.
                stringBuilder.Replace(string.Format(" xmlns:{0}=\"{1}\"", elementNamespaceToken, elementNamespace), "");
                stringBuilder.Replace(string.Format(" xmlns:{0}=\"{1}\"", "etd", etdNamespace), "");

                // Hands the fragment to the subject's NamespaceSerializer delegate to rewrite, as
                // the invoice container does to move tags into tns.
                if (element is JPKPodmiot)
                {
                    ((JPKPodmiot)element).NamespaceSerializer(stringBuilder);
                }

                // First name, surname and birth date are moved to etd along with NIP; only tags
                // with exactly these names and no attributes are matched.
                if (element is TPodmiotV7 && ((TPodmiotV7)element).OsobaFizyczna != null) // NIP is in 'etd' namespace if sole trader
                {
                    stringBuilder.Replace("<tns:NIP>", "<etd:NIP>");
                    stringBuilder.Replace("</tns:NIP>", "</etd:NIP>");
                    stringBuilder.Replace("<tns:ImiePierwsze>", "<etd:ImiePierwsze>");
                    stringBuilder.Replace("</tns:ImiePierwsze>", "</etd:ImiePierwsze>");
                    stringBuilder.Replace("<tns:Nazwisko>", "<etd:Nazwisko>");
                    stringBuilder.Replace("</tns:Nazwisko>", "</etd:Nazwisko>");
                    stringBuilder.Replace("<tns:DataUrodzenia>", "<etd:DataUrodzenia>");
                    stringBuilder.Replace("</tns:DataUrodzenia>", "</etd:DataUrodzenia>");
                }

                streamWriter.Write(stringBuilder.ToString());
            }
            catch (Exception)
            {
                throw new SaveDataException();
            }
        }

        /// <summary>
        /// The value is normalized and then escaped through XText, so "A&amp;B" is written as
        /// A&amp;amp;B; a null value throws in NormalizeString and ends as SaveDataException.
        /// </summary>
        public void SerializeElementWithValue(string elementName, string value)
        {
            try
            {
                value = new XText(NormalizeString(value)).ToString();
                streamWriter.Write(String.Format("<{0}:{1}>{2}</{0}:{1}>", "tns", elementName, value));
            }
            catch
            {
                throw new SaveDataException();
            }
        }

        /// <summary>
        /// Writes a bare tns opening or closing tag; matching starts with ends is up to the caller.
        /// </summary>
        public void WriteElementStartOrEnd(string elementName, bool start)
        {
            try
            {
                if (start)
                {
                    streamWriter.Write(String.Format("<{0}:{1}>", "tns", elementName));
                }
                else
                {
                    streamWriter.Write(String.Format("</{0}:{1}>", "tns", elementName));
                }
            }
            catch
            {
                throw new SaveDataException();
            }
        }

        public void NormalizeElement(object element)
        {
            // Only public string fields are normalized in place; properties and nested objects are
            // not visited.
            foreach (System.Reflection.FieldInfo fieldInfo in element.GetType().GetFields())
            {
                if (fieldInfo.FieldType == typeof(string))
                {
                    string value = (string)fieldInfo.GetValue(element);
                    // Null and empty values are left as they are.
                    if (!string.IsNullOrEmpty(value))
                    {
                        fieldInfo.SetValue(element, NormalizeString(value));
                    }
                }
            }
        }

        /// <summary>
        /// Control characters are removed before truncation, so the 256 limit applies to the
        /// cleaned text; the range also removes tabs, line feeds and carriage returns.
        /// </summary>
        public string NormalizeString(string value)
        {
            //Remove characters in range 0x01..0x1F like '&#x0C'.
            value = Regex.Replace(value, @"[\x01-\x1F]", string.Empty);

            //Restrict string up to 256 chars
            if(value.Length > 256)
            {
                // A 300-character string keeps its first 256 characters.
                value = value.Substring(0, 256);
            }

            return value;
        }
    }
}

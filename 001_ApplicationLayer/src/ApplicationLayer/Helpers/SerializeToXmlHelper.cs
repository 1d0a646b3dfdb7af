/*
 * Serializes an object to indented XML text with XmlSerializer, and can optionally strip elements
 * marked xsi:nil. When serialization throws InvalidOperationException, a reflection walk looks for
 * the first string value holding a character that XML does not allow. If it finds one, the error
 * is rethrown with that member's path and value in the message. Utf8StringWriter makes the text
 * writer report DefaultEncoding, so the XML declaration names that encoding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Helpers
{
    public static class SerializeToXmlHelper
    {
        /// <summary>
        /// This static value is mutable and shared; changing it affects both the writer settings
        /// and the encoding that Utf8StringWriter reports.
        /// </summary>
        public static Encoding DefaultEncoding = Encoding.UTF8;

        /// <param name="removeNullProperties">usuwa elementy pustych wartości (xsi:nil) i zwraca sam element, bez deklaracji XML</param>
        public static string SerializeToXml<T>(T obj, bool omitXmlDeclaration = false, bool removeNullProperties = false) where T : class
        {
            try
            {
                // An XmlWriter over a TextWriter writes the TextWriter's Encoding into the
                // declaration, so a plain StringWriter would declare UTF-16.
                using (StringWriter textWriter = new Utf8StringWriter())
                {
                    var xmlSettings = new XmlWriterSettings() { NamespaceHandling = NamespaceHandling.OmitDuplicates, OmitXmlDeclaration = omitXmlDeclaration, Indent = true, Encoding = DefaultEncoding };
                    // The inner using must close the XmlWriter before textWriter is read;
                    // otherwise buffered output would be missing.
                    using (var xmlWriter = XmlWriter.Create(textWriter, xmlSettings))
                    {
                        var xmlSerializer = new XmlSerializer(typeof(T));
                        xmlSerializer.Serialize(xmlWriter, obj);
                    }

                    if (removeNullProperties)
                    {
                        XDocument document = XDocument.Parse(textWriter.ToString());
                        // Only elements whose xsi:nil attribute is exactly "true" are removed.
                        document.Descendants().Where(e => (string)e.Attribute(XName.Get("nil", XmlSchema.InstanceNamespace)) == "true").Remove();
                        // Returning the root element drops the declaration even when
                        // omitXmlDeclaration is false.
                        return document.Root.ToString();
                    }

                    return textWriter.ToString();
                }
            }
            catch (InvalidOperationException ex)
            {
                var property = FindPropertyWithInvalidXmlChars(obj);

                if (!string.IsNullOrEmpty(property))
                {
                    throw new InvalidOperationException($"Niedozwolony znak: {property}. {ex.InnerException.Message}");
                }

                throw ex;
            }
        }

        /// <summary>
        /// Searches in three steps and returns at the first hit, or null. It checks public string
        /// properties, then public class-typed fields (recursing into each), then public
        /// List&lt;&gt; properties, looking at the string properties of each item. Class-typed
        /// properties are not recursed, and list items are checked only one level deep.
        /// </summary>
        private static string FindPropertyWithInvalidXmlChars<T>(T obj) where T : class
        {
            bool HasInvalidXmlChar(string value)
            {
                // Null and empty strings never count as invalid.
                if (string.IsNullOrEmpty(value))
                {
                    return false;
                }

                foreach (char c in value)
                {
                    if (!XmlConvert.IsXmlChar(c))
                    {
                        return true;
                    }
                }

                return false;
            }

            if (obj == null)
            {
                return null;
            }

            var type = obj.GetType();

            // Sprawdzenie właściwości typu string
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.PropertyType == typeof(string)))
            {
                if (HasInvalidXmlChar(property.GetValue(obj) as string))
                {
                    // The result joins name and value with "  ,  "; a nested hit is prefixed with
                    // its field path. For example, field Header holding property Name with a
                    // control character gives "Header.Name  ,  <value>".
                    return $"{property.Name}  ,  {property.GetValue(obj).ToString()}";
                }
            }

            // Sprawdzenie wszystkich zagnieżdżonych pól i właściwości (rekurencyjnie)
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => f.FieldType.IsClass && f.FieldType != typeof(string)))
            {
                var fieldValue = field.GetValue(obj);

                if (fieldValue != null)
                {
                    var result = FindPropertyWithInvalidXmlChars(fieldValue);

                    if (!string.IsNullOrEmpty(result))
                    {
                        return $"{field.Name}.{result}";
                    }
                }
            }

            // Check for lists of complex types
            foreach (var listProperty in type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                                            .Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var listValue = listProperty.GetValue(obj) as System.Collections.IEnumerable;
                if (listValue != null)
                {
                    foreach (var item in listValue)
                    {
                        if (item != null)
                        {
                            var itemType = item.GetType();
                            foreach (var property in itemType.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.PropertyType == typeof(string)))
                            {
                                var value = property.GetValue(item) as string;
                                if (HasInvalidXmlChar(value))
                                {
                                    // A list hit reads like Items[].Code  ,  <value>, without the
                                    // index of the item.
                                    return $"{listProperty.Name}[].{property.Name}  ,  {value}";
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }
    }

    // Custom StringWriter with UTF-8 encoding
    internal class Utf8StringWriter : StringWriter
    {
        /// <summary>
        /// Only the reported encoding changes; the text is still held in memory as a .NET string.
        /// </summary>
        public override Encoding Encoding => SerializeToXmlHelper.DefaultEncoding;
    }
}

/*
 * Bridges LINQ to XML and XmlSerializer, and builds or compares XPath strings for elements.
 * FromXElement and ToXElement share one thread-safe cache of serializers keyed by type, root name
 * and root namespace, so repeated conversions of the same shape reuse a serializer; nothing
 * removes entries. GetXPath produces prefixed, indexed paths, and CheckIfEndsWith compares such
 * paths after RemoveIndexesFromXPath strips their [n] indexes.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace PrilaDex.JPK_SF.ApplicationLayer.Extensions
{
    public static class XElementExtensions
    {
        private static readonly ConcurrentDictionary<Tuple<Type, string, string>, XmlSerializer> serializers = new ConcurrentDictionary<Tuple<Type, string, string>, XmlSerializer>();

        /// <summary>
        /// Building an XmlSerializer with a custom root attribute is costly, so each combination is
        /// created once; under a race GetOrAdd may run the factory twice but stores a single
        /// instance.
        /// </summary>
        private static XmlSerializer GetSerializer(Type type, string rootName, string rootNamespace)
            => serializers.GetOrAdd(Tuple.Create(type, rootName, rootNamespace), key => new XmlSerializer(type, new XmlRootAttribute(rootName) { Namespace = rootNamespace }));

        /// <summary>
        /// Odczytuje obiekt zapisany w elemencie (XmlSerializer, element główny o nazwie elementu)
        /// </summary>
        public static T FromXElement<T>(this XElement element)
        {
            if (element == null)
                return default(T);

            // The root name and namespace come from the element itself, so any element name
            // deserializes into T without T declaring it.
            var serializer = GetSerializer(typeof(T), element.Name.LocalName, element.Name.NamespaceName);
            using (var reader = element.CreateReader())
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Zapisuje obiekt jako element o podanej nazwie (XmlSerializer)
        /// </summary>
        public static XElement ToXElement<T>(this T value, string elementName)
        {
            var doc = new XDocument();
            var namespaces = new XmlSerializerNamespaces();
            // Mapping the empty prefix to the empty namespace keeps the serializer from writing
            // its default xsi and xsd declarations on the new root.
            namespaces.Add(string.Empty, string.Empty);
            using (var writer = doc.CreateWriter())
            {
                GetSerializer(typeof(T), elementName, null).Serialize(writer, value, namespaces);
            }
            // The writer is disposed, and so flushed into the document, before Root is read.
            return doc.Root;
        }

        /// <summary>
        /// Ścieżka XPath elementu w dokumencie: kroki "prefiks:nazwa", z indeksem [n] gdy nazwa się powtarza
        /// </summary>
        public static string GetXPath(this XElement element)
        {
            var steps = element.AncestorsAndSelf().Reverse().Select(e =>
            {
                // Without an in-scope prefix for the element's namespace the step is the bare
                // local name.
                var prefix = e.GetPrefixOfNamespace(e.Name.Namespace);
                var step = string.IsNullOrEmpty(prefix) ? e.Name.LocalName : prefix + ":" + e.Name.LocalName;
                // An index is added only when a sibling shares this name: the second of three
                // Pozycja siblings gives Pozycja[2], while a unique child gets no index.
                if (e.Parent != null && e.Parent.Elements(e.Name).Skip(1).Any())
                {
                    step += "[" + (e.ElementsBeforeSelf(e.Name).Count() + 1) + "]";
                }
                return step;
            });
            return "/" + string.Join("/", steps);
        }

        /// <summary>
        /// Czy ścieżka XPath (bez indeksów) kończy się podanymi krokami
        /// </summary>
        public static bool CheckIfEndsWith(this string xPath, string ending)
        {
            // Null or empty on either side gives false rather than matching every path.
            if (string.IsNullOrEmpty(xPath) || string.IsNullOrEmpty(ending))
                return false;

            var path = xPath.RemoveIndexesFromXPath();
            ending = ending.RemoveIndexesFromXPath().TrimStart('/');
            // Matches whole steps only: ending "a:B" matches "a:B" and "/x/a:B" but not "/x/aa:B",
            // because the suffix must start after a slash.
            return path == ending || path.EndsWith("/" + ending);
        }
    }
}

/*
 * Represents one schema element at its place in the instance tree. It adds to the group node a
 * path, a depth, a required flag and, for simple or text-only content, a value generator. The
 * choice groups of its content are computed lazily from the complex type and then cached. Clone
 * copies the whole subtree with the same Parent reference but does not add the copy to the
 * parent's children, and sets how many times the copy is written.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;

namespace PrilaDex.JPK_SF.ApplicationLayer.XMLGenerator
{
    /// <summary>
    /// Element drzewa instancji dokumentu: deklaracja elementu schematu w swoim miejscu dokumentu.
    /// </summary>
    public class InstanceElement : InstanceGroup
    {
        private readonly ValueGenerator valueGenerator;
        private List<List<XmlSchemaElement>> choiceElements;

        internal InstanceElement(XmlSchemaParticle particle, XmlSchemaElement schemaElement, InstanceGroup parent, string xPath, int depth, bool required)
            : base(particle, parent)
        {
            SchemaElement = schemaElement;
            XPath = xPath;
            Depth = depth;
            Required = required;
            // The base constructor derives IsChoice from the particle. An element node is never a
            // choice itself, so the flag is forced off.
            IsChoice = false;
            var type = schemaElement.ElementSchemaType;
            // Only simple types and complex types with text-only content get a generator. Elements
            // with child elements or empty content keep null, and writing uses that to decide
            // whether to emit text.
            if (type is XmlSchemaSimpleType || (type as XmlSchemaComplexType)?.ContentType == XmlSchemaContentType.TextOnly)
                valueGenerator = new ValueGenerator(type);
        }

        public XmlSchemaElement SchemaElement { get; }

        public override XmlQualifiedName QualifiedName => SchemaElement.QualifiedName;

        /// <summary>Ścieżka od korzenia dokumentu, kroki w postaci prefiks:nazwa</summary>
        public string XPath { get; }

        /// <summary>Liczba elementów nadrzędnych (korzeń dokumentu ma 0)</summary>
        public int Depth { get; }

        public bool Required { get; }

        /// <summary>
        /// In the schema object model an unbounded maxOccurs is held as decimal.MaxValue.
        /// </summary>
        public bool IsUnbounded => Particle.MaxOccurs == decimal.MaxValue;

        public override bool IsFixed => SchemaElement.FixedValue != null;

        public override ValueGenerator ValueGenerator => valueGenerator;

        /// <summary>Grupy wyboru treści elementu (choice wprost lub w sekwencji), każda jako lista możliwych elementów</summary>
        public List<List<XmlSchemaElement>> ChoiceElements
        {
            get
            {
                if (choiceElements == null)
                {
                    choiceElements = new List<List<XmlSchemaElement>>();
                    var type = SchemaElement.ElementSchemaType as XmlSchemaComplexType;
                    var particles = type == null ? Enumerable.Empty<XmlSchemaParticle>() : XmlGenerator.ContentParticles(type);
                    foreach (var p in particles)
                    {
                        // A sequence contributes each choice among its direct items, and a choice
                        // particle contributes itself. Any other particle becomes null and is
                        // filtered out. Choices with a single item are skipped because there is
                        // nothing to pick. Each alternative is reduced to its first declared
                        // element, and alternatives with none are dropped.
                        var choices = p is XmlSchemaSequence ? ((XmlSchemaSequence)p).Items.OfType<XmlSchemaChoice>() : new[] { p as XmlSchemaChoice };
                        foreach (var choice in choices.Where(c => c != null && c.Items.Count > 1))
                            choiceElements.Add(choice.Items.Cast<XmlSchemaObject>().Select(XmlGenerator.FirstElement).Where(e => e != null).ToList());
                    }
                }

                return choiceElements;
            }
        }

        public override bool HasAvailableChoices => ChoiceElements.Count > 0;

        public string Documentation
        {
            get
            {
                var doc = SchemaElement.Annotation?.Items.OfType<XmlSchemaDocumentation>().FirstOrDefault();
                // The text of all markup nodes of the first documentation entry is joined. Element
                // nodes have a null Value, so their InnerText is used instead.
                return doc?.Markup == null ? null : string.Concat(doc.Markup.Select(n => n.Value ?? n.InnerText)).Trim();
            }
        }

        /// <summary>Kopia elementu z poddrzewem, w tym samym miejscu drzewa, zapisywana podaną liczbę razy</summary>
        public InstanceElement Clone(int occurs)
        {
            // CloneTree copies nested groups and elements as well. Occurs is set afterwards,
            // because the copy would otherwise keep the original's count.
            var copy = (InstanceElement)CloneTree(Parent);
            copy.Occurs = occurs;
            return copy;
        }

        internal override InstanceGroup CloneTree(InstanceGroup parent)
        {
            // The copy goes through the constructor, so its value generator is recreated from the
            // same type rather than shared.
            var copy = new InstanceElement(Particle, SchemaElement, parent, XPath, Depth, Required) { Occurs = Occurs, MaxOccurs = MaxOccurs };
            CopyChildrenTo(copy);
            return copy;
        }
    }
}

/*
 * Forms the nodes of the tree that XmlGenerator builds and writes. Each node keeps its schema
 * particle, parent, child list, write count and maximum count. Children are held in schema order
 * and are elements or nested groups, and the lookup methods search through groups transparently.
 * CloneTree and CopyChildrenTo copy a subtree recursively, each copy pointing to its new parent.
 * Occurs decides how many times a node is written, and zero hides it together with its subtree.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;

namespace PrilaDex.JPK_SF.ApplicationLayer.XMLGenerator
{
    /// <summary>
    /// Węzeł drzewa instancji dokumentu: grupa schematu (sequence, choice, all) albo - w klasie pochodnej - element.
    /// Dzieci grupy to elementy i zagnieżdżone grupy w kolejności schematu.
    /// </summary>
    public class InstanceGroup
    {
        internal readonly List<InstanceGroup> children = new List<InstanceGroup>();

        internal InstanceGroup(XmlSchemaParticle particle, InstanceGroup parent)
        {
            Particle = particle;
            Parent = parent;
            // A maxOccurs beyond the int range is clamped to int.MaxValue, so unbounded becomes
            // int.MaxValue. A null particle counts as a single occurrence.
            MaxOccurs = particle == null ? 1 : (particle.MaxOccurs > int.MaxValue ? int.MaxValue : (int)particle.MaxOccurs);
            IsChoice = particle is XmlSchemaChoice;
        }

        /// <summary>Cząstka schematu, z której powstał węzeł</summary>
        internal XmlSchemaParticle Particle { get; }

        /// <summary>Ile razy węzeł zostanie zapisany</summary>
        internal int Occurs { get; set; } = 1;

        public InstanceGroup Parent { get; internal set; }

        /// <summary>Pierwsze dziecko; przypisanie odłącza dotychczasowe dzieci</summary>
        public InstanceGroup Child
        {
            get { return children.FirstOrDefault(); }
            set
            {
                // Only the list is cleared; detached children keep their Parent references.
                children.Clear();
                if (value != null)
                    AddChild(value);
            }
        }

        public int NoOfChildren => children.Count;

        public virtual XmlQualifiedName QualifiedName => null;

        public bool IsChoice { get; set; }

        public virtual bool IsFixed => false;

        public virtual ValueGenerator ValueGenerator => null;

        public int MaxOccurs { get; internal set; }

        /// <summary>Grupa wyboru z więcej niż jedną możliwością w schemacie, lub jedna z jej możliwości</summary>
        public virtual bool HasAvailableChoices
        {
            get
            {
                var choice = Particle as XmlSchemaChoice;
                if (choice != null)
                    return choice.Items.Count > 1;
                // A non-choice node answers true when its parent is a choice with several
                // alternatives, so each alternative reports that it can be swapped.
                return Parent?.Particle is XmlSchemaChoice && Parent.HasAvailableChoices;
            }
        }

        internal void AddChild(InstanceGroup child)
        {
            child.Parent = this;
            children.Add(child);
        }

        public InstanceGroup GetChild(int index)
        {
            // An out-of-range index returns null instead of throwing.
            return index >= 0 && index < children.Count ? children[index] : null;
        }

        /// <summary>Pierwszy element potomny o podanej nazwie lokalnej</summary>
        public InstanceGroup GetChild(string name)
        {
            // Matches on local name only, so same-named elements in different namespaces are not
            // told apart.
            return Find(e => e.QualifiedName.Name == name);
        }

        /// <summary>Pierwszy element potomny o podanej nazwie kwalifikowanej</summary>
        public InstanceGroup GetChild(XmlQualifiedName name)
        {
            return Find(e => e.QualifiedName == name);
        }

        /// <summary>
        /// The search is depth-first in document order and tests only element nodes. A deeper match
        /// under an earlier child therefore wins over a later direct child.
        /// </summary>
        private InstanceElement Find(System.Func<InstanceElement, bool> match)
        {
            foreach (var child in children)
            {
                var ie = child as InstanceElement;
                if (ie != null && match(ie))
                    return ie;
                // The recursion descends into elements' children as well as groups, so the whole
                // subtree is searched, not just the nearest level.
                var found = child.Find(match);
                if (found != null)
                    return found;
            }

            return null;
        }

        /// <summary>Elementy najbliższego poziomu (przez zagnieżdżone grupy)</summary>
        public List<InstanceElement> GetInstanceElements()
        {
            var result = new List<InstanceElement>();
            foreach (var child in children)
            {
                var ie = child as InstanceElement;
                if (ie != null)
                    result.Add(ie);
                else
                    result.AddRange(child.GetInstanceElements());
            }

            return result;
        }

        internal virtual InstanceGroup CloneTree(InstanceGroup parent)
        {
            var copy = new InstanceGroup(Particle, parent) { Occurs = Occurs, IsChoice = IsChoice, MaxOccurs = MaxOccurs };
            CopyChildrenTo(copy);
            return copy;
        }

        protected void CopyChildrenTo(InstanceGroup copy)
        {
            foreach (var child in children)
                copy.children.Add(child.CloneTree(copy));
        }

        /// <summary>Wszystkie węzły poddrzewa w kolejności dokumentu</summary>
        internal IEnumerable<InstanceGroup> Descendants()
        {
            // Pre-order traversal that yields group nodes as well as elements; callers filter with
            // OfType.
            foreach (var child in children)
            {
                yield return child;
                foreach (var d in child.Descendants())
                    yield return d;
            }
        }
    }
}

using PrilaDex.JPK_SF.ApplicationLayer.XMLGenerator;

namespace PrilaDex.JPK_SF.ApplicationLayer.DTO
{
    /// <summary>
    /// Jedna z możliwości wyboru (xs:choice)
    /// </summary>
    public class ChoiceElement
    {
        public InstanceElement InstElem { get; set; }

        public string Name
        {
            get { return InstElem?.Documentation ?? InstElem?.QualifiedName?.Name; }
        }

        /// <summary>
        /// Czy element istnieje w dokumencie
        /// </summary>
        public bool Loaded { get; set; }

        /// <summary>
        /// Czy element jest wybrany
        /// </summary>
        public bool Selected { get; set; }

        public string Formula { get; set; }
        public bool IsSequenceElement { get; set; }
        public bool LoadByteElementOnLoaded { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}

using PrilaDex.JPK_SF.ApplicationLayer.XMLGenerator;

namespace PrilaDex.JPK_SF.ApplicationLayer.DTO
{
    /// <summary>
    /// Powtarzalna sekwencja elementów (xs:sequence maxOccurs > 1) w trakcie budowy wierszy
    /// </summary>
    public class SequenceElement
    {
        public SequenceElement(InstanceGroup instGroup)
        {
            InstGroup = instGroup;
        }

        public InstanceGroup InstGroup { get; }

        /// <summary>
        /// XPath pierwszego wiersza sekwencji
        /// </summary>
        public string XPath { get; set; }
    }
}

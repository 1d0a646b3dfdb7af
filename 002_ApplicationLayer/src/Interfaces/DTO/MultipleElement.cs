/*
 * Element name with an occurrence count, listed in XmlGeneratorParams.ElementThresholds; the empty
 * constructor leaves a null name and a zero count.
 */
namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    /// <summary>
    /// Liczba wystąpień elementu nieograniczonego
    /// </summary>
    public class MultipleElement
    {
        public MultipleElement()
        {
        }

        public MultipleElement(string elementName, int threshold)
        {
            ElementName = elementName;
            Threshold = threshold;
        }

        public string ElementName { get; set; }

        public int Threshold { get; set; }
    }
}

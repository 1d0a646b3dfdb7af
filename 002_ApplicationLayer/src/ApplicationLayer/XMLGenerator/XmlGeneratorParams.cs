using System.Collections.Generic;
using PrilaDex.JPK_SF.Interfaces.DTO;

namespace PrilaDex.JPK_SF.ApplicationLayer.XMLGenerator
{
    /// <summary>
    /// Parametry generatora dokumentu Xml sprawozdania; sekcja /XmlGeneratorParams pliku konfiguracyjnego schematu (.xsd.cfg).
    /// Wzorce elementów to wyrażenia regularne dopasowywane do nazwy lokalnej elementu.
    /// </summary>
    public class XmlGeneratorParams
    {
        /// <summary>Nazwa elementu głównego dokumentu (puste - element główny schematu)</summary>
        public string RootElement { get; set; }

        /// <summary>Czy sprawozdanie jednostki sporządza się za rok obrachunkowy</summary>
        public bool PeriodableCompany { get; set; } = true;

        /// <summary>Głębokość, do której zbiera się elementy drzewa opcji</summary>
        public int OptionalDirectElementPathsMaxDepth { get; set; } = 1;

        /// <summary>Głębokość, do której drzewo opcji pokazuje wszystkie elementy</summary>
        public int OptionalElementsProcessingDirectMaxDepth { get; set; } = 1;

        /// <summary>Ścieżki (rodzic/element) pokazywane w drzewie opcji także poniżej tej głębokości</summary>
        public List<string> OptionalDirectElementPaths { get; set; } = new List<string>();

        /// <summary>Elementy pomijane przy budowie drzewa opcji</summary>
        public List<string> OptionalElementsProcessingDirectPaths { get; set; } = new List<string>();

        public List<string> DoNotProcessElements { get; set; } = new List<string>();

        public List<string> DoNotProcessChildrenElements { get; set; } = new List<string>();

        public List<string> DoNotGenerateValueElements { get; set; } = new List<string>();

        /// <summary>Elementy (rodzic/element), dla których generuje się wszystkie możliwości wyboru</summary>
        public List<string> GenerateAllChoicesForElements { get; set; } = new List<string>();

        public List<ProposedValue> ElementsProposedValues { get; set; } = new List<ProposedValue>();

        public List<ElementChoice> ChoiceElements { get; set; } = new List<ElementChoice>();

        public List<MultipleElement> ElementThresholds { get; set; } = new List<MultipleElement>();
    }
}

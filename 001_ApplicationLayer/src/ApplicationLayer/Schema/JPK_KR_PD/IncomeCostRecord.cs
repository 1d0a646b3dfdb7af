using System.Xml.Serialization;
using System.ComponentModel.DataAnnotations;
using System.Xml.Schema;

namespace PrilaDex.JPK.ApplicationLayer.Schema.JPK_KR_PD
{
    /// <summary>
    /// XmlSerializer writes these under the schema type name RPD in the namespace above, not under
    /// the class name. Properties can be renamed freely because ElementName fixes K_1 to K_8, but
    /// elements come out in declaration order, so moving a property reorders the XML. Every field
    /// is a non-nullable decimal, so all eight always appear, with 0 when unset.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://jpk.mf.gov.pl/wzor/2024/09/04/09041/", TypeName = "RPD")]
    public class IncomeCostRecord
    {
        /// <summary>
        /// Przychody zwolnione z opodatkowania
        /// </summary>
        [XmlElement(ElementName = "K_1")]
        public decimal PrzychodyZwolZOpodat { get; set; }
        /// <summary>
        /// Przychody niepodlegające opodatkowaniu
        /// </summary>
        [XmlElement(ElementName = "K_2")]
        public decimal PrzychodyNiepodlOpodat { get; set; }
        /// <summary>
        /// Przychody podlegające opodatkowaniu ujęte w księgach
        /// </summary>
        [XmlElement(ElementName = "K_3")]
        public decimal PrzychodyPodlOpodatUjeteWKsiegach { get; set; }
        /// <summary>
        /// Koszty niestanowiące kosztów uzyskania
        /// </summary>
        [XmlElement(ElementName = "K_4")]
        public decimal KosztyNiestanowiaceKosztowUzyskaniaPrzychodow { get; set; }
        /// <summary>
        /// Koszty nieuznawane za koszty uzyskania przychodów
        /// </summary>
        [XmlElement(ElementName = "K_5")]
        public decimal KosztyNieuznawaneZaKosztyUzyskaniaPrzychodow { get; set; }
        /// <summary>
        /// Koszty uzyskania przychodów ujęte w księgach
        /// </summary>
        [XmlElement(ElementName = "K_6")]
        public decimal KosztyUzyskaniaPrzychodowUjeteWKsiegach { get; set; }
        /// <summary>
        /// Przychody podlegające opodatkowaniu nieujęte w księgach
        /// </summary>
        [XmlElement(ElementName = "K_7")]
        public decimal PrzychodyPodlOpodatNieUjeteWKsiegach { get; set; }
        /// <summary>
        /// Koszty uzyskania przychodów nieujęte w księgach
        /// </summary>
        [XmlElement(ElementName = "K_8")]
        public decimal KosztyUzyskaniaPrzychodowNieUjeteWKsiegach { get; set; }
    }
}

/*
 * Choice between NIP and PESEL identifiers; IncludeInSchema=false keeps the enum out of generated
 * XML schemas.
 */
namespace PrilaDex.JPK.ApplicationLayer.Upload
{
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://e-deklaracje.mf.gov.pl/Repozytorium/Definicje/Podpis/", IncludeInSchema = false)]
    public enum ItemChoiceType
    {
        NIP,
        PESEL,
    }
}

using System.Xml;
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema.JPK_KR_PD
{
    /// <summary>
    /// JPK_KR_PD - księgi rachunkowe na potrzeby podatku dochodowego (element główny JPK i jego przestrzenie nazw).
    /// Sekcje raportu zapisywane są do strumienia kolejno przez JpkKrPdToXmlExportServicePlugin.
    /// </summary>
    [XmlRoot(ElementName = "JPK", Namespace = "http://jpk.mf.gov.pl/wzor/2024/09/04/09041/")]
    public class JpkKrPdDocument
    {
        [XmlNamespaceDeclarations]
        public XmlSerializerNamespaces Xmlns = new XmlSerializerNamespaces(new[]
        {
            new XmlQualifiedName("tns", "http://jpk.mf.gov.pl/wzor/2024/09/04/09041/"),
            new XmlQualifiedName("etd", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/09/13/eD/DefinicjeTypy/")
        });
    }
}

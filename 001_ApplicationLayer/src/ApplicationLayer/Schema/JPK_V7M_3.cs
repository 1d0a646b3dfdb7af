/*
 * Creates a JPK_V7M document: the class attributes set the XML root and type namespaces, and the
 * constructor presets header and VAT-7 declaration codes.
 */
using System.Xml.Serialization;
using PrilaDex.JPK.ApplicationLayer.Helpers;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
    [XmlRoot(ElementName = "JPK", Namespace = "http://crd.gov.pl/wzor/2025/12/19/14090/")]
    [EtdNamespace("http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/09/13/eD/DefinicjeTypy/")]
    public class JPK_V7M_3 : JpkXmlBaseDataV7
    {
        public JPK_V7M_3()
        {
            // "JPK_V7M (3)" carries WariantFormularza "3"; wersjaSchemy "1-0E" is repeated on the
            // declaration header below.
            NaglowekV7.KodFormularza.kodSystemowy = "JPK_V7M (3)";
            NaglowekV7.KodFormularza.wersjaSchemy = "1-0E";
            NaglowekV7.KodFormularza.Value = "JPK_VAT";
            NaglowekV7.WariantFormularza = "3";

            // Fresh declaration object needed before its header fields are set; the declaration
            // variant "23" matches "VAT-7 (23)".
            DeklaracjaV7M = new TDeklaracjaV7M();


            DeklaracjaV7M.NaglowekDeklV7M.KodFormularzaDekl.Value = "VAT-7";
            DeklaracjaV7M.NaglowekDeklV7M.KodFormularzaDekl.kodSystemowy = "VAT-7 (23)";
            DeklaracjaV7M.NaglowekDeklV7M.KodFormularzaDekl.kodPodatku = "VAT";
            DeklaracjaV7M.NaglowekDeklV7M.KodFormularzaDekl.rodzajZobowiazania = "Z";
            DeklaracjaV7M.NaglowekDeklV7M.KodFormularzaDekl.wersjaSchemy = "1-0E";
            DeklaracjaV7M.NaglowekDeklV7M.WariantFormularzaDekl = "23";

        }
    }
}

/*
 * Creates a JPK_V7K document: the class attributes give the XML root and type namespaces, and the
 * constructor presets header and VAT-7K declaration codes.
 */
using System.Xml.Serialization;
using PrilaDex.JPK.ApplicationLayer.Helpers;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
    [XmlRoot(ElementName = "JPK", Namespace = "http://crd.gov.pl/wzor/2025/12/19/14089/")]
    [EtdNamespace("http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/09/13/eD/DefinicjeTypy/")]
    public class JPK_V7K_3 : JpkXmlBaseDataV7
    {
        public JPK_V7K_3()
        {
            // Same pattern as the other JPK_V7K classes: "JPK_V7K (3)" carries WariantFormularza
            // "3", while Value stays "JPK_VAT" rather than the system code.
            NaglowekV7.KodFormularza.kodSystemowy = "JPK_V7K (3)";
            NaglowekV7.KodFormularza.wersjaSchemy = "1-0E";
            NaglowekV7.KodFormularza.Value = "JPK_VAT";
            NaglowekV7.WariantFormularza = "3";

            // Replaces DeklaracjaV7K with a fresh object before its header is filled; the
            // declaration variant "17" matches kodSystemowy "VAT-7K (17)".
            DeklaracjaV7K = new TDeklaracjaV7K();


            DeklaracjaV7K.NaglowekDeklV7K.KodFormularzaDekl.Value = "VAT-7K";
            DeklaracjaV7K.NaglowekDeklV7K.KodFormularzaDekl.kodSystemowy = "VAT-7K (17)";
            DeklaracjaV7K.NaglowekDeklV7K.KodFormularzaDekl.kodPodatku = "VAT";
            DeklaracjaV7K.NaglowekDeklV7K.KodFormularzaDekl.rodzajZobowiazania = "Z";
            DeklaracjaV7K.NaglowekDeklV7K.KodFormularzaDekl.wersjaSchemy = "1-0E";
            DeklaracjaV7K.NaglowekDeklV7K.WariantFormularzaDekl = "17";
        }
    }

}

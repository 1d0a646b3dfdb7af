/*
 * Creates a JPK_V7K document whose XML root JPK uses the namespace on the class attribute, with
 * both its file header and VAT-7K declaration header preset to fixed codes.
 */
using System.Xml.Serialization;
using PrilaDex.JPK.ApplicationLayer.Helpers;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
    [XmlRoot(ElementName = "JPK", Namespace = "http://crd.gov.pl/wzor/2020/05/08/9394/")]
    [EtdNamespace("http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2020/03/11/eD/DefinicjeTypy/")]
    public class JPK_V7K_1 : JpkXmlBaseDataV7
    {
        public JPK_V7K_1()
        {
            // kodSystemowy repeats WariantFormularza in parentheses, so "JPK_V7K (1)" pairs with
            // "1" and the two strings stay matched.
            NaglowekV7.KodFormularza.kodSystemowy = "JPK_V7K (1)";
            NaglowekV7.KodFormularza.wersjaSchemy = "1-2E";
            NaglowekV7.KodFormularza.Value = "JPK_VAT";
            NaglowekV7.WariantFormularza = "1";

            // Must precede the header assignments below, which dereference DeklaracjaV7K; the
            // declaration variant "15" likewise matches "VAT-7K (15)".
            DeklaracjaV7K = new TDeklaracjaV7K();


            DeklaracjaV7K.NaglowekDeklV7K.KodFormularzaDekl.Value = "VAT-7K";
            DeklaracjaV7K.NaglowekDeklV7K.KodFormularzaDekl.kodSystemowy = "VAT-7K (15)";
            DeklaracjaV7K.NaglowekDeklV7K.KodFormularzaDekl.kodPodatku = "VAT";
            DeklaracjaV7K.NaglowekDeklV7K.KodFormularzaDekl.rodzajZobowiazania = "Z";
            DeklaracjaV7K.NaglowekDeklV7K.KodFormularzaDekl.wersjaSchemy = "1-2E";
            DeklaracjaV7K.NaglowekDeklV7K.WariantFormularzaDekl = "15";
        }
    }
}

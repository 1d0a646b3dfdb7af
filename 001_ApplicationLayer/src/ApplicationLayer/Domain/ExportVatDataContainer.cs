/*
 * Streams a VAT register report using a schema-driven serializer built from the given schema
 * parameters, instead of the writer's XmlSerializer path. Use fills the header from the parameters
 * and from the serializer's schema description, which supplies the form code, its attributes and
 * the variant. Sales rows are numbered and summed into output tax, and purchase rows are numbered
 * and summed into input tax. The sales control is written before the first purchase row or at the
 * end, and the purchase control only at the end. A control block is left out when its group had no
 * rows.
 */
using System;
using PrilaDex.JPK.ApplicationLayer.Schema;
using PrilaDex.JPK.ApplicationLayer.Serializers;
using PrilaDex.JPK.ApplicationLayer.Serializers.Models;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class ExportVatDataContainer : ExportDataContainer
    {
        private int numerZakup;
        private int numerSprzedaz;

        public JPK_VAT JpkData => data as JPK_VAT;

        /// <summary>
        /// The serializer is always created here, so base.Use sets Wersja from its schema version.
        /// </summary>
        public ExportVatDataContainer(JpkSchemaParams chooser)
            : base(new JPK_VAT(), new JpkVatSerializer(chooser))
        {
            // Next ordinals to assign; a value of 1 means no rows of that kind yet, which the
            // control checks rely on.
            numerZakup = 1;
            numerSprzedaz = 1;
        }

        public override void Use(JpkExportParams parameters)
        {
            base.Use(parameters);
            JpkData.Naglowek.DataOd = parameters.DataOd;
            JpkData.Naglowek.DataDo = parameters.DataDo;
            JpkData.Naglowek.KodUrzedu = parameters.KodUrzedu;
            JpkData.Naglowek.DomyslnyKodWaluty = "PLN";


            // For JPK_VAT version 3, CelZlozenia is the correction's sequence number, or 0 for an
            // original; otherwise it is 2 for a correction and 1 for an original. Wersja was just
            // set by base.Use.
            if(parameters.Type == ReportType.JPK_VAT && parameters.Wersja == 3)
            {
                JpkData.Naglowek.CelZlozenia = parameters.Korekta ? parameters.NumerKolejny.ToString() : "0";
            }
            else
            {
                JpkData.Naglowek.CelZlozenia = parameters.Korekta ? "2" : "1";
            }
            
            JpkData.Naglowek.NazwaSystemu = parameters.NazwaSystemu;
                       
            // The form code, its kodSystemowy and wersjaSchemy attributes, and the variant are
            // taken from the schema description wherever they are present; any that are missing
            // leave the header value untouched.
            JpkSerializer header = serializer.GetElement("Naglowek");
            if (header != null)
            {
                JpkSerializer code = header.GetElement("KodFormularza");
                if (code != null)
                {
                    JpkData.Naglowek.KodFormularza.Value = code.Value;
                    if (code.Attributes.ContainsKey("kodSystemowy"))
                    {
                        JpkData.Naglowek.KodFormularza.kodSystemowy = code.Attributes["kodSystemowy"];
                    }
                    if (code.Attributes.ContainsKey("wersjaSchemy"))
                    {
                        JpkData.Naglowek.KodFormularza.wersjaSchemy = code.Attributes["wersjaSchemy"];
                    }
                }

                JpkSerializer variant = header.GetElement("WariantFormularza");
                if (variant != null)
                {
                    JpkData.Naglowek.WariantFormularza = variant.Value;
                }
            }

            // The schema serializer turns the header into a string, which is written as it is
            // without going through SerializeElement.
            file.WriteString(serializer.Serialize("Naglowek", JpkData.Naglowek));
        }

        public override void Add(JPKPodmiot data)
        {
            JpkData.Podmiot = data;
            file.WriteString(serializer.Serialize("Podmiot", data));
        }

        public override void Add(JPKSprzedazWiersz data)
        {
            CalculateSprzedaz(data);
            // Runs SetDefaultData and string normalization without serializing, because the item
            // serializer produces the XML.
            file.PrepareElement(data);

            JpkSerializer itemSerializer = serializer.GetElement("SprzedazWiersz");
            file.WriteString(itemSerializer.Serialize(data));
        }

        public override void Add(JPKZakupWiersz data)
        {
            // On the first purchase row, if any sales rows came before it, the sales control
            // closes the sales group.
            if (numerZakup == 1 && numerSprzedaz > 1)
            {
                JpkSerializer ctrlSerializer = serializer.GetElement("SprzedazCtrl");
                file.WriteString(ctrlSerializer.Serialize(JpkData.SprzedazCtrl));
            }

            CalculateZakup(data);
            file.PrepareElement(data);

            JpkSerializer itemSerializer = serializer.GetElement("ZakupWiersz");
            file.WriteString(itemSerializer.Serialize(data));
        }

        public override void CollectEnd()
        {
            // If no purchase row arrived, the sales control is still pending here.
            if (numerZakup == 1 && numerSprzedaz > 1)
            {
                JpkSerializer ctrlSerializer = serializer.GetElement("SprzedazCtrl");
                file.WriteString(ctrlSerializer.Serialize(JpkData.SprzedazCtrl));
            }

            if (numerZakup > 1)
            {
                JpkSerializer ctrlSerializer = serializer.GetElement("ZakupCtrl");
                file.WriteString(ctrlSerializer.Serialize(JpkData.ZakupCtrl));
            }

            base.CollectEnd();
        }

        void CalculateSprzedaz(JPKSprzedazWiersz data)
        {
            decimal sum = 0;

            data.LpSprzedazy = numerSprzedaz;

            // Output tax is the sum of the listed VAT amounts minus the two WNT amounts;
            // VatPodstawowa 23 and VatSrodkiTransportuWnt 3, with everything else 0, adds 20.
            sum += data.VatObnizona2 + data.VatObnizona1 + data.VatPodstawowa;
            sum += data.VatWnt + data.VatUproszczona + data.VatImportUslugNieUe + data.VatImportUslugUe + data.VatDostawaImport;
            sum += data.VatZakupOo + data.VatSpisZNatury + data.VatZwrotZakupKas;
            sum -= data.VatSrodkiTransportuWnt + data.VatPaliwaSilnikoweWnt;

            JpkData.SprzedazCtrl.PodatekNalezny += sum;
            JpkData.SprzedazCtrl.LiczbaWierszySprzedazy = data.LpSprzedazy;
            numerSprzedaz++;
        }

        void CalculateZakup(JPKZakupWiersz data)
        {
            decimal sum = 0;

            data.LpZakupu = numerZakup;

            // Input tax adds all six amounts and subtracts nothing.
            sum += data.VatSrodkiTrwale + data.VatTowaryUslugi + data.KorektaSrodkiTrwale;
            sum += data.KorektaTowaryUslugi + data.UlgaZleDlugi + data.KorektaUlgaZleDlugi;


            JpkData.ZakupCtrl.PodatekNaliczony += sum;
            JpkData.ZakupCtrl.LiczbaWierszyZakupow = data.LpZakupu;
            numerZakup++;
        }
    }
}

/*
 * Streams a JPK_EWP export to the file in document order. Use fills the header from the parameters
 * and from the schema's KodFormularza and WariantFormularza element, then writes it. Each row gets
 * its income total computed according to the schema version, is numbered, and is added to the
 * EWPCtrl totals before it is serialized. Listing entries are handled the same way against
 * EWPWykazCtrl. All rows must come before the first listing entry, because EWPCtrl is written as
 * soon as that entry arrives, or at CollectEnd if no entry ever comes.
 */
using PrilaDex.Common.Interfaces;
using PrilaDex.JPK.ApplicationLayer.Schema;
using PrilaDex.JPK.ApplicationLayer.Serializers;
using PrilaDex.JPK.ApplicationLayer.Serializers.Models;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class ExportEwpDataContainer : ExportDataContainer
    {
        /// <summary>
        /// Both counters hold the last number handed out, so they start at 0. numerWykaz also
        /// decides where EWPCtrl is written.
        /// </summary>
        private int numerWiersz;
        private int numerWykaz;

        /// <summary>
        /// The base keeps the new JPK_EWP object as data and the schema-based serializer as
        /// serializer.
        /// </summary>
        public ExportEwpDataContainer(JpkSchemaParams schemaParams) : base(new JPK_EWP(), new JpkEwpSerializer(schemaParams)) { }

        public JPK_EWP JpkData { get { return (this.data as JPK_EWP); } }

        public override void Use(JpkExportParams parameters)
        {
            base.Use(parameters);

            this.JpkData.Naglowek.DataOd = parameters.DataOd;
            this.JpkData.Naglowek.DataDo = parameters.DataDo;
            this.JpkData.Naglowek.KodUrzedu = parameters.KodUrzedu;
            this.JpkData.Naglowek.DomyslnyKodWaluty = "PLN";

            // Header values come from the schema element. Each attribute is copied only when the
            // element carries it, so a missing one keeps its default.
            var naglowek = serializer.GetElement("Naglowek");
            if (naglowek != null)
            {
                var kodFormularza = naglowek.GetElement("KodFormularza");
                if (kodFormularza != null)
                {
                    this.JpkData.Naglowek.KodFormularza.Value = kodFormularza.Value;
                    if (kodFormularza.Attributes.ContainsKey("kodSystemowy"))
                    {
                        this.JpkData.Naglowek.KodFormularza.kodSystemowy = kodFormularza.Attributes["kodSystemowy"];
                    }
                    if (kodFormularza.Attributes.ContainsKey("wersjaSchemy"))
                    {
                        this.JpkData.Naglowek.KodFormularza.wersjaSchemy = kodFormularza.Attributes["wersjaSchemy"];
                    }
                }
                var wariantFormularza = naglowek.GetElement("WariantFormularza");
                if (wariantFormularza != null)
                {
                    this.JpkData.Naglowek.WariantFormularza = wariantFormularza.Value;
                }
            }
            // The header is written only after every field above is set, so Use must run before
            // any Add.
            this.file.WriteString(this.serializer.Serialize("Naglowek", this.JpkData.Naglowek));
        }

        public override void Add(JPKPodmiot data)
        {
            JpkData.Podmiot = data;
            this.file.WriteString(this.serializer.Serialize("Podmiot", data));
        }

        public override void Add(JPKEWPWiersz data)
        {
            this.CalculateSumIncome(data);
            this.CalculateJPKEWPWiersz(data);
            this.file.PrepareElement(data);
            this.file.WriteString(this.serializer.GetElement("EWPWiersz").Serialize(data));
        }

        public override void Add(JPKEWPWykaz data)
        {
            // numerWykaz is 0 only before the first entry, so EWPCtrl is written once, between the
            // last row and the first entry. Rows added after that point are missing from the
            // written totals.
            if (numerWykaz == 0)
            {                
                this.file.WriteString(this.serializer.GetElement("EWPCtrl").Serialize(this.JpkData.EWPCtrl));
            }
            this.CalculateJPKEWPWykaz(data);
            this.file.PrepareElement(data);
            this.file.WriteString(this.serializer.GetElement("Wykaz").Serialize(data));
        }

        public override void CollectEnd()
        {
            // When listing entries exist, EWPCtrl was already written in Add, so only WykazCtrl is
            // written here. Without entries, EWPCtrl is written here and WykazCtrl is omitted.
            if (this.numerWykaz > 0)
            {
                this.file.WriteString(this.serializer.GetElement("WykazCtrl").Serialize(this.JpkData.EWPWykazCtrl));
            }
            else
            {
                this.file.WriteString(this.serializer.GetElement("EWPCtrl").Serialize(this.JpkData.EWPCtrl));
            }
            base.CollectEnd();
        }

        private void CalculateSumIncome(JPKEWPWiersz data)
        {
            // Each schema version sums a different set of rate amounts. For example, version 1
            // with KwotaStawki20 = 100, KwotaStawki3 = 50 and the rest 0 gives 150. Any other
            // version leaves OgolemPrzychody as passed in.
            switch (this.serializer.jpkReader.SchemaVersion)
            {
                case 1:
                    data.OgolemPrzychody = data.KwotaStawki20 + data.KwotaStawki17 + data.KwotaStawki8 +
                        data.KwotaStawki5 + data.KwotaStawki3;
                    break;
                case 2:
                    data.OgolemPrzychody = data.KwotaStawki17 + data.KwotaStawki15 + data.KwotaStawki125 + 
                        data.KwotaStawki10 + data.KwotaStawki8 + data.KwotaStawki5 + data.KwotaStawki3;
                    break;
                case 3:
                    data.OgolemPrzychody = data.KwotaStawki17 + data.KwotaStawki15 + data.KwotaStawki14 +
                        data.KwotaStawki125 + data.KwotaStawki12 + data.KwotaStawki10 + data.KwotaStawki8 +
                        data.KwotaStawki5 + data.KwotaStawki3;
                    break;
                default:
                    break;
            }
        }
        private void CalculateJPKEWPWiersz(JPKEWPWiersz data)
        {
            // The pre-increment gives the first row number 1, so LiczbaWierszy always equals the
            // last row number. SumaPrzychodow relies on OgolemPrzychody having been computed just
            // before.
            data.LpWiersza = ++numerWiersz;

            JpkData.EWPCtrl.LiczbaWierszy = numerWiersz;
            JpkData.EWPCtrl.SumaPrzychodow = JpkData.EWPCtrl.SumaPrzychodow + data.OgolemPrzychody;
        }
        private void CalculateJPKEWPWykaz(JPKEWPWykaz data)
        {
            // Numbered like rows, but from its own counter. WartoscPoczatkowa is summed into
            // SumaWartosci.
            data.LpWiersza = ++numerWykaz;

            JpkData.EWPWykazCtrl.LiczbaWierszy = numerWykaz;
            JpkData.EWPWykazCtrl.SumaWartosci = JpkData.EWPWykazCtrl.SumaWartosci + data.WartoscPoczatkowa;
        }
    }
}

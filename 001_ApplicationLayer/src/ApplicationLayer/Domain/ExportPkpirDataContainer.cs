/*
 * Streams a JPK_PKPIR export. Use writes the header, and the subject is written through a callback
 * that renames its NIP, PelnaNazwa and REGON tags from the tns to the etd prefix. Info and
 * inventory records are written unchanged. Rows are numbered and summed into PKPIRCtrl, which
 * CollectEnd writes last.
 */
using PrilaDex.Common.Interfaces;
using System;
using System.Text;
using PrilaDex.JPK.ApplicationLayer.Schema;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class ExportPkpirDataContainer : ExportDataContainer
    {
        private int numerWiersz;

        public ExportPkpirDataContainer() : base(new JPK_PKPIR()) { }

        public JPK_PKPIR JpkData { get { return (this.data as JPK_PKPIR); } }

        public override void Use(JpkExportParams parameters)
        {
            base.Use(parameters);

            this.JpkData.Naglowek.DataOd = parameters.DataOd;
            this.JpkData.Naglowek.DataDo = parameters.DataDo;
            this.JpkData.Naglowek.KodUrzedu = parameters.KodUrzedu;
            this.JpkData.Naglowek.DomyslnyKodWaluty = "PLN";
            this.file.SerializeElement<TNaglowek>(this.JpkData.Naglowek);
        }

        public override void Add(JPKPodmiot data)
        {
            JpkData.Podmiot = data;
            // The flag marks the subject for namespace handling, and SerializeJpkPodmiot is
            // registered as the hook that gets the subject's serialized text in a StringBuilder.
            JpkData.Podmiot.bTnsNamespace = true;
            JpkData.Podmiot.NamespaceSerializer = SerializeJpkPodmiot;
            this.file.SerializeElement(data);
        }

        public override void Add(JPKPKPIRInfo data)
        {
            this.file.SerializeElement(data);
        }

        public override void Add(JPKPKPIRSpis data)
        {
            this.file.SerializeElement(data);
        }

        public override void Add(JPKPKPIRWiersz data)
        {
            this.CalculateJPKPKPIRWiersz(data);
            this.file.SerializeElement(data);
        }

        public override void CollectEnd()
        {
            this.file.SerializeElement(this.JpkData.PKPIRCtrl);
            base.CollectEnd();
        }

        private void CalculateJPKPKPIRWiersz(JPKPKPIRWiersz data)
        {
            // The first row gets 1. For example, rows with PrzychodRazem 200 and 300 leave
            // LiczbaWierszy 2 and SumaPrzychodow 500.
            data.LpWiersza = ++numerWiersz;
            
            JpkData.PKPIRCtrl.LiczbaWierszy = numerWiersz;
            JpkData.PKPIRCtrl.SumaPrzychodow = JpkData.PKPIRCtrl.SumaPrzychodow + data.PrzychodRazem;
        }

        /// <summary>
        /// Only the opening and closing tags of these three elements change prefix. Any other tns
        /// element in the builder is left as is.
        /// </summary>
        private void SerializeJpkPodmiot(StringBuilder sb)
        {
            sb.Replace("<tns:NIP>", "<etd:NIP>");
            sb.Replace("</tns:NIP>", "</etd:NIP>");
            sb.Replace("<tns:PelnaNazwa>", "<etd:PelnaNazwa>");
            sb.Replace("</tns:PelnaNazwa>", "</etd:PelnaNazwa>");
            sb.Replace("<tns:REGON>", "<etd:REGON>");
            sb.Replace("</tns:REGON>", "</etd:REGON>");
        }
    }
}

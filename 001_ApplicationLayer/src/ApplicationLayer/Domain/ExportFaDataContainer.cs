/*
 * Streams an invoice report, writing the header, the subject, invoices, invoice rows and orders as
 * they arrive, and adding up control totals along the way. Three counters record how many
 * invoices, invoice rows and orders have been seen, and they decide when each control block goes
 * out. The invoice control is written before the first row, or before the first order or at the
 * end if no rows came. The row control is written before the first order or at the end. Each
 * control block therefore covers only the records added before that point.
 */
using PrilaDex.JPK.ApplicationLayer.Schema;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class ExportFaDataContainer : ExportDataContainer
    {
        /// <summary>
        /// Counts of records added so far; 0 means none of that kind yet.
        /// </summary>
        private int numerFaktura;
        private int numerFakturaWiersz;
        private int numerZamowienie;

        public JPK_FA JpkData => data as JPK_FA;

        public ExportFaDataContainer()
            : base(new JPK_FA())
        {
            numerFaktura = 0;
            numerFakturaWiersz = 0;
            numerZamowienie = 0;
        }

        public override void Use(JpkExportParams parameters)
        {
            base.Use(parameters);
            JpkData.Naglowek.DataOd = parameters.DataOd;
            JpkData.Naglowek.DataDo = parameters.DataDo;
            JpkData.Naglowek.KodUrzedu = parameters.KodUrzedu;
            JpkData.Naglowek.NazwaSystemu = parameters.NazwaSystemu;

            // Writes through file, so CollectBegin must already have run.
            file.SerializeElement(JpkData.Naglowek);
        }

        public override void Add(JPKPodmiot data)
        {
            JpkData.Podmiot = data;
            // Hooks SerializeJpkPodmiot so the writer's SerializeElement rewrites this subject's
            // element prefixes after serializing it.
            JpkData.Podmiot.NamespaceSerializer = SerializeJpkPodmiot;
            file.SerializeElement(data);
        }

        public override void Add(JPKFaktura data)
        {
            CalculateFaktura(data);
            file.SerializeElement(data);
        }

        public override void Add(JPKFakturaWiersz data)
        {
            // True only before the first row, and only if invoices came, so the invoice control
            // closes the invoice group; for example, three invoices followed by a row write a
            // control with LiczbaFaktur 3 and then the row.
            if (numerFakturaWiersz == 0 && numerFaktura > 0)
            {
                file.SerializeElement(JpkData.FakturaCtrl);
            }

            CalculateFakturaWiersz(data);
            file.SerializeElement(data);
        }

        public override void Add(JPKZamowienieWiersz data)
        {
            // Order rows that arrive before any order header are not written.
            if (numerZamowienie > 0)
            {
                file.SerializeElement(data);
            }
        }

        public override void Add(JPKZamowienie data)
        {
            // The first order closes the group before it: FakturaCtrl if invoices came but no
            // rows, FakturaWierszCtrl if rows came.
            if (numerZamowienie == 0 && numerFakturaWiersz == 0 && numerFaktura > 0)
            {
                file.SerializeElement(JpkData.FakturaCtrl);
            }

            if (numerZamowienie == 0 && numerFakturaWiersz > 0)
            {
                file.SerializeElement(JpkData.FakturaWierszCtrl);
            }

            // Incremented before the order is written, so later order rows pass the check in
            // Add(JPKZamowienieWiersz) and later orders skip the control blocks.
            numerZamowienie++;
            file.SerializeElement(data);
        }

        public override void Add(JPKZamowienieCtrl data)
        {
            file.SerializeElement(data);
        }

        public override void CollectEnd()
        {
            // Writes whichever control block is still pending; once an order has been added, both
            // were already handled there.
            if (numerFakturaWiersz == 0 && numerZamowienie == 0 && numerFaktura > 0)
            {
                file.SerializeElement(JpkData.FakturaCtrl);
            }

            if (numerFakturaWiersz > 0 && numerZamowienie == 0)
            {
                file.SerializeElement(JpkData.FakturaWierszCtrl);
            }

            base.CollectEnd();
        }

        void CalculateFaktura(JPKFaktura data)
        {
            // The pre-increment makes LiczbaFaktur the running count; after two invoices with
            // Brutto 100 and 50, LiczbaFaktur is 2 and WartoscFaktur is 150.
            JpkData.FakturaCtrl.LiczbaFaktur = ++numerFaktura;
            JpkData.FakturaCtrl.WartoscFaktur += data.Brutto;
        }

        void CalculateFakturaWiersz(JPKFakturaWiersz data)
        {
            JpkData.FakturaWierszCtrl.LiczbaWierszyFaktur = ++numerFakturaWiersz;
            // Rows add up net values, while invoices add up gross.
            JpkData.FakturaWierszCtrl.WartoscWierszyFaktur += data.NettoWartosc;
        }

        private void SerializeJpkPodmiot(System.Text.StringBuilder sb)
        {
            // The writer puts JPKPodmiot in the etd namespace unless bTnsNamespace is set, so
            // these replacements move the listed elements' opening and closing tags to tns; any
            // other etd tags in the fragment stay as they are.
            sb.Replace("<etd:Podmiot1>", "<tns:Podmiot1>");
            sb.Replace("</etd:Podmiot1>", "</tns:Podmiot1>");
            sb.Replace("<etd:IdentyfikatorPodmiotu>", "<tns:IdentyfikatorPodmiotu>");
            sb.Replace("</etd:IdentyfikatorPodmiotu>", "</tns:IdentyfikatorPodmiotu>");
            sb.Replace("<etd:NIP>", "<tns:NIP>");
            sb.Replace("</etd:NIP>", "</tns:NIP>");
            sb.Replace("<etd:PelnaNazwa>", "<tns:PelnaNazwa>");
            sb.Replace("</etd:PelnaNazwa>", "</tns:PelnaNazwa>");
            sb.Replace("<etd:AdresPodmiotu>", "<tns:AdresPodmiotu>");
            sb.Replace("</etd:AdresPodmiotu>", "</tns:AdresPodmiotu>");
        }
    }
}

/*
 * Builds a JPK_WB bank statement export. Use writes the header, and the subject is written
 * together with the account number. Balances and statement rows are only buffered. CollectEnd
 * numbers the rows, computes running balances and totals, then writes Salda, the rows and
 * WyciagCtrl in that order, so Add(JPKSalda) must come before CollectEnd.
 */
using System;
using System.Collections.Generic;
using PrilaDex.Common.Interfaces;
using PrilaDex.JPK.ApplicationLayer.Schema;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class ExportWbDataContainer : ExportDataContainer
    {
        public ExportWbDataContainer() : base(new JPK_WB()) { }

        public JPK_WB JpkData { get { return (this.data as JPK_WB); } }

        public override void Use(JpkExportParams parameters)
        {
            base.Use(parameters);

            this.JpkData.Naglowek.DataOd = parameters.DataOd;
            this.JpkData.Naglowek.DataDo = parameters.DataDo;
            this.JpkData.Naglowek.KodUrzedu = parameters.KodUrzedu;
            // A case-insensitive "fc_PLN" has its first three characters removed, giving "PLN".
            // Any other currency value is kept unchanged.
            this.JpkData.Naglowek.DomyslnyKodWaluty = String.Compare("fc_PLN", parameters.Waluta, true) == 0 ? parameters.Waluta.Remove(0, 3) : parameters.Waluta;
            this.JpkData.NumerRachunku = parameters.NumerRachunku;
            this.file.SerializeElement<TNaglowek>(this.JpkData.Naglowek);
        }

        public override void Add(JPKPodmiot data)
        {
            this.JpkData.Podmiot = data;
            this.file.SerializeElement<JPKPodmiot>(data);
            // The account number is written directly after the subject.
            this.file.SerializeElementWithValue("NumerRachunku", this.JpkData.NumerRachunku);
        }

        public override void Add(JPKSalda data)
        {
            this.JpkData.Salda = data;
        }

        public override void Add(JPKWyciagWiersz data)
        {
            this.JpkData.WyciagWiersz.Add(data);
        }

        public override void CollectEnd()
        {
            // Example: an opening balance of 1000 with rows +200 and -50 gives SaldoOperacji 1200
            // then 1150, SumaUznan 200 and SumaObciazen -50. Debits keep their negative sign, and
            // zero amounts fall into obciazenia without changing it.
            int numer = 1;
            decimal obciazenia = 0;
            decimal uznania = 0;
            decimal saldo = this.JpkData.Salda.SaldoPoczatkowe;
            this.JpkData.WyciagWiersz.ForEach(w =>
            {
                w.NumerWiersza = numer++;
                saldo = saldo + w.KwotaOperacji;
                w.SaldoOperacji = saldo;
                if(w.KwotaOperacji > 0)
                    uznania = uznania + w.KwotaOperacji;
                else
                    obciazenia = obciazenia + w.KwotaOperacji;
            });

            this.JpkData.Salda.SaldoKoncowe = saldo;
            this.JpkData.WyciagCtrl.SumaUznan = uznania;
            this.JpkData.WyciagCtrl.SumaObciazen = obciazenia;
            this.JpkData.WyciagCtrl.LiczbaWierszy = this.JpkData.WyciagWiersz.Count;

            // Salda is written only now, once SaldoKoncowe is known.
            this.file.SerializeElement<JPKSalda>(this.JpkData.Salda);
            this.JpkData.WyciagWiersz.ForEach(w => this.file.SerializeElement<JPKWyciagWiersz>(w));
            this.file.SerializeElement<JPKWyciagCtrl>(this.JpkData.WyciagCtrl);
            
            base.CollectEnd();
        }
    }
}

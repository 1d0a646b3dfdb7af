/*
 * Streams a ledger report made of the header, the subject, ZOiS records, journal entries and
 * account postings. Each entry and posting gets an ordinal, and its amounts are added into one of
 * two control blocks. The journal control is written just before the first posting, or at the end
 * if no posting came. The posting control is written at the end every time, even with zero
 * postings.
 */
using PrilaDex.JPK.ApplicationLayer.Schema;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class ExportKrDataContainer : ExportDataContainer
    {
        private int numerDziennik;
        private int numerKontoZapis;

        public JPK_KR JpkData => data as JPK_KR;

        public ExportKrDataContainer()
            : base(new JPK_KR())
        {
            // Counters hold the next ordinal to assign, so a value of 1 also means nothing has
            // been added yet.
            numerDziennik = 1;
            numerKontoZapis = 1;
        }

        public override void Use(JpkExportParams parameters)
        {
            base.Use(parameters);
            JpkData.Naglowek.DataOd = parameters.DataOd;
            JpkData.Naglowek.DataDo = parameters.DataDo;
            JpkData.Naglowek.KodUrzedu = parameters.KodUrzedu;
            // The default currency is fixed to PLN whatever the parameters say.
            JpkData.Naglowek.DomyslnyKodWaluty = "PLN";
            JpkData.Naglowek.NazwaSystemu = parameters.NazwaSystemu;
            file.SerializeElement(JpkData.Naglowek);
        }

        public override void Add(JPKPodmiot data)
        {
            JpkData.Podmiot = data;
            file.SerializeElement(data);
        }

        public override void Add(JPKZOiS data)
        {
            file.SerializeElement(data);
        }

        public override void Add(JPKDziennik data)
        {
            CalculateDziennik(data);
            file.SerializeElement(data);
        }

        public override void Add(JPKKontoZapis data)
        {
            // The journal control closes the journal section just before the first posting is
            // written.
            if (numerKontoZapis == 1)
            {
                file.SerializeElement(JpkData.DziennikCtrl);
            }

            CalculateKontoZapis(data);
            file.SerializeElement(data);
        }

        public override void CollectEnd()
        {
            if (numerKontoZapis == 1)
            {
                file.SerializeElement(JpkData.DziennikCtrl);
            }

            file.SerializeElement(JpkData.KontoZapisCtrl);
            base.CollectEnd();
        }

        void CalculateDziennik(JPKDziennik data)
        {
            // Overwrites any ordinal the entry already had; the third entry gets 3, and
            // LiczbaWierszyDziennika becomes 3.
            data.LpZapisuDziennika = numerDziennik;
            JpkData.DziennikCtrl.SumaKwotOperacji += data.DziennikKwotaOperacji;
            JpkData.DziennikCtrl.LiczbaWierszyDziennika = data.LpZapisuDziennika;
            numerDziennik++;
        }

        void CalculateKontoZapis(JPKKontoZapis data)
        {
            data.LpZapisu = numerKontoZapis;
            JpkData.KontoZapisCtrl.SumaWinien += data.KwotaWinien;
            JpkData.KontoZapisCtrl.SumaMa += data.KwotaMa;
            // The row count is the last assigned ordinal, and debit and credit amounts are added
            // up separately.
            JpkData.KontoZapisCtrl.LiczbaWierszyKontoZapisj = data.LpZapisu;
            numerKontoZapis++;
        }
    }
}

/*
 * Streams a warehouse report with four document sections (PZ, WZ, RW, MM). Each section is wrapped
 * in its own tns element and ends with a control block holding the count and total of its value
 * records. A per-section counter spots the first value record of a section. StartSection then
 * closes the open section, writing its control block and closing tag, and opens the new one.
 * startedElement holds the name of the open section, and CollectEnd calls StartSection with no
 * name to close the last one. Row records are written straight through, so they land in whichever
 * section is open at that moment.
 */
using PrilaDex.JPK.ApplicationLayer.Schema;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class ExportMagDataContainer : ExportDataContainer
    {
        /// <summary>
        /// Empty means no section has been opened.
        /// </summary>
        private string startedElement;
        private int numerPZWartosc;
        private int numerWZWartosc;
        private int numerRWWartosc;
        private int numerMMWartosc;

        public JPK_MAG JpkData => data as JPK_MAG;

        public ExportMagDataContainer()
            : base(new JPK_MAG())
        {
            startedElement = "";
            numerPZWartosc = numerWZWartosc = 0;
            numerRWWartosc = numerMMWartosc = 0;
        }

        /// <summary>
        /// Maps a section name to its control object; any other name gives null.
        /// </summary>
        private object GetCtrlElement(string name)
        {
            if (string.Compare(name, "PZ") == 0)
            {
                return JpkData.PZ.PZCtrl;
            }
            if (string.Compare(name, "WZ") == 0)
            {
                return JpkData.WZ.WZCtrl;
            }
            if (string.Compare(name, "RW") == 0)
            {
                return JpkData.RW.RWCtrl;
            }
            if (string.Compare(name, "MM") == 0)
            {
                return JpkData.MM.MMCtrl;
            }

            return null;
        }

        private void StartSection(string name = null)
        {
            // The order matters because the control block must sit inside the section, before its
            // closing tag; switching from PZ to WZ writes PZCtrl, then </tns:PZ>, then <tns:WZ>.
            if (!string.IsNullOrEmpty(startedElement))
            {
                file.SerializeElement(GetCtrlElement(startedElement));
                file.WriteElementStartOrEnd(startedElement, false);
            }

            // When called with no name, as from CollectEnd, it only closes, and startedElement
            // keeps the old name.
            if (!string.IsNullOrEmpty(name))
            {
                startedElement = name;
                file.WriteElementStartOrEnd(startedElement, true);
            }
        }

        public override void Use(JpkExportParams parameters)
        {
            base.Use(parameters);
            JpkData.Naglowek.DataOd = parameters.DataOd;
            JpkData.Naglowek.DataDo = parameters.DataDo;
            JpkData.Naglowek.KodUrzedu = parameters.KodUrzedu;
            JpkData.Naglowek.DomyslnyKodWaluty = "PLN";
            // Magazyn is stored here and written later by Add(JPKPodmiot), so Use has to run
            // before the subject is added.
            JpkData.Magazyn = parameters.Magazyn;
            JpkData.Naglowek.NazwaSystemu = parameters.NazwaSystemu;

            file.SerializeElement(JpkData.Naglowek);
        }

        public override void Add(JPKPodmiot data)
        {
            JpkData.Podmiot = data;
            file.SerializeElement(data);
            // The warehouse name follows the subject directly as a plain text element.
            file.SerializeElementWithValue("Magazyn", JpkData.Magazyn);
        }

        public override void Add(JPKPZWartosc data)
        {
            // Only the first PZ value record opens the section, so PZ records are expected to
            // arrive together.
            if (numerPZWartosc == 0)
            {
                StartSection("PZ");
            }

            CalculatePZ(data);
            file.SerializeElement(data);
        }

        /// <summary>
        /// No counting or section check is done, so the row goes into the section that is currently
        /// open.
        /// </summary>
        public override void Add(JPKPZWiersz data)
        {
            file.SerializeElement(data);
        }

        public override void Add(JPKWZWartosc data)
        {
            if (numerWZWartosc == 0)
            {
                StartSection("WZ");
            }

            CalculateWZ(data);

            file.SerializeElement(data);
        }

        public override void Add(JPKWZWiersz data)
        {
            file.SerializeElement(data);
        }

        public override void Add(JPKRWWartosc data)
        {
            if (numerRWWartosc == 0)
            {
                StartSection("RW");
            }

            CalculateRW(data);
            file.SerializeElement(data);
        }

        public override void Add(JPKRWWiersz data)
        {
            file.SerializeElement(data);
        }

        public override void Add(JPKMMWartosc data)
        {
            if (numerMMWartosc == 0)
            {
                StartSection("MM");
            }

            CalculateMM(data);
            file.SerializeElement(data);
        }

        public override void Add(JPKMMWiersz data)
        {
            file.SerializeElement(data);
        }

        public override void CollectEnd()
        {
            // Closes the last open section, if there is one, before the root is closed.
            StartSection();
            base.CollectEnd();
        }

        void CalculatePZ(JPKPZWartosc data)
        {
            // Values 10 and 5 give SumaPZ 15 and LiczbaPZ 2.
            JpkData.PZ.PZCtrl.SumaPZ += data.WartoscPZ;
            JpkData.PZ.PZCtrl.LiczbaPZ = ++numerPZWartosc;
        }

        void CalculateWZ(JPKWZWartosc data)
        {
            JpkData.WZ.WZCtrl.SumaWZ += data.WartoscWZ;
            JpkData.WZ.WZCtrl.LiczbaWZ = ++numerWZWartosc;
        }

        void CalculateRW(JPKRWWartosc data)
        {
            JpkData.RW.RWCtrl.SumaRW += data.WartoscRW;
            JpkData.RW.RWCtrl.LiczbaRW = ++numerRWWartosc;
        }

        void CalculateMM(JPKMMWartosc data)
        {
            JpkData.MM.MMCtrl.SumaMM += data.WartoscMM;
            JpkData.MM.MMCtrl.LiczbaMM = ++numerMMWartosc;
        }
    }
}

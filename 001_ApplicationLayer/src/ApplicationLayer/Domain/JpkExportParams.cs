/*
 * Mutable set of options for one report export: report type, date range, office code, output
 * folder and further optional values. Event arguments hold a reference to one shared instance, so
 * a change made by any holder is seen by all of them.
 */
using System;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class JpkExportParams
    {
        public ReportType Type { get; set; }
        public DateTime DataOd { get; set; }
        public DateTime DataDo { get; set; }
        public string KodUrzedu { get; set; }
        public string NazwaSystemu { get; set; }
        public string Folder { get; set; }
        public ControlType ControlType { get; set; }
        public DateType DateType { get; set; }
        public bool Bufor { get; set; }
        public string Waluta { get; set; }
        public int MagazynId { get; set; }
        public string Magazyn { get; set; }
        public string KontoRachunku { get; set; }
        public string NumerRachunku { get; set; }
        public bool Korekta { get; set; }
        public short NumerKolejny { get; set; }
        public int Wersja { get; set; }
        public bool IncludeDeclarationData { get; set; }
        public bool IncludeEvidenceData { get; set; }
        public int DeclarationId { get; set; }
        public bool ShowGUI { get; set; }
        /// <summary>
        /// Settable by any holder of the shared instance, so a handler can raise this flag
        /// mid-export; nothing in this class reads it.
        /// </summary>
        public bool CancelExportProces { get; set; }
    }
}

/*
 * Writes a JPK_KR_PD report as one XML document into a caller's stream. An XmlWriter opens the
 * tns:JPK root element with its namespace declarations. Each section is then fetched from the
 * report data service, serialized on its own by a helper, stripped of namespace declarations and
 * written as raw text into the same StreamWriter, and at the end the XmlWriter closes the root.
 * Because raw writes and XmlWriter writes share one StreamWriter, each side flushes before the
 * other writes. Ctrl totals are summed while journal entries stream out, and a JpkReportRecord is
 * built from the header and subject data.
 */
using Newtonsoft.Json;
using PrilaDex.Common.Application;
using PrilaDex.Common.Interfaces;
using PrilaDex.JPK.ApplicationLayer.Domain;
using PrilaDex.JPK.ApplicationLayer.Helpers;
using PrilaDex.JPK.ApplicationLayer.Interface;
using PrilaDex.JPK.ApplicationLayer.Schema.JPK_KR_PD;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Xml.Serialization;
using System.Windows.Documents;
using System.Xml;

namespace PrilaDex.JPK.ApplicationLayer.Services
{
    public class JpkKrPdToXmlExportServicePlugin: IJpkToXmlExportServicePlugin
    {
        #region Pola
        private readonly IJpkKrPdReportDataService _jpkKrPdService;
        private readonly IApplicationFolders _applicationFolders;
        /// <summary>
        /// Filled in the constructor from the document type's declared prefixes; RemoveNamespaces
        /// and the root declarations both depend on these exact values.
        /// </summary>
        private string _tnsNamespace = "";
        private string _etdNamespace = "";
        private string _xsiNamespace = "http://www.w3.org/2001/XMLSchema-instance";
        
        #endregion

        #region Konstruktor
        public JpkKrPdToXmlExportServicePlugin(IJpkKrPdReportDataService jpkKrPdService, IApplicationFolders applicationFolders)
        {
            _jpkKrPdService = jpkKrPdService;
            JpkKrPdDocument jpkRoot = new JpkKrPdDocument();
            // Takes the namespace URIs bound to the "etd" and "tns" prefixes on a fresh
            // JpkKrPdDocument, so the root element declares the same URIs that the serializer
            // emits and that RemoveNamespaces strips.
            _etdNamespace = jpkRoot.Xmlns.ToArray().FirstOrDefault(x => x.Name == "etd").Namespace;
            _tnsNamespace = jpkRoot.Xmlns.ToArray().FirstOrDefault(x => x.Name == "tns").Namespace;
            _applicationFolders = applicationFolders; 
        }

        #endregion

        #region Metody Publiczne

            public JpkReportRecord ExportJpkToXml(JpkExportParams exportParams, Stream stream, Action<int, string> progress)
            {
                if (exportParams == null)
                    throw new ArgumentNullException(nameof(exportParams));

                if (stream == null)
                    throw new ArgumentNullException(nameof(stream));

                if (!stream.CanWrite)
                    throw new ArgumentException(@"Strumień nie obsługuje zapisu.", nameof(stream));

                JpkReportRecord result = null;

                // The working context is handed to the ZOiS and Dziennik queries and is disposed
                // only after the whole document has been written.
                using (WorkingContext wcontext = new WorkingContext())
                {
                    // The final argument true (leaveOpen) keeps the caller's stream open after
                    // this writer is closed.
                    using (StreamWriter streamWriter = new StreamWriter(stream, Encoding.UTF8, 1024, true))
                    {
                        XmlWriterSettings xmlSettings = new XmlWriterSettings
                        {
                            NamespaceHandling = NamespaceHandling.OmitDuplicates,
                            OmitXmlDeclaration = true,
                            Indent = true,
                            Encoding = Encoding.UTF8
                        };

                        using (var xmlWriter = XmlWriter.Create(streamWriter, xmlSettings))
                        {
                            // Writes and flushes the open root, then hands control to raw text
                            // writes into streamWriter; the XmlWriter still treats the root as
                            // open, so WriteEndElement below emits its closing tag.
                            InitializeXmlDocument(streamWriter, xmlWriter);
                            result = ReadReportDataAndSerializeToStream(exportParams as JpkKrPdExportParams, streamWriter, progress, wcontext);
                            xmlWriter.WriteEndElement();
                            xmlWriter.WriteEndDocument();
                            // Closing the writer flushes the remaining XML into the stream before
                            // the method returns.
                            streamWriter.Close();
                        }
                    }
                }

                return result;
            }


        /// <summary>
        /// Builds the schema path under the executable folder; the file's existence is not checked
        /// here.
        /// </summary>
        public string GetXsdFilePath()
        {
            return Path.Combine(_applicationFolders.ApplicationExeFolder, "Resources", "XSD", "JPK_KR_PD", "1-1", "Schemat_JPK_KR_PD(1)_v1-1.xsd");
        }

        public IList<(MessageType messageType, string messageText)> ValidateSettingsForJpkExport(JpkExportParams exportParams)
        {
            return _jpkKrPdService.ValidateSettingsForJpkExport(exportParams as JpkKrPdExportParams);
        }

        public bool HasDocumentsInPeriod(JpkExportParams exportParams)
        {
            return _jpkKrPdService.HasDocumentsInPeriod(exportParams as JpkKrPdExportParams);
        }

        #endregion

        #region Metody prywatne

        /// <summary>
        /// WriteString("") forces the XmlWriter to finish the "&lt;tns:JPK ...&gt;" start tag with
        /// its closing "&gt;", and the flush pushes that text into the StreamWriter before any raw
        /// section is appended.
        /// </summary>
        private void InitializeXmlDocument(StreamWriter writer, XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("tns", "JPK", _tnsNamespace);
            xmlWriter.WriteAttributeString("xmlns", "xsi", null, _xsiNamespace);
            xmlWriter.WriteAttributeString("xmlns", "tns", null, _tnsNamespace);
            xmlWriter.WriteAttributeString("xmlns", "etd", null, _etdNamespace);
            // Also making tns the default namespace places unprefixed raw elements such as
            // <Naglowek> or <ZOiS> in the tns namespace once their own declarations have been
            // removed.
            xmlWriter.WriteAttributeString("xmlns", "", null, _tnsNamespace);

            xmlWriter.Flush();

            xmlWriter.WriteString("");

            xmlWriter.Flush();
        }

        /// <summary>
        /// Sections are written in a fixed order, which is their order in the output: Naglowek,
        /// Podmiot1, each Kontrahent, ZOiS, each Dziennik, Ctrl, RPD. Progress is reported at 10,
        /// 20, 30, 45, 75, 90 and 100 before the matching section.
        /// </summary>
        private JpkReportRecord ReadReportDataAndSerializeToStream(JpkKrPdExportParams jpkKrPdExportParams, StreamWriter streamWriter, Action<int, string> progress, WorkingContext workingContext)
        {
            progress?.Invoke(10, "Generowanie XML: Sekcja Nagłówek");
            TNaglowek tNaglowek = GetNaglowek(jpkKrPdExportParams);
            SerializeDataToStream(tNaglowek, "Naglowek", streamWriter);
            
            progress?.Invoke(20, "Generowanie XML: Sekcja Podmiot");
            TPodmiot1 tPodmiot = _jpkKrPdService.GetPodmiot(jpkKrPdExportParams);
            SerializeDataToStream(tPodmiot, "Podmiot1", streamWriter);

            progress?.Invoke(30, "Generowanie XML: Sekcja Kontrahent");
            foreach (TKontrahent tKontrahent in _jpkKrPdService.GetKontrahent(jpkKrPdExportParams))
            {
                SerializeDataToStream(tKontrahent, "Kontrahent", streamWriter);
            }

            progress?.Invoke(45, "Generowanie XML: Sekcja ZOiS");
            // The ZOiS wrapper is written here only once; each record serialized inside it has its
            // own <ZOiS> tags removed in SerializeZOiSToStream.
            streamWriter.Write("<ZOiS>");
            ZOiSType zOiSType = _jpkKrPdService.GetZOiSType();
            AddZOiSDataToStream(jpkKrPdExportParams, streamWriter, zOiSType, workingContext);
            streamWriter.Write("</ZOiS>");
            streamWriter.Flush();

            progress?.Invoke(75, "Generowanie XML: Sekcja Dziennik");
            // Ctrl has to follow the Dziennik loop because its counts and sums come from the
            // entries as they are written.
            TCtrl tCtrl = new TCtrl();
            foreach (TDziennik tDziennik in _jpkKrPdService.GetDziennik(jpkKrPdExportParams, workingContext))
            {
                SerializeDataToStream(tDziennik, "Dziennik", streamWriter);
                tCtrl = GetCtrl(tDziennik, tCtrl);
            }

            progress?.Invoke(90, "Generowanie XML: Sekcja Ctrl");
            SerializeDataToStream(tCtrl, "Ctrl", streamWriter);

            progress?.Invoke(100, "Generowanie XML: Sekcja RPD");
            IncomeCostRecord tRPD = _jpkKrPdService.GetRPD(jpkKrPdExportParams);
            SerializeDataToStream(tRPD, "RPD", streamWriter);

            return SetJpkReportRecord(jpkKrPdExportParams, tNaglowek, tPodmiot);
        }

        private JpkReportRecord SetJpkReportRecord(JpkKrPdExportParams jpkKrPdExportParams, TNaglowek naglowek, TPodmiot1 podmiot)
        {
            JpkSubmittingPurpose purpose = JpkSubmittingPurpose.Submit;
            short? sequence = null;
            // CelZlozenia holds 1 or 2, and TryParse accepts the numeric string, so "2" maps to
            // the enum member whose value is 2; Sequence is always left null.
            Enum.TryParse(naglowek.CelZlozenia.ToString(), out purpose);

            //"KR (1) 29.06.2023 KR Księgi rachunkowe"
            string systemCode = naglowek.KodFormularza.kodSystemowy?.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[0];

            return new JpkReportRecord
            {
                Control = jpkKrPdExportParams.ControlType,
                CreatedDate = naglowek.DataWytworzeniaJPK,
                FormCode = naglowek.KodFormularza.Value,
                FormVariant = naglowek.WariantFormularza,
                FromDate = jpkKrPdExportParams.DataOd,
                ToDate = jpkKrPdExportParams.DataDo,
                InternalState = JpkStatus.Created,
                SubmittingPurpose = purpose,
                Sequence = sequence,
                TaxPayerName = podmiot != null ? podmiot.IdentyfikatorPodmiotu.PelnaNazwa : string.Empty,
                TaxPayerNip = podmiot != null ? podmiot.IdentyfikatorPodmiotu.NIP : string.Empty,
                SystemCode =systemCode,
                ContainsDeclaration = jpkKrPdExportParams.IncludeDeclarationData,
                ContainsEvidence = jpkKrPdExportParams.IncludeEvidenceData
            };
        }

        /// <summary>
        /// Each record is wrapped in its own TZOiS, serialized and flushed on its own. For ZOiS8
        /// the list is typed. For other types, reflection finds the TZOiS property with the same
        /// name as the enum value, sets it to a one-item list and resets it to null, so the next
        /// serialization holds only the next record. If no such property exists, the method returns
        /// on the first record and the ZOiS element stays empty.
        /// </summary>
        private void AddZOiSDataToStream(JpkKrPdExportParams jpkKrPdExportParams, StreamWriter streamWriter, ZOiSType zOiSType, WorkingContext workingContext)
        {
            if (zOiSType == ZOiSType.ZOiS8)
            {
                foreach (var tZOiS8 in _jpkKrPdService.GetZOiS<TZOiS8>(jpkKrPdExportParams, zOiSType, workingContext))
                {
                    var tZois = new TZOiS { ZOiS8 = new List<TZOiS8> { tZOiS8 } };
                    SerializeZOiSToStream(streamWriter, zOiSType, tZois);
                    streamWriter.Flush();
                }
            }
            else
            {
                var tZOiSBaseCollection = _jpkKrPdService.GetZOiS<TZOiSBase>(jpkKrPdExportParams, zOiSType, workingContext);

                TZOiS tZois = new TZOiS();
                var propertyInfo = tZois.GetType().GetProperties().Where(x => x.Name == zOiSType.ToString()).FirstOrDefault();

                foreach (TZOiSBase tZOisBase in tZOiSBaseCollection)
                {
                    if (propertyInfo == null)
                        return;
                    propertyInfo.SetValue(tZois, new List<TZOiSBase> { tZOisBase } );
                    SerializeZOiSToStream(streamWriter, zOiSType, tZois);
                    propertyInfo.SetValue(tZois, null);
                    streamWriter.Flush();
                }
            }
        }

        private void SerializeZOiSToStream(StreamWriter streamWriter, ZOiSType zOiSType, TZOiS tZois)
        {
            // removeNullProperties is set, so the unused TZOiS list properties do not appear in
            // the output.
            var content = SerializeToXmlHelper.SerializeToXml(tZois, removeNullProperties: true);
            if (!string.IsNullOrEmpty(content))
            {
                // Namespaces are removed first, so "<ZOiS xmlns=...>" turns into plain "<ZOiS>",
                // and the exact-text replacements below can then match it.
                RemoveNamespaces(ref content);
                content = content.Replace("<ZOiS>", string.Empty);
                content = content.Replace("</ZOiS>", string.Empty);
                content = content.TrimEnd().TrimStart();
                streamWriter.Write(content);
                streamWriter.Flush();
            }
        }

        /// <summary>
        /// Only exact declarations such as ' xmlns:tns="&lt;uri&gt;"' with a leading space are
        /// removed; the stripped fragments then use the declarations on the root element.
        /// </summary>
        private void RemoveNamespaces(ref string content)
        {
            content = content.Replace(@" xmlns:tns=""" + _tnsNamespace + @"""", string.Empty);
            content = content.Replace(@" xmlns:xsi=""" + _xsiNamespace + @"""", string.Empty);
            content = content.Replace(@" xmlns:etd=""" + _etdNamespace + @"""", string.Empty);
            content = content.Replace(@" xmlns=""" + _etdNamespace + @"""", string.Empty);
            content = content.Replace(@" xmlns=""" + _tnsNamespace + @"""", string.Empty);
            content = content.Replace(@" xmlns:xsd=""http://www.w3.org/2001/XMLSchema""", string.Empty);
        }

        private void SerializeDataToStream<T>(T obj, string nodeName, StreamWriter writer) where T : class
        {
            var content = SerializeToXmlHelper.SerializeToXml(obj, removeNullProperties: true);
            if (!string.IsNullOrEmpty(content))
            {
                RemoveNamespaces(ref content);
                // Inside Podmiot1 only, these element names get the etd: prefix, which maps to the
                // etd namespace declared on the root.
                if (nodeName.Equals("Podmiot1"))
                {
                    AddPrefix(ref content, "NIP");
                    AddPrefix(ref content, "PelnaNazwa");
                    AddPrefix(ref content, "REGON");
                    AddPrefix(ref content, "KodKraju");
                    AddPrefix(ref content, "Wojewodztwo");
                    AddPrefix(ref content, "Powiat");
                    AddPrefix(ref content, "Gmina");
                    AddPrefix(ref content, "Ulica");
                    AddPrefix(ref content, "NrDomu");
                    AddPrefix(ref content, "NrLokalu");
                    AddPrefix(ref content, "Miejscowosc");
                    AddPrefix(ref content, "KodPocztowy");
                } 
                writer.Write(content);
                writer.Flush();
            }
        }

        /// <summary>
        /// This is plain text replacement, so every opening or closing tag that starts with the
        /// given text is prefixed, e.g. "&lt;NIP&gt;" becomes "&lt;etd:NIP&gt;" and "&lt;/NIP&gt;"
        /// becomes "&lt;/etd:NIP&gt;".
        /// </summary>
        private void AddPrefix(ref string content, string text)
        {
            content = content.Replace($"<{text}", $"<etd:{text}");
            content = content.Replace($"</{text}", $"</etd:{text}");
        }

        private TNaglowek GetNaglowek(JpkKrPdExportParams jpkKrPdExportParams)
        {
          var tNaglowek = new TNaglowek
            {   
                DataOd = jpkKrPdExportParams.DataOd,
                DataDo = jpkKrPdExportParams.DataDo,
                RokDataOd = jpkKrPdExportParams.FiscalYearStartDate,
                RokDataDo = jpkKrPdExportParams.FiscalYearEndDate,
                CelZlozenia = jpkKrPdExportParams.Korekta == true ? (sbyte)2 : (sbyte)1,
                KodUrzedu = jpkKrPdExportParams.KodUrzedu,
            };   
          // The tax-year dates are set only when the tax year differs from the fiscal year;
          // otherwise they stay unset.
          if (jpkKrPdExportParams.IsTaxYearDifferentFromFiscalYear)
            {
                tNaglowek.RokPdDataOd = jpkKrPdExportParams.TaxYearStartDate;
                tNaglowek.RokPdDataDo = jpkKrPdExportParams.TaxYearEndDate;
            }

            return tNaglowek;
        }

        /// <summary>
        /// Updates the same ctrl instance and returns it; a null entry leaves the totals unchanged.
        /// Example: an entry with KwotaOperacji 100 and two records, Wn 100 and Ma 100, adds 2
        /// records, 1 journal item, 100 to the journal sum, 100 to the debit sum and 100 to the
        /// credit sum.
        /// </summary>
        private TCtrl GetCtrl(TDziennik dziennik, TCtrl ctrl)
        {
            if (dziennik == null)
                return ctrl;
            decimal sumaKwotWinien = 0, sumaKwotMa = 0;
            foreach (TKontoZapis tKontoZapis in dziennik.KontoZapis)
            {
                // A record with a Wn amount counts only as a debit; any other record is counted as
                // a credit through its Ma amount.
                if (tKontoZapis.Kwota_Wn.HasValue)
                    sumaKwotWinien += tKontoZapis.Kwota_Wn.Value; 
                else
                    sumaKwotMa += (decimal)tKontoZapis.Kwota_Ma; 
                ctrl.LiczbaZapisow++; 
            }
            ctrl.LiczbaPozycjiDziennika++; 
            ctrl.SumaKwotDziennika = ctrl.SumaKwotDziennika + dziennik.KwotaOperacji;
            ctrl.SumaKwotZapisowWinien += sumaKwotWinien;
            ctrl.SumaKwotZapisowMa += sumaKwotMa;
            return ctrl;
        }

        #endregion


    }
}

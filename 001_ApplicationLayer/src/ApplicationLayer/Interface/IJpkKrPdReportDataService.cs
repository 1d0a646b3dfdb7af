/*
 * Contract through which JPK_KR_PD report sections are pulled from a data source: settings checks,
 * a test for documents in the period, the subject, counterparties, account summaries, journal
 * entries and an income-cost record. Every query takes the same export parameters. Only the
 * account-summary and journal queries also receive a WorkingContext.
 */
using System.Collections.Generic;
using PrilaDex.Common.Interfaces;
using PrilaDex.JPK.ApplicationLayer.Domain;
using PrilaDex.JPK.ApplicationLayer.Schema.JPK_KR_PD;

namespace PrilaDex.JPK.ApplicationLayer.Interface
{
    /// <summary>
    /// Dane raportu JPK_KR_PD dostarczane przez system księgowy.
    /// </summary>
    public interface IJpkKrPdReportDataService
    {
        IList<(MessageType messageType, string messageText)> ValidateSettingsForJpkExport(JpkKrPdExportParams exportParams);

        bool HasDocumentsInPeriod(JpkKrPdExportParams exportParams);

        TPodmiot1 GetPodmiot(JpkKrPdExportParams exportParams);

        IEnumerable<TKontrahent> GetKontrahent(JpkKrPdExportParams exportParams);

        ZOiSType GetZOiSType();

        /// <summary>
        /// T must derive from TZOiSBase and have a parameterless constructor, so implementations
        /// can create each row themselves.
        /// </summary>
        IEnumerable<T> GetZOiS<T>(JpkKrPdExportParams exportParams, ZOiSType zOiSType, WorkingContext workingContext) where T : TZOiSBase, new();

        IEnumerable<TDziennik> GetDziennik(JpkKrPdExportParams exportParams, WorkingContext workingContext);

        IncomeCostRecord GetRPD(JpkKrPdExportParams exportParams);
    }
}

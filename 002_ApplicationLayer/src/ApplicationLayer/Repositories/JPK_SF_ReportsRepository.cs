/*
 * Extracts a JPK report identifier from a report XML document. It accepts two element naming
 * styles: KodSprawozdania with WariantSprawozdania, or KodFormularza with WariantFormularza. It
 * reads the schema version and system code attributes from the code element. It takes the entity
 * kind from the name of the element that contains Naglowek and splits it into kind and
 * amount-presentation status through JpkCompanyKindHelper. Any missing or empty piece raises
 * JpkReportNotSupportedException.
 */
namespace PrilaDex.JPK_SF.ApplicationLayer.Repositories
{
    using PrilaDex.JPK_SF.Interfaces.DTO;
    using PrilaDex.JPK_SF.Interfaces.Exceptions;
    using PrilaDex.JPK_SF.Interfaces.Repositories;
    using PrilaDex.JPK_SF.Interfaces.Services;
    using System;
    using System.Linq;
    using System.Xml.Linq;

    public class JPK_SF_ReportsRepository : IJPK_SF_ReportsRepository
    {
        public JPK_SF_ReportIdent GetJpkReportIdent(XDocument xmlDoc)
        {
            if (xmlDoc == null) { throw new ArgumentNullException(nameof(xmlDoc)); }

            // Records which naming style matched, so the variant is then searched for under the
            // matching element name.
            var newTag = true;
            // Matching is by local name anywhere in the document, ignoring namespaces; the first
            // match in document order wins.
            var kodSprawozdaniaElement = xmlDoc.Descendants().FirstOrDefault(x => x.Name.LocalName == "KodSprawozdania");
            if (kodSprawozdaniaElement == null)
            {
                newTag = false;
                kodSprawozdaniaElement = xmlDoc.Descendants().FirstOrDefault(x => x.Name.LocalName == "KodFormularza");
            }
            if (string.IsNullOrEmpty(kodSprawozdaniaElement?.Value)) { throw new JpkReportNotSupportedException(); }
            // Attributes are looked up by unqualified name, so namespaced attributes of the same
            // local name are not found.
            var schemaVersionAttribValue = kodSprawozdaniaElement.Attributes("wersjaSchemy").SingleOrDefault()?.Value;
            var systemCodeAttribValue = kodSprawozdaniaElement.Attributes("kodSystemowy").SingleOrDefault()?.Value;
            if (string.IsNullOrEmpty(schemaVersionAttribValue) || string.IsNullOrEmpty(systemCodeAttribValue)) { throw new JpkReportNotSupportedException(); }

            // The variant must be a sibling of the code element, found among the children of the
            // same parent.
            var variantSprawozdaniaElement = !newTag ? kodSprawozdaniaElement.Parent?.Elements().FirstOrDefault(x => x.Name.LocalName == "WariantFormularza")
                : kodSprawozdaniaElement.Parent?.Elements().FirstOrDefault(x => x.Name.LocalName == "WariantSprawozdania");
            if (string.IsNullOrEmpty(variantSprawozdaniaElement?.Value)) { throw new JpkReportNotSupportedException(); }

            // Naglowek is searched for in the root element's namespace; the local name of its
            // parent holds the entity kind together with the amount status, e.g. a combined name
            // that the helper below splits into two values.
            var companyKindwithAmountStatus = xmlDoc.Descendants(XName.Get("Naglowek", xmlDoc.Root.Name.Namespace.NamespaceName)).FirstOrDefault()?.Parent?.Name?.LocalName;
            if (string.IsNullOrEmpty(companyKindwithAmountStatus)) { throw new JpkReportNotSupportedException(); }

            // The status is extracted first because it is needed to strip it from the combined
            // name.
            var amountPresentationStatus = Interfaces.Helpers.JpkCompanyKindHelper.GetAmountStatusFromUnprocessedCompanyKindName(companyKindwithAmountStatus);
            var companyKind = Interfaces.Helpers.JpkCompanyKindHelper.GetCompanyKindWithoutAmountStatus(companyKindwithAmountStatus, amountPresentationStatus);

            return new JPK_SF_ReportIdent { KodSprawozdania = kodSprawozdaniaElement.Value, WariantSprawozdania = variantSprawozdaniaElement.Value, WersjaSchemy = schemaVersionAttribValue, KodSystemowy = systemCodeAttribValue, RodzajJednostki = companyKind, StatusPrezentacjiKwot = amountPresentationStatus };
        }
    }
}

/*
 * Schema queries: lists schemas and versions, reads company kind and amount status from a schema
 * or report, finds schema paths, and builds options-tree elements for a schema or report.
 */
using PrilaDex.JPK_SF.Interfaces.DTO;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace PrilaDex.JPK_SF.Interfaces.Services
{
    public interface IJPK_SFSchemaUseService
    {
        List<JPK_SF_SchemaInfo> GetAllSchemasInHighestAvailableVersion();

        List<string> GetAllAvailableSchemasVersions();

        JPK_SFCompanyKind GetJPKCompanyKind4Xml(string xmlFilePath);

        JPK_SFCompanyKind GetJPKCompanyKindFromSchema(string schemaFilePath);

        AmountPresentationStatus GetJPKAmountStatusFromSchema(string schemaFilePath);

        string GetSchemaFilePath(JPK_SFCompanyKind companyStatus, AmountPresentationStatus amountStatus, string schemaDirectoryPath);

        string GetXmlSchemaPath(XDocument doc, string basePath);

        string GetXmlSchemaPath(string xmlFilePath);

        IEnumerable<SchemaUIElement> GetSchemaUIElementsForXml(string xmlFilePath);

        IEnumerable<SchemaUIElement> GetSchemaUIElements(string schemaPath);

        /// <summary>
        /// uiChoices are ElementChoice picks made in xsd:choice groups; the result pairs a string
        /// with the elements found for name.
        /// </summary>
        Tuple<string, IEnumerable<SchemaUIElement>> FindElementsByTypeName(string schemaFilePath, string name, IEnumerable<ElementChoice> uiChoices);

        /// <summary>
        /// Changes the given list in place from saved creation parameters; nothing is returned.
        /// </summary>
        void InjectExistingParameters2List(List<SchemaUIElement> list, JPK_SF_CreationParameters existingJPK_SFParameters);

        bool IsPeriodableCompany(string schemaPath);
    }
}

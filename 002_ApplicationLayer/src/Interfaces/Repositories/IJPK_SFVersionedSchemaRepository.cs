/*
 * Resolves schema versions and their directories from a directory, a version, a report file or a
 * report identification, and gives the UI element config directory.
 */
using PrilaDex.JPK_SF.Interfaces.DTO;

namespace PrilaDex.JPK_SF.Interfaces.Repositories
{
    public interface IJPK_SFVersionedSchemaRepository : IJPK_SFSchemaRepository
    {
        string UIElementsConfigDirectoryPath { get; }

        string GetSchemaVersionFromDirectory(string schemaDirectoryPath);

        string GetSchemaDirectoryPathForVersion(string version);

        string GetSchemaVersionForJpkReport(string reportPath);

        string GetSchemaVersionForJpkReportIdent(JPK_SF_ReportIdent reportIdent);

        string GetSchemaDirectoryPathForJpkReport(string reportPath);
    }
}

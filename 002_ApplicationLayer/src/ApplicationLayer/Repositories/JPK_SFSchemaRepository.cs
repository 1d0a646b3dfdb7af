using PrilaDex.JPK_SF.Interfaces.Repositories;
using System.IO;

namespace PrilaDex.JPK_SF.ApplicationLayer.Repositories
{
    /// <summary>
    /// Katalog schematów JPK_SF: domyślnie "Schemas" obok biblioteki (katalogi wersji "1-0", "1-2", ...)
    /// </summary>
    public class JPK_SFSchemaRepository : IJPK_SFSchemaRepository
    {
        public JPK_SFSchemaRepository(string schemaBaseDirectoryPath = null)
        {
            SchemaBaseDirectoryPath = schemaBaseDirectoryPath
                ?? Path.Combine(Path.GetDirectoryName(typeof(JPK_SFSchemaRepository).Assembly.Location), "Schemas");
        }

        public string SchemaBaseDirectoryPath { get; }
    }
}

using PrilaDex.JPK_SF.Interfaces.Repositories;
using System;
using System.IO;

namespace PrilaDex.JPK_SF.ApplicationLayer.Repositories
{
    /// <summary>
    /// Katalog schematów JPK_SF: domyślnie "Schemas" w katalogu programu (katalogi wersji "1-0", "1-2", ...)
    /// </summary>
    public class JPK_SFSchemaRepository : IJPK_SFSchemaRepository
    {
        public JPK_SFSchemaRepository(string schemaBaseDirectoryPath = null)
        {
            SchemaBaseDirectoryPath = schemaBaseDirectoryPath
                ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schemas");
        }

        public string SchemaBaseDirectoryPath { get; }
    }
}

using PrilaDex.JPK_SF.Interfaces.Repositories;
using System;
using System.IO;

namespace PrilaDex.JPK_SF.ApplicationLayer.Repositories
{
    /// <summary>
    /// Katalog schematów JPK_SF: "Schemas" w katalogu programu (katalogi wersji "1-0", "1-2", ...)
    /// </summary>
    public class JPK_SFSchemaRepository : IJPK_SFSchemaRepository
    {
        public string SchemaBaseDirectoryPath { get; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schemas");
    }
}

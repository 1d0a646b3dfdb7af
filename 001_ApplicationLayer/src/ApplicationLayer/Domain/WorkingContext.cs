using System;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    /// <summary>
    /// Kontekst pracy jednego eksportu, przekazywany do kolejnych odczytów danych z systemu księgowego.
    /// </summary>
    public class WorkingContext : IDisposable
    {
        public void Dispose()
        {
        }
    }
}

using System.Xml.Linq;

namespace PrilaDex.JPK_SF.Interfaces.Repositories
{
    /// <summary>
    /// Parametry deklaracji z systemu ERP (dostarcza aplikacja)
    /// </summary>
    public interface IDeclarationParametersRepository
    {
        XDocument ReadDeclarationParameters();
    }
}

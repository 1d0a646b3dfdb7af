/*
 * CreationParameters and PrintOptions belong to the loaded report; one SaveContext stores the
 * current state, the other stores given parameters and options for a path, optionally with a
 * schema path.
 */
using PrilaDex.JPK_SF.Interfaces.DTO;

namespace PrilaDex.JPK_SF.Interfaces.Services
{
    /// <summary>
    /// Ustawienia otwartego sprawozdania (plik "sprawozdanie.xml.cfg")
    /// </summary>
    public interface IJPK_SF_DocumentContext
    {
        JPK_SF_CreationParameters CreationParameters { get; }

        JPK_SF_PrintCustomOptions PrintOptions { get; }

        bool LoadContext(string xmlFilePath);

        bool HasContext(string xmlFilePath);

        void SaveContext();

        void SaveContext(string xmlFilePath, JPK_SF_CreationParameters cp, JPK_SF_PrintCustomOptions po, string xsdFilePath = null);

        void Unload();
    }
}

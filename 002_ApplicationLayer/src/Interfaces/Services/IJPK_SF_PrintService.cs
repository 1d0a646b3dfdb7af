/*
 * Each of the four actions has a matching Can method returning whether it is currently available.
 */
namespace PrilaDex.JPK_SF.Interfaces.Services
{
    /// <summary>
    /// Wydruk arkuszy sprawozdania (dostarcza warstwa widoku)
    /// </summary>
    public interface IJPK_SF_PrintService
    {
        void Print();

        bool CanPrint();

        void PrintPreview();

        bool CanPrintPreview();

        void ShowPrintOptions();

        bool CanShowPrintOptions();

        void ShowPageSetup();

        bool CanShowPageSetup();
    }
}

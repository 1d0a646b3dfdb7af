/*
 * Company name, tax number and address, as returned by ICompanyDataRepository.
 */
namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    public class CompanyData
    {
        public string Name { get; set; }

        public string Nip { get; set; }

        public Address Address { get; set; }
    }
}

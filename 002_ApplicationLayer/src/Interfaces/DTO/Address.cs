/*
 * Postal address parts of a company, all plain settable strings with no checks or formatting;
 * CompanyData holds one.
 */
namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    public class Address
    {
        public string Country { get; set; }
        public string Province { get; set; }
        public string District { get; set; }
        public string Commune { get; set; }
        public string Street { get; set; }
        public string HouseNo { get; set; }
        public string ApartmentNo { get; set; }
        public string Place { get; set; }
        public string PostCode { get; set; }
        public string PostOffice { get; set; }
    }
}

/*
 * A version string paired with an XSLT transform, as taken by
 * IJPK_SF_ReportConversionService.Convert.
 */
namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    public class JPK_SF_ReportConversion
    {
        public string Version { get; set; }

        public string XsltTransform { get; set; }
    }
}

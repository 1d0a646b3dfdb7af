/*
 * Lists eleven report kinds, each tagged with a FilePrefix attribute whose text equals the member
 * name. Values run 0 to 10 in declaration order, so inserting a member renumbers the later ones.
 */
using PrilaDex.JPK.ApplicationLayer.Helpers;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public enum ReportType
    {
        [FilePrefix("JPK_FAS")] JPK_FAS,
        [FilePrefix("JPK_FAZ")] JPK_FAZ,
        [FilePrefix("JPK_KR")] JPK_KR,
        [FilePrefix("JPK_MAG")] JPK_MAG,
        [FilePrefix("JPK_VAT")] JPK_VAT,
        [FilePrefix("JPK_V7M")] JPK_V7M,
        [FilePrefix("JPK_V7K")] JPK_V7K,
        [FilePrefix("JPK_WB")] JPK_WB,
        [FilePrefix("JPK_PKPIR")] JPK_PKPIR,
        [FilePrefix("JPK_EWP")] JPK_EWP,
        [FilePrefix("JPK_KR_PD")] JPK_KR_PD
    }
}

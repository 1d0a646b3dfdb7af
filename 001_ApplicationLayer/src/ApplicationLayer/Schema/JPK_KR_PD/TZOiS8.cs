namespace PrilaDex.JPK.ApplicationLayer.Schema.JPK_KR_PD
{
    /// <summary>
    /// Zestawienie obrotów i sald jednego konta w wariancie ZOiS8
    /// </summary>
    public class TZOiS8 : TZOiSBase
    {
    }
}

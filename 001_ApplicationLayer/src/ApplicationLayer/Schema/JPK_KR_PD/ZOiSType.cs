namespace PrilaDex.JPK.ApplicationLayer.Schema.JPK_KR_PD
{
    /// <summary>
    /// Wariant zestawienia obrotów i sald (nazwa elementu w sekcji ZOiS)
    /// </summary>
    public enum ZOiSType
    {
        ZOiS1,
        ZOiS2,
        ZOiS3,
        ZOiS4,
        ZOiS5,
        ZOiS6,
        ZOiS7,
        ZOiS8
    }
}

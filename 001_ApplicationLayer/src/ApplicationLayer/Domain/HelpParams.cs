namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    /// <summary>
    /// Pomoc dla okna parametrów JPK (przekazywana w JpkParamsViewArgs; okno nie należy do tej warstwy).
    /// </summary>
    public class HelpParams
    {
    }
}

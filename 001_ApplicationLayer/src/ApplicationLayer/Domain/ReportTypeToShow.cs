namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    /// <summary>
    /// Które rodzaje raportów okno parametrów JPK pokazuje do wyboru: wszystkie albo tylko wskazany.
    /// </summary>
    public enum ReportTypeToShow { All, Selected }
}

using System.Xml.Serialization;

namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    /// <summary>
    /// Status prezentacji kwot sprawozdania; wartości z przyrostkiem nazwy rodzaju jednostki w schemacie
    /// </summary>
    public enum AmountPresentationStatus
    {
        NoAmonts = 0,
        [JPKAmount("WZlotych")]
        Zloty = 1,
        [JPKAmount("WTysiacach")]
        ThousandPLN = 2,
        [JPKAmount("WTysiacach"), XmlIgnore]
        InThousands = ThousandPLN,
        SkipGrosze = 3,
        UseGrosze = 4,
    }
}

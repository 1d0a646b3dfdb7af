namespace PrilaDex.JPK.ApplicationLayer.Schema.JPK_KR_PD
{
    /// <summary>
    /// Adres podatnika (elementy adresu w przestrzeni etd)
    /// </summary>
    public class TAdres
    {
        public TAdresPolski1 AdresPol { get; set; }
    }
}

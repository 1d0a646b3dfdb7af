namespace PrilaDex.JPK.ApplicationLayer.Schema.JPK_KR_PD
{
    /// <summary>
    /// Adres podatnika
    /// </summary>
    public class TAdres
    {
        public TAdresPolski AdresPol { get; set; }
    }
}

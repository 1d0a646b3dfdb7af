namespace PrilaDex.JPK.ApplicationLayer.Schema.JPK_KR_PD
{
    /// <summary>
    /// Identyfikator podatnika (elementy w przestrzeni etd)
    /// </summary>
    public class TIdentyfikatorOsobyNiefizycznej
    {
        public string NIP { get; set; }

        public string PelnaNazwa { get; set; }

        public string REGON { get; set; }
    }
}

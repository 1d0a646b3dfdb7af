namespace PrilaDex.JPK_SF.Interfaces
{
    /// <summary>
    /// Pozycja wyboru prezentowana użytkownikowi (nazwa elementu schematu i jej nazwa w UI)
    /// </summary>
    public class UIItem
    {
        public string Name { get; set; }

        public string NameUI { get; set; }

        public bool Default { get; set; }
    }
}

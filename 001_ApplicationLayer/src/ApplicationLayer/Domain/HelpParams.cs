namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    /// <summary>
    /// Pomoc dla okna parametrów JPK: argumenty HelpProvider.ShowHelpTopic.
    /// </summary>
    public class HelpParams
    {
        public string HelpTopic { get; set; }

        public string ModuleCode { get; set; }

        public string ModuleVersion { get; set; }

        public string ProductLine { get; set; }
    }
}

using System;
using System.Xml;
using System.Xml.Serialization;

namespace PrilaDex.JPK_SF.ApplicationLayer.DTO
{
    /// <summary>
    /// Dodatkowe składniki konfiguracji schematu, przekazywane widokowi bez interpretacji
    /// </summary>
    [Serializable]
    public class AdditionalConfigurationComponents
    {
        [XmlAnyElement]
        public XmlElement[] Components { get; set; }
    }
}

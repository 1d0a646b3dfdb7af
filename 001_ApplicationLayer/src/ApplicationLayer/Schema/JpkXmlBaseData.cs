/*
 * Pairs a Naglowek header with a Podmiot element for XML serialization; the constructor fills both
 * with new objects, so neither starts out null.
 */
using System;
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
    [Serializable()]
    public class JpkXmlBaseData
    {
        [XmlElement()]
        public TNaglowek Naglowek;

        [XmlElement()]
        public JPKPodmiot Podmiot;

        public JpkXmlBaseData()
        {
            Naglowek = new TNaglowek();
            Podmiot = new JPKPodmiot();
        }
    }

}

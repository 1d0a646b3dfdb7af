/*
 * Holds five tax rates as fractions, so 0.23m means 23 percent.
 */
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
	[XmlRoot("StawkiPodatku")]
	public class JPKStawkiPodatku
	{
		[XmlElement]
		public decimal Stawka1;
		[XmlElement]
		public decimal Stawka2;
		[XmlElement]
		public decimal Stawka3;
        [XmlElement]
        public decimal Stawka4;
        [XmlElement]
        public decimal Stawka5;

		/// <summary>
		/// XmlSerializer runs this constructor before reading, so any rate missing from the XML
		/// keeps these defaults.
		/// </summary>
		public JPKStawkiPodatku()
        {
			Stawka1 = 0.23m;
			Stawka2 = 0.08m;
			Stawka3 = 0.05m;
			Stawka4 = 0.00m;
			Stawka5 = 0.00m;
        }
	}
}

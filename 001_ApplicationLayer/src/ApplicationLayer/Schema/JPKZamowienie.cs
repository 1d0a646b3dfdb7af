/*
 * Describes one order: its number, its total value and its list of lines.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using PrilaDex.JPK.ApplicationLayer.Domain;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
	[XmlRoot("Zamowienie")]
	public class JPKZamowienie
    {
        [XmlElement("P_2AZ", IsNullable = true, Order = 1)]
        public string NrDokumentu;

        [XmlIgnore]
        public decimal WartoscZamowienia;
		/// <summary>
		/// IsNullable true means a null result is written as an element with xsi:nil rather than
		/// dropped.
		/// </summary>
		[XmlElement("WartoscZamowienia", IsNullable = true, Order = 2)]
		public string WartoscZamowienia_Serializer
		{
			get { return XmlValue.Get(WartoscZamowienia, false, false); }
			set { }
		}

		/// <summary>
		/// Each list entry becomes its own repeated element with no wrapper, and an empty list
		/// writes none.
		/// </summary>
		[XmlElement(typeof(JPKZamowienieWiersz), Order = 3)]
        public List<JPKZamowienieWiersz> ZamowienieWiersz = new List<JPKZamowienieWiersz>();
    }
}

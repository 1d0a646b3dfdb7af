/*
 * Identifies a natural person by NIP, first name, surname and birth date; the date is written
 * without a time part.
 */
using System;
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
	public class TIdentyfikatorOsobyFizycznej2
	{
		[XmlElement]
		public string NIP;
		[XmlElement]
		public string ImiePierwsze;
		[XmlElement]
		public string Nazwisko;
		[XmlElement(DataType = "date")]
		public DateTime DataUrodzenia;
	}
}

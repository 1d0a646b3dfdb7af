/*
 * Control totals for orders, both passed through XmlValue.Get as strings.
 */
using PrilaDex.JPK.ApplicationLayer.Domain;
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
	[XmlRoot("ZamowienieCtrl")]
	public class JPKZamowienieCtrl
	{
		/// <summary>
		/// The count is a decimal and is formatted by the same call as the money total.
		/// </summary>
		[XmlIgnore]
		public decimal LiczbaZamowien;
		/// <summary>
		/// The XML name LiczbaZamowien differs from the property name; a null from XmlValue.Get
		/// gives an xsi:nil element.
		/// </summary>
		[XmlElement("LiczbaZamowien", IsNullable = true, Order = 1)]
		public string IloscZamowien_Serializer
        {
			get { return XmlValue.Get(LiczbaZamowien, false, false); }
			set { }
		}

		[XmlIgnore]
		public decimal WartoscZamowien;
		[XmlElement("WartoscZamowien", IsNullable = true, Order = 2)]
		public string WartoscZamowien_Serializer
		{
			get { return XmlValue.Get(WartoscZamowien, false, false); }
			set { }
		}

	}
}

/*
 * Describes one order line. Each XmlIgnore field is read by the *_Serializer property after it,
 * which passes it through XmlValue.Get, and a null result drops the element. The empty setters
 * only make the properties visible to XmlSerializer. The Order values start at 3, and only their
 * relative order counts.
 */
using PrilaDex.JPK.ApplicationLayer.Domain;
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
	[XmlInclude(typeof(JPKZamowienieWiersz))]
	[XmlRoot("ZamowienieWiersz")]
	public class JPKZamowienieWiersz
    {
        [XmlIgnore]
        public string NazwaTowaru;
		[XmlElement("P_7Z", IsNullable = false, Order = 3)]
        public string NazwaTowaru_Serializer
        {
			get { return XmlValue.Get(NazwaTowaru); }
			set { }
		}

        [XmlIgnore]
        public string Miara;
		[XmlElement("P_8AZ", IsNullable = false, Order = 4)]
		public string Miara_Serializer
		{
			get { return XmlValue.Get(Miara); }
			set { }
		}

        [XmlIgnore]
        public decimal Ilosc;
		[XmlElement("P_8BZ", IsNullable = false, Order = 5)]
		public string Ilosc_Serializer
		{
			// Quantity is formatted with a different flag pair than the money amounts below.
			get { return XmlValue.Get(Ilosc, false, true); }
			set { }
		}

        [XmlIgnore]
        public decimal NettoCena;
		[XmlElement("P_9AZ", IsNullable = false, Order = 6)]
		public string NettoCena_Serializer
		{
			get { return XmlValue.Get(NettoCena, false, false); }
			set { }
		}

        [XmlIgnore]
        public decimal NettoWartosc;
		[XmlElement("P_11NettoZ", IsNullable = false, Order = 7)]
		public string NettoWartosc_Serializer
		{
			get { return XmlValue.Get(NettoWartosc, false, false); }
			set { }
		}

        [XmlIgnore]
        public decimal VatWartosc;
		[XmlElement("P_11VatZ", IsNullable = false, Order = 8)]
		public string VatWartosc_Serializer
		{
			get { return XmlValue.Get(VatWartosc, false, false); }
			set { }
		}

        [XmlIgnore]
        public string Stawka;
		[XmlElement("P_12Z", IsNullable = false, Order = 9)]
		public string Stawka_Serializer
		{
			get { return XmlValue.Get(Stawka); }
			set { }
		}

        /// <summary>
        /// A negative value works as a no-rate marker.
        /// </summary>
        [XmlIgnore]
        public decimal StawkaPodatku;
		[XmlElement("P_12Z_XII", IsNullable = false, Order = 10)]
		public string StawkaPodatku_Serializer
		{
			get 
			{
				// Returning null for a negative rate makes the serializer skip P_12Z_XII. For
				// example, -1 gives no element, while 0.23 is passed to XmlValue.Get with true as
				// the first flag.
				if (StawkaPodatku < 0)
					return null;
				return XmlValue.Get(StawkaPodatku, true, false); 
			}
			set { }
		}

    }
}

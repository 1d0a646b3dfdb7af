/*
 * Defines the header block and the address and identifier types used by the entity block.
 * TNaglowek fills the form defaults and a creation stamp when it is built, and callers set the
 * rest before serializing. TAdresPolski1 matches TAdresPolski except that it has no Poczta.
 */
using PrilaDex.JPK.ApplicationLayer.Domain;
using System;
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
	[XmlRoot("Naglowek", ElementName = "Naglowek")]
	public class TNaglowek
	{
		[XmlElement]
		public TNaglowekKodFormularza KodFormularza;
		[XmlElement]
		public string WariantFormularza;

		[XmlElement]
		public string CelZlozenia;
		[XmlElement]
		public string DataWytworzeniaJPK;
		[XmlElement(DataType = "date")]
		public DateTime DataOd;
		[XmlElement(DataType = "date")]
		public DateTime DataDo;
		/// <summary>
		/// This field and KodUrzedu have no attribute, so each element takes the field name and is
		/// left out when null.
		/// </summary>
		public string DomyslnyKodWaluty;

		/// <summary>
		/// Held for other code; never written to the XML.
		/// </summary>
		[XmlIgnore]
		public string NazwaSystemu;
		[XmlIgnore]
		public string Email;
		public string KodUrzedu;


		/// <summary>
		/// Sets the variant and the purpose to 1 and stamps the creation time in local time at
		/// construction, not at serialization, so an object reused later keeps the old stamp. The T
		/// in the format string is written literally, and no time zone is added.
		/// </summary>
		public TNaglowek()
		{
			KodFormularza = new TNaglowekKodFormularza();
			WariantFormularza = "1";
			CelZlozenia = "1";
			DataWytworzeniaJPK = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
		}
	}

	/// <summary>
	/// Serializes as KodFormularza with two attributes and Value as the element text.
	/// </summary>
	[Serializable()]
	public class TNaglowekKodFormularza
	{
		[XmlAttribute]
		public string kodSystemowy;
		[XmlAttribute]
		public string wersjaSchemy;
		[XmlText]
		public string Value;
	}

	[Serializable()]
	public class TAdresPolski
	{
		[XmlElement(Order = 1)]
		public string KodKraju;
		[XmlElement(Order = 2)]
		public string Wojewodztwo;
		[XmlElement(Order = 3)]
		public string Powiat;
		[XmlElement(Order = 4)]
		public string Gmina;

		[XmlIgnore]
		public string Ulica;
		[XmlElement("Ulica", IsNullable = false, Order = 5)]
		public string Ulica_Serializer
		{
			get { return XmlValue.Get(Ulica); }
			set { }
		}

		[XmlElement(Order = 6)]
		public string NrDomu;

		[XmlIgnore]
		public string NrLokalu;
		[XmlElement("NrLokalu", IsNullable = false, Order = 7)]
		public string NrLokalu_Serializer
		{
			get { return XmlValue.Get(NrLokalu); }
			set { }
		}

		[XmlElement(Order = 8)]
		public string Miejscowosc;
		[XmlElement(Order = 9)]
		public string KodPocztowy;

		[XmlIgnore]
		public string Poczta;
		/// <summary>
		/// Poczta goes through XmlValue.GetPostOffice instead of Get.
		/// </summary>
		[XmlElement("Poczta", Order = 10)]
		public string Poczta_Serializer
		{
			get { return XmlValue.GetPostOffice(Poczta); }
			set { }
		}

	}

	[Serializable()]
	public class TAdresPolski1
	{
		[XmlElement(Order = 1)]
		public string KodKraju;
		[XmlElement(Order = 2)]
		public string Wojewodztwo;
		[XmlElement(Order = 3)]
		public string Powiat;
		[XmlElement(Order = 4)]
		public string Gmina;

		[XmlIgnore]
		public string Ulica;
		[XmlElement("Ulica", IsNullable = false, Order = 5)]
		public string Ulica_Serializer
		{
			get { return XmlValue.Get(Ulica); }
			set { }
		}

		[XmlElement(Order = 6)]
		public string NrDomu;

		[XmlIgnore]
		public string NrLokalu;
		[XmlElement("NrLokalu", IsNullable = false, Order = 7)]
		public string NrLokalu_Serializer
		{
			get { return XmlValue.Get(NrLokalu); }
			set { }
		}

		[XmlElement(Order = 8)]
		public string Miejscowosc;
		[XmlElement(Order = 9)]
		public string KodPocztowy;

	}

	[Serializable()]
	public class TIdentyfikatorOsobyNiefizycznej
	{
		[XmlElement(Order = 1)]
		public string NIP;
		[XmlElement(Order = 2)]
		public string PelnaNazwa;
	}
}

/*
 * Maps one invoice to a Faktura element for XmlSerializer. Callers fill the XmlIgnore fields, and
 * the paired *_Serializer properties read them through XmlValue. The serializer writes whatever
 * those getters return and skips an element whenever a getter yields null. Plain decimal and bool
 * fields are written on every invoice because value types are never null. Every serialized member
 * carries an Order, as XmlSerializer requires once any member uses it, so the numbers fix the
 * element sequence.
 */
using System;
using System.Xml.Serialization;
using PrilaDex.JPK.ApplicationLayer.Domain;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
	[XmlRoot("Faktura")]
	public class JPKFaktura
	{
		/// <summary>
		/// Source value for KodWaluty; only the getter below reaches the XML, after
		/// XmlValue.GetCurrency has processed it.
		/// </summary>
		[XmlIgnore]
		public string Waluta;
		[XmlElement("KodWaluty", ElementName = "KodWaluty", Order = 0)]
		public string Waluta_Serializer
		{
			get { return XmlValue.GetCurrency(Waluta); }
			// The empty setter makes the property read/write, which XmlSerializer needs before it
			// will write it. When reading XML back, the incoming value is dropped and Waluta stays
			// unset. Every *_Serializer setter below works the same way.
			set { }
		}

        /// <summary>
        /// DataType date writes only year, month and day, with no time of day.
        /// </summary>
        [XmlElement("P_1", DataType = "date", Order = 1)]
        public DateTime DataWystawienia;
		[XmlElement("P_2A", Order = 2)]
		public string NrDokumentu;

		[XmlIgnore]
		public string NabywcaNazwa;
		[XmlElement("P_3A", IsNullable = false, Order = 3)]
		public string NabywcaNazwa_Serializer
		{
			get { return XmlValue.Get(NabywcaNazwa); }
			set { }
		}

		[XmlIgnore]
		public string NabywcaAdres;
		[XmlElement("P_3B", IsNullable = false, Order = 4)]
		public string NabywcaAdres_Serializer
		{
			get { return XmlValue.Get(NabywcaAdres); }
			set { }
		}

		[XmlElement("P_3C", Order = 5)]
		public string SprzedawcaNazwa;
		[XmlElement("P_3D", Order = 6)]
		public string SprzedawcaAdres;

		[XmlIgnore]
		public string SprzedawcaPrefiksUE;
		[XmlElement("P_4A", IsNullable = false, Order = 7)]
		public string SprzedawcaPrefiksUE_Serializer
		{
			get { return XmlValue.Get(SprzedawcaPrefiksUE); }
			set { }
		}

		[XmlIgnore]
		public string SprzedawcaNIP;
		[XmlElement("P_4B", IsNullable = false, Order = 8)]
		public string SprzedawcaNIP_Serializer
		{
			get { return XmlValue.Get(SprzedawcaNIP); }
			set { }
		}

		[XmlIgnore]
		public string NabywcaPrefiksUE;
		[XmlElement("P_5A", IsNullable = false, Order = 9)]
		public string NabywcaPrefiksUE_Serializer
		{
			get { return XmlValue.Get(NabywcaPrefiksUE); }
			set { }
		}

		[XmlIgnore]
		public string NabywcaNIP;
		[XmlElement("P_5B", IsNullable = false, Order = 10)]
		public string NabywcaNIP_Serializer
		{
			get { return XmlValue.Get(NabywcaNIP); }
			set { }
		}

		/// <summary>
		/// Unlike DataWystawienia, this date goes through XmlValue.Get as a string, so its format
		/// and whether P_6 appears at all are decided there.
		/// </summary>
		[XmlIgnore]
		public DateTime DataSprzedazy;
		[XmlElement("P_6", IsNullable = false, Order = 11)]
		public string DataSprzedazy_Serializer
		{
			get { return XmlValue.Get(DataSprzedazy); }
			set { }
		}

		[XmlElement("P_13_1", Order = 12)]
		public decimal NettoPodstawowa;
		[XmlElement("P_14_1", Order = 13)]
		public decimal VatPodstawowa;
		/// <summary>
		/// Each P_14_xW element passes its VatPln* amount together with CzyWalutowy to
		/// XmlValue.Get, so one flag governs all four of these elements.
		/// </summary>
		[XmlElement("P_14_1W", Order = 14)]
		public string VatPlnPodstawowa_Serializer
		{
			get { return XmlValue.Get(VatPlnPodstawowa, CzyWalutowy, false); }
			set { }
		}

		/// <summary>
		/// Shared switch read by the four VatPln serializers; if it is not set before serializing,
		/// they are produced with the default false.
		/// </summary>
		[XmlIgnore]
		public bool CzyWalutowy;
		[XmlIgnore]
		public decimal VatPlnPodstawowa;

		[XmlElement("P_13_2", Order = 15)]
		public decimal NettoObnizona1;
		[XmlElement("P_14_2", Order = 16)]
		public decimal VatObnizona1;
		[XmlElement("P_14_2W", Order = 17)]
		public string VatPlnObnizona1_Serializer
		{
			get { return XmlValue.Get(VatPlnObnizona1, CzyWalutowy, false); }
			set { }
		}
		[XmlIgnore]
		public decimal VatPlnObnizona1;

		[XmlElement("P_13_3", Order = 18)]
		public decimal NettoObnizona2;
		[XmlElement("P_14_3", Order = 19)]
		public decimal VatObnizona2;
		[XmlElement("P_14_3W", Order = 20)]
		public string VatPlnObnizona2_Serializer
		{
			get { return XmlValue.Get(VatPlnObnizona2, CzyWalutowy, false); }
			set { }
		}
		[XmlIgnore]
		public decimal VatPlnObnizona2;

		[XmlElement("P_13_4", Order = 21)]
		public decimal NettoObnizona3;
		[XmlElement("P_14_4", Order = 22)]
		public decimal VatObnizona3;
		[XmlElement("P_14_4W", Order = 23)]
		public string VatPlnObnizona3_Serializer
		{
			get { return XmlValue.Get(VatPlnObnizona3, CzyWalutowy, false); }
			set { }
		}
		[XmlIgnore]
		public decimal VatPlnObnizona3;

		[XmlElement("P_13_5", Order = 24)]
		public decimal NettoObnizona4;
		/// <summary>
		/// P_14_5 reads KwotaPodatku rather than a Vat* field, and passes false where the P_14_xW
		/// elements pass CzyWalutowy.
		/// </summary>
		[XmlElement("P_14_5", Order = 25)]
		public string KwotaPodatku_Serializer
		{
			get { return XmlValue.Get(KwotaPodatku, false, false); }
			set { }
		}
		[XmlIgnore]
		public decimal KwotaPodatku;

		/// <summary>
		/// P_13_6 and P_13_7 go through XmlValue.Get as strings and can be left out, unlike the
		/// netto fields above, which are always written.
		/// </summary>
		[XmlElement("P_13_6", IsNullable = false, Order = 26)]
		public string Netto0_Serializer
		{
			get { return XmlValue.Get(Netto0, false, false); }
			set { }
		}
		[XmlIgnore]
		public decimal Netto0;
		[XmlElement("P_13_7", IsNullable = false, Order = 27)]
		public string NettoZwolniona_Serializer
		{
			get { return XmlValue.Get(NettoZwolniona, false, false); }
			set { }
		}
		[XmlIgnore]
		public decimal NettoZwolniona;

		/// <summary>
		/// Brutto and the flags below are value types, so each appears in every Faktura, with false
		/// flags included.
		/// </summary>
		[XmlElement("P_15", Order = 28)]
		public decimal Brutto;
		[XmlElement("P_16", Order = 29)]
		public bool MetodaKasowa;
		[XmlElement("P_17", Order = 30)]
		public bool Samofakturowanie;
		[XmlElement("P_18", Order = 31)]
		public bool OdwrotneObciazenie;
		[XmlElement("P_18A", Order = 32)]
		public bool SplitPayment;
		[XmlElement("P_19", Order = 33)]
		public bool Zwolniona;

		[XmlElement("P_19A", IsNullable = false, Order = 34)]
		public string PrzyczynaZwUstawa_Serializer
		{
			get { return XmlValue.Get(PrzyczynaZwUstawa); }
			set { }
		}
		[XmlIgnore]
		public string PrzyczynaZwUstawa;
		[XmlElement("P_19B", IsNullable = false, Order = 35)]
		public string PrzyczynaZwDyrektywa_Serializer
		{
			get { return XmlValue.Get(PrzyczynaZwDyrektywa); }
			set { }
		}
		[XmlIgnore]
		public string PrzyczynaZwDyrektywa;
		[XmlElement("P_19C", IsNullable = false, Order = 36)]
		public string PrzyczynaZwInna_Serializer
		{
			get { return XmlValue.Get(PrzyczynaZwInna); }
			set { }
		}
		[XmlIgnore]
		public string PrzyczynaZwInna;

		[XmlElement("P_20", Order = 37)]
		public bool P_20;
		[XmlElement("P_21", Order = 38)]
		public bool P_21;

		[XmlElement("P_22", IsNullable = false, Order = 39)]
		public string NoweSrodkiTransportu_Serializer
		{
			get
			{
				// P_22 is built from the already formatted strings of the three P_22A–C sources,
				// so it depends on the same XmlValue.Get results those elements use.
				return XmlValue.GetP22(
					XmlValue.Get(DataDopDoUzytku),
					XmlValue.Get(PrzebiegPojazdu),
					XmlValue.Get(LiczbaGodzinUzywania)
					);
			}
			set { }
		}
		[XmlElement("P_22A", IsNullable = false, Order = 40)]
		public string DataDopDoUzytku_Serializer
		{
			get { return XmlValue.Get(DataDopDoUzytku); }
			set { }
		}
		[XmlIgnore]
		public DateTime DataDopDoUzytku;
		[XmlElement("P_22B", IsNullable = false, Order = 41)]
		public string PrzebiegPojazdu_Serializer
		{
			get { return XmlValue.Get(PrzebiegPojazdu); }
			set { }
		}
		[XmlIgnore]
		public string PrzebiegPojazdu;
		[XmlElement("P_22C", IsNullable = false, Order = 42)]
		public string LiczbaGodzinUzywania_Serializer
		{
			get { return XmlValue.Get(LiczbaGodzinUzywania); }
			set { }
		}
		[XmlIgnore]
		public string LiczbaGodzinUzywania;

		[XmlElement("P_23", Order = 43)]
		public bool TrojstronnaUE;
		[XmlElement("P_106E_2", Order = 44)]
		public bool MarzaTurystyka;
		[XmlElement("P_106E_3", Order = 45)]
		public bool MarzaUzywane;
		[XmlElement("P_106E_3A", IsNullable = false, Order = 46)]
		public string MarzaTowary_Serializer
		{
			get { return XmlValue.Get(MarzaTowary); }
			set { }
		}
		[XmlIgnore]
		public string MarzaTowary;

		/// <summary>
		/// No name is given, so the element takes the field name, RodzajFaktury.
		/// </summary>
		[XmlElement(Order = 47)]
		public string RodzajFaktury;

		[XmlElement("PrzyczynaKorekty", IsNullable = false, Order = 48)]
		public string PrzyczynaKorekty_Serializer
		{
			get { return XmlValue.Get(PrzyczynaKorekty); }
			set { }
		}
		[XmlIgnore]
		public string PrzyczynaKorekty;
		[XmlElement("NrFaKorygowanej", IsNullable = false, Order = 49)]
		public string NrFaKorygowanej_Serializer
		{
			get { return XmlValue.Get(NrFaKorygowanej); }
			set { }
		}
		[XmlIgnore]
		public string NrFaKorygowanej;
		[XmlElement("OkresFaKorygowanej", IsNullable = false, Order = 50)]
		public string OkresFaKorygowanej_Serializer
		{
			get { return XmlValue.Get(OkresFaKorygowanej); }
			set { }
		}
		[XmlIgnore]
		public string OkresFaKorygowanej;

		[XmlElement("NrFaZaliczkowej", IsNullable = false, Order = 51)]
		public string NrFaZaliczkowej_Serializer
		{
			get { return XmlValue.Get(NrFaZaliczkowej); }
			set { }
		}
		[XmlIgnore]
		public string NrFaZaliczkowej;

        /// <summary>
        /// Ignored by the serializer; kept only for code that handles the invoice.
        /// </summary>
        [XmlIgnore]
        public bool CzyFakturaRR;

		/// <summary>
		/// Fills an empty seller address with BRAK and leaves a non-empty one as is. P_3D is a
		/// plain field, so a null here would drop the element; call this before serializing.
		/// </summary>
		public void SetDefaultData()
		{
			if (string.IsNullOrEmpty(SprzedawcaAdres))
				SprzedawcaAdres = "BRAK";
		}
	}
}

/*
 * Describes the JPK_MAG warehouse file as a tree of XmlSerializer types. The root adds a warehouse
 * name and four sections (PZ, WZ, RW and MM) to the shared header data. Each section holds a list
 * of document records, a list of line records and a control record, and its constructor creates
 * all three. Many values are kept in [XmlIgnore] fields and written through string properties that
 * pass them to XmlValue.Get. Those properties have empty setters, so reading a file back into
 * these types leaves the ignored fields at their defaults.
 */
using PrilaDex.JPK.ApplicationLayer.Domain;
using PrilaDex.JPK.ApplicationLayer.Helpers;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
    /// <summary>
	/// JPK_MAG - magazyn.
    /// </summary>
    [XmlRoot(ElementName = "JPK", Namespace = "http://jpk.mf.gov.pl/wzor/2016/03/09/03093/")]
    [EtdNamespace("http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/")]
    public class JPK_MAG :JpkXmlBaseData
    {
        /// <summary>
        /// The base constructor runs first and must already have created Naglowek and
        /// KodFormularza, or the assignments below throw. Magazyn is left null, and XmlSerializer
        /// writes no element for a null field.
        /// </summary>
        public JPK_MAG() : base()
        {
            this.Naglowek.KodFormularza.kodSystemowy = "JPK_MAG (1)";
            this.Naglowek.KodFormularza.wersjaSchemy = "1-0";
            this.Naglowek.KodFormularza.Value = "JPK_MAG";

            // Every section is created even when it has no documents. As a result the PZ, WZ, RW
            // and MM elements are always written, each containing at least its control record.
            this.PZ = new JPKPZ();
            this.WZ = new JPKWZ();
            this.RW = new JPKRW();
            this.MM = new JPKMM();
        }

		// Nazwa magazynu
		[XmlElement]
        public string Magazyn;

        // Przyjęcia zewnętrzne
		[XmlElement]
        public JPKPZ PZ;

        // Wydania zewnętrzne
		[XmlElement]
        public JPKWZ WZ;

        // Rozchody wewnętrzne
		[XmlElement]
        public JPKRW RW;

        // Przesunięcia międzymagazynowe
		[XmlElement]
		public JPKMM MM;
    }

    /// <summary>
    /// XmlRoot settings only take effect when a type is serialized as the document root. As the PZ
    /// member of JPK_MAG, this type is written under that member's element name, and IsNullable
    /// here does not change the output.
    /// </summary>
    [XmlRoot(IsNullable = false)]
    public class JPKPZ
    {
        /// <summary>
        /// With [XmlElement] on a list, each item is written as its own PZWartosc or PZWiersz
        /// element directly inside PZ, with no wrapping element. An empty list writes nothing.
        /// </summary>
        public JPKPZ()
        {
            this.PZWartosc = new List<JPKPZWartosc>();
            this.PZWiersz = new List<JPKPZWiersz>();
            this.PZCtrl = new JPKPZCtrl();
        }

        // Dokumenty PZ
        [XmlElement]
        public List<JPKPZWartosc> PZWartosc;

        // Wiersze dokumentów PZ
        [XmlElement]
        public List<JPKPZWiersz> PZWiersz;
		
		/// <summary>
		/// LiczbaPZ and SumaPZ are set by the caller; this class does not count PZWartosc entries
		/// or add up WartoscPZ.
		/// </summary>
		[XmlElement]
        public JPKPZCtrl PZCtrl;
    }

	/// <summary>
	/// JPKPZWartosc
	/// </summary>
	[XmlRoot(ElementName = "PZWartosc")]
	public class JPKPZWartosc
	{
        // Numer dokumentu PZ
		[XmlElement(Order = 1)]
        public string NumerPZ; /* 128 */

		// Data dokumentu PZ
		[XmlElement(DataType = "date", Order = 2)]
        public DateTime DataPZ;

        /// <summary>
        /// The amount lives in this decimal field. [XmlIgnore] stops XmlSerializer from writing it,
        /// so the WartoscPZ element comes only from the property below.
        /// </summary>
        [XmlIgnore] public decimal WartoscPZ;
        /// <summary>
        /// Order numbers every serialized member of this class, fields and properties alike, and
        /// fixes the element sequence. XmlSerializer throws InvalidOperationException when a class
        /// that uses Order has a serialized member without one, so any new member needs an Order
        /// too.
        /// </summary>
        [XmlElement(ElementName = "WartoscPZ", Order = 3)]
        public string WartoscPZ_Serializer
        {
            // Every decimal passed to XmlValue.Get in this file uses the flag pair true, false. If
            // the call returns null, the element is omitted, because XmlElement defaults
            // IsNullable to false.
            get { return XmlValue.Get(WartoscPZ,true,false); }
            // XmlSerializer only writes public properties that have both a getter and a setter.
            // This empty setter is what makes the property serialize, and any value read from XML
            // is discarded.
            set { }
        }

		// Data faktycznego otrzymania dostawy
		[XmlElement(DataType = "date", Order = 4)]
        public DateTime DataOtrzymaniaPZ;

		// Nazwa dostawcy
		[XmlElement(Order = 5)]
        public string Dostawca;

        // Numer faktury do pozycji PZ
        [XmlIgnore]
        public string NumerFaPZ;
        
		/// <summary>
		/// IsNullable false means a null from XmlValue.Get drops the NumerFaPZ element instead of
		/// writing xsi:nil. An empty string would still write an empty element.
		/// </summary>
		[XmlElement(ElementName = "NumerFaPZ", IsNullable = false, Order = 6)]
        public string NumerFaPZ_Serializer
        {
            get { return XmlValue.Get(NumerFaPZ); }
            set { }
        }

        // Data faktury do pozycji PZ
        [XmlIgnore]
        public DateTime DataFaPZ;

        /// <summary>
        /// DataPZ and DataOtrzymaniaPZ use DataType date and are always written; an unset one
        /// appears as 0001-01-01. The invoice date instead becomes text through XmlValue.Get, so
        /// its format and whether it appears depend on that helper. An unassigned DataFaPZ is
        /// DateTime.MinValue.
        /// </summary>
        [XmlElement(ElementName = "DataFaPZ", IsNullable = false, Order = 7)]
        public string DataFaPZ_Serializer
        {
            get { return XmlValue.Get(DataFaPZ); }
            set { }
        }
    }

	/// <summary>
	/// JPK_PZ >> PZWiersz
	/// </summary>
	[XmlRoot(ElementName = "PZWiersz")]
	public class JPKPZWiersz
	{
		// Numer dokumentu PZ, do którego należy wiersz
		[XmlElement(Order = 1)]
        public string Numer2PZ;

		// Kod towaru
		[XmlIgnore]
		public string KodTowaruPZ;
		/// <summary>
		/// Only the product code goes through XmlValue.Get. Numer2PZ, NazwaTowaruPZ and
		/// JednostkaMiaryPZ are plain fields, written directly and left out only when null.
		/// </summary>
		[XmlElement(ElementName = "KodTowaruPZ", IsNullable = false, Order = 2)]
        public string KodTowaruPZ_Serializer
        {
            get
            {
                return XmlValue.Get(KodTowaruPZ);
            }
            set
            {
            }
        }

		// Nazwa towaru
		[XmlElement(Order = 3)]
        public string NazwaTowaruPZ;

		// Ilość przyjęta
		[XmlElement(Order = 4)]
        public decimal IloscPrzyjetaPZ;

		// Nazwa jednostki miary
		[XmlElement(Order = 5)]
        public string JednostkaMiaryPZ;

		// Cena jednostkowa
		[XmlIgnore]
		public decimal CenaJednPZ;
		/// <summary>
		/// IloscPrzyjetaPZ is a plain decimal that uses the serializer's own formatting, while
		/// price and line value pass through XmlValue.Get. A change to XmlValue.Get therefore
		/// affects price and value but not quantity.
		/// </summary>
		[XmlElement(ElementName = "CenaJednPZ", Order = 6)]
        public string CenaJednPZ_Serializer
        {
            get { return XmlValue.Get(CenaJednPZ, true, false); }
            set { }
        }

		// Wartość pozycji
		[XmlIgnore]
		public decimal WartoscPozycjiPZ;
		/// <summary>
		/// Nothing ties WartoscPozycjiPZ to quantity times price. For example, 3 units at 2.50 give
		/// 7.50 only if the caller stores 7.50.
		/// </summary>
		[XmlElement(ElementName = "WartoscPozycjiPZ", Order = 7)]
        public string WartoscPozycjiPZ_Serializer
        {
            get { return XmlValue.Get(WartoscPozycjiPZ, true, false); }
            set { }
        }
	}

    /// <summary>
    /// JPKPZCtrl
    /// </summary>
    [XmlRoot(ElementName = "PZCtrl")]
    public class JPKPZCtrl
    {
		// Liczba dokumentów PZ
		[XmlElement]
        public int LiczbaPZ;

        // Suma wartości dokumentów PZ
		[XmlIgnore] 
        public decimal SumaPZ;
		/// <summary>
		/// No member of JPKPZCtrl sets Order, so the Order rule of the document classes does not
		/// apply here; adding Order to one member would require it on both. LiczbaPZ is a plain int
		/// and is written as 0 when left unset.
		/// </summary>
		[XmlElement(ElementName = "SumaPZ")]
		public string SumaPZ_Serializer
		{
			get { return XmlValue.Get(SumaPZ,true,false); }
			set {  }
		}
	}

	/// <summary>
	/// Same layout as JPKPZ, for external issues: WZWartosc records, then WZWiersz lines, then
	/// WZCtrl. XmlRoot again only matters if this type is serialized as the root.
	/// </summary>
	[XmlRoot(IsNullable = false)]
    public class JPKWZ
    {
        /// <summary>
        /// All three members are created here, so WZCtrl is always written even when the empty
        /// lists produce no WZWartosc or WZWiersz elements.
        /// </summary>
        public JPKWZ()
        {
            this.WZWartosc = new List<JPKWZWartosc>();
            this.WZWiersz = new List<JPKWZWiersz>();
            this.WZCtrl = new JPKWZCtrl();
        }

        // Dokumenty WZ
        [XmlElement]
        public List<JPKWZWartosc> WZWartosc;

        // Wiersze dokumentów WZ
        [XmlElement]
        public List<JPKWZWiersz> WZWiersz;
        
		/// <summary>
		/// The totals in WZCtrl are not derived from the lists. For two WZ documents worth 100.00
		/// and 50.50, the caller sets LiczbaWZ to 2 and SumaWZ to 150.50.
		/// </summary>
		[XmlElement]
        public JPKWZCtrl WZCtrl;
    }

	/// <summary>
	/// JPKWZWartosc
	/// </summary>
	[XmlRoot(ElementName = "WZWartosc")]
	public class JPKWZWartosc
	{
		/// <summary>
		/// Numer dokumentu WZ.
		/// </summary>
		[XmlElement(Order = 1)]
        public string NumerWZ; /* 128 */

		/// <summary>
		/// Data wystawienia WZ.
		/// </summary>
		[XmlElement(DataType = "date", Order = 2)]
        public DateTime DataWZ;

        /// <summary>
        /// WartoscWZ is held as a decimal and written only through the property below, which sits
        /// at Order 3 between the two dates.
        /// </summary>
        [XmlIgnore] public decimal WartoscWZ;
        [XmlElement(ElementName = "WartoscWZ", Order = 3)]
        public string WartoscWZ_Serializer
        {
            // XmlValue.Get receives the same flag pair as the PZ amounts, so WZ and PZ values are
            // rendered alike.
            get { return XmlValue.Get(WartoscWZ, true, false); }
            set { }
        }

		// Data faktycznego wydania z magazynu
		[XmlElement(DataType = "date", Order = 4)]
        public DateTime DataWydaniaWZ;

		// Nazwa odbiorcy
		[XmlElement(Order = 5)]
        public string OdbiorcaWZ;

        // Numer faktury do pozycji WZ
        [XmlIgnore]
        public string NumerFaWZ;

		/// <summary>
		/// If XmlValue.Get yields null, the NumerFaWZ element is skipped.
		/// </summary>
		[XmlElement(ElementName = "NumerFaWZ", IsNullable = false, Order = 6)]
        public string NumerFaWZ_Serializer
        {
            get { return XmlValue.Get(NumerFaWZ); }
            set { }
        }

        // Data faktury do pozycji WZ
        [XmlIgnore]
        public DateTime DataFaWZ;

        /// <summary>
        /// DataFaWZ is a non-nullable DateTime, so there is no null to mark a missing date. Whether
        /// the element appears depends only on what XmlValue.Get returns, including for
        /// DateTime.MinValue when the field is unset.
        /// </summary>
        [XmlElement(ElementName = "DataFaWZ", IsNullable = false, Order = 7)]
        public string DataFaWZ_Serializer
        {
            get { return XmlValue.Get(DataFaWZ); }
            set { }
        }
    }

	/// <summary>
	/// JPK_WZ >> WZWiersz
	/// </summary>
	[XmlRoot(ElementName = "WZWiersz")]
	public class JPKWZWiersz
	{
		// Numer dokumentu WZ, do którego należy wiersz
		[XmlElement(Order = 1)]
        public string Numer2WZ;

		// Kod towaru
		[XmlIgnore]
		public string KodTowaruWZ;
		/// <summary>
		/// Only the product code is routed through XmlValue.Get; the name and unit are plain
		/// fields, written whenever they are not null.
		/// </summary>
		[XmlElement(ElementName = "KodTowaruWZ", IsNullable = false, Order = 2)]
        public string KodTowaruWZ_Serializer
        {
            get
            {
                return XmlValue.Get(KodTowaruWZ);
            }
            set
            {
            }
        }

		// Nazwa towaru
		[XmlElement(Order = 3)]
        public string NazwaTowaruWZ;

		// Ilość wydana
		[XmlElement(Order = 4)]
        public decimal IloscWydanaWZ;

		// Nazwa jednostki miary
		[XmlElement(Order = 5)]
        public string JednostkaMiaryWZ;

		// Cena jednostkowa
		[XmlIgnore]
		public decimal CenaJednWZ;
		/// <summary>
		/// Orders 6 and 7 place price and line value after the unit of measure, the same sequence
		/// used in PZWiersz and RWWiersz.
		/// </summary>
		[XmlElement(ElementName = "CenaJednWZ", Order = 6)]
        public string CenaJednWZ_Serializer
        {
            get { return XmlValue.Get(CenaJednWZ, true, false); }
            set { }
        }

		// Wartość pozycji
		[XmlIgnore]
		public decimal WartoscPozycjiWZ;
		/// <summary>
		/// The line value is taken as set, not computed. For example, 4 units at 12.50 give 50.00
		/// only if the caller stores 50.00.
		/// </summary>
		[XmlElement(ElementName = "WartoscPozycjiWZ", Order = 7)]
        public string WartoscPozycjiWZ_Serializer
        {
            get { return XmlValue.Get(WartoscPozycjiWZ, true, false); }
            set { }
        }
	}

    /// <summary>
    /// JPKWZCtrl
    /// </summary>
    [XmlRoot(ElementName = "WZCtrl")]
    public class JPKWZCtrl
    {
		// Liczba dokumentów WZ
		[XmlElement]
        public int LiczbaWZ;

        // Suma wartości dokumentów WZ
		[XmlIgnore] 
        public decimal SumaWZ;
		/// <summary>
		/// Like SumaPZ, SumaWZ is written through XmlValue.Get with no Order.
		/// </summary>
		[XmlElement(ElementName = "SumaWZ")]
        public string SumaWZ_Serializer
		{
			get { return XmlValue.Get(SumaWZ, true,false); }
			set {  }
		}
	}

    /// <summary>
    /// RW section for internal issues, with the same layout as PZ and WZ: all RWWartosc, then all
    /// RWWiersz, then RWCtrl.
    /// </summary>
    [XmlRoot(IsNullable = false)]
    public class JPKRW
    {
        /// <summary>
        /// Because RWCtrl is created here, it appears even when no RW documents exist.
        /// </summary>
        public JPKRW()
        {
            this.RWWartosc = new List<JPKRWWartosc>();
            this.RWWiersz = new List<JPKRWWiersz>();
            this.RWCtrl = new JPKRWCtrl();
        }

        // Dokumenty RW
        [XmlElement]
        public List<JPKRWWartosc> RWWartosc;

        // Wiersze dokumentów RW
        [XmlElement]
        public List<JPKRWWiersz> RWWiersz;
        
		/// <summary>
		/// LiczbaRW and SumaRW are filled by the caller, as in the other control records.
		/// </summary>
		[XmlElement]
        public JPKRWCtrl RWCtrl;
    }

	/// <summary>
	/// JPKRWWartosc
	/// </summary>
	[XmlRoot(ElementName = "RWWartosc")]
	public class JPKRWWartosc
	{
		/// <summary>
		/// Numer dokumentu RW.
		/// </summary>
		[XmlElement(Order = 1)]
        public string NumerRW; /* 128 */

		/// <summary>
		/// Data wystawienia RW.
		/// </summary>
		[XmlElement(DataType = "date", Order = 2)]
        public DateTime DataRW;

        /// <summary>
        /// RW documents have no counterparty or invoice fields. Instead, the optional SkadRW and
        /// DokadRW follow the issue date at Orders 5 and 6.
        /// </summary>
        [XmlIgnore] public decimal WartoscRW;
        [XmlElement(ElementName = "WartoscRW", Order = 3)]
        public string WartoscRW_Serializer
        {
            get { return XmlValue.Get(WartoscRW, true, false); }
            set { }
        }

		// Data faktycznego wydania z magazynu
		[XmlElement(DataType = "date", Order = 4)]
        public DateTime DataWydaniaRW;

		// Skąd wydano
		[XmlIgnore]
        public string SkadRW;
        /// <summary>
        /// SkadRW is omitted when XmlValue.Get gives null, since IsNullable is false.
        /// </summary>
        [XmlElement(ElementName = "SkadRW", IsNullable = false, Order = 5)]
        public string SkadRW_Serializer
        {
            get { return XmlValue.Get(SkadRW); }
            set { }
        }

        // Dokąd wydano
        [XmlIgnore]
        public string DokadRW;
        /// <summary>
        /// DokadRW follows the same null rule, so an RW document may end with DokadRW, SkadRW or
        /// DataWydaniaRW.
        /// </summary>
        [XmlElement(ElementName = "DokadRW", IsNullable = false, Order = 6)]
        public string DokadRW_Serializer
        {
            get { return XmlValue.Get(DokadRW); }
            set { }
        }
    }

	/// <summary>
	/// JPK_RW >> RWWiersz
	/// </summary>
	[XmlRoot(ElementName = "RWWiersz")]
	public class JPKRWWiersz
	{
		// Numer dokumentu RW, do którego należy wiersz
		[XmlElement(Order = 1)]
        public string Numer2RW;

		// Kod towaru
		[XmlIgnore]
		public string KodTowaruRW;
		/// <summary>
		/// Numer2RW is the only link from a line to its RW document. Nothing in this class checks
		/// that it matches a NumerRW.
		/// </summary>
		[XmlElement(ElementName = "KodTowaruRW", IsNullable = false, Order = 2)]
        public string KodTowaruRW_Serializer
        {
            get
            {
                return XmlValue.Get(KodTowaruRW);
            }
            set
            {
            }
        }

		// Nazwa towaru
		[XmlElement(Order = 3)]
        public string NazwaTowaruRW;

		// Ilość wydana
		[XmlElement(Order = 4)]
        public decimal IloscWydanaRW;

		// Nazwa jednostki miary
		[XmlElement(Order = 5)]
        public string JednostkaMiaryRW;

		// Cena jednostkowa
		[XmlIgnore]
		public decimal CenaJednRW;
		/// <summary>
		/// The price goes through XmlValue.Get, while IloscWydanaRW above uses the serializer's own
		/// decimal formatting.
		/// </summary>
		[XmlElement(ElementName = "CenaJednRW", Order = 6)]
        public string CenaJednRW_Serializer
        {
            get { return XmlValue.Get(CenaJednRW, true, false); }
            set { }
        }

		// Wartość pozycji
		[XmlIgnore]
		public decimal WartoscPozycjiRW;
		/// <summary>
		/// The line value is written as stored and is never recomputed from quantity and price.
		/// </summary>
		[XmlElement(ElementName = "WartoscPozycjiRW", Order = 7)]
        public string WartoscPozycjiRW_Serializer
        {
            get { return XmlValue.Get(WartoscPozycjiRW, true, false); }
            set { }
        }
	}

    /// <summary>
    /// JPKRWCtrl
    /// </summary>
    [XmlRoot(ElementName = "RWCtrl")]
    public class JPKRWCtrl
    {
		// Liczba dokumentów RW
		[XmlElement]
        public int LiczbaRW;

        // Suma wartości dokumentów RW
		[XmlIgnore] 
        public decimal SumaRW;
		/// <summary>
		/// With no Order on either member, LiczbaRW and SumaRW_Serializer fall outside the Order
		/// rule.
		/// </summary>
		[XmlElement(ElementName = "SumaRW")]
        public string SumaRW_Serializer
		{
			get { return XmlValue.Get(SumaRW, true,false); }
			set {  }
		}
	}

	/// <summary>
	/// JPKMM
	/// </summary>
	[XmlRoot(IsNullable = false)]
    public class JPKMM
    {
        /// <summary>
        /// Creates MMWartosc, MMWiersz and MMCtrl, so the MM element, with at least its control
        /// record, is written even when there are no transfers.
        /// </summary>
        public JPKMM()
        {
            this.MMWartosc = new List<JPKMMWartosc>();
            this.MMWiersz = new List<JPKMMWiersz>();
			this.MMCtrl = new JPKMMCtrl();
		}

		/// <summary>
		/// Dokumenty MM
		/// </summary>
        [XmlElement]
		public List<JPKMMWartosc> MMWartosc;

		/// <summary>
		/// Wiersze dokumentów MM
		/// </summary>
        [XmlElement]
		public List<JPKMMWiersz> MMWiersz;
        
		/// <summary>
		/// MMCtrl is declared after both lists, as the control records are in the other sections.
		/// </summary>
		[XmlElement]
        public JPKMMCtrl MMCtrl;
    }
}

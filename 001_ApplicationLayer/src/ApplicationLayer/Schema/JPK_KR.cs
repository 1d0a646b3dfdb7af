using PrilaDex.JPK.ApplicationLayer.Domain;
using PrilaDex.JPK.ApplicationLayer.Helpers;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
    /// <summary>
    /// JPK_KR - księgi rachunkowe.
    /// </summary>
    [XmlRoot(ElementName="JPK", Namespace="http://jpk.mf.gov.pl/wzor/2016/03/09/03091/")]
    [EtdNamespace("http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/")]
    public class JPK_KR : JpkXmlBaseData
    {
        /// <summary>
        /// base() must create Naglowek before the header codes are set below. These codes and the
        /// root namespace above describe one form version, so keep them in step.
        /// </summary>
        public JPK_KR()
            : base()
        {
            this.Naglowek.KodFormularza.kodSystemowy = "JPK_KR (1)";
            this.Naglowek.KodFormularza.wersjaSchemy = "1-0";
            this.Naglowek.KodFormularza.Value = "JPK_KR";

            // Lists start empty and write no elements when nothing is added. DziennikCtrl and
            // KontoZapisCtrl are always present, so they are written with zero counts and sums if
            // nobody fills them.
            this.ZOiS = new List<JPKZOiS>();
            this.Dziennik = new List<JPKDziennik>();
            this.DziennikCtrl = new JPKDziennikCtrl();
            this.KontoZapis = new List<JPKKontoZapis>();
            this.KontoZapisCtrl = new JPKKontoZapisCtrl();
        }

        // Zestawienie obrotów i sald dla poszczególnych kont.
		[XmlElement]
        public List<JPKZOiS> ZOiS;

        // Dziennik zapisów
        [XmlElement]
		public List<JPKDziennik> Dziennik;

		// Kontrola zapisów w Dzienniku
        [XmlElement]
        public JPKDziennikCtrl DziennikCtrl;

		// Zapisy z dowodów w Księdze głównej
		[XmlElement]
        public List<JPKKontoZapis> KontoZapis;

        // Kontrola zapisów na kontach
        [XmlElement]
        public JPKKontoZapisCtrl KontoZapisCtrl;

    }

    /// <summary>
    /// Zestawienie obrotów i sald dla poszczególnych kont: JPKZOiS
    /// </summary>
    [XmlRoot(ElementName = "ZOiS")]
    public class JPKZOiS : JpkLista
    {
        // Kod konta księgi głównej. Maks 128 znaków.
        [XmlElement(Order = 1)]
        public string KodKonta;

        // Opis konta
        [XmlElement(Order = 2)]
        public string OpisKonta; // 512 maks 512 znaków

        // Typ konta
        [XmlElement(Order = 3)]
        public string TypKonta;

        // Informacja o należności konta do zespołu (para parametrów: kod i opis)
        [XmlElement(Order = 4)]
        public string KodZespolu; // 32 maks 32 znaków

        // Informacja o należności konta do zespołu (para parametrów: kod i opis)
		[XmlElement(Order = 5)]
        public string OpisZespolu; // 512 maks 512 znaków

        // Informacja o należności konta do kategorii (para parametrów: kod i opis)
        [XmlElement(Order = 6)]
		public string KodKategorii; // 32 maks 32 znaków

        // Informacja o należności konta do kategorii (para parametrów: kod i opis)
        [XmlElement(Order = 7)]
		public string OpisKategorii; // 512 maks 512 znaków

        // Kod podkategorii, pomijany gdy pusty
        [XmlIgnore]
        public string KodPodkategorii; // 32 maks 32 znaków

        // Opis podkategorii, pomijany gdy pusty
        [XmlIgnore]
        public string OpisPodkategorii; // 512 maks 512 znaków

        /// <summary>
        /// KodPodkategorii and OpisPodkategorii are ignored raw fields. These wrappers place them
        /// at Order 8 and 9, between the category pair and the opening balances. With IsNullable =
        /// false, a null from XmlValue.Get leaves the element out.
        /// </summary>
        [XmlElement(ElementName = "KodPodkategorii", IsNullable = false, Order = 8)]
        public string KodPodkategorii_Serializer
        {
            get { return XmlValue.Get(KodPodkategorii); }
            // XmlSerializer skips get-only properties, so this empty setter is what keeps the
            // element in the output.
            set { }
        }

        [XmlElement(ElementName = "OpisPodkategorii", IsNullable = false, Order = 9)]
        public string OpisPodkategorii_Serializer
        {
            get { return XmlValue.Get(OpisPodkategorii); }
            set { }
        }

        // Bilans otwarcia po stronie Winien (saldo na dzień rozpoczęcia okresu, którego plik dotyczy)
        [XmlElement(Order = 10)]
        public decimal BilansOtwarciaWinien;

        // Bilans otwarcia po stronie Ma (saldo na dzień rozpoczęcia okresu, którego plik dotyczy)
        [XmlElement(Order = 11)]
        public decimal BilansOtwarciaMa;

        // Sumarycznie obroty po stronie Winien w okresie, którego plik dotyczy
        [XmlElement(Order = 12)]
        public decimal ObrotyWinien;

        // Sumarycznie obroty po stronie Ma w okresie, którego plik dotyczy
        [XmlElement(Order = 13)]
        public decimal ObrotyMa;

        // Sumarycznie obroty po stronie Winien w roku (narastająco od początku roku do końca bieżącego okresu, którego plik dotyczy)
        [XmlElement(Order = 14)]
        public decimal ObrotyWinienNarast;

        // Sumarycznie obroty po stronie Ma w roku (narastająco od początku roku do końca bieżącego okresu, którego plik dotyczy)
        [XmlElement(Order = 15)]
        public decimal ObrotyMaNarast;

        // Saldo konta na koniec okresu po stronie Winien
        [XmlElement(Order = 16)]
        public decimal SaldoWinien;

        // Saldo konta na koniec okresu po stronie Ma
        [XmlElement(Order = 17)]
        public decimal SaldoMa;
    }

    /// <summary>
    /// Dziennik zapisów: JPKDziennik
    /// </summary>
    [XmlRoot(ElementName = "Dziennik")]
    public class JPKDziennik : JpkLista
    {
        // Liczba porządkowa zapisu w dzienniku
        [XmlElement(Order = 1)]
        public int LpZapisuDziennika;

        // Numer zapisu w dzienniku
        [XmlElement(Order = 2)]
        public string NrZapisuDziennika; // 128

        // Opis/nazwa dziennika
        [XmlElement(Order = 3)]
        public string OpisDziennika; // 128 maks 128 znaków

        // Numer dowodu księgowego
        [XmlElement(Order = 4)]
        public string NrDowoduKsiegowego;

        // Rodzaj dowodu księgowego
        [XmlElement(Order = 5)]
        public string RodzajDowodu;

        // Data operacji gospodarczej: RRRR-MM-DD
        [XmlElement(DataType = "date", Order = 6)]
        public DateTime DataOperacji;

        // Data sporządzenia dowodu: RRRR-MM-DD
        [XmlElement(DataType = "date", Order = 7)]
        public DateTime DataDowodu;

        // Data zaksięgowania: RRRR-MM-DD
        [XmlElement(DataType = "date", Order = 8)]
        public DateTime DataKsiegowania;

        // Kod operatora
        [XmlElement(Order = 9)]
        public string KodOperatora;

        // Opis operacji gospodarczej
        [XmlElement(Order = 10)]
        public string OpisOperacji;

        // Kwota zapisu
        [XmlElement(Order = 11)]
        public decimal DziennikKwotaOperacji;
    }

    /// <summary>
    /// Kontrola dziennika: JPKDziennikCtrl
    /// </summary>
    [XmlRoot(ElementName = "DziennikCtrl")]
    public class JPKDziennikCtrl
    {
        // Suma wierszy Dziennika
        [XmlElement]
        public int LiczbaWierszyDziennika;

        // Suma kwot operacji. 2 miejsca dziesiętne.
        [XmlElement]
        public decimal SumaKwotOperacji;
    }

    /// <summary>
    /// Zapisy z dowodów w Księdze głównej: JPKKontoZapis
    /// </summary>
    [XmlRoot(ElementName = "KontoZapis")]
    public class JPKKontoZapis : JpkLista
    {
        // Liczba porządkowa zapisu
        [XmlElement(Order = 1)]
        public int LpZapisu;

        // Numer zapisu
        [XmlElement(Order = 2)]
        public string NrZapisu;

        // Kod konta po stronie Winien
        [XmlElement(Order = 3)]
        public string KodKontaWinien;

        // Kwota po stronie Winien (wyrażona w walucie krajowej)
        [XmlElement(Order = 4)]
        public decimal KwotaWinien;

        // Kwota w pierwotnej walucie po stronie Winien
        [XmlIgnore]
        public decimal KwotaWinienWaluta;

        // Kod pierwotnej waluty zapisu po stronie Winien
        [XmlIgnore]
        public string KodWalutyWinien;

        // Opis zapisu po stronie Winien
        [XmlIgnore]
        public string OpisZapisuWinien;

        /// <summary>
        /// The original-currency trio for the Winien side (Order 5–7) sits between KwotaWinien and
        /// KodKontaMa, and the Ma side repeats it at 10–12. Every serialized member of this class
        /// must keep a unique Order, or the serializer throws.
        /// </summary>
        [XmlElement(ElementName= "KwotaWinienWaluta",IsNullable=false,Order = 5)]
        public string KwotaWinienWaluta_Serializer
        {
            get
            {
                // The flags (false, false) match the Ma side, so both original-currency amounts
                // are formatted alike.
                return XmlValue.Get(KwotaWinienWaluta, false, false);
            }
            // Required for serialization as a read/write property; incoming values are dropped.
            set
            {
            }
        }

        [XmlElement(ElementName = "KodWalutyWinien", IsNullable = false, Order = 6)]
        public string KodWalutyWinien_Serializer
        {
            get
            {
                // A null result omits KodWalutyWinien because IsNullable is false.
                return XmlValue.Get(KodWalutyWinien);
            }
            set
            {
            }
        }

        [XmlElement(ElementName = "OpisZapisuWinien", IsNullable = false, Order = 7)]
        public string OpisZapisuWinien_Serializer
        {
            get
            {
                return XmlValue.Get(OpisZapisuWinien);
            }
            set
            {
            }
        }

        // Kod konta po stronie Ma
        [XmlElement(Order = 8)]
        public string KodKontaMa;

        // Kwota po stronie Ma (wyrażona w walucie krajowej)
        [XmlElement(Order = 9)]
        public decimal KwotaMa;

        // Kwota w pierwotnej walucie po stronie Ma
        [XmlIgnore]
        public decimal KwotaMaWaluta;

        // Kod pierwotnej waluty zapisu po stronie Ma
        [XmlIgnore]
        public string KodWalutyMa;

        // Opis zapisu po stronie Ma
        [XmlIgnore]
        public string OpisZapisuMa;

        /// <summary>
        /// Mirrors the Winien wrappers. Keep the flags and the IsNullable settings identical on
        /// both sides so Winien and Ma entries produce the same shape.
        /// </summary>
        [XmlElement(ElementName = "KwotaMaWaluta", IsNullable = false, Order = 10)]
        public string KwotaMaWaluta_Serializer
        {
            get
            {
                return XmlValue.Get(KwotaMaWaluta, false, false);
            }
            set
            {
            }
        }

        [XmlElement(ElementName = "KodWalutyMa", IsNullable = false, Order = 11)]
        public string KodWalutyMa_Serializer
        {
            get
            {
                return XmlValue.Get(KodWalutyMa);
            }
            set
            {
            }
        }
        [XmlElement(ElementName = "OpisZapisuMa", IsNullable = false, Order = 12)]
        public string OpisZapisuMa_Serializer
        {
            get
            {
                return XmlValue.Get(OpisZapisuMa);
            }
            set
            {
            }
        }
    }

    /// <summary>
    /// Kontrola zapisów na kontach: JPKKontoZapisCtrl
    /// </summary>
    [XmlRoot(ElementName = "KontoZapisCtrl")]
    public class JPKKontoZapisCtrl
    {
        // Liczba wierszy KontoZapis
        [XmlElement]
        public int LiczbaWierszyKontoZapisj;

        // Suma Winien. 2 miejsca dziesiętne.
        [XmlElement]
        public decimal SumaWinien;

        // Suma Ma. 2 miejsca dziesiętne.
        [XmlElement]
        public decimal SumaMa;
    }
}

using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
    /// <summary>
    /// No XML attributes are given here, so names follow the members. Element order follows the
    /// declared fields as reflection lists them, so moving a field can move its element.
    /// </summary>
    public class JPK_VAT : JpkXmlBaseData
    {
        /// <summary>
        /// Ewidencja sprzedaży - wiersze
        /// </summary>
        public List<JPKSprzedazWiersz> SprzedazWiersz;
        /// <summary>
        /// Ewidencja sprzedaży - kontrola
        /// </summary>
        public JPKSprzedazCtrl SprzedazCtrl;

        /// <summary>
        /// Ewidencja zakupu - wiersze
        /// </summary>
        public List<JPKZakupWiersz> ZakupWiersz;

        /// <summary>
        /// Ewidencja zakupu - kontrola
        /// </summary>
        public JPKZakupCtrl ZakupCtrl;

        /// <summary>
        /// Rows and control blocks start empty, not null. With no rows added, the control values
        /// stay 0 until set.
        /// </summary>
        public JPK_VAT()
        {
            SprzedazWiersz = new List<JPKSprzedazWiersz>();
            SprzedazCtrl = new JPKSprzedazCtrl();
            ZakupWiersz = new List<JPKZakupWiersz>();
            ZakupCtrl = new JPKZakupCtrl();
        }
    }

    /// <summary>
    /// Each netto field sits beside its VAT field, but nothing here derives one from the other.
    /// NettoPodstawowa 100.00 at 23% gives VatPodstawowa 23.00 only if the caller stores it. Unset
    /// amounts stay 0, dates stay DateTime.MinValue, and LpSprzedazy is 0 until numbered.
    /// </summary>
    public class JPKSprzedazWiersz : JpkLista
    {
        /// <summary>
        /// Kolejny numer wiersza sprzedaży
        /// </summary>
        public int LpSprzedazy;

        /// <summary>
        /// Data zdarzenia
        /// </summary>
        public DateTime DataSprzedazy;

        /// <summary>
        /// Data wystawienia faktury
        /// </summary>
        public DateTime DataWystawienia;

        /// <summary>
        /// Numer dokumentu wpisany
        /// </summary>
        public string NrDokumentu;

        /// <summary>
        /// Identyfikator nabywcy towaru lub usługobiorcy
        /// </summary>
        public string NrKontrahenta;

        /// <summary>
        /// Nazwa nabywcy
        /// </summary>
        public string NazwaNabywcy;

        /// <summary>
        /// Adres nabywcy
        /// </summary>
        public string AdresNabywcy;

        /// <summary>
        /// Wartość pozycji netto sprzedaży dostaw towarów oraz świadczenia usług zwolnionych od podatku
        /// </summary>
        public decimal NettoZwolniona;

        /// <summary>
        /// Wartość pozycji netto sprzedaży dostaw towarów oraz świadczenia usług, dla których miejsce świadczenia jest poza Polską
        /// </summary>
        public decimal NettoPoza;

        /// <summary>
        /// Wartość pozycji netto sprzedaży towarów lub usług, dla których usługobiorca ma siedzibę lub stałe miejsce prowadzenia działalności gospodarczej lub zamieszkanie lub zwykłe miejsce pobytu poza terytorium RP, a podatnikiem podatku jest wyłącznie usługobiorca
        /// </summary>
        public decimal NettoPozaUslugiUe;

        /// <summary>
        /// Wartość pozycji netto sprzedaży opodatkowanej stawką 0%
        /// </summary>
        public decimal NettoZero;

        /// <summary>
        /// Wartość pozycji netto sprzedaży, gdzie podatnik stosuje procedurę marży – zwrot kosztów podróży
        /// </summary>
        public decimal NettoZwrotPodrozy;

        /// <summary>
        /// Wartość pozycji netto sprzedaży, gdzie podatnik stosuje opodatkowanie w wysokości 8% lub 7%
        /// </summary>
        public decimal NettoObnizona2;

        /// <summary>
        /// Wysokość podatku należnego, gdzie podatnik stosuje opodatkowanie w wysokości 8% lub 7%
        /// </summary>
        public decimal VatObnizona2;

        /// <summary>
        /// Wartość pozycji netto sprzedaży, gdzie podatnik stosuje opodatkowanie w wysokości 5% lub 4%
        /// </summary>
        public decimal NettoObnizona1;

        /// <summary>
        /// Wysokość podatku należnego, gdzie podatnik stosuje opodatkowanie w wysokości 5% lub 4%
        /// </summary>
        public decimal VatObnizona1;

        /// <summary>
        /// Wartość pozycji netto sprzedaży, gdzie podatnik stosuje opodatkowanie w wysokości 23% lub 22%
        /// </summary>
        public decimal NettoPodstawowa;

        /// <summary>
        /// Wysokość podatku należnego, gdzie podatnik stosuje opodatkowanie w wysokości stawki podstawowej 23% lub 22%
        /// </summary>
        public decimal VatPodstawowa;

        /// <summary>
        /// Wartość pozycji netto sprzedaży towarów, dla których zastosowano stawkę 0% - wewnątrzwspólnotowa dostawa towarów
        /// </summary>
        public decimal NettoWdt;

        /// <summary>
        /// Wartość pozycji netto sprzedaży towarów - eksport
        /// </summary>
        public decimal NettoEksport;

        /// <summary>
        /// Wartość pozycji netto - wewnątrzwspólnotowe nabycie towarów
        /// </summary>
        public decimal NettoWnt;

        /// <summary>
        /// Wysokość podatku należnego - wewnątrzwspólnotowe nabycie towarów
        /// </summary>
        public decimal VatWnt;

        /// <summary>
        /// Wartość pozycji netto sprzedaży dostaw towarów oraz świadczenia usług opodatkowanych podatkiem VAT metodą uproszczoną
        /// </summary>
        public decimal NettoUproszczona;

        /// <summary>
        /// Wysokość podatku należnego, podatnika stosującego VAT uproszczonym.
        /// </summary>
        public decimal VatUproszczona;

        /// <summary>
        /// Wartość pozycji netto importu usług spoza UE
        /// </summary>
        public decimal NettoImportUslugNieUe;

        /// <summary>
        /// Wysokość podatku należnego od importu usług spoza UE
        /// </summary>
        public decimal VatImportUslugNieUe;

        /// <summary>
        /// Wartość pozycji netto importu usług z UE
        /// </summary>
        public decimal NettoImportUslugUe;

        /// <summary>
        /// Wysokość podatku należnego od importu usług z UE
        /// </summary>
        public decimal VatImportUslugUe;

        /// <summary>
        /// Wartość pozycji netto sprzedaży dostaw towarów oraz świadczenia usług, dla których podatnik jest zobowiązany do wystawienia faktury z adnotacją „odwrotne obciążenie” 
        /// </summary>
        public decimal NettoSprzedazOo;

        /// <summary>
        /// Wartość pozycji netto dostawy towarów, dla której podatnikiem jest nabywca
        /// </summary>
        public decimal NettoDostawaImport;

        /// <summary>
        /// Podatek należny od dostawy towarów, dla której podatnikiem jest nabywca
        /// </summary>
        public decimal VatDostawaImport;

        /// <summary>
        /// Wartość pozycji netto zakupu dostaw towarów oraz świadczenia usług, dla których podatnik jest zobowiązany do wystawienia faktury z adnotacją „odwrotne obciążenie”
        /// </summary>
        public decimal NettoZakupOo;

        /// <summary>
        /// Wysokość podatku należnego od zakupu dostaw towarów oraz świadczenia usług, dla których podatnik jest zobowiązany do wystawienia faktury z adnotacją „odwrotne obciążenie”
        /// </summary>
        public decimal VatZakupOo;

        /// <summary>
        /// Wysokość podatku należnego - spis z natury, likwidacja lub kradzież składników majątku
        /// </summary>
        public decimal VatSpisZNatury;

        /// <summary>
        /// Wysokość podatku należnego - zwrot kwoty odliczonej z tytułu zakupu kas rejestrujących
        /// </summary>
        public decimal VatZwrotZakupKas;
        /// <summary>
        /// Wysokość podatku należnego - wewnątrzwspólnotowe nabycie środków transportu
        /// </summary>
        public decimal VatSrodkiTransportuWnt;
        /// <summary>
        /// Wysokość podatku należnego - wewnątrzwspólnotowe nabycie paliw silnikowych
        /// </summary>
        public decimal VatPaliwaSilnikoweWnt;
    }

    /// <summary>
    /// LiczbaWierszySprzedazy and PodatekNalezny are plain fields with no link to SprzedazWiersz.
    /// The caller must set them from the final rows.
    /// </summary>
    public class JPKSprzedazCtrl
    {
        /// <summary>
        /// Liczba wierszy struktury
        /// </summary>
        public int LiczbaWierszySprzedazy;

        /// <summary>
        /// Podatek należny
        /// </summary>
        public decimal PodatekNalezny;
    }

    /// <summary>
    /// XmlRoot applies only when this type is serialized as the document root; as a list item, its
    /// element name comes from the containing member. The length limits in the summaries (240, 130,
    /// 20, 256) are not enforced on assignment, so callers must keep within them.
    /// </summary>
    [XmlRoot(ElementName = "ZakupWiersz")]
    public class JPKZakupWiersz : JpkLista
    {
        /// <summary>
        /// Numer kolejny
        /// </summary>
        public int LpZakupu;

        /// <summary>
        /// (max 240) Nazwa wystawcy
        /// </summary>
        public string NazwaWystawcy;

        /// <summary>
        /// (max 130) Adres wystawcy
        /// </summary>
        public string AdresWystawcy;

        /// <summary>
        /// (max 20) identyfikator podatkowy wystawcy – NIP
        /// </summary>
        public string NrIdWystawcy;

        /// <summary>
        /// (max 256) Numer faktury
        /// </summary>
        public string NrFaktury;

        /// <summary>
        /// Data zakupu
        /// </summary>
        public DateTime DataZakupu;

        /// <summary>
        /// Data wpływu
        /// </summary>
        public DateTime DataWplywuFaktury;

        /// <summary>
        /// Wartość netto pozycji, nabyte środki trwałe
        /// </summary>
        public decimal NettoSrodkiTrwale;

        /// <summary>
        /// Wysokość podatku naliczonego, nabyte środki trwałe
        /// </summary>
        public decimal VatSrodkiTrwale;

        /// <summary>
        /// Wartość netto pozycji, nabyte pozostałe towary i usługi
        /// </summary>
        public decimal NettoTowaryUslugi;

        /// <summary>
        /// Wysokość podatku naliczonego, nabyte towary: paliwo, surowce, materiały, towary handlowe, usługi
        /// </summary>
        public decimal VatTowaryUslugi;

        /// <summary>
        /// Kwota korekty, gdy podatnikowi przysługuje zwiększenie odliczenia, nabycie środków trwałych
        /// </summary>
        public decimal KorektaSrodkiTrwale;

        /// <summary>
        /// Kwota korekty, gdy podatnikowi przysługuje zwiększenie odliczenia, nabycie towarów, paliwo, surowce, materiały, towary handlowe, usługi
        /// </summary>
        public decimal KorektaTowaryUslugi;

        /// <summary>
        /// Kwota korekty - ulga na złe długi
        /// </summary>
        public decimal UlgaZleDlugi;

        /// <summary>
        /// Kwota korekty ulgi na złe długi
        /// </summary>
        public decimal KorektaUlgaZleDlugi;
    }

    /// <summary>
    /// As in the sales control, LiczbaWierszyZakupow and PodatekNaliczony are assigned by the
    /// caller and never recomputed from ZakupWiersz.
    /// </summary>
    public class JPKZakupCtrl
    {
        /// <summary>
        /// Liczba wierszy struktury
        /// </summary>
        public int LiczbaWierszyZakupow;

        /// <summary>
        /// Podatek naliczony od nabytych towarów i usług
        /// </summary>
        public decimal PodatekNaliczony;
    }
}

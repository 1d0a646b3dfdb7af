using PrilaDex.JPK.ApplicationLayer.Serializers;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
    /// <summary>
    /// Struktura danych JPK_VAT 7
    /// </summary>
    public class JpkXmlBaseDataV7 : JpkXmlBaseData
    {
        /// <summary>
        /// NaglowekV7 is the only element here that sets no element name, so it is written as
        /// "NaglowekV7", not "Naglowek"; the XmlRoot on TNaglowekV7 applies only when that class is
        /// the root.
        /// </summary>
        [XmlElement] public TNaglowekV7 NaglowekV7;
        [XmlElement] public TPodmiotV7 PodmiotV7;        
        /// <summary>
        /// DeklaracjaV7M and DeklaracjaV7K are left null by the constructor, and null elements are
        /// not written, so only the variant the caller creates appears in the output.
        /// </summary>
        [XmlElement] public TDeklaracjaV7M DeklaracjaV7M;
        [XmlElement] public TDeklaracjaV7K DeklaracjaV7K;
        [XmlElement] public List<JpkV7SprzedazWiersz> SprzedazWiersz;
        [XmlElement] public JPKSprzedazCtrlV7 SprzedazCtrl;
        [XmlElement] public List<JpkV7ZakupWiersz> ZakupWiersz;
        [XmlElement] public JPKZakupCtrlV7 ZakupCtrl;

        public JpkXmlBaseDataV7()
        {
            NaglowekV7 = new TNaglowekV7();
            PodmiotV7 = new TPodmiotV7();           
            // Lists start empty so rows can be added without null checks; an empty list writes no
            // row elements, while both Ctrl objects are always written.
            SprzedazWiersz = new List<JpkV7SprzedazWiersz>();
            SprzedazCtrl = new JPKSprzedazCtrlV7();
            ZakupWiersz = new List<JpkV7ZakupWiersz>();
            ZakupCtrl = new JPKZakupCtrlV7();
        }
    }

    /// <summary>
    /// Nag³ówek
    /// </summary>
    [XmlRoot(ElementName = "Naglowek")]
    public class TNaglowekV7
    {

        /// <summary>
        /// Kod formularza 
        /// </summary>
        [XmlElement(Order = 1)] public TNaglowekKodFormularzaV7 KodFormularza;

        /// <summary>
        /// Wariant formularza
        /// </summary>
        [XmlElement(Order = 2)] public string WariantFormularza;

        /// <summary>
        /// Data wytworzenia JPK
        /// </summary>
        [XmlElement(Order = 3, DataType = "dateTime")] public DateTime DataWytworzeniaJPK;

        /// <summary>
        /// Nazwa systemu
        /// </summary>
        [XmlElement(Order = 4)] public string NazwaSystemu;

        /// <summary>
        /// Cel z³o¿enia
        /// </summary>
        [XmlElement(Order = 5)] public TCelZlozeniaV7 CelZlozenia;

        /// <summary>
        /// Kod urzêdu
        /// </summary>
        [XmlElement(Order = 6)] public string KodUrzedu;

        /// <summary>
        /// Rok
        /// </summary>
        [XmlElement(Order = 7)] public string Rok;

        /// <summary>
        /// Miesi¹c
        /// </summary>
        [XmlElement(Order = 8)] public string Miesiac;

        /// <summary>
        /// Nag³ówek
        /// </summary>
        public TNaglowekV7()
        {
            // Created up front so callers can set the attributes and text directly; a null here
            // would drop the element.
            KodFormularza = new TNaglowekKodFormularzaV7();
            CelZlozenia = new TCelZlozeniaV7();
        }
    }

    /// <summary>
    /// Nag³ówek dla informacji miesiêcznej
    /// </summary>
    [XmlRoot(ElementName = "Naglowek")]
    public class TNaglowekDeklV7M
    {
        /// <summary>
        /// Kod formularza
        /// </summary>
        [XmlElement] public TKodFormularzaDeklV7 KodFormularzaDekl;

        /// <summary>
        /// Wariant formularza
        /// </summary>
        [XmlElement] public string WariantFormularzaDekl;

        public TNaglowekDeklV7M()
        {
            // Created here so callers can fill the form code attributes without a null check.
            KodFormularzaDekl = new TKodFormularzaDeklV7();
        }
    }

    /// <summary>
    /// Nag³ówek dla informacji kwartalnej
    /// </summary>
    [XmlRoot(ElementName = "Naglowek")]
    public class TNaglowekDeklV7K
    {
        /// <summary>
        /// Kod formularza
        /// </summary>
        [XmlElement] public TKodFormularzaDeklV7 KodFormularzaDekl;

        /// <summary>
        /// Wariant formularza
        /// </summary>
        [XmlElement] public string WariantFormularzaDekl;

        /// <summary>
        /// Kwartal
        /// </summary>
        [XmlElement] public string Kwartal;

        public TNaglowekDeklV7K()
        {
            KodFormularzaDekl = new TKodFormularzaDeklV7();
        }
    }

    /// <summary>
    /// Element nag³ówka - pole wyboru
    /// </summary>
    public class TCelZlozeniaV7
    {
        /// <summary>
        /// Cel z³o¿enia
        /// </summary>
        [XmlText] public string CelZlozenia;

        /// <summary>
        /// atrybut poz
        /// </summary>
        [XmlAttribute] public string poz;
    }

    /// <summary>
    /// Element deklaracji nag³ówka
    /// </summary>
    public class TKodFormularzaDeklV7
    {
        /// <summary>
        /// Element text content, written alongside the attributes below.
        /// </summary>
        [XmlText] public string Value;

        /// <summary>
        /// Kod systemowy
        /// </summary>
        [XmlAttribute] public string kodSystemowy;

        /// <summary>
        /// Kod podatku
        /// </summary>
        [XmlAttribute] public string kodPodatku;

        /// <summary>
        /// Rodzaj zobowi¹zania
        /// </summary>
        [XmlAttribute] public string rodzajZobowiazania;

        /// <summary>
        /// Wersja schemy
        /// </summary>
        [XmlAttribute] public string wersjaSchemy;

    }



    /// <summary>
    /// Element nag³ówka Kod formularza
    /// </summary>
    public class TNaglowekKodFormularzaV7
    {
        [XmlAttribute]
        public string kodSystemowy;

        [XmlAttribute]
        public string wersjaSchemy;

        [XmlText]
        public string Value;
    }

    /// <summary>
    /// Informacje o podmiocie sk³aniaj¹cym do z³o¿enia formularza
    /// Rola
    ///PodatnikPodmiot posiadaj¹cyTytu³ prawnyWierzyciel
    ///TrzeciPlatnikZobowi¹czanyReprezentant podatnika
    //PrzedstawicielSkarbowyPo¿yczkobiorcaZarz¹dcaP³atnik zidentyfikowanyWierzycielSolidarnyInneP³atnik
    ///P³atnikSkarbowyP³atnik NPPP³atnik sk³adkiOrgan
    /// </summary>
    [XmlRoot(ElementName = "Podmiot1")]
    public class TPodmiotV7
    {
        /// <summary>
        /// Osoba fizyczna
        /// </summary>
        [XmlElement] public TOsobaFizycznaV7 OsobaFizyczna;

        /// <summary>
        /// Osoba niefizyczna
        /// </summary>
        [XmlElement] public TOsobaNiefizycznaV7 OsobaNiefizyczna;

        /// <summary>
        /// Rola - W typowych przypadkach przyjmuje ona warto¶æ ¶Podatnik¿. Numeracja
        /// wymaga doŒrednikowe/ go jak w przyk³adzie: ¶1;3;4¿.
        /// </summary>
        [XmlAttribute]
        public string rola = "Podatnik";
    }

    /// <summary>
    /// Osoba fizyczna
    /// </summary>
    public class TOsobaFizycznaV7 : TIdentyfikatorOsobyFizycznej2
    {
        /// <summary>
        /// Adres e.zmail
        /// </summary>
        [XmlElement] public string Email;

        /// <summary>
        /// Numer telefonu
        /// </summary>
        [XmlIgnore]
        public string Telefon;

        /// <summary>
        /// Numer telefonu
        /// </summary>
        [XmlElement(ElementName = "Telefon", IsNullable = false)]
        public string Telefon_VALUE
        {
            // An empty phone is turned into null so the Telefon element is left out; IsNullable =
            // false keeps a null from being written as xsi:nil. Whitespace-only values are still
            // written.
            get { return Telefon == String.Empty ? null : Telefon; }
            // The setter exists only because XmlSerializer skips properties without one;
            // deserialized phone values are thrown away and Telefon stays unset.
            set { }
        }
    }
    
    /// <summary>
    /// Osoba niefizyczna
    /// </summary>
    public class TOsobaNiefizycznaV7 : TIdentyfikatorOsobyNiefizycznej
    {
        /// <summary>
        /// Adres e-mail
        /// </summary>
        [XmlElement(Order = 10)]
        public string Email;

        /// <summary>
        /// Numer telefonu
        /// </summary>
        [XmlIgnore]
        public string Telefon;

        /// <summary>
        /// Numer telefonu
        /// </summary>
        [XmlElement(Order = 11, ElementName = "Telefon", IsNullable = false)]
        public string Telefon_VALUE
        {
            // Same rule as for a natural person: an empty phone leaves out the Telefon element.
            get { return Telefon == String.Empty ? null : Telefon; }
            set { }
        }
    }

    /// <summary>
    /// Deklaracja zbiorcza dla JPK_VAT z Deklaracj¹
    /// </summary>
    [XmlRoot(ElementName = "Deklaracja")]
    public class TDeklaracjaV7M
    {
        /// <summary>
        /// Nag³ówek
        /// </summary>
        [XmlElement(ElementName = "Naglowek")]
        public TNaglowekDeklV7M NaglowekDeklV7M;
        
        /// <summary>
        /// Pozycje szczegó³owe
        /// </summary>
        [XmlElement(ElementName = "PozycjeSzczegolowe")]
        public JpkV7PozycjeSzczegolowe PozycjeSzczegolowe;
        
        /// <summary>
        /// Pouczenia
        /// </summary>
        [XmlElement(ElementName = "Pouczenia")] public int Pouczenia;

        public TDeklaracjaV7M()
        {
            // The "Naglowek" element name comes from the XmlElement attribute on the field, not
            // from the XmlRoot on the class.
            NaglowekDeklV7M = new TNaglowekDeklV7M();
            PozycjeSzczegolowe = new JpkV7PozycjeSzczegolowe();
            // Pouczenia is an int, so it is always written; every new declaration starts at 1
            // unless the caller changes it.
            Pouczenia = 1;
        }
    }

    /// <summary>
    /// Deklaracja zbiorcza dla JPK_VAT z Deklaracj¹
    /// </summary>
    [XmlRoot(ElementName = "Deklaracja")]
    public class TDeklaracjaV7K
    {
        /// <summary>
        /// Nag³ówek
        /// </summary>
        [XmlElement(ElementName = "Naglowek")]
        public TNaglowekDeklV7K NaglowekDeklV7K;

        /// <summary>
        /// Pozycje szczegó³owe
        /// </summary>
        [XmlElement(ElementName = "PozycjeSzczegolowe")]
        public JpkV7PozycjeSzczegolowe PozycjeSzczegolowe;

        /// <summary>
        /// Pouczenia
        /// </summary>
        [XmlElement(ElementName = "Pouczenia")] public int Pouczenia;

        public TDeklaracjaV7K()
        {
            NaglowekDeklV7K = new TNaglowekDeklV7K();
            PozycjeSzczegolowe = new JpkV7PozycjeSzczegolowe();
            // Same default as the monthly declaration; change both together.
            Pouczenia = 1;
        }
    }
}

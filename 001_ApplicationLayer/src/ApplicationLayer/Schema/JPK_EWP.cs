using System;
using System.Collections.Generic;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
    /// <summary>
    /// None of these types carries XML attributes, so element names follow the member names. Their
    /// order follows the fields as reflection lists them, so reordering declarations can reorder
    /// the output.
    /// </summary>
    public class JPK_EWP : JpkXmlBaseData
    {
        /// <summary>
        /// Ewidencja przychodów - wiersze
        /// </summary>
        public List<JPKEWPWiersz> EWPWiersz;
        /// <summary>
        /// Ewidencja przychodów - kontrola
        /// </summary>
        public JPKEWPCtrl EWPCtrl;

        /// <summary>
        /// Wykaz środków trwałych
        /// </summary>
        public List<JPKEWPWykaz> EWPWykaz;

        /// <summary>
        /// Wykaz środków trwałych - kontrola
        /// </summary>
        public JPKEWPWykazCtrl EWPWykazCtrl;

        /// <summary>
        /// Collections and control blocks start empty rather than null, so callers can add rows and
        /// fill totals without null checks.
        /// </summary>
        public JPK_EWP()
        {
            EWPWiersz = new List<JPKEWPWiersz>();
            EWPCtrl = new JPKEWPCtrl();
            EWPWykaz = new List<JPKEWPWykaz>();
            EWPWykazCtrl = new JPKEWPWykazCtrl();
        }
    }

    /// <summary>
    /// LpWiersza is 0 until assigned. OgolemPrzychody is not summed from the rate amounts here:
    /// KwotaStawki3 = 100 and KwotaStawki8 = 50 give 150 only if the caller stores it.
    /// </summary>
    public class JPKEWPWiersz : JpkLista
    {
        /// <summary>
        /// Kolejny numer wiersza
        /// </summary>
        public int LpWiersza;

        /// <summary>
        /// Data wpisu w ewidencji przychodów
        /// </summary>
        public DateTime DataWpisu;

        /// <summary>
        /// Data uzyskania przychodu
        /// </summary>
        public DateTime DataPrzychodu;

        /// <summary>
        /// Dane o źródle pochodzenia przychodu ze sprzedaży – nr dowodu wewnętrznego lub zewnętrznego
        /// </summary>
        public string NrDowodu;

        /// <summary>
        /// Kwota przychodu wg stawki 20%
        /// </summary>
        public decimal KwotaStawki20;

        /// <summary>
        /// Kwota przychodu wg stawki 17%
        /// </summary>
        public decimal KwotaStawki17;

        /// <summary>
        /// Kwota przychodu wg stawki 15%
        /// </summary>
        public decimal KwotaStawki15;

        /// <summary>
        /// Kwota przychodu wg stawki 14%
        /// </summary>
        public decimal KwotaStawki14;

        /// <summary>
        /// Kwota przychodu wg stawki 12,5%
        /// </summary>
        public decimal KwotaStawki125;

        /// <summary>
        /// Kwota przychodu wg stawki 12%
        /// </summary>
        public decimal KwotaStawki12;

        /// <summary>
        /// Kwota przychodu wg stawki 10%
        /// </summary>
        public decimal KwotaStawki10;

        /// <summary>
        /// Kwota przychodu wg stawki 8%
        /// </summary>
        public decimal KwotaStawki8;

        /// <summary>
        /// Kwota przychodu wg stawki 5%
        /// </summary>
        public decimal KwotaStawki5;

        /// <summary>
        /// Kwota przychodu wg stawki 3%
        /// </summary>
        public decimal KwotaStawki3;

        /// <summary>
        /// Ogółem przychody
        /// </summary>
        public decimal OgolemPrzychody;

        /// <summary>
        /// Data otrzymania przychodu
        /// </summary>
        public DateTime DataOtrzymaniaPrzychodu;
    }

    /// <summary>
    /// LiczbaWierszy and SumaPrzychodow are not computed from EWPWiersz. They hold whatever the
    /// caller assigns, so they must be set once the rows are final.
    /// </summary>
    public class JPKEWPCtrl
    {
        /// <summary>
        /// Liczba wierszy struktury
        /// </summary>
        public int LiczbaWierszy;

        /// <summary>
        /// Suma przychodów
        /// </summary>
        public decimal SumaPrzychodow;
    }

    /// <summary>
    /// All dates are non-nullable DateTime. An optional date such as DataLikwidacji or DataZbycia
    /// that is never set still holds DateTime.MinValue rather than being absent.
    /// </summary>
    public class JPKEWPWykaz : JpkLista
    {
        /// <summary>
        /// Pozycja ewidencji wg “starego” druku, P_8A
        /// </summary>
        public int LpWiersza;

        /// <summary>
        /// Data zakupu lub wytworzeniu we własnym zakresie [P_8B], dataWplywu (tylko dla NoweZrodlaAmortyzacji)
        /// </summary>
        public DateTime DataNabycia;

        /// <summary>
        /// Data przyjecia do ewidencji / uzywania [P_8C]
        /// </summary>
        public DateTime DataPrzyjecia;

        /// <summary>
        /// DowodWplywu (tylko dla NoweZrodlaAmortyzacji), Dane o dowodzie zakupu lub wytworzenia we wlasnym zakresie
        /// </summary>
        public string DokumentNabycia;

        /// <summary>
        /// Nazwa środka trwałego / wartości niematerialnej i prawnej [składowa P_8Dw]
        /// </summary>
        public string SrodekTrwaly;

        /// <summary>
        /// Symbol klasyfikacji rodzajowej z uwzględnieniem okresu używania [składowa P_8Dk]
        /// </summary>
        public string SymbolKlasyfikacji;

        /// <summary>
        /// Wartość początkowa [P_8E]
        /// </summary>
        public decimal WartoscPoczatkowa;

        /// <summary>
        /// Stawka amortyzacyjna [składowa P_8Fp]
        /// </summary>
        public decimal StawkaAmortyzacyjna;

        /// <summary>
        /// Zaktualizowana wartość [P_8G (tylko dla “starych” wzorów)]
        /// </summary>
        public decimal ZaktualizowanaWartosc;

        /// <summary>
        /// Data likwidacji [P_9 (opcj.)]
        /// </summary>
        public DateTime DataLikwidacji;

        /// <summary>
        /// Przyczyna likwidacji [P_10 (opcj.)]
        /// </summary>
        public string PrzyczynaLikwidacji;

        /// <summary>
        /// Data zbycia [P_11 (opcj.)]
        /// </summary>
        public DateTime DataZbycia;
    }

    /// <summary>
    /// As with JPKEWPCtrl, the count and SumaWartosci are plain fields with no link to EWPWykaz;
    /// the caller keeps them in step.
    /// </summary>
    public class JPKEWPWykazCtrl
    {
        /// <summary>
        /// Liczba wierszy struktury
        /// </summary>
        public int LiczbaWierszy;

        /// <summary>
        /// Suma wartości
        /// </summary>
        public decimal SumaWartosci;
    }
}

using PrilaDex.JPK.ApplicationLayer.Domain;
using System;
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
    /// <summary>
    /// Every member written to XML carries an Order, because XmlSerializer rejects a type where
    /// only some members have one. The numbering runs across the fields and the _Serializer
    /// properties alike.
    /// </summary>
    [XmlRoot(ElementName = "MMWartosc")]
    public class JPKMMWartosc
    {
        /// <summary>
        /// Numer "Wydania Materiałów" niebędącego fakturą VAT (z filtru)
        /// </summary>
        [XmlElement(Order = 1)]
        public string NumerMM;

        /// <summary>
        /// Data wystawienia niebędącego fakturą VAT (z filtru)
        /// </summary>
        [XmlElement(DataType = "date", Order = 2)]
        public DateTime DataMM;

        /// <summary>
        /// Wartość 
        /// </summary>
        [XmlIgnore]
        public decimal WartoscMM;

        /// <summary>
        /// Data wydania materiałów
        /// </summary>
        [XmlElement(DataType = "date", Order = 4)] // kolejnośc występowania elementów w xml
        public DateTime DataWydaniaMM;

        /// <summary>
        /// Skąd (miejsce wydania materiałów)
        /// </summary>
        [XmlIgnore]
        public string SkadMM; // tag będzie używany element dodatkowy SkadMM_Serializer
        /// <summary>
        /// Dokąd (miejsce odbioru materiałów)
        /// </summary>
        [XmlIgnore]
        public string DokadMM; // tag będzie używany element dodatkowy DokadMM_Serializer


        // pliki XSD nie umożliwiają ujęcia w XML tagu <MMWartosc> z takimi samymi polami jak <MMWiersz>
        // zatem (na potzreby XML) potrzebne dwie klasy JPKMMWartosc i JPKMMWiersz - mimo prawie identycznej zawartości!

        #region Serializery

        /// <summary>
        /// Wartość
        /// </summary>
        [XmlElement(ElementName = "WartoscMM", Order = 3)]
        public string WartoscMM_Serializer
        {
            // The empty setter is needed because XmlSerializer writes only public read/write
            // properties. Anything read back is discarded, so WartoscMM stays unset after
            // deserializing.
            get { return XmlValue.Get(WartoscMM, true, false); }
            set { }
        }
        /// <summary>
        /// Skąd (miejsce wydania materiałów)
        /// </summary>
        [XmlElement(ElementName = "SkadMM", IsNullable = false, Order = 5)] // kolejnośc występowania elementów w xml
        public string SkadMM_Serializer
        {
            // With IsNullable = false, a null result leaves SkadMM out instead of writing it as
            // nil.
            get { return XmlValue.Get(SkadMM); }
            set { }
        }
        /// <summary>
        /// Dokąd (miejsce odbioru materiałów) 
        /// </summary>
        [XmlElement(ElementName = "DokadMM", IsNullable = false, Order = 6)] // kolejnośc występowania elementów w xml
        public string DokadMM_Serializer
        {
            get { return XmlValue.Get(DokadMM); }
            set { }
        }
        #endregion
    }

    /// <summary>
    /// Output order is Numer2MM, KodTowaruMM (via its serializer property), NazwaTowaruMM,
    /// IloscWydanaMM, JednostkaMiaryMM, CenaJednMM, WartoscPozycjiMM. IloscWydanaMM is written as a
    /// plain decimal, while the price and value go through XmlValue.Get.
    /// </summary>
    [XmlRoot(ElementName = "MMWiersz")]
    public class JPKMMWiersz
    {
        /// <summary>
        /// Numer "Przyjęcia Materiałów" niebędącego fakturką VAT (z filtru)
        /// </summary>
        [XmlElement(Order = 1)]
        public string Numer2MM;

        /// <summary>
        /// Kod towaru
        /// </summary>
        [XmlIgnore]
        public string KodTowaruMM; // tag będzie używany element dodatkowy KodTowaruMM_Serializer

        /// <summary>
        /// Nazwa towaru
        /// </summary>
        [XmlElement(Order = 3)]
        public string NazwaTowaruMM;

        /// <summary>
        /// Ilość wydaniania
        /// </summary>
        [XmlElement(Order = 4)]
        public decimal IloscWydanaMM;

        /// <summary>
        /// Jednostka miary
        /// </summary>
        [XmlElement(Order = 5)]
        public string JednostkaMiaryMM;

        /// <summary>
        /// Cena jednostki
        /// </summary>
        [XmlIgnore]
        public decimal CenaJednMM;

        /// <summary>
        /// Wartość pozycji
        /// </summary>
        [XmlIgnore]
        public decimal WartoscPozycjiMM;

        // pliki XSD nie umożliwiają ujęcia w XML tagu <MMWartosc> z takimi samymi polami jak <MMWiersz>
        // zatem (na potzreby XML) potrzebne dwie klasy JPKMMWartosc i JPKMMWiersz - mimo prawie identycznej zawartości!

        #region Serializery

        /// <summary>
        /// Kod towaru
        /// </summary>
        [XmlElement(ElementName = "KodTowaruMM", IsNullable = false, Order = 2)]
        public string KodTowaruMM_Serializer
        {
            get { return XmlValue.Get(KodTowaruMM); }
            set { }
        }
        /// <summary>
        /// Cena jednostki
        /// </summary>
        [XmlElement(ElementName = "CenaJednMM", Order = 6)]
        public string CenaJednMM_Serializer
        {
            get { return XmlValue.Get(CenaJednMM, true, false); }
            set { }
        }
        /// <summary>
        /// Wartość pozycji
        /// </summary>
        [XmlElement(ElementName = "WartoscPozycjiMM", Order = 7)]
        public string WartoscPozycjiMM_Serializer
        {
            get { return XmlValue.Get(WartoscPozycjiMM, true, false); }
            set { }
        }
        #endregion
    }


    /// <summary>
    /// No member here has an Order. Adding one to either element means adding one to both, or
    /// serialization fails.
    /// </summary>
    [XmlRoot(ElementName = "MMCtrl")]
    public class JPKMMCtrl
    {
        /// <summary>
        /// Liczba wierszy MM
        /// </summary>
        [XmlElement]
        public int LiczbaMM;

        /// <summary>
        /// Suma wartości MM
        /// </summary>
        [XmlIgnore]
        public decimal SumaMM;

        #region Serializery

        /// <summary>
        /// Suma wartości MM
        /// </summary>
        [XmlElement(ElementName = "SumaMM")]
        public string SumaMM_Serializer
        {
            get { return XmlValue.Get(SumaMM, true, false); }
            set { }
        }
        #endregion
    }
}

/*
 * Defines the root element of the JPK_FA XML document. It adds invoice, invoice-line and order
 * lists, each with its control record, to the shared header data. The constructor fills the form
 * code fields of Naglowek and creates every list and control object, so callers can add items
 * straight away.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using PrilaDex.JPK.ApplicationLayer.Helpers;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
	[XmlRoot(ElementName = "JPK", Namespace = "http://jpk.mf.gov.pl/wzor/2022/02/17/02171/")]
	[EtdNamespace("http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2018/08/24/eD/DefinicjeTypy/")]
	public class JPK_FA : JpkXmlBaseData
	{
        [XmlElement]
        public List<JPKFaktura> Faktura;
		[XmlElement]
		public JPKFakturaCtrl FakturaCtrl;
        [XmlElement]
        public List<JPKFakturaWiersz> FakturaWiersz;
		[XmlElement]
		public JPKFakturaWierszCtrl FakturaWierszCtrl;
        [XmlElement]
        public List<JPKZamowienie> Zamowienie;
        [XmlElement]
        public List<JPKZamowienieWiersz> ZamowienieWiersz;
		[XmlElement]
		public JPKZamowienieCtrl ZamowienieCtrl;

		public JPK_FA()
		{
			// These assignments only work if the base constructor has already created Naglowek and
			// its KodFormularza; otherwise they throw NullReferenceException.
			Naglowek.KodFormularza.kodSystemowy = @"JPK_FA (4)";
			Naglowek.KodFormularza.wersjaSchemy = @"1-0";
			Naglowek.KodFormularza.Value = @"JPK_FA";
			Naglowek.WariantFormularza = "4";

            Faktura = new List<JPKFaktura>();
			FakturaCtrl = new JPKFakturaCtrl();
            FakturaWiersz = new List<JPKFakturaWiersz>();
			FakturaWierszCtrl = new JPKFakturaWierszCtrl();
            ZamowienieWiersz = new List<JPKZamowienieWiersz>();
            Zamowienie = new List<JPKZamowienie>();
			ZamowienieCtrl = new JPKZamowienieCtrl();
		}
	}
}

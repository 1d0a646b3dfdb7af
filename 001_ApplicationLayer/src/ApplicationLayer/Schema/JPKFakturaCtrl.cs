/*
 * Control totals for invoices: a count and a summed value, both always written.
 */
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
	[XmlRoot("FakturaCtrl")]
	public class JPKFakturaCtrl
	{
		[XmlElement]
		public int LiczbaFaktur;
		[XmlElement]
		public decimal WartoscFaktur;
	}
}

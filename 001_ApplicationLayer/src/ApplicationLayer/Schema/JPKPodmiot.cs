/*
 * Holds the Podmiot1 entity block. The identifier and the address serialize under their field
 * names, while the XmlIgnore fields only carry data for other code.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
	[XmlRoot("Podmiot1", ElementName = "Podmiot1")]
	public class JPKPodmiot
	{
		public TIdentyfikatorOsobyNiefizycznej IdentyfikatorPodmiotu;
		public TAdresPolski AdresPodmiotu;

		[XmlIgnore]
		public string NIP;
		[XmlIgnore]
		public string PelnaNazwa;
		[XmlIgnore]
		public string Email;
		[XmlIgnore]
		public bool bTnsNamespace;

		/// <summary>
		/// Fills an empty Gmina or Powiat with BRAK; with no address object, nothing changes.
		/// </summary>
		public void SetDefaultData()
		{
			if (AdresPodmiotu != null)
			{
				if (string.IsNullOrEmpty(AdresPodmiotu.Gmina))
					AdresPodmiotu.Gmina = "BRAK";
				if (string.IsNullOrEmpty(AdresPodmiotu.Powiat))
					AdresPodmiotu.Powiat = "BRAK";
			}
		}

		/// <summary>
		/// Rewrites etd-prefixed Podmiot1, IdentyfikatorPodmiotu and AdresPodmiotu tags to tns in
		/// serialized text. Only exact matches change, so a tag that carries attributes keeps etd.
		/// </summary>
		[XmlIgnore]
		public SerializeElementDelegate NamespaceSerializer = delegate (StringBuilder sb)
		{
			sb.Replace(@"<etd:Podmiot1>", @"<tns:Podmiot1>");
			sb.Replace(@"</etd:Podmiot1>", @"</tns:Podmiot1>");
			sb.Replace(@"<etd:IdentyfikatorPodmiotu>", @"<tns:IdentyfikatorPodmiotu>");
			sb.Replace(@"</etd:IdentyfikatorPodmiotu>", @"</tns:IdentyfikatorPodmiotu>");
			sb.Replace(@"<etd:AdresPodmiotu>", @"<tns:AdresPodmiotu>");
			sb.Replace(@"</etd:AdresPodmiotu>", @"</tns:AdresPodmiotu>");
		};

	}
}

/*
 * Element whose only content is the typ attribute, which defaults to G.
 */
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
	public class JpkLista
    {
		[XmlAttribute]
		public string typ;

        public JpkLista()
        {
			typ = "G";
        }
    }
}

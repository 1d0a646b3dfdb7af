/*
 * Holds namespace URI string constants for type definitions, one per schema revision; etd carries
 * exactly the same URI as etd_2020.
 */
namespace PrilaDex.JPK.ApplicationLayer.Schema
{
    class EtdNamespaces
    {
        public const string etd_2020 = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2020/03/11/eD/DefinicjeTypy/";
        public const string etd_2021 = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2021/06/08/eD/DefinicjeTypy/";
        public const string etd_2022 = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2022/09/13/eD/DefinicjeTypy/";
        public const string etd = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2020/03/11/eD/DefinicjeTypy/";
    }
}

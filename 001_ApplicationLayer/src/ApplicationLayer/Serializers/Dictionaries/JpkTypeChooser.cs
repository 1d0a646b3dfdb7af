/*
 * Maps an XSD base type name, as read from a schema restriction, onto the coarse JpkSimpleType
 * used when writing values. The caller uses the returned flag to decide whether to pass the result
 * on to other registered types.
 */
using PrilaDex.JPK.ApplicationLayer.Serializers.Enums;

namespace PrilaDex.JPK.ApplicationLayer.Serializers.Dictionaries
{
    public class JpkTypeChooser
    {
        public static bool SetJpkType(JpkSerializer element)
        {
            // Matching is exact and case-sensitive on the prefixed text, so "xsd:long" or an
            // unprefixed "int" falls to default, returns false and leaves JpkType unchanged.
            switch (element.SchemaType)
            {
                case "xsd:int":
                case "xsd:integer":
                case "xsd:byte":
                case "xsd:gYear":
                case "xsd:nonNegativeInteger":
                    element.JpkType = JpkSimpleType.Integer;
                    break;
                case "xsd:decimal":
                    element.JpkType = JpkSimpleType.Decimal;
                    break;
                case "xsd:token":
                case "xsd:string":
                    element.JpkType = JpkSimpleType.String;
                    break;
                case "xsd:dateTime":
                    element.JpkType = JpkSimpleType.DateTime;
                    break;
                case "etd:TData":
                case "xsd:date":
                    element.JpkType = JpkSimpleType.Date;
                    break;
                default:
                    return false;
            }
            return true;
        }
    }
}

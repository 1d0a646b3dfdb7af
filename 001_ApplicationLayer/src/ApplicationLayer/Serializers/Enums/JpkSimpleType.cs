/*
 * Simple value kinds a serializer can tell apart, with Empty for no value.
 */
namespace PrilaDex.JPK.ApplicationLayer.Serializers.Enums
{
    public enum JpkSimpleType
    {
        Empty,
        String,
        Integer,
        Decimal,
        DateTime,
        Date
    }
}

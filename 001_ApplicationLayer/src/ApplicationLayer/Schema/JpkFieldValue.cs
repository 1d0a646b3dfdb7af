/*
 * Pairs a field name with an untyped value; the constructor sets both and both stay publicly
 * writable.
 */
namespace PrilaDex.JPK.ApplicationLayer.Schema
{
    public class JpkFieldValue
    {
        public string Name;
        public object Value;
        public JpkFieldValue(string name, object value)
        {
            Name = name;
            Value = value;
        }
    }
}

/*
 * Converts XML text to a value of a requested type using culture-independent XmlConvert parsing,
 * so "1.5" parses as a decimal but "1,5" fails.
 */
using System;
using System.Xml;

namespace PrilaDex.JPK.ApplicationLayer.Helpers
{
    public static class XmlConverter
    {
        public static object ToType(string str, Type type)
        {
            // A null type means "no conversion": the text is returned as is, even when it is null.
            if (type == null || type.Equals(typeof(string)))
            {
                return str;
            }

            switch (type)
            {
                case Type intType when intType.Equals(typeof(int)):
                    // Malformed or out-of-range text for each numeric case raises the exception
                    // thrown by XmlConvert; no default value is returned.
                    return XmlConvert.ToInt32(str);
                case Type uintType when uintType.Equals(typeof(uint)):
                    return XmlConvert.ToUInt32(str);
                case Type shortType when shortType.Equals(typeof(short)):
                    return XmlConvert.ToInt16(str);
                case Type ushortType when ushortType.Equals(typeof(ushort)):
                    return XmlConvert.ToUInt16(str);
                case Type sbyteType when sbyteType.Equals(typeof(sbyte)):
                    return XmlConvert.ToSByte(str);
                case Type byteType when byteType.Equals(typeof(byte)):
                    return XmlConvert.ToByte(str);
                case Type doubleType when doubleType.Equals(typeof(double)):
                    return XmlConvert.ToDouble(str);
                case Type decimalType when decimalType.Equals(typeof(decimal)):
                    return XmlConvert.ToDecimal(str);
                case Type datetimeType when datetimeType.Equals(typeof(DateTime)):
                    // The parsed moment is converted to local time, so a value carrying an offset
                    // is shifted to the machine's zone.
                    return XmlConvert.ToDateTime(str, XmlDateTimeSerializationMode.Local);
                case Type stringType when stringType.Equals(typeof(string)):
                    return str;
                case Type boolType when boolType.Equals(typeof(bool)):
                    // XmlConvert accepts only lowercase "true"/"false" or "1"/"0"; lowering first
                    // lets "True" become true, while "yes" still throws.
                    return XmlConvert.ToBoolean(str.ToLower());
                case Type guidType when guidType.Equals(typeof(Guid)):
                    return XmlConvert.ToGuid(str);
                // Types not listed above, such as long, float or nullable types, are rejected.
                default:
                    throw new InvalidOperationException("Unsupported type");
            }
        }
    }
}

/*
 * Declares attributes that attach string metadata to classes and enum members. EnumHelper reads
 * that metadata back from an enum value by reflection. Each getter finds the enum field named by
 * value.ToString(), takes the first matching attribute and returns its string, or null when the
 * field has none. GetXslPrefix is the one exception: it falls back to the file prefix.
 */
using System;

namespace PrilaDex.JPK.ApplicationLayer.Helpers
{
    /// <summary>
    /// Only this attribute is restricted to classes; the others below carry no AttributeUsage, so
    /// they may be placed on any target, including enum fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class EtdNamespaceAttribute : Attribute
    {
        public string EtdNamespace { get; protected set; }

        public EtdNamespaceAttribute(string value)
        {
            EtdNamespace = value;
        }
    }

    public class XslPrefixAttribute : Attribute
    {
        public string XslPrefix { get; protected set; }

        public XslPrefixAttribute(string value)
        {
            XslPrefix = value;
        }
    }
    public class FilePrefixAttribute : Attribute
    {
        public string FilePrefix { get; protected set; }

        public FilePrefixAttribute(string value)
        {
            FilePrefix = value;
        }
    }

    public class SystemCodeAttribute : Attribute
    {
        public string SystemCode { get; protected set; }

        public SystemCodeAttribute(string value)
        {
            SystemCode = value;
        }
    }

    public class StringValueAttribute : Attribute
    {
        public string StringValue { get; protected set; }

        public StringValueAttribute(string value)
        {
            StringValue = value;
        }
    }

    public static class EnumHelper
    {
        /// <summary>
        /// Attributes are looked up without inheritance, so only those written directly on the enum
        /// member count.
        /// </summary>
        public static string GetStringValue(this Enum value)
        {

            // GetField returns null when value.ToString() is not a single member name, for example
            // an undefined number or a combination of flags. The chained call then throws instead
            // of returning null.
            StringValueAttribute[] attribs = value.GetType()
                .GetField(value.ToString())
                .GetCustomAttributes(typeof(StringValueAttribute), false) as StringValueAttribute[];
            // A member with no StringValue attribute yields null rather than its name.
            if (attribs.Length == 0)
            {
                return null;
            }
            return attribs[0].StringValue;
        }

        /// <summary>
        /// Same lookup as GetStringValue, reading FilePrefixAttribute.
        /// </summary>
        public static string GetFilePrefix(this Enum value)
        {
            FilePrefixAttribute[] attribs = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(FilePrefixAttribute), false) as FilePrefixAttribute[];
            if (attribs.Length == 0)
            {
                return null;
            }
            return attribs[0].FilePrefix;
        }

        /// <summary>
        /// Same lookup as GetStringValue, reading SystemCodeAttribute.
        /// </summary>
        public static string GetSystemCode(this Enum value)
        {
            SystemCodeAttribute[] attribs = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(SystemCodeAttribute), false) as SystemCodeAttribute[];
            if (attribs.Length == 0)
            {
                return null;
            }
            return attribs[0].SystemCode;
        }

        /// <summary>
        /// An XslPrefix written on the member wins; otherwise the result equals GetFilePrefix,
        /// which may itself be null.
        /// </summary>
        public static string GetXslPrefix(this Enum value)
        {
            XslPrefixAttribute[] attribs = value.GetType().GetField(value.ToString()).GetCustomAttributes(typeof(XslPrefixAttribute), false) as XslPrefixAttribute[];
            if (attribs.Length == 0)
            {
                // A member marked only with FilePrefix("X") therefore returns "X" here as well.
                return value.GetFilePrefix();
            }
            return attribs[0].XslPrefix;
        }
    }
}

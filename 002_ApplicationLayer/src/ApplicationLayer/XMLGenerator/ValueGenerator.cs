/*
 * Produces sample values for an XML Schema simple type, or a complex type with simple content, and
 * rewrites locally written dates into schema form. Generate builds an ordered list of candidate
 * strings from the type's facets, its datatype and the element name. It returns the first
 * candidate that IsValid accepts by test-parsing it. Facets reads restriction values from the
 * nearest type in the inheritance chain that declares them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using PrilaDex.JPK_SF.ApplicationLayer.DTO;
using DevExpress.Spreadsheet;

namespace PrilaDex.JPK_SF.ApplicationLayer.XMLGenerator
{
    /// <summary>
    /// Wartość przykładowa typu prostego: pierwsza z wartości kandydujących, którą typ (z jego ograniczeniami) przyjmuje.
    /// </summary>
    public class ValueGenerator
    {
        private readonly XmlSchemaType type;

        internal ValueGenerator(XmlSchemaType type)
        {
            this.type = type;
        }

        public XmlSchemaDatatype Datatype => type.Datatype;

        /// <summary>Wartość zaproponowana w parametrach, w zapisie typu (daty z zapisu lokalnego)</summary>
        internal string Propose(string value)
        {
            DateTime date;
            var code = Datatype.TypeCode;
            // A Date or DateTime value is rewritten only if it fails schema parsing but parses in
            // the current culture, giving yyyy-MM-dd or adding a time part; anything else is
            // returned unchanged.
            if ((code == XmlTypeCode.Date || code == XmlTypeCode.DateTime) && !IsValid(value) && DateTime.TryParse(value, out date))
                return date.ToString(code == XmlTypeCode.Date ? "yyyy-MM-dd" : "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            return value;
        }

        internal string Generate(string name)
        {
            // Enumerated values come first, so an allowed enumeration value wins over any generic
            // guess.
            var candidates = Facets<XmlSchemaEnumerationFacet>().ToList();
            switch (Datatype.TypeCode)
            {
                case XmlTypeCode.Boolean:
                    candidates.Add("true");
                    break;
                case XmlTypeCode.Date:
                case XmlTypeCode.DateTime:
                    // Today's date, with midnight as the time for DateTime, is tried before the
                    // inclusive bounds, which serve when today is out of range.
                    candidates.Add(DateTime.Today.ToString(Datatype.TypeCode == XmlTypeCode.Date ? "yyyy-MM-dd" : "yyyy-MM-ddT00:00:00", CultureInfo.InvariantCulture));
                    candidates.AddRange(Facets<XmlSchemaMinInclusiveFacet>().Concat(Facets<XmlSchemaMaxInclusiveFacet>()));
                    break;
                case XmlTypeCode.GYear:
                    candidates.Add(DateTime.Today.Year.ToString(CultureInfo.InvariantCulture));
                    break;
                default:
                    var code = Type.GetTypeCode(Datatype.ValueType);
                    // This code range covers every integer and floating type; for xs:int with
                    // minInclusive 1, "0.00" and "0" are rejected and "1" is chosen.
                    if (code >= TypeCode.SByte && code <= TypeCode.Decimal)
                    {
                        candidates.AddRange(new[] { "0.00", "0", "1" });
                        candidates.AddRange(Facets<XmlSchemaMinInclusiveFacet>().Concat(Facets<XmlSchemaMaxInclusiveFacet>()));
                    }
                    else
                    {
                        // The name is padded with 'A' up to the length or minLength value, default
                        // 1, then cut to length or maxLength: "Kod" with minLength 5 gives
                        // "KodAA".
                        var length = Facets<XmlSchemaLengthFacet>().Concat(Facets<XmlSchemaMinLengthFacet>()).Select(int.Parse).DefaultIfEmpty(1).First();
                        var text = name.Length < length ? name.PadRight(length, 'A') : name;
                        var max = Facets<XmlSchemaLengthFacet>().Concat(Facets<XmlSchemaMaxLengthFacet>()).Select(int.Parse).DefaultIfEmpty(text.Length).First();
                        candidates.Add(text.Substring(0, Math.Min(max, text.Length)));
                        // Fallbacks for patterns the name-based text misses: "A", "PL", then runs
                        // of one to fourteen '1' characters.
                        candidates.AddRange(new[] { "A", "PL" }.Concat(Enumerable.Range(1, 14).Select(n => new string('1', n))));
                    }
                    break;
            }

            // If no candidate is valid, the first one is returned unchecked.
            return candidates.FirstOrDefault(IsValid) ?? candidates.FirstOrDefault() ?? string.Empty;
        }

        private bool IsValid(string value)
        {
            try
            {
                // Any exception thrown while parsing counts as an invalid value.
                Datatype.ParseValue(value, new NameTable(), null);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // wartości ograniczeń danego rodzaju, od typu najbliższego w łańcuchu dziedziczenia
        private IEnumerable<string> Facets<T>() where T : XmlSchemaFacet
        {
            // The first type up the base-type chain that declares facets of kind T supplies all
            // its values, so a nearer restriction hides those of its bases.
            for (var t = type; t != null; t = t.BaseXmlSchemaType)
            {
                var facets = ((t as XmlSchemaSimpleType)?.Content as XmlSchemaSimpleTypeRestriction)?.Facets
                    ?? ((t as XmlSchemaComplexType)?.ContentModel?.Content as XmlSchemaSimpleContentRestriction)?.Facets;
                if (facets == null)
                    continue;
                var values = facets.Cast<XmlSchemaFacet>().Where(f => f.GetType() == typeof(T)).Select(f => f.Value).ToList();
                if (values.Any())
                    return values;
            }

            return Enumerable.Empty<string>();
        }
    }

    public enum AddSubtractState
    {
        StartPlusInc,
        StartMinusInc,
        MaxMinusInc,
        MinPlusInc
    }

    public enum XmlSchemaWhiteSpace
    {
        Preserve,
        Replace,
        Collapse
    }
}

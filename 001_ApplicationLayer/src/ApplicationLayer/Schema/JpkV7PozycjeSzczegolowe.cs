/*
 * Holds one record of numbered values and flags and turns it into XML elements through
 * XmlSerializer, in the fixed sequence set by each Order argument. Positions P_10 to P_53, apart
 * from P_360, are plain decimal fields that are always written. Most positions after them are
 * exposed through string wrapper properties that return null to leave the element out. Those
 * wrappers read three things: their XmlIgnore backing fields, the private gates AddSeqP54 and
 * AddSeqP59, and the formNumber value on Domain.ExportV7DataContainer. So formNumber and the
 * backing fields must be set before serialization starts.
 */
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema
{
    /// <summary>
    /// XmlSerializer writes the members in ascending Order, from 1 to 65. A new member needs its
    /// own Order value placed in that sequence, because once any member has Order, every serialized
    /// member must have one.
    /// </summary>
    public class JpkV7PozycjeSzczegolowe
    {
        /// <summary>
        /// Decimal fields are value types, so their elements are written even when the value is
        /// zero. XmlSerializer formats them itself, without the integer rounding used by the string
        /// wrappers below.
        /// </summary>
        [XmlElement(ElementName = "P_10", Order = 1)]
        public decimal P_10;

        /// <summary>
        /// IsNullable has no effect on a decimal field, so this element is written exactly like the
        /// ones without that setting.
        /// </summary>
        [XmlElement(ElementName = "P_11", IsNullable = false, Order = 2)]
        public decimal P_11;

        [XmlElement(ElementName = "P_12", Order = 3)]
        public decimal P_12;

        [XmlElement(ElementName = "P_13", IsNullable = false, Order = 4)]
        public decimal P_13;

        [XmlElement(ElementName = "P_14", Order = 5)]
        public decimal P_14;

        [XmlElement(ElementName = "P_15", IsNullable = false, Order = 6)]
        public decimal P_15;

        [XmlElement(ElementName = "P_16", IsNullable = false, Order = 7)]
        public decimal P_16;

        [XmlElement(ElementName = "P_17", IsNullable = false, Order = 8)]
        public decimal P_17;

        [XmlElement(ElementName = "P_18", IsNullable = false, Order = 9)]
        public decimal P_18;

        [XmlElement(ElementName = "P_19", IsNullable = false, Order = 10)]
        public decimal P_19;

        [XmlElement(ElementName = "P_20", IsNullable = false, Order = 11)]
        public decimal P_20;

        [XmlElement(ElementName = "P_21", Order = 12)]
        public decimal P_21;

        [XmlElement(ElementName = "P_22", Order = 13)]
        public decimal P_22;

        [XmlElement(ElementName = "P_23", IsNullable = false, Order = 14)]
        public decimal P_23;

        [XmlElement(ElementName = "P_24", IsNullable = false, Order = 15)]
        public decimal P_24;

        [XmlElement(ElementName = "P_25", IsNullable = false, Order = 16)]
        public decimal P_25;

        [XmlElement(ElementName = "P_26", IsNullable = false, Order = 17)]
        public decimal P_26;

        [XmlElement(ElementName = "P_27", IsNullable = false, Order = 18)]
        public decimal P_27;

        [XmlElement(ElementName = "P_28", IsNullable = false, Order = 19)]
        public decimal P_28;

        [XmlElement(ElementName = "P_29", IsNullable = false, Order = 20)]
        public decimal P_29;

        [XmlElement(ElementName = "P_30", IsNullable = false, Order = 21)]
        public decimal P_30;

        [XmlElement(ElementName = "P_31", IsNullable = false, Order = 22)]
        public decimal P_31;

        [XmlElement(ElementName = "P_32", IsNullable = false, Order = 23)]
        public decimal P_32;

        [XmlElement(ElementName = "P_33", Order = 24)]
        public decimal P_33;

        [XmlElement(ElementName = "P_34", Order = 25)]
        public decimal P_34;

        [XmlElement(ElementName = "P_35", Order = 26)]
        public decimal P_35;

        [XmlElement(ElementName = "P_36", Order = 27)]
        public decimal P_36;

        /// <summary>
        /// Written only when formNumber is 3 or higher. For formNumber 2, the getter returns null
        /// and the P_360 element is left out entirely.
        /// </summary>
        [XmlElement(ElementName = "P_360", Order = 28)]
        public string P_360_Value
        {
            get
            {
                if (Domain.ExportV7DataContainer.formNumber <= 2)
                {
                    return null;
                }
                else
                {
                    // The "0" custom format rounds to a whole number and adds no group separators.
                    // For example, 1234.56m becomes "1235".
                    return P_360.ToString("0");
                }
            }

            // The setter does nothing, but it must stay: XmlSerializer only serializes public
            // properties that have both a getter and a setter. On deserialization the incoming
            // value is discarded, and the P_360 backing field keeps its default.
            set
            {
            }
        }

        /// <summary>
        /// Backing value for the P_360 element. XmlIgnore stops it from being written a second time
        /// under its own name.
        /// </summary>
        [XmlIgnore]
        public decimal P_360;

        [XmlElement(ElementName = "P_37", Order = 29)]
        public decimal P_37;

        [XmlElement(ElementName = "P_38", IsNullable = false, Order = 30)]
        public decimal P_38;

        [XmlElement(ElementName = "P_39", Order = 31)]
        public decimal P_39;

        [XmlElement(ElementName = "P_40", IsNullable = false, Order = 32)]
        public decimal P_40;

        [XmlElement(ElementName = "P_41", IsNullable = false, Order = 33)]
        public decimal P_41;

        [XmlElement(ElementName = "P_42", IsNullable = false, Order = 34)]
        public decimal P_42;

        [XmlElement(ElementName = "P_43", IsNullable = false, Order = 35)]
        public decimal P_43;

        [XmlElement(ElementName = "P_44", Order = 36)]
        public decimal P_44;

        [XmlElement(ElementName = "P_45", Order = 37)]
        public decimal P_45;

        [XmlElement(ElementName = "P_46", Order = 38)]
        public decimal P_46;

        [XmlElement(ElementName = "P_47", Order = 39)]
        public decimal P_47;

        [XmlElement(ElementName = "P_48", Order = 40)]
        public decimal P_48;

        [XmlElement(ElementName = "P_49", Order = 41)]
        public decimal P_49;

        [XmlElement(ElementName = "P_50", Order = 42)]
        public decimal P_50;

        [XmlElement(ElementName = "P_51", IsNullable = false, Order = 43)]
        public decimal P_51;

        [XmlElement(ElementName = "P_52", Order = 44)]
        public decimal P_52;

        [XmlElement(ElementName = "P_53", Order = 45)]
        public decimal P_53;

        /// <summary>
        /// P_54 is written, rounded to a whole number, only when it is greater than zero. A zero or
        /// negative P_54 also suppresses every element from P_540 through P_61, because they all
        /// check AddSeqP54.
        /// </summary>
        [XmlElement(ElementName = "P_54", IsNullable = false, Order = 46)]
        public string P_54_Value
        {
            get
            {
                if (!AddSeqP54)
                {
                    return null;
                }
                else
                {
                    return P_54.ToString("0");
                }
            }

            set
            {
            }
        }

        /// <summary>
        /// Shared gate for the group of elements from P_54 to P_61. Changing this test changes
        /// which elements in that whole group can appear.
        /// </summary>
        private bool AddSeqP54
        {
            get
            {
                return P_54 > 0;
            }
        }

        [XmlIgnore]
        public decimal P_54;

        /// <summary>
        /// Three conditions must all hold: formNumber must be at least 2, P_54 must be positive,
        /// and P_540 must be true. If any one fails, the element is omitted.
        /// </summary>
        [XmlElement(ElementName = "P_540", IsNullable = false, Order = 47)]
        public string P_540_Value
        {
            get
            {
                if (Domain.ExportV7DataContainer.formNumber <= 1 || !AddSeqP54 || !P_540)
                {
                    return null;
                }
                else
                {
                    // A true flag is written as "1". A false flag produces no element at all,
                    // never "0".
                    return "1";
                }
            }

            set
            {
            }
        }

        [XmlIgnore]
        public bool P_540;

        /// <summary>
        /// Uses the same pattern as P_56 and P_58: the element appears only when P_54 is positive
        /// and its own flag is true, whatever formNumber is.
        /// </summary>
        [XmlElement(ElementName = "P_55", IsNullable = false, Order = 48)]
        public string P_55_Value
        {
            get
            {
                if (!AddSeqP54 || !P_55)
                {
                    return null;
                }
                else
                {
                    return "1";
                }
            }

            set
            {
            }
        }

        [XmlIgnore]
        public bool P_55;

        [XmlElement(ElementName = "P_56", IsNullable = false, Order = 49)]
        public string P_56_Value
        {
            get
            {
                if (!AddSeqP54 || !P_56)
                {
                    return null;
                }
                else
                {
                    return "1";
                }
            }

            set
            {
            }
        }

        [XmlIgnore]
        public bool P_56;

        /// <summary>
        /// Follows the same formNumber-at-least-2 rule as P_540, so both elements disappear
        /// together on form 1.
        /// </summary>
        [XmlElement(ElementName = "P_560", IsNullable = false, Order = 50)]
        public string P_560_Value
        {
            get
            {
                if (Domain.ExportV7DataContainer.formNumber <= 1 || !AddSeqP54 || !P_560)
                {
                    return null;
                }
                else
                {
                    return "1";
                }
            }

            set
            {
            }
        }

        [XmlIgnore]
        public bool P_560;

        [XmlElement(ElementName = "P_57", IsNullable = false, Order = 51)]
        public string P_57_Value
        {
            get
            {
                // This check is the reverse of the P_360 rule: P_57 is written only when
                // formNumber is 2 or lower. For formNumber 3, it is dropped even when P_57 is
                // true.
                if (Domain.ExportV7DataContainer.formNumber >= 3 || !AddSeqP54 || !P_57)
                {
                    return null;
                }
                else
                {
                    return "1";
                }
            }

            set
            {
            }
        }

        [XmlIgnore]
        public bool P_57;

        [XmlElement(ElementName = "P_58", IsNullable = false, Order = 52)]
        public string P_58_Value
        {
            get
            {
                if (!AddSeqP54 || !P_58)
                {
                    return null;
                }
                else
                {
                    return "1";
                }
            }

            set
            {
            }
        }

        [XmlIgnore]
        public bool P_58;

        /// <summary>
        /// Second gate, used together with AddSeqP54. It simply returns the P_59 flag, and it
        /// controls the elements P_59, P_60 and P_61.
        /// </summary>
        private bool AddSeqP59
        {
            get
            {
                return P_59;
            }
        }

        /// <summary>
        /// Both gates are needed here. P_59 = true with P_54 = 0 still writes nothing.
        /// </summary>
        [XmlElement(ElementName = "P_59", IsNullable = false, Order = 53)]
        public string P_59_Value
        {
            get
            {
                if (!AddSeqP54 || !AddSeqP59)
                {
                    return null;
                }
                else
                {
                    return "1";
                }
            }

            set
            {
            }
        }

        [XmlIgnore]
        public bool P_59;

        [XmlElement(ElementName = "P_60", IsNullable = false, Order = 54)]
        public string P_60_Value
        {
            get
            {
                if (!AddSeqP54 || !AddSeqP59)
                {
                    return null;
                }
                else
                {
                    // The value is rounded to a whole number like P_54. When both gates pass, a
                    // value of 0 is still written as "0".
                    return P_60.ToString("0");
                }
            }

            set
            {
            }
        }

        [XmlIgnore]
        public decimal P_60;

        [XmlElement(ElementName = "P_61", IsNullable = false, Order = 55)]
        public string P_61_Value
        {
            get
            {
                if (!AddSeqP54 || !AddSeqP59)
                {
                    return null;
                }
                else
                {
                    // When both gates pass, the P_61 string is written exactly as set, with no
                    // trimming and no check for emptiness.
                    return P_61.ToString();
                }
            }

            set
            {
            }
        }

        [XmlIgnore]
        public string P_61;

        /// <summary>
        /// The element is written only when P_62 is not zero. Otherwise the value is rounded in the
        /// same way, so 12.7m is written as "13".
        /// </summary>
        [XmlElement(ElementName = "P_62", IsNullable = false, Order = 56)]
        public string P_62_Value
        {
            get
            {
                // Decimal equality ignores scale, so values such as 0m, 0.00m and 0.000m all count
                // as zero here and omit the element.
                if (P_62 == 0.00m)
                {
                    return null;
                }
                else
                {
                    return P_62.ToString("0");
                }
            }

            set
            {
            }
        }

        [XmlIgnore]
        public decimal P_62;

        /// <summary>
        /// P_63 through P_67 depend only on their own flags: there is no AddSeqP54 gate and no
        /// formNumber check, except for P_660.
        /// </summary>
        [XmlElement(ElementName = "P_63", IsNullable = false, Order = 57)]
        public string P_63_Value
        {
            get
            {
                if (!P_63)
                {
                    return null;
                }
                else
                {
                    return "1";
                }
            }

            set
            {
            }
        }

        [XmlIgnore]
        public bool P_63;

        [XmlElement(ElementName = "P_64", IsNullable = false, Order = 58)]
        public string P_64_Value
        {
            get
            {
                if (!P_64)
                {
                    return null;
                }
                else
                {
                    return "1";
                }
            }

            set
            {
            }
        }

        [XmlIgnore]
        public bool P_64;

        [XmlElement(ElementName = "P_65", IsNullable = false, Order = 59)]
        public string P_65_Value
        {
            get
            {
                if (!P_65)
                {
                    return null;
                }
                else
                {
                    return "1";
                }
            }

            set
            {
            }
        }

        [XmlIgnore]
        public bool P_65;

        [XmlElement(ElementName = "P_66", IsNullable = false, Order = 60)]
        public string P_66_Value
        {
            get
            {
                if (!P_66)
                {
                    return null;
                }
                else
                {
                    return "1";
                }
            }

            set
            {
            }
        }

        [XmlIgnore]
        public bool P_66;

        [XmlElement(ElementName = "P_660", IsNullable = false, Order = 61)]
        public string P_660_Value
        {
            get
            {
                // P_660 additionally needs formNumber to be at least 2, matching the rule used for
                // P_540 and P_560.
                if (Domain.ExportV7DataContainer.formNumber <= 1 || !P_660)
                {
                    return null;
                }
                else
                {
                    return "1";
                }
            }

            set
            {
            }
        }

        [XmlIgnore]
        public bool P_660;

        [XmlElement(ElementName = "P_67", IsNullable = false, Order = 62)]
        public string P_67_Value
        {
            get
            {
                if (!P_67)
                {
                    return null;
                }
                else
                {
                    return "1";
                }

            }

            set
            {
            }
        }

        [XmlIgnore]
        public bool P_67;

        [XmlElement(ElementName = "P_68", IsNullable = false, Order = 63)]
        public string P_68_Value
        {
            get
            {
                // P_68 and P_69 follow the zero-omission rule of P_62: a zero value leaves the
                // element out, and any other value is rounded to a whole number.
                if (P_68 == 0.00m)
                {
                    return null;
                }
                else
                {
                    return P_68.ToString("0");
                }
            }

            set
            {
            }
        }

        [XmlIgnore]
        public decimal P_68;

        [XmlElement(ElementName = "P_69", IsNullable = false, Order = 64)]
        public string P_69_Value
        {
            get
            {
                if (P_69 == 0.00m)
                {
                    return null;
                }
                else
                {
                    return P_69.ToString("0");
                }
            }

            set
            {
            }
        }

        [XmlIgnore]
        public decimal P_69;

        /// <summary>
        /// The element is named P_ORDZU, not P_70, even though the property and its backing field
        /// carry the P_70 name.
        /// </summary>
        [XmlElement(ElementName = "P_ORDZU", IsNullable = false, Order = 65)]
        public string P_70_Value
        {
            get
            {
                // A null P_70 fails this comparison but is returned unchanged as null, so both
                // null and an empty string leave the element out.
                if (P_70 == System.String.Empty)
                {
                    return null;
                }
                else
                {
                    return P_70;
                }
            }

            set
            {
            }
        }

        /// <summary>
        /// The text for the P_ORDZU element. Any non-empty value is passed through as is, with no
        /// length or content check.
        /// </summary>
        [XmlIgnore]
        public string P_70;
    }
}

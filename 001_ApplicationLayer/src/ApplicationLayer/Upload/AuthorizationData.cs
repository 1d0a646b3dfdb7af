/*
 * Holds the identity and amount data of one authorization record, checks it, converts it to and
 * from XML, and compares instances field by field. Validate throws on the first broken rule, and
 * IsProperlySet turns that into a bool. Load and Save form a round trip through XmlSerializer over
 * UTF-8 text, and Load returns a default-filled instance for blank input. The copy constructor and
 * Update read from any IAuthorizationData, so an instance can be filled from another
 * implementation of the interface.
 */
using PrilaDex.JPK.ApplicationLayer.Interface;
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Upload
{
    [Serializable]
    public class AuthorizationData : IAuthorizationData, IComparable<IAuthorizationData>
    {
        public TaxIdentifierType IdentifierType { get; set; }
        public string Identifier { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime DateOfBirth { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// True only when Validate finishes without throwing; the exception and its message are
        /// swallowed, so callers who need the reason must call Validate themselves.
        /// </summary>
        public bool IsProperlySet
        {
            get
            {
                try
                {
                    Validate();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }
        public bool HasDataFromDeclaration { get; set; }

        public AuthorizationData()
        {
            Initialize();
        }

        /// <summary>
        /// Copies all seven values, including HasDataFromDeclaration, without calling Initialize.
        /// </summary>
        public AuthorizationData(IAuthorizationData ob)
        {
            IdentifierType = ob.IdentifierType;
            Identifier = ob.Identifier;
            FirstName = ob.FirstName;
            LastName = ob.LastName;
            DateOfBirth = ob.DateOfBirth;
            Amount = ob.Amount;
            HasDataFromDeclaration = ob.HasDataFromDeclaration;
        }

        public void Initialize()
        {
            IdentifierType = TaxIdentifierType.NIP;
            Identifier = String.Empty;
            FirstName = String.Empty;
            LastName = String.Empty;
            // 1900-01-01 serves as the default birth date, because DateTime cannot be null.
            DateOfBirth = new DateTime(1900,1,1,0,0,0,0);
            Amount = 0;
            HasDataFromDeclaration = false;
        }

        /// <summary>
        /// Unlike the copy constructor, this leaves HasDataFromDeclaration at its current value and
        /// copies only the other six fields.
        /// </summary>
        public void Update(IAuthorizationData ob)
        {
            IdentifierType = ob.IdentifierType;
            Identifier = ob.Identifier;
            FirstName = ob.FirstName;
            LastName = ob.LastName;
            DateOfBirth = ob.DateOfBirth;
            Amount = ob.Amount;
        }

        /// <summary>
        /// Checks only the identifier's length for the chosen type; for example, a 9-character NIP
        /// fails with the 10-digit message. Other identifier types skip the identifier check, and
        /// only the two name fields are required in every case.
        /// </summary>
        public void Validate()
        {
            if (IdentifierType == TaxIdentifierType.NIP)
            {
                if (String.IsNullOrWhiteSpace(Identifier))
                {
                    throw new Exception($"Pole 'NIP' nie może być puste.");
                }
                else if (Identifier.Length != 10)
                {
                    throw new Exception($"Pole 'NIP' musi zawierać 10 cyfr.");
                }
            }
            if (IdentifierType == TaxIdentifierType.PESEL)
            {
                if (String.IsNullOrWhiteSpace(Identifier))
                {
                    throw new Exception($"Pole 'PESEL' nie może być puste.");
                }
                else if (Identifier.Length != 11)
                {
                    throw new Exception($"Pole 'PESEL' musi zawierać 11 cyfr.");
                }
            }
            if (String.IsNullOrWhiteSpace(FirstName))
            {
                throw new Exception($"Pole 'Imię' nie może być puste.");
            }
            if (String.IsNullOrWhiteSpace(LastName))
            {
                throw new Exception($"Pole 'Nazwisko' nie może być puste.");
            }
        }

        /// <summary>
        /// Null, empty or whitespace input gives a default instance instead of a serializer error.
        /// Malformed XML makes Deserialize throw.
        /// </summary>
        public static IAuthorizationData Load(string xml)
        {
            if (String.IsNullOrWhiteSpace(xml))
            {
                AuthorizationData ob = new AuthorizationData();
                ob.Initialize();
                return ob;
            }
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
            {
                XmlSerializer xs = new XmlSerializer(typeof(AuthorizationData));
                return xs.Deserialize(ms) as AuthorizationData;
            }
        }

        /// <summary>
        /// Serializes with the runtime type of ob, so the root element and its namespace follow the
        /// concrete class passed in, not AuthorizationData.
        /// </summary>
        public static string Save(IAuthorizationData ob)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                XmlWriter xmlWriter = XmlWriter.Create(ms);
                XmlSerializer xmlSerializer = new XmlSerializer(ob.GetType());
                xmlSerializer.Serialize(xmlWriter, ob);
                xmlWriter.Flush();
                // Writing leaves the stream at its end, so it is rewound before it is read back as
                // a string.
                ms.Seek(0, SeekOrigin.Begin);
                using (StreamReader reader = new StreamReader(ms, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        #region IComparable implementation

        /// <summary>
        /// Reports equality, not order: it returns -1 when any of the seven fields differs and 0
        /// when all match, so it cannot be used for sorting.
        /// </summary>
        public int CompareTo(IAuthorizationData ob)
        {
            if (
                (IdentifierType != ob.IdentifierType) ||
                (Identifier != ob.Identifier) ||
                (FirstName != ob.FirstName) ||
                (LastName != ob.LastName) ||
                (DateOfBirth != ob.DateOfBirth) ||
                (Amount != ob.Amount) ||
                (HasDataFromDeclaration != ob.HasDataFromDeclaration)
                ) return -1;
            else
                return 0;
        }
        #endregion

        /// <summary>
        /// Compares one field chosen by name, with case ignored, so "identifier" matches
        /// Identifier. String fields return String.Compare's ordering, other fields return -1 or 0,
        /// and an unknown name returns 0.
        /// </summary>
        public int CompareTo(IAuthorizationData ob, string property)
        {
            if (String.Compare("IdentifierType",property,true) == 0)
            {
                if (IdentifierType != ob.IdentifierType)
                    return -1;
                else
                    return 0;
            }
            else if (String.Compare("Identifier",property,true) == 0)
            {
                return String.Compare(Identifier, ob.Identifier);
            }
            else if (String.Compare("FirstName", property, true) == 0)
            {
                return String.Compare(FirstName, ob.FirstName);
            }
            else if (String.Compare("LastName", property, true) == 0)
            {
                return String.Compare(LastName, ob.LastName);
            }
            else if (String.Compare("DateOfBirth", property, true) == 0)
            {
                if (DateOfBirth != ob.DateOfBirth)
                    return -1;
                else
                    return 0;
            }
            else if (String.Compare("Amount", property, true) == 0)
            {
                if (Amount != ob.Amount)
                    return -1;
                else
                    return 0;
            }
            else if (String.Compare("HasDataFromDeclaration", property, true) == 0)
            {
                if (HasDataFromDeclaration != ob.HasDataFromDeclaration)
                    return -1;
                else
                    return 0;
            }
            return 0;
        }
    }
}

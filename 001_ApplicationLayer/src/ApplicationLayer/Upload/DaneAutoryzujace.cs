using PrilaDex.JPK.ApplicationLayer.Interface;
using System;
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Upload
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://e-deklaracje.mf.gov.pl/Repozytorium/Definicje/Podpis/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://e-deklaracje.mf.gov.pl/Repozytorium/Definicje/Podpis/", IsNullable=false)]
    public class DaneAutoryzujace: IAuthorizationData
    {
        private string itemField;

        private ItemChoiceType itemElementNameField;

        private string imiePierwszeField;

        private string nazwiskoField;

        private System.DateTime dataUrodzeniaField;

        private decimal kwotaField;

        public string Validate()
        {
            if (ItemElementName == ItemChoiceType.NIP)
            {
                if (String.IsNullOrWhiteSpace(Item))
                {
                    return $"Pole 'NIP' nie może być puste.";
                }
                else if (Item.Length != 10)
                {
                    return $"Pole 'NIP' musi zawierać 10 cyfr.";
                }
            }
            else if (ItemElementName == ItemChoiceType.PESEL)
            {
                if (String.IsNullOrWhiteSpace(Item))
                {
                    return $"Pole 'PESEL' nie może być puste.";
                }
                else if (Item.Length != 11)
                {
                    return $"Pole 'PESEL' musi zawierać 11 cyfr.";
                }
            }
            else
            {
                return $"Nieokreślony typ identyfikatora";
            }
            if (String.IsNullOrWhiteSpace(ImiePierwsze))
            {
                return $"Pole 'Imię' nie może być puste.";
            }
            if (String.IsNullOrWhiteSpace(Nazwisko))
            {
                return $"Pole 'Nazwisko' nie może być puste.";
            }
            return string.Empty;
        }

        public void CopyFrom(DaneAutoryzujace daneAutoryzujace)
        {
            this.ItemElementName = daneAutoryzujace.ItemElementName;
            this.Item = daneAutoryzujace.Item;
            this.ImiePierwsze = daneAutoryzujace.ImiePierwsze;
            this.Nazwisko = daneAutoryzujace.Nazwisko;
            this.DataUrodzenia = daneAutoryzujace.DataUrodzenia;
            this.Kwota = daneAutoryzujace.Kwota;
        }

        public DaneAutoryzujace ShallowCopy()
        {
            return (DaneAutoryzujace)this.MemberwiseClone();
        }

        public static decimal GetAmountFloor(decimal amount)
        {
            return Math.Floor(amount * 100m) * 0.01m;
        }

        [XmlIgnore]
        public TaxIdentifierType IdentifierType
        {
            get => (TaxIdentifierType)ItemElementName;
            set => ItemElementName = (ItemChoiceType)value;
        }
        [XmlIgnore]
        public string Identifier
        {
            get => Item;
            set => Item = value;
        }
        [XmlIgnore]
        public string FirstName
        {
            get => ImiePierwsze;
            set => ImiePierwsze = value;
        }
        [XmlIgnore]
        public string LastName
        {
            get => Nazwisko;
            set => Nazwisko = value;
        }
        [XmlIgnore]
        public DateTime DateOfBirth
        {
            get => DataUrodzenia;
            set => DataUrodzenia = value;
        }
        [XmlIgnore]
        public decimal Amount
        {
            get => Kwota;
            set => Kwota = value;
        }
        [XmlIgnore]
        public bool HasDataFromDeclaration { get; set; }
        [XmlIgnore]
        public bool IsProperlySet
        {
            get
            {
                try
                {
                    ((IAuthorizationData)this).Validate();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        public DaneAutoryzujace() : base()
        {
            IdentifierType = TaxIdentifierType.NIP;
            DateOfBirth = new DateTime(1900, 1, 1, 0, 0, 0);
        }

        public DaneAutoryzujace(IAuthorizationData source) : this()
        {
            Update(source);
        }

        public void Update(IAuthorizationData other)
        {
            IdentifierType = other.IdentifierType;
            Identifier = other.Identifier;
            FirstName = other.FirstName;
            LastName = other.LastName;
            DateOfBirth = other.DateOfBirth;
            Amount = other.Amount;
        }

        void IAuthorizationData.Validate()
        {
            string message = Validate();
            if (!String.IsNullOrEmpty(message))
            {
                throw new Exception(message);
            }

        }

        [System.Xml.Serialization.XmlElementAttribute("NIP", typeof(string))]
        [System.Xml.Serialization.XmlElementAttribute("PESEL", typeof(string))]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemElementName")]
        public string Item
        {
            get
            {
                return this.itemField;
            }
            set
            {
                this.itemField = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemChoiceType ItemElementName
        {
            get
            {
                return this.itemElementNameField;
            }
            set
            {
                this.itemElementNameField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType="normalizedString")]
        public string ImiePierwsze
        {
            get
            {
                return this.imiePierwszeField;
            }
            set
            {
                this.imiePierwszeField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType="normalizedString")]
        public string Nazwisko
        {
            get
            {
                return this.nazwiskoField;
            }
            set
            {
                this.nazwiskoField = value;
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime DataUrodzenia
        {
            get
            {
                return this.dataUrodzeniaField;
            }
            set
            {
                this.dataUrodzeniaField = value;
            }
        }

        public decimal Kwota
        {
            get
            {
                return this.kwotaField;
            }
            set
            {
                this.kwotaField = GetAmountFloor(value);
            }
        }
    }
}

using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Schema.Xsd
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://jpk.mf.gov.pl/wzor/2024/09/04/09041/")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://jpk.mf.gov.pl/wzor/2024/09/04/09041/", IsNullable=false)]
    public class JPK_KR_PD_Xsd
    {

        private TNaglowek naglowekField;

        private JPKPodmiot1 podmiot1Field;

        private JPKKontrahent[] kontrahentField;

        private JPKZOiS zOiSField;

        private JpkJournal[] dziennikField;

        private JpkControl ctrlField;

        private JpkRpd rPDField;

        /// <remarks/>
        public TNaglowek Naglowek {
            get {
                return this.naglowekField;
            }
            set {
                this.naglowekField = value;
            }
        }

        /// <remarks/>
        public JPKPodmiot1 Podmiot1 {
            get {
                return this.podmiot1Field;
            }
            set {
                this.podmiot1Field = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Kontrahent")]
        public JPKKontrahent[] Kontrahent {
            get {
                return this.kontrahentField;
            }
            set {
                this.kontrahentField = value;
            }
        }

        /// <remarks/>
        public JPKZOiS ZOiS {
            get {
                return this.zOiSField;
            }
            set {
                this.zOiSField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Dziennik")]
        public JpkJournal[] Dziennik {
            get {
                return this.dziennikField;
            }
            set {
                this.dziennikField = value;
            }
        }

        /// <remarks/>
        public JpkControl Ctrl {
            get {
                return this.ctrlField;
            }
            set {
                this.ctrlField = value;
            }
        }

        /// <remarks/>
        public JpkRpd RPD {
            get {
                return this.rPDField;
            }
            set {
                this.rPDField = value;
            }
        }
    }
}

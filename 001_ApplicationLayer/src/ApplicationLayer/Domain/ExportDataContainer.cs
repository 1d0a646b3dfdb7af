/*
 * Base class for containers that stream one XML report: it holds the report data object, an
 * optional schema serializer and the writer that everything is written through. Subclass overrides
 * of Use and Add write through file, and only CollectBegin sets file, so CollectBegin comes first,
 * then Use, then Add for each record, then CollectEnd. Every Add overload, SetFieldValue and
 * SetLastField does nothing here, so a subclass overrides only the record types its report holds
 * and other records are silently dropped.
 */
using System.Xml.Serialization;
using PrilaDex.JPK.ApplicationLayer.Schema;
using PrilaDex.JPK.ApplicationLayer.Serializers;
using PrilaDex.JPK.ApplicationLayer.Serializers.Models;
using PrilaDex.JPK.ApplicationLayer.Helpers;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class ExportDataContainer
    {
        /// <summary>
        /// Null until CollectBegin assigns it.
        /// </summary>
        protected JpkToXmlStreamWriter file;
        protected JpkXmlBaseData data;
        /// <summary>
        /// Null when the one-argument constructor is used; Use and the writer's SerializeBegin both
        /// branch on that.
        /// </summary>
        protected JpkSerializer serializer;

        public JpkXmlBaseData JpkData => data;

        public ExportDataContainer(JpkXmlBaseData data) 
            : this(data, null) { }

        public ExportDataContainer(JpkXmlBaseData data, JpkSerializer serializer)
        {
            this.data = data;
            this.serializer = serializer;
        }

        public virtual void Use(JpkExportParams parameters)
        {
            // With no serializer the version is 0, otherwise it is the schema version from the
            // serializer's reader; it is written into the caller's parameters so overrides that
            // call base.Use first can read it, as the VAT container does when it tests Wersja ==
            // 3.
            parameters.Wersja = serializer != null ? serializer.jpkReader.SchemaVersion : 0;
        }

        public virtual void Add(JPKPodmiot data) { }

        public virtual void Add(JPKFaktura data) { }

        public virtual void Add(JPKFakturaWiersz data) { }

        public virtual void Add(JPKZamowienie data) { }

        public virtual void Add(JPKZamowienieWiersz data) { }

        public virtual void Add(JPKZamowienieCtrl data) { }

        public virtual void Add(JPKPZWartosc data) { }

        public virtual void Add(JPKPZWiersz data) { }

        public virtual void Add(JPKWZWartosc data) { }

        public virtual void Add(JPKWZWiersz data) { }

        public virtual void Add(JPKRWWartosc data) { }

        public virtual void Add(JPKRWWiersz data) { }

        public virtual void Add(JPKMMWartosc data) { }

        public virtual void Add(JPKMMWiersz data) { }

        public virtual void Add(JPKZOiS data) { }

        public virtual void Add(JPKDziennik data) { }

        public virtual void Add(JPKKontoZapis data) { }

        public virtual void Add(JPKSprzedazWiersz data) { }

        public virtual void Add(JPKZakupWiersz data) { }

        public virtual void SetFieldValue(JpkFieldValue field) { }

        public virtual void SetLastField() { }

        public virtual void Add(JpkV7SprzedazWiersz data) { }

        public virtual void Add(JpkV7ZakupWiersz data) { }

        public virtual void Add(JPKWyciagWiersz data) { }

        public virtual void Add(JPKSalda data) { }

        public virtual void Add(JPKPKPIRInfo data) { }

        public virtual void Add(JPKPKPIRSpis data) { }

        public virtual void Add(JPKPKPIRWiersz data) { }

        public virtual void Add(JPKEWPWiersz data) { }

        public virtual void Add(JPKEWPWykaz data) { }

        public virtual void CollectBegin(JpkToXmlStreamWriter file)
        {
            this.file = file;
            // Writes the XML header and the opening root tag; the namespaces come from the
            // serializer when there is one, otherwise from attributes on the data type.
            this.file.SerializeBegin(data, serializer);
        }

        public virtual void CollectEnd()
        {
            // Writes only the closing root tag, so subclasses must emit any pending control blocks
            // before calling this.
            file.SerializeEnd();
        }
    }
}

/*
 * Validates XML text against an optional XSD and returns all error and warning messages as one
 * text block, or null when nothing was reported. ValidateXmlText wraps both strings in readers.
 * ValidateXml loads the schema, reads the whole document with schema validation turned on, and
 * collects each event in a buffer that ValidationCallBack fills.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;

namespace PrilaDex.JPK.ApplicationLayer.Helpers
{
    public class XmlValidator
    {
        /// <summary>
        /// This buffer is shared between ValidateXml and the callback and is cleared at the start
        /// of each validation, so one instance must not validate two documents at once.
        /// </summary>
        StringBuilder sbErrors = new StringBuilder();
        int errors = 0;

        /// <summary>
        /// An empty or null xsdText skips the explicit schema; validation then relies on inline
        /// schemas and schemaLocation hints only.
        /// </summary>
        public string ValidateXmlText(string xsdText, string xmlText)
        {
            TextReader readerXsd = null;
            if (!string.IsNullOrEmpty(xsdText))
            {
                 readerXsd = new StringReader(xsdText);
            }
           
            TextReader readerXml = new StringReader(xmlText);
            return ValidateXml(readerXsd, readerXml);
        }

        public string ValidateXml(TextReader xsdTextReader, TextReader xmlTextReader)
        {
            sbErrors.Clear();
            errors = 0;
            try
            {
                XmlSchemaSet schema = new XmlSchemaSet();
                if (xsdTextReader != null)
                {
                    // Problems found while reading the XSD itself are reported through the same
                    // callback.
                    schema.Add(XmlSchema.Read(xsdTextReader, ValidationCallBack));
                }

                XmlReaderSettings settings = new XmlReaderSettings();
                settings.ValidationType = ValidationType.Schema;
                // Inline schemas and xsi:schemaLocation references are used in addition to the
                // supplied XSD.
                settings.ValidationFlags |= System.Xml.Schema.XmlSchemaValidationFlags.ProcessInlineSchema;
                settings.ValidationFlags |= System.Xml.Schema.XmlSchemaValidationFlags.ProcessSchemaLocation;
                // Warnings are collected as well, and a warning alone makes the result non-null.
                settings.ValidationFlags |= System.Xml.Schema.XmlSchemaValidationFlags.ReportValidationWarnings;
                settings.ValidationEventHandler += new ValidationEventHandler(ValidationCallBack);
                if (schema.Count > 0)
                {
                    settings.Schemas.Add(schema);
                }

                XmlReader xmlReader = XmlReader.Create(xmlTextReader, settings);
                // Reading to the end is what drives validation; each issue raises
                // ValidationCallBack as the reader passes it.
                while (xmlReader.Read()) { }
            }
            catch (Exception e)
            {
                // Failures that stop reading, such as malformed XML or an unreadable schema, are
                // added as the full exception text after any messages collected so far.
                sbErrors.AppendLine(e.ToString());
            }
            if (sbErrors.Length > 0)
            {
                return sbErrors.ToString();
            }
            return null;
        }

        /// <summary>
        /// Anything that is not an error is labelled as a warning.
        /// </summary>
        private void ValidationCallBack(object sender, ValidationEventArgs args)
        {
            errors++;

            if (args.Severity == XmlSeverityType.Error)
            {
                sbErrors.AppendLine("Validation error: "  + args.Message);
            }
            else
            {
                sbErrors.AppendLine("Validation warning: " + args.Message);
            }
        }
    }
}

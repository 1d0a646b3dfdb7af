/*
 * Holds a company's schema file path and version for display, and derives the bare schema file
 * name from that path.
 */
using System;
using PrilaDex.JPK_SF.Interfaces;
using DevExpress.Mvvm;
using PrilaDex.JPK_SF.Interfaces.DTO;
using System.IO;
using System.Xml.Serialization;



namespace PrilaDex.JPK_SF.ApplicationLayer.ViewModel
{
    public class CompanyUIItem : UIItem
    {
        public string SchemaFileName
        {
            get
            {
                // A null path gives a null name; for example, "C:\schemas\a.xsd" gives "a.xsd".
                if (SchemaFilePath == null)
                    return null;

                return Path.GetFileName(SchemaFilePath);
            }
        }

        public string SchemaFilePath { get; set; }
        /// <summary>
        /// Only code in this assembly can set the version.
        /// </summary>
        public string Version { get; internal set; }
    }
}

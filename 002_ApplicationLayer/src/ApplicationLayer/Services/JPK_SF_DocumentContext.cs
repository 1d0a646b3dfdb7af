/*
 * Keeps the creation parameters and print options of a generated XML file in a companion report
 * config file, whose path is derived from the XML path and which is read and written through the
 * config repository cache. LoadContext reads that file when it exists and otherwise unloads.
 * SaveContext with arguments first creates the file from the XML root, if it is missing, then
 * stores the given objects. The parameterless SaveContext writes back to the path remembered by
 * the last load or save, which is the state the methods share.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Linq;
using PrilaDex.JPK_SF.Interfaces.DTO;
using PrilaDex.JPK_SF.Interfaces.Repositories;
using PrilaDex.JPK_SF.Interfaces.Services;


namespace PrilaDex.JPK_SF.ApplicationLayer.Services
{
    public class JPK_SF_DocumentContext : IJPK_SF_DocumentContext
    {
        IXmlConfigRepositoryCache configRepositoryCache;

        JPK_SF_NamespaceConverter namespaceConverter;

        /// <summary>
        /// The report config path set by LoadContext and SaveContext with arguments, and cleared by
        /// Unload; the parameterless SaveContext writes to it.
        /// </summary>
        string xmlCfgFilePath;

        public JPK_SF_DocumentContext(IXmlConfigRepositoryCache configRepositoryCache, JPK_SF_NamespaceConverter namespaceConverter)
        {
            this.configRepositoryCache = configRepositoryCache;
            this.namespaceConverter = namespaceConverter;
        }

        public JPK_SF_CreationParameters CreationParameters
        {
            get;
            internal set;
        }

        public JPK_SF_PrintCustomOptions PrintOptions
        {
            get;
            internal set;
        }

        /// <summary>
        /// Returns true only when the context file exists and its repository is obtained. When the
        /// file exists but no repository comes back, it returns false without clearing the current
        /// state.
        /// </summary>
        public bool LoadContext(string xmlFilePath)
        {
            if (HasContext(xmlFilePath))
            {
                xmlCfgFilePath = JPK_SF_FileNameService.GetReportConfigName(xmlFilePath);
                configRepositoryCache.Close(xmlCfgFilePath);
                var repo = configRepositoryCache?.Get(xmlCfgFilePath);

                if (repo != null)
                {
                    CreationParameters = repo.GetObject<JPK_SF_CreationParameters>("/CreationParameters");

                    // Null SchemaParent values are replaced with empty strings, while non-null
                    // ones stay as they are. CreationParameters and its Choices must be present in
                    // the file for this step.
                    if (CreationParameters.Choices.Any(ch => ch.SchemaParent == null))
                    {
                        CreationParameters.Choices.ForEach(x => { x.SchemaParent = x.SchemaParent ?? String.Empty; });
                    }

                    PrintOptions = repo.GetObject<JPK_SF_PrintCustomOptions>("/PrintOptions");

                    // Print options are defaulted to a new object, so after a successful load they
                    // are never null; creation parameters get no such default.
                    if (PrintOptions == null)
                    {
                        PrintOptions = new JPK_SF_PrintCustomOptions();
                    }

                    return true;
                }
            }
            else
            {
                Unload();
            }
            return false;
        }

        public bool HasContext(string xmlFilePath)
        {
            return File.Exists(JPK_SF_FileNameService.GetReportConfigName(xmlFilePath));
        }

        /// <summary>
        /// With no path set, for example after Unload, this goes to the repository cache with a
        /// null path. Null print options leave any stored /PrintOptions untouched.
        /// </summary>
        public void SaveContext()
        {
            var repo = configRepositoryCache?.Get(xmlCfgFilePath);

            if (repo != null)
            {
                repo.SetObject<JPK_SF_CreationParameters>("/CreationParameters", CreationParameters);

                if (PrintOptions != null)
                {
                    repo.SetObject<JPK_SF_PrintCustomOptions>("/PrintOptions", PrintOptions);
                }

                repo.SaveXMLFile();
            }
        }

        public void SaveContext(string xmlFilePath, JPK_SF_CreationParameters cp, JPK_SF_PrintCustomOptions po, string xsdFilePath = null)
        {
            // An existing report config is never rebuilt; only its stored objects are overwritten
            // below.
            if (!HasContext(xmlFilePath))
            {
                XDocument doc = null;

                try
                {
                    // Namespace conversion is tried only when an XSD path is given; a failure or a
                    // null result falls back to loading the XML as it is.
                    if (xsdFilePath != null)
                    {
                        doc = namespaceConverter.LoadXmlDocAndConvert(xmlFilePath, xsdFilePath);
                    }

                }
                catch { }

                if (doc == null)
                {
                    doc = XDocument.Load(xmlFilePath);
                }

                // Keeps the root element with its name and attributes, including namespace
                // declarations, but drops all its children, so the new config starts from an empty
                // copy of the document root.
                doc.Root.Elements().Remove();
                doc.Save(JPK_SF_FileNameService.GetReportConfigName(xmlFilePath));
            }
            xmlCfgFilePath = JPK_SF_FileNameService.GetReportConfigName(xmlFilePath);
            var repo = configRepositoryCache?.Get(xmlCfgFilePath);

            if (repo != null)
            {
                CreationParameters = cp;
                repo.SetObject<JPK_SF_CreationParameters>("/CreationParameters", CreationParameters);

                // Null print options are kept as null and not written, so any /PrintOptions
                // already in the file stays as it was.
                PrintOptions = po;

                if (PrintOptions != null)
                {
                    repo.SetObject<JPK_SF_PrintCustomOptions>("/PrintOptions", PrintOptions);
                }

                repo.SaveXMLFile();
            }
        }

        /// <summary>
        /// Clears the creation parameters and the config path but leaves PrintOptions as it was.
        /// </summary>
        public void Unload()
        {
            CreationParameters = null;
            xmlCfgFilePath = null;
        }
    }
}

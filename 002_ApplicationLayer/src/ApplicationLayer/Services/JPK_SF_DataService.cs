/*
 * Reads the company name and, when configured, the NIP from an opened XML document, using XPath
 * expressions from the schema's validation config. FetchBasicData stores the paths and clears both
 * properties. It loads the validation parameters, which depend on the stored XSD path, so that
 * path must be set first. It then evaluates the configured fields against the document using the
 * root's namespace prefixes. Missing config or any load or query error makes it return false.
 */
using PrilaDex.JPK_SF.Interfaces.DTO;
using PrilaDex.JPK_SF.Interfaces.Repositories;
using PrilaDex.JPK_SF.Interfaces.Services;
using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml;

namespace PrilaDex.JPK_SF.ApplicationLayer.Services
{
    public class JPK_SF_DataService : IJPK_SF_DataService
    {
        private string _documentPath;
        private string _xsdPath;

        private XmlValidationParams _validationParams;

        private IXmlConfigRepositoryCache _configRepositoryCache;
        private IXmlConfigRedirectionService _xmlConfigRedirectionService;

        public string CompanyNameForOpenedDocument { get; private set; }
        public string CompanyNIPForOpenedDocument { get; private set; }

        public JPK_SF_DataService(
            IXmlConfigRepositoryCache configRepositoryCache,
            IXmlConfigRedirectionService xmlConfigRedirectionService
           )
        {
            this._configRepositoryCache = configRepositoryCache;
            this._xmlConfigRedirectionService = xmlConfigRedirectionService;
        }

        /// <summary>
        /// Returns true once the document was loaded and searched, even when no field matched and
        /// both properties stay null.
        /// </summary>
        public bool FetchBasicData(string documentPath, string xsdPath)
        {
            var result = false;

            _documentPath = documentPath;
            _xsdPath = xsdPath;

            this.CompanyNameForOpenedDocument = null;
            this.CompanyNIPForOpenedDocument = null;

            this.GetValidationParamsFromCfg();

            if (_validationParams == null)
            {
                return false;
            }

            try
            {
                XDocument xdoc = XDocument.Load(_documentPath);

                // W celu obsługi namespace'ów budujemy menedżera przestrzeni nazw z deklaracji w korzeniu dokumentu

                var namespaces = xdoc.Root.Attributes().Where(a => a.IsNamespaceDeclaration).GroupBy(
                            a => a.Name.Namespace == XNamespace.None ? String.Empty : a.Name.LocalName,
                            a => XNamespace.Get(a.Value)
                        ).ToDictionary(
                            g => g.Key,
                            g => g.First()
                        );

                XmlNamespaceManager namespaceManager = new XmlNamespaceManager(new NameTable());

                foreach (var n in namespaces)
                {
                    namespaceManager.AddNamespace(n.Key, n.Value.NamespaceName);
                }

                // Szukamy w dokumencie pierwszego pola, z którego uda się uzyskać nazwę firmy

                foreach (var field in _validationParams.FieldsToValidate)
                {
                    var xeCompanyName = xdoc.XPathSelectElement(field.Name, namespaceManager);
                    
                    if (xeCompanyName != null)
                    {
                        this.CompanyNameForOpenedDocument = xeCompanyName.Value;

                        if (String.IsNullOrWhiteSpace(field.NIP))
                        {
                            break;
                        }
                        
                        var xeCompanyNIP = xdoc.XPathSelectElement(field.NIP, namespaceManager);

                        if (xeCompanyNIP == null)
                        {
                            break;
                        }

                        this.CompanyNIPForOpenedDocument = xeCompanyNIP.Value;

                        break;
                    }

                }

                result = true;
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }



        /// <summary>
        /// Resets the parameters to null first, so a missing config, a failed redirection or a
        /// failed read leaves them null. FetchBasicData treats that null as failure.
        /// </summary>
        private void GetValidationParamsFromCfg()
        {
            _validationParams = null;

            var path = JPK_SF_FileNameService.GetSchemaConfigName(_xsdPath);
            try
            {
                var configRepo = _configRepositoryCache.Get(path);

                string redirectedElementQName = string.Empty;
                _xmlConfigRedirectionService.GetRedirection(string.Empty, ref configRepo, ref redirectedElementQName);

                _validationParams = configRepo.GetObject<XmlValidationParams>("/XmlValidationParams");
            }
            catch
            {
            }
        }
    }
}

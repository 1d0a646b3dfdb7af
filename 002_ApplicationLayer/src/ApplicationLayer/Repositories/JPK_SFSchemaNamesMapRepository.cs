/*
 * Finds the UI names map for a schema. It first looks for a per-schema config file beside the XSD,
 * named by JPK_SF_FileNameService, and reads its "/JPK_SFUINamesMap" object through the config
 * cache. If that file is missing or yields nothing, it falls back to a common map read from the UI
 * elements config directory of the versioned schema repository. The common map is loaded in the
 * constructor, so schemaRepository must already be usable at construction.
 */
using PrilaDex.JPK_SF.Interfaces.DTO;
using PrilaDex.JPK_SF.Interfaces.Repositories;
using PrilaDex.JPK_SF.Interfaces.Services;
using PrilaDex.JPK_SF.ApplicationLayer.Services;
using System.IO;

namespace PrilaDex.JPK_SF.ApplicationLayer.Repositories
{
    public class JPK_SFSchemaNamesMapRepository : IJPK_SFSchemaNamesMapRepository
    {
        private IXmlConfigRepositoryCache configRepositoryCache;
        private IJPK_SFVersionedSchemaRepository schemaRepository;
        private JPK_SFUINamesMap uiCommonNamesMap;

        public JPK_SFSchemaNamesMapRepository(IXmlConfigRepositoryCache configRepositoryCache, IJPK_SFVersionedSchemaRepository schemaRepository)
        {
            this.configRepositoryCache = configRepositoryCache;
            this.schemaRepository = schemaRepository;

            // This can stay null when the common config file does not exist; GetCommonUINamesMap
            // then retries on each later call.
            uiCommonNamesMap = GetCommonUINamesMap();
        }

        public JPK_SFUINamesMap GetUINamesMap4Schema(string schemaFilePath)
        {
            JPK_SFUINamesMap uiNamesMap = null;
            var schemaFileName = Path.GetFileName(schemaFilePath);
            // The config sits in the same directory as the schema, e.g. for "C:\s\1-0\x.xsd" it is
            // looked up in "C:\s\1-0" under a name derived from "x.xsd".
            var schemaConfigPath = Path.Combine(Path.GetDirectoryName(schemaFilePath), JPK_SF_FileNameService.GetSchemaConfigName(schemaFileName));
            if (File.Exists(schemaConfigPath))
            {
                var configRepo = configRepositoryCache?.Get(schemaConfigPath);
                uiNamesMap = configRepo?.GetObject<JPK_SFUINamesMap>("/JPK_SFUINamesMap");
            }

            // The fallback may itself be null when no common config was found.
            if (uiNamesMap == null)
            {
                uiNamesMap = uiCommonNamesMap;
            }

            return uiNamesMap;
        }

        public JPK_SFUINamesMap GetCommonUINamesMap()
        {
            // The file is read only while nothing is cached; once loaded, the map is never
            // reloaded.
            if (uiCommonNamesMap == null)
            {
                var commonNamesMapConfigPath = Path.Combine(schemaRepository.UIElementsConfigDirectoryPath, JPK_SF_FileNameService.GetUIElementsConfigName());
                if (File.Exists(commonNamesMapConfigPath))
                {
                    var configRepo = configRepositoryCache?.Get(commonNamesMapConfigPath);
                    uiCommonNamesMap = configRepo?.GetObject<JPK_SFUINamesMap>("/JPK_SFUINamesMap");
                }
            }
            
            return uiCommonNamesMap;
        }
    }
}

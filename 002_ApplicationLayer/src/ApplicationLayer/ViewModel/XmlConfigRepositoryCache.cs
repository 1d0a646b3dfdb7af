/*
 * Opens XML configuration files through XMLConfigRepository and keeps each open repository in a
 * dictionary keyed by the lowercased name, prefixed with the version when one is given. A bare
 * file name is searched for in the version subdirectories of the schema base directory, newest
 * name first, and the first match not above the requested version wins. A name with a directory
 * part is opened as given. The directory list is cached for one minute under a lock. Close and
 * CloseAll close repositories and drop them, so the next Get opens the file again.
 */
using PrilaDex.JPK_SF.ApplicationLayer.DTO;
using PrilaDex.JPK_SF.ApplicationLayer.Repositories;
using PrilaDex.JPK_SF.Interfaces.Repositories;
using PrilaDex.JPK_SF.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Caching;

namespace PrilaDex.JPK_SF.ApplicationLayer.ViewModel
{
    public class XmlConfigRepositoryCache : IXmlConfigRepositoryCache
    {
        private readonly IJPK_SFSchemaRepository _schemaRepository;
        /// <summary>
        /// Holds open repositories until Close or CloseAll. A cached entry is returned without
        /// checking the file again.
        /// </summary>
        private readonly Dictionary<string, IXMLConfigRepository> _cache = new Dictionary<string, IXMLConfigRepository>();
        private readonly MemoryCache _directoriesCache = new MemoryCache(typeof(XmlConfigRepositoryCache).FullName);

        public XmlConfigRepositoryCache(IJPK_SFSchemaRepository schemaRepository)
        {
            _schemaRepository = schemaRepository;
        }

        public IXMLConfigRepository Get(string fileName, string fileVersion = null)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            // For example, Get("Bilans.xml", "1.2") uses the key "1.2, bilans.xml", and
            // Get("Bilans.xml") uses "bilans.xml".
            var id = (string.IsNullOrEmpty(fileVersion)
                ? fileName
                : string.Join(", ", fileVersion, fileName)
                ).ToLower();

            if (!_cache.ContainsKey(id))
            {
                string filePath = null;
                // A name with any directory part skips the version search entirely.
                if (!string.IsNullOrEmpty(Path.GetDirectoryName(fileName)))
                {
                    filePath = fileName;
                }
                else
                {
                    foreach (var dir in GetConfigsDirectoriesForAvailableVersionsDescending())
                    {
                        // Versions are compared as strings, so order follows characters. With
                        // directories 2.0, 1.1 and 1.0 and version 1.1, 2.0 is skipped and 1.1 is
                        // tried before 1.0. Without a version, the newest directory holding the
                        // file wins.
                        if (string.IsNullOrEmpty(fileVersion) 
                            || String.Compare(GetConfigDirectoryFileVersionInt(dir), fileVersion) <= 0
                            )
                        {
                            var path = Path.Combine(dir, fileName);
                            if (File.Exists(path))
                            {
                                filePath = path;
                                break;              // file found
                            }
                        }
                    }

                    if (filePath == null)
                    {
                        // Reached only for bare names that are not found in any eligible
                        // directory.
                        throw new InvalidOperationException("Nie odnaleziono ścieżki do pliku '" + fileName + "' w wersji '" + fileVersion + "'.");
                    }
                }

                var xmlConfigRepo = new XMLConfigRepository();
                xmlConfigRepo.OpenXMLFile(filePath);
                _cache[id] = xmlConfigRepo;
            }

            return _cache[id];
        }

        public void Close(string fileName)
        {
            fileName = fileName.ToLower();
            // ToList takes a snapshot so entries can be removed inside the loop. Both the bare key
            // and every versioned key of the name are closed.
            foreach (var id in _cache.Keys.Where(k => k == fileName || k.EndsWith(", " + fileName)).ToList())
            {
                _cache[id].CloseXMLFile();
                _cache.Remove(id);
            }
        }

        public void CloseAll()
        {
            foreach(var item in _cache)
            {
                item.Value.CloseXMLFile();
            }
            _cache.Clear();
        }

        protected string ConfigsBaseDirectoryPath
        {
            get
            {
                return _schemaRepository.SchemaBaseDirectoryPath;
            }
        }

        protected List<string> GetConfigsDirectoriesForAvailableVersionsDescending()
        {
            // The lock makes the read, the directory scan and the Set one step, so concurrent
            // callers on this instance share a single scan.
            lock (_directoriesCache)
            {
                var result = _directoriesCache.Get(nameof(GetConfigsDirectoriesForAvailableVersionsDescending)) as List<string>;
                if (result == null)
                {
                    result = Directory
                        .EnumerateDirectories(ConfigsBaseDirectoryPath)
                        .OrderByDescending(d => d)
                        .ToList()
                        ;
                    // The expiry is absolute at one minute, so newly added version directories
                    // show up within that time.
                    _directoriesCache.Set(nameof(GetConfigsDirectoriesForAvailableVersionsDescending), result, DateTimeOffset.Now.AddMinutes(1));
                }
                return result;
            }
        }

        public string GetConfigVersionFromDirectory(string directory)
        {
            // Matching is case-insensitive containment. The first version directory, newest first,
            // whose full path occurs inside the given path decides the version.
            var configPath = GetConfigsDirectoriesForAvailableVersionsDescending()
                .FirstOrDefault(d => directory.ToLower().Contains(d.ToLower()));
            if (configPath == null)
                throw new InvalidOperationException($"Nie znaleziono wersji konfiguracji dla katalogu {directory}");

            return GetConfigDirectoryFileVersionInt(configPath);
        }

        private static string GetConfigDirectoryFileVersionInt(string directory)
        {
            // Returns the last segment of the path, which is the directory name used as the
            // version.
            return Path.GetFileName(directory);
        }
    }
}

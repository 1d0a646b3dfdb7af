/*
 * Reads, writes and repairs the JPK settings stored under the name JpkSettings and keeps the
 * shared report path cache in step with them. Every save re-adjusts the cached paths, and a read
 * re-adjusts them only when the stored settings changed since the last modification time seen. If
 * typed deserialization fails, the raw stored XML is parsed node by node into a new settings
 * object and saved back. AddNewArchivalPath and CleanupSettings normalise the archival list before
 * saving.
 */
using PrilaDex.JPK.ApplicationLayer.Interface;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Linq;
using PrilaDex.JPK.ApplicationLayer.Helpers;
using System.IO;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class JpkSettingsService : IJpkSettingsService
    {
        /// <summary>
        /// Static, so every instance shares one store and one last-seen timestamp.
        /// </summary>
        static SettingsService service = new SettingsService(new ApplicationFolders());

        /// <summary>
        /// Starts at DateTime.MinValue, so the first successful read always adjusts the cache.
        /// </summary>
        static DateTime lastModified = new DateTime();

        public void SaveSettings(SendJpkSettings value)
        {
            var name = "JpkSettings";
            service.SaveSettings(name, value);
            JpkReportsPathCache.AdjustPaths(value);
        }

        /// <summary>
        /// Returns the typed settings when they deserialize, turning an Unknown authorization into
        /// Qualified. Any exception falls through to the raw-XML path, which starts from a new
        /// SendJpkSettings, fills in the recognised nodes and saves the result.
        /// </summary>
        public SendJpkSettings ReadSettings()
        {
            var result = new SendJpkSettings();
            var name = "JpkSettings";
            try
            {
                result = service.ReadSettings<SendJpkSettings>(name);
                var actual = service.LastModified(name);
                // Compares the store's modification time with the last one seen, so a change made
                // elsewhere reaches the cache once.
                if (lastModified < actual)
                {
                    lastModified = actual;
                    JpkReportsPathCache.AdjustPaths(result);
                }
                if (result != null && result.Authorization == AuthorizationType.Unknown)
                    result.Authorization = AuthorizationType.Qualified;
                return result;
            }
            catch
            {
            }
            MemoryStream ms = null;
            // If no stream comes back, the new default-constructed settings are returned unsaved.
            service.ReadSettings(name, out ms);
            if (ms != null)
            {
                // Saving writes the parsed values back through the typed store and adjusts the
                // cache; the stream is closed even if parsing throws.
                try { ParseSettings(ms, result); SaveSettings(result); }
                finally { ms.Close(); }
            }
            return result;
        }

        /// <summary>
        /// Builds defaults in memory without saving them: MF gate, Qualified authorization, JPK
        /// control type, the current user's personal certificate store, and a fixed folder under My
        /// Documents, which it tries to create, ignoring failures.
        /// </summary>
        public SendJpkSettings GetDefaultSettings()
        {
            var result = new SendJpkSettings();
            result.ControlType = ControlType.JPK;
            result.Authorization = AuthorizationType.Qualified;
            result.DocumentsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Sage", "Jpk");
            result.DocumentsPathsArchivalList = new List<ArchivalPath>();

            try
            {
                if (!Directory.Exists(result.DocumentsPath))
                    Directory.CreateDirectory(result.DocumentsPath);
            }
            catch (Exception) { }
            result.GateType = GateType.MF;
            result.StoreLocation = StoreLocation.CurrentUser;
            result.StoreName = StoreName.My;
            return result;
        }

        /// <summary>
        /// Copies only nodes that exist and, for enums, values that parse by name or number;
        /// anything else keeps the value already in the settings object.
        /// </summary>
        private void ParseSettings(MemoryStream ms, SendJpkSettings value)
        {
            var xdoc = new XmlDocument();
            xdoc.Load(ms);
            var node = xdoc.SelectSingleNode("SendJpkSettings/DocumentsPath");
            if (node != null)
                value.DocumentsPath = node.InnerText;
            node = xdoc.SelectSingleNode("SendJpkSettings/MetadataDocumentsPath");
            if ((node != null))
                value.MetadataDocumentsPath = node.InnerText;
            node = xdoc.SelectSingleNode("SendJpkSettings/Authorization");
            AuthorizationType authorization;
            if ((node != null && Enum.TryParse<AuthorizationType>(node.InnerText, out authorization)))
                value.Authorization = authorization;
            node = xdoc.SelectSingleNode("SendJpkSettings/GateType");
            GateType gateType;
            if ((node != null && Enum.TryParse<GateType>(node.InnerText, out gateType)))
                value.GateType = gateType;
            node = xdoc.SelectSingleNode("SendJpkSettings/ControlType");
            ControlType controlType;
            if ((node != null && Enum.TryParse<ControlType>(node.InnerText, out controlType)))
                value.ControlType = controlType;
            node = xdoc.SelectSingleNode("SendJpkSettings/StoreLocation");
            StoreLocation storeLocation;
            if ((node != null && Enum.TryParse<StoreLocation>(node.InnerText, out storeLocation)))
                value.StoreLocation = storeLocation;
            node = xdoc.SelectSingleNode("SendJpkSettings/StoreName");
            StoreName storeName;
            if ((node != null && Enum.TryParse<StoreName>(node.InnerText, out storeName)))
                value.StoreName = storeName;
        }

        /// <summary>
        /// Folds a path inside the documents folder into the documents folder itself, e.g. with
        /// DocumentsPath C:\Jpk a new C:\Jpk\R1 is stored as C:\Jpk. It then reactivates a
        /// case-insensitive match or appends a new active entry, and saves, which also adjusts the
        /// path cache.
        /// </summary>
        public void AddNewArchivalPath(string newPath)
        {
            var settings = ReadSettings();
            var documentsPath = settings.DocumentsPath;
            if (!string.IsNullOrEmpty(documentsPath) && newPath.StartsWith(documentsPath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase))
                newPath = documentsPath;

            var founded = settings.DocumentsPathsArchivalList.Where(a => String.Compare(newPath, a.Path, StringComparison.InvariantCultureIgnoreCase) == 0).FirstOrDefault();
            if (founded == null)
                settings.DocumentsPathsArchivalList.Add(new ArchivalPath { Active = 1, Path = newPath });
            else
                founded.Active = 1;
            SaveSettings(settings);
        }

        /// <summary>
        /// Trims trailing separators and reduces the active paths plus the documents path to
        /// non-nested roots. Inactive paths are kept only if they are not also a root. The list is
        /// then replaced by the roots marked 1 followed by those banned paths marked 0. Example:
        /// active C:\A and C:\A\B with inactive C:\A and C:\X leaves active C:\A and banned C:\X.
        /// </summary>
        public void CleanupSettings(SendJpkSettings settings)
        {
            var charsToTrim = new char[] { Path.DirectorySeparatorChar };

            if (!string.IsNullOrEmpty(settings.DocumentsPath))
                settings.DocumentsPath = settings.DocumentsPath.TrimEnd(charsToTrim);

            var paths = settings.DocumentsPathsArchivalList.Where(k => k.Active == 1).Select(k => k.Path.TrimEnd(charsToTrim)).ToList();
            paths.Add(settings.DocumentsPath);
            var active = UniquePathLoader.Branches(paths);
            paths = settings.DocumentsPathsArchivalList.Where(k => k.Active == 0).Select(k => k.Path.TrimEnd(charsToTrim)).ToList();
            var banned = new HashSet<string>(paths.Where(p => !active.Contains(p)), StringComparer.InvariantCultureIgnoreCase);

            settings.DocumentsPathsArchivalList = new List<ArchivalPath>();
            settings.DocumentsPathsArchivalList.AddRange(active.Select(p => new ArchivalPath { Active = 1, Path = p }));
            settings.DocumentsPathsArchivalList.AddRange(banned.Select(p => new ArchivalPath { Active = 0, Path = p }));
            SaveSettings(settings);
        }
    }
}

/*
 * Builds and caches a lookup from module and repository names to folders that hold JPK reports.
 * JpkReportsPathCache keeps one shared PathContextSet and one loader per module:repository pair;
 * LoadPaths and AdjustPaths reconcile each loader's branch folders with the active settings,
 * removing dropped branches and loading new ones. Loading walks the directory tree with
 * UniquePathLoader to find folders that contain a Bramka subfolder. It then tags each folder on
 * background tasks, both from its path name and from the module and repository in its .xml.state
 * files. PathContextSet guards its indexes with a lock because those tasks write to it
 * concurrently.
 */
using PrilaDex.JPK.ApplicationLayer.Helpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public static class JpkReportsPathCache
    {
        /// <summary>
        /// Single shared index that every loader fills; callers read it through Set.
        /// </summary>
        static PathContextSet set;

        /// <summary>
        /// Loaders keyed by "module:repository", created on first use and kept so AdjustPaths can
        /// revisit each one.
        /// </summary>
        static Dictionary<string, JpkReportsPathContextLoader> loaders;

        static JpkReportsPathCache()
        {
            set = new PathContextSet();
            loaders = new Dictionary<string, JpkReportsPathContextLoader>();
        }

        public static PathContextSet Set { get => set; }

        /// <summary>
        /// Returns the existing loader for the pair or creates one; e.g. module "FK" and repository
        /// "R1" share the key "FK:R1", so repeated calls reuse that loader and its remembered
        /// branches.
        /// </summary>
        static JpkReportsPathContextLoader ContextLoader(string module, string repository)
        {
            string key = $"{module}:{repository}";
            if (!loaders.ContainsKey(key))
                loaders[key] = new JpkReportsPathContextLoader(module, repository);
            return loaders[key];
        }

        /// <summary>
        /// Scans one folder tree into the shared set for the given context without changing the
        /// loader's remembered branches.
        /// </summary>
        public static void LoadPath(string module, string repository, string path)
        {
            ContextLoader(module, repository).Load(set, path);
        }

        /// <summary>
        /// Creates gate folders first so that the scan Adjust starts can find folders marked by a
        /// Bramka subfolder.
        /// </summary>
        public static void LoadPaths(string module, string repository, SendJpkSettings settings)
        {
            PrepareGateFolders(settings);
            ContextLoader(module, repository).Adjust(set, settings);
        }

        /// <summary>
        /// Re-runs Adjust on every loader created so far, so that changed settings reach each
        /// context; with no loaders yet it does nothing.
        /// </summary>
        public static void AdjustPaths(SendJpkSettings settings)
        {
            foreach (var item in loaders)
                item.Value.Adjust(set, settings);
        }

        /// <summary>
        /// Collects the documents path, creating it if missing, and every active archival path,
        /// then prepares gate folders under the distinct list.
        /// </summary>
        static void PrepareGateFolders(SendJpkSettings settings)
        {
            var paths = new List<string>() { settings.DocumentsPath };
            if (!System.IO.Directory.Exists(settings.DocumentsPath))
                System.IO.Directory.CreateDirectory(settings.DocumentsPath);

            paths.AddRange(settings.DocumentsPathsArchivalList.Where(x => x.Active == 1).Select(y => y.Path).ToArray());
            PrepareGateFolders(paths.Distinct());
        }

        /// <summary>
        /// Walks each existing folder recursively and adds a Bramka subfolder to any folder with
        /// .xml files directly in it. Folders named Bramka are not entered and missing paths are
        /// skipped. Errors are swallowed per folder, so the walk continues.
        /// </summary>
        static void PrepareGateFolders(IEnumerable<string> paths)
        {
            foreach (var path in paths)
            {
                if (!System.IO.Directory.Exists(path))
                    continue;
                if (!path.EndsWith(System.IO.Path.DirectorySeparatorChar + "Bramka", StringComparison.InvariantCultureIgnoreCase))
                {
                    try
                    {
                        var gateFolder = System.IO.Path.Combine(path, "Bramka");
                        // The Bramka folder marks a folder as holding reports; it is made only
                        // where top-level .xml files exist, so folders without them stay unmarked.
                        if (!System.IO.Directory.Exists(gateFolder) && System.IO.Directory.GetFiles(path, "*.xml", System.IO.SearchOption.TopDirectoryOnly).Length != 0)
                            System.IO.Directory.CreateDirectory(gateFolder);
                    }
                    catch { }
                    try
                    {
                        PrepareGateFolders(System.IO.Directory.GetDirectories(path).ToList());
                    }
                    catch { }
                }
            }
        }
    }

    /// <summary>
    /// Remembers which branch folders one module:repository context has loaded into the shared set,
    /// so Adjust adds or drops only the differences.
    /// </summary>
    public class JpkReportsPathContextLoader
    {
        /// <summary>
        /// An empty context stores every folder it finds; otherwise a folder is stored only when
        /// Check accepts its module and repository.
        /// </summary>
        ClientContext context;

        /// <summary>
        /// Branch roots from the last Adjust, compared case-insensitively.
        /// </summary>
        HashSet<string> branches;

        public JpkReportsPathContextLoader(string module, string repository)
        {
            context = new ClientContext(module, repository);
            branches = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Starts from the active archival paths. An empty context also scans the documents path
        /// itself, while a set context replaces it with DocumentsPath combined with repository and
        /// module, e.g. R1 and FK. Branches then drops any path nested under another listed path.
        /// </summary>
        HashSet<string> JpkReportsBranches(SendJpkSettings settings)
        {
            List<string> paths = settings.DocumentsPathsArchivalList.Where(k => k.Active == 1).Select(k => k.Path).ToList();

            if (context.IsEmpty())
                paths.Add(settings.DocumentsPath);
            else
            {
                if (paths.Contains(settings.DocumentsPath))
                    paths.Remove(settings.DocumentsPath);
                paths.Add(System.IO.Path.Combine(settings.DocumentsPath, context.Repository, context.Module));
            }
            return UniquePathLoader.Branches(paths);
        }

        /// <summary>
        /// For each folder, reads every .xml.state file in its Bramka subfolder and tags the folder
        /// with the module and repository found there. An unreadable file leaves both names empty,
        /// and a missing Bramka folder skips that folder through the outer catch.
        /// </summary>
        void LoadFromStatusFiles(HashSet<string> paths, PathContextSet set)
        {
            foreach (var path in paths)
            {
                try
                {
                    var files = System.IO.Directory.GetFiles(System.IO.Path.Combine(path, "Bramka"), "*.xml.state");
                    foreach (var file in files)
                    {
                        var state = new JpkReportState();
                        var serializer = new XmlSerializer(typeof(JpkReportState));
                        using (var reader = new System.IO.StreamReader(file))
                        {
                            try
                            {
                                state = (JpkReportState)serializer.Deserialize(reader);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        var module = string.IsNullOrEmpty(state.Module) ? string.Empty : state.Module;
                        var repository = string.IsNullOrEmpty(state.Repository) ? string.Empty : state.Repository;
                        // With an empty context every state file adds its pair, so one folder may
                        // gain several; with a set context the first matching file is enough and
                        // break moves on to the next folder.
                        if (context.IsEmpty())
                            set.Put(path, module, repository);
                        else
                        {
                            if (context.Check(module, repository))
                            {
                                set.Put(path, module, repository);
                                break;
                            }
                        }
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Uses the last two path segments as repository and module, e.g. ...\R1\FK gives
        /// repository R1 and module FK. A last segment that is not a known module gives empty
        /// names; with an empty context such a folder is then stored only in the index of all
        /// paths.
        /// </summary>
        void LoadFromPathName(HashSet<string> paths, PathContextSet set)
        {
            string module = string.Empty, repository = string.Empty;
            foreach (var path in paths)
            {
                module = repository = string.Empty;
                PathSpliter.GetRepositoryModuleFromPath(path, out repository, out module);
                if (context.IsEmpty() || context.Check(module, repository))
                    set.Put(path, module, repository);
            }
        }

        /// <summary>
        /// Finds report folders under path, meaning the parents of Bramka folders, and starts both
        /// tagging passes as background tasks without waiting, so the set fills in after this
        /// returns. Both passes may tag the same folder, and the set's hash sets absorb the
        /// duplicates.
        /// </summary>
        public void Load(PathContextSet set, string path)
        {
            var loader = new UniquePathLoader();
            var paths = loader.Read(true, path);
            Task.Factory.StartNew(() => LoadFromPathName(paths, set));
            Task.Factory.StartNew(() => LoadFromStatusFiles(paths, set));
        }

        /// <summary>
        /// Diffs the new branch roots against the previous ones: every path under a dropped root is
        /// removed from the set, each added root is loaded, and unchanged roots are left alone.
        /// Example: previous {A, B} and new {B, C} removes A and loads C.
        /// </summary>
        public void Adjust(PathContextSet set, SendJpkSettings settings)
        {
            var paths = JpkReportsBranches(settings);
            foreach (var path in branches)
            {
                if (!paths.Contains(path, StringComparer.InvariantCultureIgnoreCase))
                    set.Remove(path);
            }
            foreach (var path in paths)
            {
                if (!branches.Contains(path, StringComparer.InvariantCultureIgnoreCase))
                    Load(set, path);
            }
            // Stored only after the diff, so the next Adjust compares against this call's roots.
            branches = paths;
        }
    }

    public class UniquePathLoader
    {
        public UniquePathLoader()
        {
        }

        /// <summary>
        /// Sorting places a parent before its children, so each path nested under an already kept
        /// path is skipped. E.g. {C:\A\B, C:\A, C:\AB} keeps C:\A and C:\AB; appending the
        /// separator stops C:\AB from matching C:\A.
        /// </summary>
        public static HashSet<string> Branches(IEnumerable<string> paths)
        {
            var output = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            var sorted = new SortedSet<string>(paths, StringComparer.InvariantCultureIgnoreCase);
            var separator = System.IO.Path.DirectorySeparatorChar;
            foreach (var path in sorted)
            {
                if (output.Any(branch => branch != string.Empty && path.StartsWith(branch.TrimEnd(separator) + separator, StringComparison.InvariantCultureIgnoreCase))) continue;
                output.Add(path);
            }
            return output;
        }

        /// <summary>
        /// Rebuilt at the start of each Read and shared by the recursion in PutOutputFolders.
        /// </summary>
        HashSet<string> output;

        HashSet<string> banned;

        /// <summary>
        /// Scans a single root with no banned folders.
        /// </summary>
        public HashSet<string> Read(bool bramka, string path)
        {
            output = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            banned = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            var paths = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            paths.Add(path);
            PutOutputFolders(bramka, paths);
            return output;
        }

        /// <summary>
        /// Reduces the active paths to branch roots first so that no subtree is scanned twice;
        /// banned folders and everything beneath them are not entered.
        /// </summary>
        public HashSet<string> Read(bool bramka, IEnumerable<string> activePaths, IEnumerable<string> bannedPaths)
        {
            output = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            banned = new HashSet<string>(bannedPaths, StringComparer.InvariantCultureIgnoreCase);
            var active = Branches(activePaths);
            PutOutputFolders(bramka, active);
            return output;
        }

        /// <summary>
        /// Recursive walk. With bramka set, a folder named Bramka adds its parent to the output,
        /// e.g. C:\Docs\X\Bramka yields C:\Docs\X. With bramka clear, each visited folder that is
        /// not Bramka or banned is added after its children. An error such as a missing or
        /// unreadable folder drops only that folder's subtree.
        /// </summary>
        void PutOutputFolders(bool bramka, HashSet<string> paths)
        {
            foreach (var path in paths)
            {
                try
                {
                    if (path.EndsWith(System.IO.Path.DirectorySeparatorChar + "Bramka", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (bramka)
                        {
                            var index = path.LastIndexOf(System.IO.Path.DirectorySeparatorChar + "Bramka", StringComparison.InvariantCultureIgnoreCase);
                            output.Add(path.Substring(0, index));
                        }
                        continue;
                    }
                    if (banned.Contains(path))
                        continue;
                    var subPaths = new HashSet<string>(System.IO.Directory.GetDirectories(path + System.IO.Path.DirectorySeparatorChar), StringComparer.InvariantCultureIgnoreCase);
                    PutOutputFolders(bramka, subPaths);
                    if (!bramka)
                        output.Add(path);
                }
                catch (Exception) { }


            }
        }
    }

    /// <summary>
    /// Indexes report folders four ways: by repository, by module, by the module:repository pair,
    /// and all together under one empty key. Every public method takes the lock, and readers get
    /// copies, so later writes do not change what they hold.
    /// </summary>
    public class PathContextSet
    {
        /// <summary>
        /// Maps each key to a case-insensitive set of paths.
        /// </summary>
        private class PathsSet
        {
            private Dictionary<string, HashSet<string>> paths;

            public PathsSet()
            {
                paths = new Dictionary<string, HashSet<string>>(StringComparer.InvariantCultureIgnoreCase);
            }

            public void Put(string key, string path)
            {
                if (!paths.ContainsKey(key))
                    paths[key] = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
                paths[key].Add(path);
            }

            /// <summary>
            /// A missing key yields a new empty set rather than null; an existing key returns the
            /// live set, which Get copies before handing it out.
            /// </summary>
            public HashSet<string> Paths(string key)
            {
                if (!paths.ContainsKey(key))
                    return new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
                return paths[key];
            }

            /// <summary>
            /// Removes the path and everything beneath it under every key, then drops keys left
            /// empty so that Keys lists only keys that still have paths.
            /// </summary>
            public void Remove(string path)
            {
                HashSet<string> toRemove = new HashSet<string>();

                foreach (var set in paths)
                {
                    set.Value.RemoveWhere(p => p.Equals(path, StringComparison.InvariantCultureIgnoreCase) || p.StartsWith(path.TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase));
                    if (set.Value.Count == 0)
                        toRemove.Add(set.Key);
                }

                foreach (var key in toRemove)
                {
                    paths.Remove(key);
                }
            }

            public IEnumerable<string> Keys()
            {
                return paths.Keys;
            }
        }

        PathsSet repositoryPaths;

        PathsSet modulePaths;

        PathsSet contextPaths;

        PathsSet allPaths;

        readonly object locker = new object();

        public PathContextSet()
        {
            repositoryPaths = new PathsSet();
            modulePaths = new PathsSet();
            contextPaths = new PathsSet();
            allPaths = new PathsSet();
        }

        /// <summary>
        /// Empty names are not indexed. A folder with only a repository goes into the repository
        /// index and the all-paths index, and the pair key is used only when both names are set.
        /// </summary>
        public void Put(string path, string module, string repository)
        {
            lock (locker)
            {
                if (repository != string.Empty)
                    repositoryPaths.Put(repository, path);
                if (module != string.Empty)
                    modulePaths.Put(module, path);
                if (repository != string.Empty && module != string.Empty)
                    contextPaths.Put($"{module}:{repository}", path);
                allPaths.Put(string.Empty, path);
            }
        }

        /// <summary>
        /// Picks the most specific index the arguments allow: both names use the pair index, one
        /// name uses its own index, and neither returns every path.
        /// </summary>
        public HashSet<string> Get(string module, string repository)
        {
            lock (locker)
            {
                if (repository != string.Empty && module != string.Empty)
                    return new HashSet<string>(contextPaths.Paths($"{module}:{repository}"), StringComparer.InvariantCultureIgnoreCase);
                if (repository != string.Empty)
                    return new HashSet<string>(repositoryPaths.Paths(repository), StringComparer.InvariantCultureIgnoreCase);
                if (module != string.Empty)
                    return new HashSet<string>(modulePaths.Paths(module), StringComparer.InvariantCultureIgnoreCase);
                return new HashSet<string>(allPaths.Paths(string.Empty), StringComparer.InvariantCultureIgnoreCase);
            }
        }

        public void Remove(string path)
        {
            lock (locker)
            {
                repositoryPaths.Remove(path);
                modulePaths.Remove(path);
                contextPaths.Remove(path);
                allPaths.Remove(path);
            }
        }

        /// <summary>
        /// Copies the keys under the lock so callers can enumerate them while background tasks keep
        /// writing.
        /// </summary>
        public IEnumerable<string> Modules()
        {
            lock (locker)
            {
                return new HashSet<string>(modulePaths.Keys(), StringComparer.InvariantCultureIgnoreCase);
            }
        }

        public IEnumerable<string> Repositories()
        {
            lock (locker)
            {
                return new HashSet<string>(repositoryPaths.Keys(), StringComparer.InvariantCultureIgnoreCase);
            }
        }
    }

    public static class PathSpliter
    {
        /// <summary>
        /// Needs at least two segments and a last segment exactly equal, case-sensitively, to MKP,
        /// FK, KD or HM; otherwise both outputs stay empty. A path ending in a separator has an
        /// empty last segment and so fails.
        /// </summary>
        public static void GetRepositoryModuleFromPath(string path, out string repository, out string module)
        {
            repository = module = string.Empty;
            if (!string.IsNullOrEmpty(path))
            {
                var parts = path.Split(new char[] { System.IO.Path.DirectorySeparatorChar });
                if (parts != null && parts.Length >= 2)
                {
                    repository = MakeValidFileName(parts[parts.Length - 2]);
                    module = MakeValidFileName(parts[parts.Length - 1]);
                    var name = module;
                    if (!new string[] { "MKP", "FK", "KD", "HM" }.Any(k => k.Equals(name)))
                    {
                        repository = module = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces each run of the listed characters with a single underscore, e.g. "a:/b" becomes
        /// "a_b"; null or empty input is returned unchanged.
        /// </summary>
        public static string MakeValidFileName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;
            string invalidChars = @"[{\/:*?""<>|;}]+";
            return System.Text.RegularExpressions.Regex.Replace(name, invalidChars, "_");
        }
    }
}

/*
 * Tests JpkReportsPathCache, a static cache of report folders keyed by module and repository.
 * LoadPaths and LoadPath fill the cache without blocking, so tests poll it through WaitFor, and
 * AdjustPaths removes folders that the settings no longer list. A folder gets its context from the
 * module and repository folder names above a Bramka folder, or from the state files inside it.
 * PathSpliter is checked separately.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using PrilaDex.JPK.ApplicationLayer.Domain;
using Xunit;

namespace PrilaDex.JPK.ApplicationLayer.Tests
{
    /// <summary>
    /// The cache is static, shared state; xUnit does not run classes in the same collection in
    /// parallel, so tests using it do not interfere.
    /// </summary>
    [Collection("JpkSettings")]
    public class ReportsPathCacheTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public ReportsPathCacheTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Creates the folder under this test's root if needed and returns it, so calling it again
        /// with the same parts just yields the same path.
        /// </summary>
        string Dir(params string[] parts)
        {
            var path = Path.Combine(new[] { folder }.Concat(parts).ToArray());
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Polls up to 100 times, 50 ms apart (about 5 seconds), until the set has at least count
        /// paths. It returns whatever is there then, so the caller's assertion shows any shortfall.
        /// </summary>
        static HashSet<string> WaitFor(string module, string repository, int count)
        {
            var paths = JpkReportsPathCache.Set.Get(module, repository);
            for (int i = 0; i < 100 && paths.Count < count; i++)
            {
                Thread.Sleep(50);
                paths = JpkReportsPathCache.Set.Get(module, repository);
            }
            return paths;
        }

        [Fact]
        public void LoadPaths_FindsReportFoldersOfAContextByNameAndByStateFiles_AdjustPathsDropsRemovedOnes()
        {
            // The documents folder gets its context from the folder names FIRMA1 and HM above
            // Bramka. The archive gets it from a state file naming HM and FIRMA1. The archive's
            // 2023 folder holds a report but has no Bramka.
            var docs = Dir("docs");
            var companyModule = Dir("docs", "FIRMA1", "HM", "Bramka");
            var archive = Dir("arch");
            File.WriteAllText(Path.Combine(archive, "JPK_FA.xml"), "<JPK/>");
            using (var writer = new StreamWriter(Path.Combine(Dir("arch", "Bramka"), "JPK_FA.xml.state")))
                new XmlSerializer(typeof(JpkReportState)).Serialize(writer, new JpkReportState { Module = "HM", Repository = "FIRMA1" });
            File.WriteAllText(Path.Combine(Dir("arch", "2023"), "JPK_MAG.xml"), "<JPK/>");
            var settings = new SendJpkSettings { DocumentsPath = docs };
            settings.DocumentsPathsArchivalList.Add(new ArchivalPath { Path = archive, Active = 1 });

            JpkReportsPathCache.LoadPaths("HM", "FIRMA1", settings);

            // Loading creates a Bramka folder next to the report found under the archive's 2023
            // folder.
            Assert.True(Directory.Exists(Path.Combine(archive, "2023", "Bramka")));
            // Expected are the archive root and the module folder above Bramka in the documents
            // tree.
            var expected = new[] { archive, Path.GetDirectoryName(companyModule) };
            Assert.Equal(expected.OrderBy(p => p), WaitFor("HM", "FIRMA1", 2).OrderBy(p => p));

            // With the archive list emptied, AdjustPaths keeps only the folder found under the
            // documents path.
            settings.DocumentsPathsArchivalList.Clear();
            JpkReportsPathCache.AdjustPaths(settings);

            Assert.Equal(new[] { Path.GetDirectoryName(companyModule) }, JpkReportsPathCache.Set.Get("HM", "FIRMA1"));
        }

        [Fact]
        public void LoadPaths_KeepsSiblingFoldersWithALongerName_SkipsInactiveOnes_AndAdjustPathsDropsOnlyTheRemovedFolder()
        {
            // All three folders carry a state file for FK and FIRMA4, but the third is marked
            // inactive in the settings below.
            foreach (var name in new[] { "arch", "arch2", "old" })
                using (var writer = new StreamWriter(Path.Combine(Dir(name, "Bramka"), "JPK_FA.xml.state")))
                    new XmlSerializer(typeof(JpkReportState)).Serialize(writer, new JpkReportState { Module = "FK", Repository = "FIRMA4" });
            var settings = new SendJpkSettings { DocumentsPath = Dir("docs") };
            settings.DocumentsPathsArchivalList.Add(new ArchivalPath { Path = Dir("arch"), Active = 1 });
            settings.DocumentsPathsArchivalList.Add(new ArchivalPath { Path = Dir("arch2"), Active = 1 });
            settings.DocumentsPathsArchivalList.Add(new ArchivalPath { Path = Dir("old"), Active = 0 });

            JpkReportsPathCache.LoadPaths("FK", "FIRMA4", settings);

            // Waiting for 3 runs the full timeout and still finds only two paths, so the inactive
            // folder is never added, and arch2 is kept even though its name starts with arch.
            Assert.Equal(new[] { Dir("arch"), Dir("arch2") }, WaitFor("FK", "FIRMA4", 3).OrderBy(p => p));

            // Removing the first archive drops only that folder, not arch2, whose path begins with
            // the same text.
            settings.DocumentsPathsArchivalList.RemoveAt(0);
            JpkReportsPathCache.AdjustPaths(settings);

            Assert.Equal(new[] { Dir("arch2") }, JpkReportsPathCache.Set.Get("FK", "FIRMA4"));
        }

        [Fact]
        public void LoadPath_TakesContextFromStateFilesOrFromModuleAndRepositoryFolderNames()
        {
            // Four folders hold a Bramka subfolder. One is named after a repository and a known
            // module, one has a state file giving KD and FIRMA3, one has no context at all, and
            // one has an unknown module name.
            var root = Dir("root");
            var byName = Path.GetDirectoryName(Dir("root", "FIRMA2", "FK", "Bramka"));
            var byState = Path.GetDirectoryName(Dir("root", "2022", "Bramka"));
            using (var writer = new StreamWriter(Path.Combine(byState, "Bramka", "JPK_KR.xml.state")))
                new XmlSerializer(typeof(JpkReportState)).Serialize(writer, new JpkReportState { Module = "KD", Repository = "FIRMA3" });
            Dir("root", "bez", "Bramka");
            Dir("root", "FIRMA2", "XX", "Bramka");

            JpkReportsPathCache.LoadPath(string.Empty, string.Empty, root);

            Assert.Equal(new[] { byName }, WaitFor("FK", "FIRMA2", 1));
            Assert.Equal(new[] { byState }, WaitFor("KD", "FIRMA3", 1));
            // A lookup with an empty module and FIRMA2 still returns the folder found by its
            // names.
            Assert.Equal(new[] { byName }, JpkReportsPathCache.Set.Get(string.Empty, "FIRMA2"));
            // Every one of the four Bramka folders under the root is also recorded under the empty
            // module and repository passed to LoadPath.
            Assert.Equal(4, WaitFor(string.Empty, string.Empty, 4).Count(p => p.StartsWith(root)));
        }

        [Fact]
        public void PathSpliter_TakesRepositoryAndKnownModuleFromTheLastTwoFolders()
        {
            string repository, module;
            var sep = Path.DirectorySeparatorChar;

            // The last two path parts give the repository and the module.
            PathSpliter.GetRepositoryModuleFromPath($"{sep}Jpk{sep}FIRMA1{sep}HM", out repository, out module);
            Assert.Equal(("FIRMA1", "HM"), (repository, module));

            // Semicolons and colons in the repository name become underscores.
            PathSpliter.GetRepositoryModuleFromPath($"{sep}Jpk{sep}FIR;MA:1{sep}MKP", out repository, out module);
            Assert.Equal(("FIR_MA_1", "MKP"), (repository, module));

            // The module name must match a known code exactly, so lowercase hm gives empty results
            // for both parts, as does a path with only one part.
            PathSpliter.GetRepositoryModuleFromPath($"{sep}Jpk{sep}FIRMA1{sep}hm", out repository, out module);
            Assert.Equal((string.Empty, string.Empty), (repository, module));

            PathSpliter.GetRepositoryModuleFromPath("HM", out repository, out module);
            Assert.Equal((string.Empty, string.Empty), (repository, module));
        }
    }
}

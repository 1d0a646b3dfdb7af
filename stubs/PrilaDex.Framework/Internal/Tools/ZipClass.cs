// Stand-in for the maker's PrilaDex.Internal.Tools.ZipClass (not the maker's code): packs one file into a zip
// archive, reporting progress, as SendService does before splitting and encrypting a JPK.
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;

namespace PrilaDex.Internal.Tools
{
    public class ZipClass
    {
        public event EventHandler<ProgressChangedEventArgs> CompressionProgress;

        public void CreateZipFile(string fileName, string zipFileName)
        {
            OnCompressionProgress(0);
            using (var zip = new ZipArchive(File.Create(zipFileName), ZipArchiveMode.Create))
            {
                zip.CreateEntryFromFile(fileName, Path.GetFileName(fileName), CompressionLevel.Optimal);
            }
            OnCompressionProgress(100);
        }

        private void OnCompressionProgress(int progress)
        {
            CompressionProgress?.Invoke(this, new ProgressChangedEventArgs(progress, null));
        }
    }
}

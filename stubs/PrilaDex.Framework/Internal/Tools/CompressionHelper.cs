// Stand-in for the maker's PrilaDex.Internal.Tools.CompressionHelper (not the maker's code): splits a file into
// numbered parts (name.001, name.002, ...) of at most partSize bytes, copied through a buffer of bufferSize bytes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace PrilaDex.Internal.Tools
{
    public class CompressionHelper
    {
        public event EventHandler<ProgressChangedEventArgs> CompressionProgress;

        public List<string> SplitFile(string fileName, long partSize, int bufferSize)
        {
            var parts = new List<string>();
            var buffer = new byte[bufferSize];
            using (var input = File.OpenRead(fileName))
            {
                do
                {
                    var partName = string.Format("{0}.{1:000}", fileName, parts.Count + 1);
                    using (var output = File.Create(partName))
                    {
                        int read;
                        while (output.Length < partSize
                            && (read = input.Read(buffer, 0, (int)Math.Min(buffer.Length, partSize - output.Length))) > 0)
                        {
                            output.Write(buffer, 0, read);
                        }
                    }
                    parts.Add(partName);
                    var progress = input.Length == 0 ? 100 : (int)(input.Position * 100 / input.Length);
                    CompressionProgress?.Invoke(this, new ProgressChangedEventArgs(progress, null));
                }
                while (input.Position < input.Length);
            }
            return parts;
        }
    }
}

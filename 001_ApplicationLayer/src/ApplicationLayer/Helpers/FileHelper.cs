/*
 * Probes a folder for existence and write permission and returns both results with the path as
 * PathCredentials.
 */
using PrilaDex.JPK.ApplicationLayer.Domain;
using System;
using System.IO;

namespace PrilaDex.JPK.ApplicationLayer.Helpers
{
    public class FileHelper
    {
        #region Methods

        /// <summary>
        /// Both flags start false and are only raised by successful probes, so an unreadable folder
        /// reports neither existing nor writable.
        /// </summary>
        public static PathCredentials GetPathCredentials(string path)
        {
            bool exist = false;
            bool write = false;

            try
            {
                DirectoryInfo di = new DirectoryInfo(path);
                // Reading the access-control list proves the folder exists and can be read; if it
                // fails for any reason other than the platform check, exist stays false.
                di.GetAccessControl();
                exist = true;
            }
            catch (PlatformNotSupportedException)
            {
                // no access control lists outside Windows (Mono): the folder only has to exist
                exist = Directory.Exists(path);
            }
            catch
            {
                // The current principal does not have access to read the specified path  
            }

            if (exist)
            {
                // A random file name avoids clashing with existing files; write is set only after
                // File.Create actually succeeds.
                var testFile = Path.Combine(path, Path.GetRandomFileName());
                try
                {
                    using (FileStream fs = File.Create(testFile))
                    {
                        write = true;
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    // The finally block removes the probe file even when creation partly
                    // succeeded, so the check leaves nothing behind.
                    if(File.Exists(testFile))
                    {
                        File.Delete(testFile);
                    }
                }
            }

            return new PathCredentials(path, exist, write);
        }
        #endregion
    }
}

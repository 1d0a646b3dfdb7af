/*
 * Stores named settings as files in the per-user application data folder, one file per name with a
 * .settings extension. Typed values pass through Newtonsoft.Json as indented UTF-8 text, while the
 * stream overloads read and write raw bytes. Both paths use the same file for a given name, so
 * either kind of read sees what either kind of write stored.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;

namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    /// <summary>
    /// Ustawienia zapisywane jako pliki w katalogu danych aplikacji użytkownika (JSON).
    /// </summary>
    public class SettingsService : ISettingsService
    {
        private readonly IApplicationFolders applicationFolders;

        public SettingsService(IApplicationFolders applicationFolders)
        {
            this.applicationFolders = applicationFolders;
        }

        private string SettingsFile(string name)
        {
            // The name is used as given, e.g. Jpk gives Jpk.settings in that folder.
            return Path.Combine(applicationFolders.WindowsUserApplicationDataFolder, name + ".settings");
        }

        public void SaveSettings<T>(string name, T value)
        {
            // Serializes to JSON and encodes it as UTF-8 without a byte order mark, then reuses
            // the stream overload so that folder creation happens in one place.
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, Formatting.Indented))))
                SaveSettings(name, stream);
        }

        public T ReadSettings<T>(string name)
        {
            // Unlike the stream overload, this does not check existence, so a missing file throws;
            // a file holding the text null yields default(T).
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(SettingsFile(name), Encoding.UTF8));
        }

        public void SaveSettings(string name, MemoryStream stream)
        {
            // Creates the folder and any missing parents; does nothing when it already exists.
            Directory.CreateDirectory(applicationFolders.WindowsUserApplicationDataFolder);
            // ToArray copies the whole buffer regardless of Position, and the write replaces any
            // earlier file.
            File.WriteAllBytes(SettingsFile(name), stream.ToArray());
        }

        public void ReadSettings(string name, out MemoryStream stream)
        {
            // Returns null instead of throwing when no file exists; the caller owns and disposes
            // the returned stream.
            stream = IsExist(name) ? new MemoryStream(File.ReadAllBytes(SettingsFile(name))) : null;
        }

        public void RemoveSettings(string name)
        {
            // File.Delete does nothing when the file is absent.
            File.Delete(SettingsFile(name));
        }

        public bool IsExist(string name)
        {
            return File.Exists(SettingsFile(name));
        }

        public DateTime LastModified(string name)
        {
            // For a missing file, GetLastWriteTime returns a fixed early placeholder time rather
            // than throwing, so call IsExist first when the difference matters.
            return File.GetLastWriteTime(SettingsFile(name));
        }
    }
}

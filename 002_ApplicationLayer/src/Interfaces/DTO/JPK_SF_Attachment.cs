/*
 * Report attachment: a path, an optional explicit name, a description and content.
 */
namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    public class JPK_SF_Attachment
    {
        private string name;

        public string Description { get; set; }

        /// <summary>
        /// Nazwa pliku; domyślnie z PathName
        /// </summary>
        public string Name
        {
            // An explicit name wins; otherwise C:\docs\a.pdf in PathName gives a.pdf, and a null
            // PathName gives null.
            get { return name ?? System.IO.Path.GetFileName(PathName); }
            set { name = value; }
        }

        public string PathName { get; set; }

        /// <summary>
        /// Zawartość pliku (base64)
        /// </summary>
        public string Content { get; set; }

        public override string ToString()
        {
            // A null or empty Name falls back to Description.
            return string.IsNullOrEmpty(Name) ? Description : Name;
        }
    }
}

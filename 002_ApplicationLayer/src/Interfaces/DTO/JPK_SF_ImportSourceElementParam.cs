/*
 * One element to import: its path, name and parent name.
 */
namespace PrilaDex.JPK_SF.Interfaces.DTO
{
    public class JPK_SF_ImportSourceElementParam
    {
        public string ElementPath { get; set; }

        public string ElementName { get; set; }

        public string ParentName { get; set; }
    }
}

/*
 * Stores a folder path together with an integer Active value; it has no logic of its own.
 */
namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class ArchivalPath
    {
        public string Path
        {
            get;
            set;
        }

        public int Active
        {
            get;
            set;
        }
    }
}

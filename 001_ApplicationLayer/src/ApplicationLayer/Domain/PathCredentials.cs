/*
 * Holds a path with two flags, Exist and Write, set once in the constructor; private setters keep
 * them fixed afterwards.
 */
namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class PathCredentials
    {
        public PathCredentials(string path, bool exist, bool write)
        {
            Path = path;
            Exist = exist;
            Write = write;
        }

        public string Path { get; private set; }

        public bool Exist { get; private set; }

        public bool Write { get; private set; }
    }
}

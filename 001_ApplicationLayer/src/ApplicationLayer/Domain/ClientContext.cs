/*
 * Pairs a module name with a repository name and compares them with another pair. The constructors
 * and setters turn null into an empty string, so the fields are never null. Because of that,
 * IsEmpty is true only when both names are empty.
 */
namespace PrilaDex.JPK.ApplicationLayer.Domain
{
    public class ClientContext
    {
        string module;
        string repository;

        public ClientContext(string module, string repository)
        {
            this.module = module == null ? string.Empty : module;
            this.repository = repository == null ? string.Empty : repository;
        }

        public ClientContext()
            : this(string.Empty, string.Empty)
        {
        }

        public string Module
        {
            get { return module; }
            set { module = value == null ? string.Empty : value; }
        }

        public string Repository
        {
            get { return repository; }
            set { repository = value == null ? string.Empty : value; }
        }

        public bool Check(string module, string repository)
        {
            // Module is compared case-sensitively and repository ignoring case, so stored ("fk",
            // "DB1") matches ("fk", "db1") but not ("FK", "DB1"); a null argument never equals the
            // stored empty string.
            return string.Compare(this.module, module) == 0 && string.Compare(this.repository, repository, true) == 0;
        }

        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(module) && string.IsNullOrEmpty(repository);
        }
    }
}

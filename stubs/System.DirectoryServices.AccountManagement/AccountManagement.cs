// Stand-in for System.DirectoryServices.AccountManagement, which Mono lacks: only the members that the plug-in
// calls, doing their work over System.DirectoryServices. A domain context reads the domain's LDAP path and
// credentials from AD_DOMAIN_PATH, AD_USERNAME and AD_PASSWORD (on Windows they come from the machine's domain
// and the logged-on user).
using System.Collections.Generic;
using System.Linq;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType { Domain }

    public enum IdentityType { SamAccountName }

    public class PrincipalContext : IDisposable
    {
        private readonly string path = Environment.GetEnvironmentVariable("AD_DOMAIN_PATH");

        public PrincipalContext(ContextType contextType) { }

        internal DirectoryEntry Open(string ldap)
        {
            return new DirectoryEntry(ldap, Environment.GetEnvironmentVariable("AD_USERNAME"),
                Environment.GetEnvironmentVariable("AD_PASSWORD"));
        }

        /// <summary>The LDAP paths of the domain's objects that match the filter</summary>
        internal IEnumerable<string> Find(string filter)
        {
            return new DirectorySearcher(Open(path), filter).FindAll().Cast<SearchResult>().Select(r => r.Path).ToList();
        }

        public void Dispose() { }
    }

    public abstract class Principal
    {
        internal PrincipalContext Context { get; set; }
        internal DirectoryEntry Entry { get; set; }

        public object GetUnderlyingObject()
        {
            return Entry;
        }
    }

    public class UserPrincipal : Principal
    {
        public UserPrincipal(PrincipalContext context)
        {
            Context = context;
        }

        /// <summary>The security groups that the user is a member of, directly or through other groups</summary>
        public PrincipalSearchResult<Principal> GetAuthorizationGroups()
        {
            var dn = Entry.Properties["distinguishedName"].Value;
            var groups = new PrincipalSearchResult<Principal>();
            groups.AddRange(Context.Find("(&(objectCategory=group)(groupType:1.2.840.113556.1.4.803:=2147483648)" +
                "(member:1.2.840.113556.1.4.1941:=" + dn + "))").Select(path => new GroupPrincipal(Context, path)));
            return groups;
        }
    }

    public class GroupPrincipal : Principal
    {
        internal GroupPrincipal(PrincipalContext context, string path)
        {
            Context = context;
            Entry = context.Open(path);
            Members = new PrincipalCollection(Entry);
        }

        public PrincipalCollection Members { get; }

        public void Save()
        {
            Entry.CommitChanges();
        }
    }

    public class PrincipalCollection
    {
        private readonly DirectoryEntry group;

        internal PrincipalCollection(DirectoryEntry group)
        {
            this.group = group;
        }

        public void Add(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            var path = context.Find("(sAMAccountName=" + identityValue + ")").Single();
            group.Properties["member"].Add(path.Substring(path.LastIndexOf('/') + 1));
        }
    }

    public class PrincipalSearchResult<T> : List<T> { }

    public class PrincipalSearcher : IDisposable
    {
        private readonly Principal queryFilter;

        public PrincipalSearcher(Principal queryFilter)
        {
            this.queryFilter = queryFilter;
        }

        /// <summary>The domain's users (a user is the only query filter that the plug-in hands in)</summary>
        public PrincipalSearchResult<Principal> FindAll()
        {
            var context = queryFilter.Context;
            var users = new PrincipalSearchResult<Principal>();
            users.AddRange(context.Find("(&(objectCategory=person)(objectClass=user))")
                .Select(path => new UserPrincipal(context) { Entry = context.Open(path) }));
            return users;
        }

        public void Dispose() { }
    }
}

/*
 * Shared base for the directory tests: xUnit builds a new instance for each test, so the
 * constructor makes a fresh organizational unit, t plus Id, under the domain, and Dispose deletes
 * it afterwards through the plug-in's own client. Helpers build LDAP paths, create users, run
 * steps the way the host does and read attributes back with the administrator's or a given user's
 * credentials.
 */
using System;
using System.DirectoryServices;
using System.Linq;
using AutoMate.Plugins.ActiveDirectory.Actions;
using AutoMate.Plugins.ActiveDirectory.Binders.ActiveDirectory;
using AutoMate.Plugins.ActiveDirectory.Client;
using AutoMate.Plugins.ActiveDirectory.Constructs;
using AutoMate.Plugins.Runtime;

namespace AutoMate.Plugins.ActiveDirectory.Tests
{
    /// <summary>
    /// A test against the domain controller that stubs/dc.sh starts: each test works in an organizational unit
    /// of its own, deleted after it
    /// </summary>
    public abstract class DirectoryTest : IDisposable
    {
        protected static readonly string Domain = Environment.GetEnvironmentVariable("AD_DOMAIN_PATH");
        protected static readonly string User = Environment.GetEnvironmentVariable("AD_USERNAME");
        protected static readonly string Password = Environment.GetEnvironmentVariable("AD_PASSWORD");
        protected const string UserPassword = "Us3r!Passw0rd";
        /// <summary>
        /// Eight hex digits of a GUID, added to unit, user and group names so that runs against the
        /// same domain don't collide.
        /// </summary>
        protected readonly string Id = Guid.NewGuid().ToString("N").Substring(0, 8);
        protected readonly string Ou;

        protected DirectoryTest()
        {
            Ou = Under(Domain, "OU=t" + Id);
            Client(Domain).CreateObject("t" + Id, ObjectSlimType.OrganizationalUnit);
        }

        public void Dispose()
        {
            Client(Ou).DeleteObject();
        }

        protected static string Under(string parent, string rdn)
        {
            return parent.Insert(parent.LastIndexOf('/') + 1, rdn + ",");
        }

        protected static string Dn(string ldap)
        {
            // Drops everything up to the last '/', leaving the distinguished name as it appears in
            // member values.
            return ldap.Substring(ldap.LastIndexOf('/') + 1);
        }

        protected static ActiveDirectoryClient Client(string ldap)
        {
            return new ActiveDirectoryClient(new CredentialsConstruct(ldap, AuthenticationTypes.Secure, User, Password));
        }

        /// <summary>Makes a user "name" under the parent, enabled, with UserPassword</summary>
        protected string NewUser(string parent, string name)
        {
            var sam = string.Empty;
            // sam is passed by reference for the client to fill; it goes unused here, and the
            // returned path relies on the user being named CN=name.
            Client(parent).CreateUser(ref sam, new CreateUserConstruct
            {
                FullName = name, PreUsername = name + Id, Username = name + Id + "@test.local", Password = UserPassword
            });
            return Under(parent, "CN=" + name);
        }

        /// <summary>Runs the step as the host does, signed in as the administrator unless the binder says otherwise</summary>
        protected static T Run<T>(ActiveDirectoryBinder binder) where T : ActivityRuntime, new()
        {
            // Credentials are filled in only when the binder has none, so a test can supply a
            // wrong password.
            binder.UserName = binder.UserName ?? User;
            binder.UserPassword = binder.UserPassword ?? Password;
            var runtime = new T();
            runtime.Run(binder);
            return runtime;
        }

        protected static string[] Values(string ldap, string attribute, string user = null, string password = null)
        {
            // Binding as another user lets a test show that the user's password works.
            return new DirectoryEntry(ldap, user ?? User, password ?? Password).Properties[attribute]
                .Cast<object>().Select(value => value.ToString()).ToArray();
        }

        protected static string Value(string ldap, string attribute)
        {
            // SingleOrDefault gives null for an absent attribute and throws for one with several
            // values.
            return Values(ldap, attribute).SingleOrDefault();
        }
    }
}

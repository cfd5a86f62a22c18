/*
 * Does each activity's directory work against one DirectoryEntry, opened at construction from the
 * credentials' path, user, password and authentication type. Create methods add a child below that
 * entry, set only non-empty attributes and commit once. Modify methods change the entry itself and
 * then commit. Other paths, such as a move target or a group member, are opened with the same
 * credentials, and searches return path tables.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using AutoMate.Plugins.ActiveDirectory.Actions;
using AutoMate.Plugins.ActiveDirectory.Constructs;
using AutoMate.Plugins.Types;

namespace AutoMate.Plugins.ActiveDirectory.Client
{
    /// <summary>
    /// Works on the Active Directory object at the LDAP path of the credentials, over System.DirectoryServices
    /// </summary>
    public class ActiveDirectoryClient
    {
        // userAccountControl flags
        private const int AccountDisable = 0x2, PasswordCantChange = 0x40, NormalAccount = 0x200, DontExpirePassword = 0x10000;

        private readonly CredentialsConstruct credentials;
        private readonly DirectoryEntry entry;

        public ActiveDirectoryClient(CredentialsConstruct credentials)
        {
            this.credentials = credentials;
            entry = Open(credentials.Ldap, credentials);
        }

        public void CreateUser(ref string samAccountName, CreateUserConstruct user)
        {
            var child = Add("CN=" + user.FullName, "user");
            Set(child, "givenName", user.FirstName);
            Set(child, "initials", user.Initials);
            Set(child, "sn", user.LastName);
            Set(child, "displayName", user.FullName);
            Set(child, "mail", user.Email);
            Set(child, "userPrincipalName", user.Username);
            Set(child, "sAMAccountName", user.PreUsername);
            Set(child, "unicodePwd", Password(user.Password));
            // A normal account is 0x200; a disabled account whose password never expires gives
            // 0x200 | 0x2 | 0x10000 = 66050.
            Set(child, "userAccountControl", (NormalAccount
                | (user.DisableAccount ? AccountDisable : 0)
                | (user.CanNotChangePassword ? PasswordCantChange : 0)
                | (user.PasswordNeverExpires ? DontExpirePassword : 0)).ToString());
            if (user.ChangePassword) Set(child, "pwdLastSet", "0");
            child.CommitChanges();
            samAccountName = user.PreUsername;
        }

        public void CreateGroup(CreateGroupConstruct group)
        {
            var child = Add("CN=" + group.Name, "group");
            Set(child, "sAMAccountName", group.Name);
            Set(child, "displayName", group.DisplayName);
            Set(child, "description", group.Desc);
            // The scope bit is combined with the top bit for security groups: a global security
            // group is 2 | int.MinValue, written as -2147483646, and a global distribution group
            // is just 2.
            Set(child, "groupType", ((int)group.Scope | (group.Type == GroupType.Security ? int.MinValue : 0)).ToString());
            child.CommitChanges();
        }

        public void CreateObject(string name, ObjectSlimType type)
        {
            var objectClass = type.ToString();
            // OrganizationalUnit becomes OU=name with class organizationalUnit; Computer and
            // Contact become CN=name with class computer or contact, by lowering the first letter
            // of the member name.
            Add((type == ObjectSlimType.OrganizationalUnit ? "OU=" : "CN=") + name,
                char.ToLower(objectClass[0]) + objectClass.Substring(1)).CommitChanges();
        }

        public void ModifyUser(UserAction action, string newName, string newPassword)
        {
            if (action == UserAction.Move)
            {
                // For Move, the second argument is read as the LDAP path of the new parent
                // container.
                MoveObject(newName);
                return;
            }
            if (action == UserAction.ResetPassword)
            {
                Set(entry, "unicodePwd", Password(newPassword));
            }
            else
            {
                // Enable and Disable flip only bit 0x2 and keep the others: disabling 512 gives
                // 514, and enabling 514 gives 512.
                var flags = Convert.ToInt32(entry.Properties["userAccountControl"].Value);
                Set(entry, "userAccountControl",
                    (action == UserAction.Disable ? flags | AccountDisable : flags & ~AccountDisable).ToString());
            }
            entry.CommitChanges();
        }

        public void ModifyGroup(GroupAction action, string newName, List<string> userLdaps, string rootLdap)
        {
            if (action == GroupAction.Rename)
            {
                RenameObject(newName);
                return;
            }
            if (action == GroupAction.Move)
            {
                MoveObject(rootLdap);
                return;
            }
            // Members are stored as distinguished names, so the server part is cut from each given
            // LDAP path before it is added or removed.
            var members = entry.Properties["member"];
            foreach (var userLdap in userLdaps)
            {
                if (action == GroupAction.AddUsers) members.Add(Dn(userLdap));
                else members.Remove(Dn(userLdap));
            }
            entry.CommitChanges();
        }

        public bool ObjectExist(string name, ObjectType type)
        {
            return Find(name, type) != null;
        }

        public void DeleteObject()
        {
            Delete(entry);
        }

        public void MoveObject(string parentLdap)
        {
            // Opens the target parent with the same credentials; the entry keeps its relative name
            // under the new parent.
            entry.MoveTo(Open(parentLdap, credentials));
        }

        /// <summary>
        /// For an entry named CN=Old and a newName of Sales, the text up to and including the first
        /// '=' is kept, giving CN=Sales.
        /// </summary>
        public void RenameObject(string newName)
        {
            // keep the naming attribute, CN= or OU=
            entry.Rename(entry.Name.Substring(0, entry.Name.IndexOf('=') + 1) + newName);
        }

        public string GetObjectProperty(string name)
        {
            // A multi-valued attribute comes back as one string with its values separated by a
            // comma and a space; an attribute with no values gives an empty string.
            return Text(entry.Properties[name]);
        }

        public void SetObjectProperty(string name, string value)
        {
            entry.Properties[name].Value = value;
            entry.CommitChanges();
        }

        public DataSet GetObjectDataset()
        {
            // Builds a one-row table whose columns are the entry's attribute names, each cell
            // holding that attribute's joined values.
            var names = entry.Properties.PropertyNames.Cast<string>().ToArray();
            var dataset = Table(names);
            dataset.Rows.Add(names.Select(name => Text(entry.Properties[name])).ToArray<object>());
            return dataset;
        }

        public DataSet GetGroupMembers()
        {
            var server = credentials.Ldap.Substring(0, credentials.Ldap.Length - Dn(credentials.Ldap).Length);
            var dataset = Table("Name", "Path");
            foreach (string member in entry.Properties["member"])
            {
                dataset.Rows.Add(Open(server + member, credentials).Properties["name"].Value, server + member);
            }
            return dataset;
        }

        public string GetObjectPath(string name, ObjectType type)
        {
            return Find(name, type)?.Path ?? string.Empty;
        }

        public DataSet ListObjectPath(string filter, int timeout)
        {
            return List(entry, filter, timeout, SearchScope.Subtree);
        }

        /// <summary>
        /// Runs a query in ADSI's LDAP dialect: "&lt;LDAP://server/base&gt;;filter[;attributes[;scope]]"
        /// </summary>
        public static DataSet ListObjectPath(string query, int timeout, CredentialsConstruct credentials)
        {
            var parts = query.Split(';');
            var scope = parts.Length > 3 ? (SearchScope)Enum.Parse(typeof(SearchScope), parts[3].Trim(), true) : SearchScope.Subtree;
            return List(Open(parts[0].Trim().TrimStart('<').TrimEnd('>'), credentials), parts[1], timeout, scope);
        }

        private static DataSet List(DirectoryEntry root, string filter, int timeout, SearchScope scope)
        {
            var searcher = new DirectorySearcher(root, filter) { SearchScope = scope, ServerTimeLimit = TimeSpan.FromSeconds(timeout) };
            var dataset = Table("Path");
            foreach (SearchResult result in searcher.FindAll())
            {
                dataset.Rows.Add(result.Path);
            }
            return dataset;
        }

        private SearchResult Find(string name, ObjectType type)
        {
            // Printer searches objectCategory printqueue, and other kinds use the lowercased
            // member name; the name goes into the filter as given, and only the first match is
            // returned.
            var category = type == ObjectType.Printer ? "printqueue" : type.ToString().ToLower();
            return new DirectorySearcher(entry, string.Format("(&(objectCategory={0})(name={1}))", category, name)).FindOne();
        }

        private DirectoryEntry Add(string name, string objectClass)
        {
            var child = entry.Children.Add(name, objectClass);
            child.Properties["objectClass"].Value = objectClass;
            return child;
        }

        private static void Delete(DirectoryEntry target)
        {
            foreach (DirectoryEntry child in target.Children)
            {
                Delete(child);
            }
            target.DeleteTree();
        }

        private static DirectoryEntry Open(string ldap, CredentialsConstruct credentials)
        {
            return new DirectoryEntry(ldap, credentials.UserName, credentials.Password, credentials.AuthType);
        }

        private static void Set(DirectoryEntry target, string name, string value)
        {
            // Null or empty values are skipped and leave the attribute unset, so optional fields
            // of a new object can be left blank.
            if (!string.IsNullOrEmpty(value)) target.Properties[name].Value = value;
        }

        /// <summary>
        /// unicodePwd takes the quoted password in UTF-16LE: the LDAP library sends text, so each character
        /// is followed by its zero high byte
        /// </summary>
        private static string Password(string password)
        {
            // For "ab" the result is quote, a, b, quote, each followed by a NUL character.
            return string.Concat(("\"" + password + "\"").Select(c => c + "\0"));
        }

        private static string Dn(string ldap)
        {
            return ldap.Substring(ldap.LastIndexOf('/') + 1);
        }

        private static string Text(PropertyValueCollection values)
        {
            return string.Join(", ", values.Cast<object>());
        }

        private static DataSet Table(params string[] columns)
        {
            var dataset = new DataSet();
            foreach (var column in columns) dataset.Columns.Add(column);
            return dataset;
        }
    }
}

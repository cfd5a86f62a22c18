/*
 * Plain holders that the client reads: credentials, fixed by the constructor and reused for every
 * entry the client opens, and the settings of a new group or user.
 */
using System.DirectoryServices;
using AutoMate.Plugins.ActiveDirectory.Actions;

namespace AutoMate.Plugins.ActiveDirectory.Constructs
{
    public class CredentialsConstruct
    {
        public CredentialsConstruct(string ldap, AuthenticationTypes authType, string userName, string password)
        {
            Ldap = ldap;
            AuthType = authType;
            UserName = userName;
            Password = password;
        }

        public string Ldap { get; }
        public AuthenticationTypes AuthType { get; }
        public string UserName { get; }
        public string Password { get; }
    }

    public class CreateGroupConstruct
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Desc { get; set; }
        /// <summary>
        /// Security adds the top bit to groupType, and Distribution leaves only the scope bit.
        /// </summary>
        public GroupType Type { get; set; }
        public GroupScope Scope { get; set; }
    }

    public class CreateUserConstruct
    {
        public string FirstName { get; set; }
        public string Initials { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
        public string Username { get; set; }
        public string PreUsername { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Empty strings in this class leave the matching attribute unset, and the four switches
        /// become userAccountControl bits or a pwdLastSet of zero.
        /// </summary>
        public bool ChangePassword { get; set; }
        public bool CanNotChangePassword { get; set; }
        public bool PasswordNeverExpires { get; set; }
        public bool DisableAccount { get; set; }
    }
}

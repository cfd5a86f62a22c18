/*
 * Shared helpers for the Active Directory activity runtimes: mapping exceptions to activity errors
 * by message text, pulling parts out of LDAP paths, and collecting a template user's groups.
 * CreateUserRuntime uses GetADUserParent and GetSecurityPermissions to copy a template's container
 * and groups.
 */
using AutoMate.Plugins.ActiveDirectory.Actions;
using AutoMate.Resources.Plugins.ActiveDirectory;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Text.RegularExpressions;

namespace AutoMate.Plugins.ActiveDirectory.Runtime
{
    public class Utilities
    {
        /// <summary>
        /// Always throws. The lowercased message is checked against known fragments in order, and
        /// the first match picks the error code, with ErrorArgs supplying the path, name or filter
        /// for the text. Anything unmatched becomes ActiveDirectoryFailed carrying the trimmed
        /// original message.
        /// </summary>
        public static void GetException(Exception e, ErrorArgs args)
        {
            string message = !String.IsNullOrEmpty(e.Message) ? e.Message.ToLower() : String.Empty ;
            if (message.Contains("unspecified error"))
                throw new ActivityException(ActiveDirectoryErrors.InvalidLDAP, R.LDAPInvalid, args.Ldap);
            if (message.Contains("logon failure: unknown user name or bad password"))
                throw new ActivityException(ActiveDirectoryErrors.Unauthorized, R.ErrorUnAuthorized);
            if (message.Contains("access is denied"))
                throw new ActivityException(ActiveDirectoryErrors.AccessDenied, R.ErrorAccessDenied);
            if (message.Contains("there is no such object on the server"))
                throw new ActivityException(ActiveDirectoryErrors.ADObjectDoesNotExist, R.ErrorADObjectDoesNotExist_f, args.Ldap);
            if (message.Contains("the object already exists"))
                throw new ActivityException(ActiveDirectoryErrors.ADObjectAlreadyExist, R.ErrorADObjectAlreadyExist_f, args.Name);
            if (message.Contains("search filter is invalid"))
                throw new ActivityException(ActiveDirectoryErrors.InvalidFilter, R.ErrorInvalidFilter_f, args.Filter);
            throw new ActivityException(ActiveDirectoryErrors.ActiveDirectoryFailed, R.ErrorActiveDirectoryFailed_f, e.Message.Trim());
        }
        public static string GetOU(string LDAP)
        {
            // Returns only the first OU value, matched case-insensitively:
            // CN=A,OU=Sales,OU=East,DC=example gives Sales, and a path without OU= gives an empty
            // string.
            Regex regex = new Regex(@"OU=([^,]*)", RegexOptions.IgnoreCase);
            Match match = regex.Match(LDAP);
            if (match.Success)
                return match.Groups[1].Value;
            else
                return string.Empty;
        }
        public static string GetCNFromLDAPPath(string LDAPPath)
        {
            Regex regex = new Regex(@"(.*?)CN=.*?,(.*)");
            Match match = regex.Match(LDAPPath);
            if (match.Success)
                return match.Groups[1].Value + match.Groups[2].Value;
            else
                return LDAPPath;
        }
        public static string GetADUserParent(string templatePath)
        {
            return GetCNFromLDAPPath(templatePath);
        }
        /// <summary>
        /// Matches the template by comparing the text after the last '/' in its path with the same
        /// part of each domain user's ADsPath, using the computer's domain and the process's
        /// credentials. It returns the matching user's authorization groups, nested ones included,
        /// that are GroupPrincipal instances. A template path without '/' gives an empty name to
        /// match.
        /// </summary>
        public static List<GroupPrincipal> GetSecurityPermissions(string templatePath)
        {
            List<GroupPrincipal> listPermissions = new List<GroupPrincipal>();
            Regex regex = new Regex(@"\/([^\/]+$)");
            string templateName = string.Empty;
            Match match = regex.Match(templatePath);
            PrincipalContext principalContext = new PrincipalContext(ContextType.Domain);
            UserPrincipal userPrincipal = new UserPrincipal(principalContext);
            PrincipalSearcher principalSearcher = new PrincipalSearcher(userPrincipal);
            if (match.Success)
            {
                templateName = match.Groups[1].Value;
            }
            foreach (UserPrincipal up in principalSearcher.FindAll())
            {
                string adUserPath = ((DirectoryEntry)up.GetUnderlyingObject()).Path;
                string adUserName = string.Empty;
                Match adUserMatch = regex.Match(adUserPath);
                if (match.Success)
                {
                    adUserName = adUserMatch.Groups[1].Value;
                }
                if (adUserName == templateName)
                {
                    PrincipalSearchResult<Principal> groups = up.GetAuthorizationGroups();
                    foreach (var item in groups)
                    {
                        if (item is GroupPrincipal)
                        {
                            listPermissions.Add((GroupPrincipal)item);
                        }
                    }
                }
            }
            principalSearcher.Dispose();
            return listPermissions;
        }
    }
}

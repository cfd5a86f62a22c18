/*
 * Creates an Active Directory user from the activity's binder settings and can copy two things
 * from a template user: its container and its group memberships. ExecuteStep fills a
 * CreateUserConstruct and picks the LDAP root. It runs ActiveDirectoryClient.CreateUser through
 * ThreadExecution so progress and abort keep working. If asked, it then adds the new account to
 * each group found for the template. Errors other than abort and already-translated AutoMate
 * errors become activity errors through Utilities.GetException. The helper methods below read a
 * template user's groups or properties, or write a single directory property.
 */
using AutoMate.Plugins.ActiveDirectory.Activities.ActiveDirectory;
using AutoMate.Plugins.ActiveDirectory.Binders.ActiveDirectory;
using AutoMate.Plugins.ActiveDirectory.Client;
using AutoMate.Plugins.ActiveDirectory.Constructs;
using AutoMate.Plugins.Runtime;
using AutoMate.Resources.Plugins.ActiveDirectory;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Text.RegularExpressions;

namespace AutoMate.Plugins.ActiveDirectory.Runtime.Activities.ActiveDirectory
{
    [ActivityRuntime(Executes = typeof(CreateUserActivity))]
    public class CreateUserRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            CreateUserBinder binder = (CreateUserBinder)args.Binder;
            // Expand AutoMate strings, from user-specified to real-expanded value
            string ldapUrl = binder.RLDAPPath;
            CreateUserConstruct userConstruct = new CreateUserConstruct();
            // Stays empty unless IsCopyTemplateOU is set; then it holds the template's parent
            // container and replaces ldapUrl as the connection root.
            string templateOU = string.Empty;
            // CreateUser fills this through the ref argument. The lambda captures this local and
            // ThreadExecution.Execute waits for the worker, so the value is ready for the group
            // step below.
            string SamAccountName = string.Empty;
            userConstruct.FirstName = binder.FirstName;
            userConstruct.Initials = binder.Initials;
            userConstruct.LastName = binder.LastName;
            userConstruct.FullName =  binder.RFullName;
            userConstruct.Username = binder.RUserLogon;
            userConstruct.PreUsername = binder.RUserPreLogon;
            // password will be translated in the runtime
            userConstruct.Password = GetCredentialValue(binder.Password);
            userConstruct.Email = binder.Email;
            userConstruct.ChangePassword = binder.IsMustChangePwd;
            userConstruct.CanNotChangePassword = binder.IsCanNotChangePwd;
            userConstruct.PasswordNeverExpires = binder.IsPwdNeverExpires;
            userConstruct.DisableAccount = binder.IsAccountDisable;
            // other properties
            string template = binder.TemplatePath;

            if (binder.IsCopyTemplateOU)
            {
                templateOU = Utilities.GetADUserParent(binder.TemplatePath);
            }
            Log(R.ActivityRunningADCreateUser, userConstruct.Username);
            // appearance - 30% indicates that the activity has begun
            Progress = 30;

            ///////////////
            // EXECUTION
            try
            {
                // The connection root decides where the user is created: the template's container
                // when copying the OU, otherwise the path the user entered.
                ActiveDirectoryClient adClient = new ActiveDirectoryClient(new CredentialsConstruct(binder.IsCopyTemplateOU ? templateOU : ldapUrl,
                                                                        binder.AuthType, 
                                                                        binder.UserName, 
                                                                        GetCredentialValue(binder.UserPassword)));
                // execution is on a different thread so that we can update the progress bar and abort
                ThreadExecution.Execute(() =>
                {
                    adClient.CreateUser(ref SamAccountName, userConstruct); // <- here is all the magic
                }
                , this);
                // Reached only if CreateUser returned without an exception, because Execute
                // rethrows worker failures, so groups are never copied for a user that was not
                // created.
                if (binder.IsCopyTemplateSecPerm)
                {
                    // The group lookup runs on this thread rather than through ThreadExecution, so
                    // progress does not advance and abort is not checked while it runs.
                    List<GroupPrincipal> secPerm = Utilities.GetSecurityPermissions(template);

                    // This context uses the computer's own domain and the process's credentials,
                    // not the binder's UserName and password, so the group changes run under the
                    // account running the task.
                    using (PrincipalContext principalContext = new PrincipalContext(ContextType.Domain))
                    {
                        foreach (var secPermItem in secPerm)
                        {
                            // add the user to the group

                            secPermItem.Members.Add(principalContext, IdentityType.SamAccountName,
                                SamAccountName);
                            // Each group is saved on its own. If one save throws, groups already
                            // saved keep the new member and the rest are skipped.
                            secPermItem.Save();
                        }
                    }
                }
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch (AutoMateException)
            {
                throw;
            }
            catch (Exception e)
            {
                ErrorArgs errArgs = new ErrorArgs();
                errArgs.Ldap = ldapUrl;
                // GetException always throws, so on any failure the Progress = 90 line below is
                // not reached.
                Utilities.GetException(e, errArgs);
            }
            // appearance - 90% indicates that the activity has completed the main work by now
            Progress = 90;
        }
        public List<GroupPrincipal> GetSecurityPermissionsTemp(string templatePath)
        {
            List<GroupPrincipal> listPermissions = new List<GroupPrincipal>();
            Regex regex = new Regex(@"\/([^\/]+$)");
            string templateName = string.Empty;
            Match match = regex.Match(templatePath);
            PrincipalContext principalContext = new PrincipalContext(ContextType.Domain);
            UserPrincipal userPrincipal = new UserPrincipal(principalContext);
            PrincipalSearcher principalSearcher = new PrincipalSearcher(userPrincipal);
            // If the template path has no '/', the name to match stays empty.
            if (match.Success)
            {
                templateName = match.Groups[1].Value;
            }
            // Enumerates every user in the domain, so the cost grows with the size of the
            // directory.
            foreach (UserPrincipal up in principalSearcher.FindAll())
            {
                string adUserPath = ((DirectoryEntry)up.GetUnderlyingObject()).Path;
                string adUserName = string.Empty;
                Match adUserMatch = regex.Match(adUserPath);
                if (match.Success)
                {
                    adUserName = adUserMatch.Groups[1].Value;
                }
                // Plain string equality, so the comparison is case-sensitive.
                if (adUserName == templateName)
                {
                    // Authorization groups include groups reached through nesting, not only direct
                    // memberships.
                    PrincipalSearchResult<Principal> groups = up.GetAuthorizationGroups();
                    foreach(var item in groups)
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
        /// <summary>
        /// Builds a map from each property name on the matching template user to its value as text.
        /// The user is found with the same last-'/' comparison as GetSecurityPermissionsTemp.
        /// </summary>
        public Dictionary<string, string> GetProperties(string templatePath)
        {
            Dictionary<string, string> listProperties = new Dictionary<string, string>();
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
                    DirectoryEntry UserEntry = up.GetUnderlyingObject() as DirectoryEntry;
                    PropertyCollection c = UserEntry.Properties;
                    foreach (string property in c.PropertyNames)
                    {
                        if (UserEntry.Properties[property].Value != null)
                        {

                            if (property.Equals("logonHours", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // logonHours is a byte array, so it is stored as hyphen-separated
                                // hex, e.g. bytes 255, 0, 15 give FF-00-0F.
                                var info = (byte[])UserEntry.Properties[property].Value;
                                var hex = BitConverter.ToString(info);
                                listProperties.Add(property, hex);
                            }
                            else
                            {
                                listProperties.Add(property, UserEntry.Properties[property].Value.ToString());
                            }
                        }
                        else
                        {
                            // A null value is recorded as the literal text NULL rather than being
                            // left out.
                            listProperties.Add(property, "NULL");
                        }
                    }
                }
            }
            principalSearcher.Dispose();
            return listProperties;
        }
        /// <summary>
        /// Writes one string into a directory entry's property without committing it; a null or
        /// empty value leaves the entry untouched. An existing property has its first value
        /// replaced, and a missing one gets the value added. logonHours is parsed from
        /// space-separated decimal bytes, e.g. "255 0 15" becomes {255, 0, 15}. Convert.ToByte
        /// throws on a token that is not a number or is above 255.
        /// </summary>
        private static void SetProperty(DirectoryEntry dEntry, string propertyName, string propertyValue)
        {

            if (!String.IsNullOrEmpty(propertyValue))
            {
                if (dEntry.Properties.Contains(propertyName))
                {
                    if (!propertyName.Equals("logonHours", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Only index 0 is replaced; any further values of a multi-valued property
                        // stay as they were.
                        dEntry.Properties[propertyName][0] = propertyValue;
                    }
                    else
                    {
                        var array = propertyValue.Split(' ').Select(s => Convert.ToByte(s)).ToArray();
                        dEntry.Properties[propertyName][0] = array;
                    }
                }
                else
                {
                    if (!propertyName.Equals("logonHours", StringComparison.InvariantCultureIgnoreCase))
                    {
                        dEntry.Properties[propertyName].Add(propertyValue);
                    }
                    else
                    {
                        var array = propertyValue.Split(' ').Select(s => Convert.ToByte(s)).ToArray();
                        dEntry.Properties[propertyName].Add(array);
                    }
                }
            }
        }
    }
}

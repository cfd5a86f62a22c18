/*
 * Runs a directory search in one of three query modes chosen by the binder and stores the matches
 * as a dataset. ParsePath builds an LDAP filter from an object type and a name, and QueryPath uses
 * a filter supplied in the binder. Any other mode takes a full query string with no LDAP path. The
 * path modes search through an ActiveDirectoryClient bound to the LDAP path, while the query mode
 * calls the static ListObjectPath with credentials whose path is null. Both pass the bound
 * timeout, run inside ThreadExecution.Execute, and hand their result to CreateDataset.
 */
using System;

using AutoMate.Plugins.ActiveDirectory.Client;
using AutoMate.Plugins.ActiveDirectory.Constructs;
using AutoMate.Plugins.ActiveDirectory.Actions;
using AutoMate.Plugins.ActiveDirectory.Binders.ActiveDirectory;
using AutoMate.Plugins.ActiveDirectory.Activities.ActiveDirectory;

using AutoMate.Plugins.Types;

using AutoMate.Plugins.Runtime;
using AutoMate.Resources.Plugins.ActiveDirectory;

namespace AutoMate.Plugins.ActiveDirectory.Runtime.Activities.ActiveDirectory
{
    /// <summary>
    /// ListObjectPath RUNTIME
    /// </summary>
    [ActivityRuntime(Executes = typeof(ListObjectPathActivity))]
    public class ListObjectPathRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (ListObjectPathBinder)args.Binder;
            
            var queryMode = binder.QueryMode;
            var resultDatasetName = binder.RParamDataset;
            var timeOut = binder.RTimeout;

            // All three start empty so each branch sets only the inputs its mode uses. In the
            // query mode ldapPath stays empty, including in the error arguments below.
            var ldapPath = string.Empty;
            var filter = string.Empty;
            var query = string.Empty;

            if (queryMode == QueryType.ParsePath)
            {
                ldapPath = binder.RLDAPPath;

                var objectMode = binder.ObjectTypeMode;
                var name = binder.RFilter;

                // The enum member's name is lowercased to form the objectCategory value, and
                // Printer is then overridden to printqueue. For a Printer named Sales the filter
                // becomes (&(objectCategory=printqueue)(name=Sales)).
                var objectMember = objectMode.ToString().ToLower();

                //A special case fall back
                if (objectMode == ObjectType.Printer) objectMember = "printqueue";

                //Build filter string
                filter = string.Format("(&(objectCategory={0})(name={1}))", objectMember, name);
            }
            else if (queryMode == QueryType.QueryPath)
            {
                ldapPath = binder.RLDAPPath;
                filter = binder.RCustomFilter;
            }
            else
            {
                // Any mode other than the two path modes lands here, including values that are
                // neither.
                query = binder.RQuery;
            }

            Log(R.ActivityRunningADListObjectPath, resultDatasetName);

            Progress = 30;

            DataSet resultDataset = null;
            try
            {
                // This test must match the branches above: the path modes filled ldapPath and
                // filter, while the query mode filled only query.
                if (queryMode == QueryType.ParsePath || queryMode == QueryType.QueryPath)
                {
                    var adClient = new ActiveDirectoryClient(new CredentialsConstruct(
                        ldapPath,
                        binder.AuthType,
                        binder.UserName,
                        GetCredentialValue(binder.UserPassword)
                        ));

                    ThreadExecution.Execute(() =>
                    {
                        resultDataset = adClient.ListObjectPath(filter, timeOut);
                    }, this);
                }
                else
                {
                    var credentials = new CredentialsConstruct(
                            null,
                            binder.AuthType,
                            binder.UserName,
                            GetCredentialValue(binder.UserPassword)
                        );

                    ThreadExecution.Execute(() =>
                    {
                        resultDataset = ActiveDirectoryClient.ListObjectPath(query, timeOut, credentials);
                    }, this);
                }
            }
            catch (AmAbortException) { throw; }
            catch (AutoMateException) { throw; }
            catch (Exception ex) //General error
            {
                var argError = new ErrorArgs();
                argError.Ldap = ldapPath;
                Utilities.GetException(ex, argError);
            }

            Progress = 85;
            CreateDataset(resultDatasetName, resultDataset);
            Progress = 90;
        }
    }
}

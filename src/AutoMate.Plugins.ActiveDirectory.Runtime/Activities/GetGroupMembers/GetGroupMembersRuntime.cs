/*
 * Reads the members of the group at the bound LDAP path into a dataset and publishes it under the
 * dataset name from the binder. The client call runs inside ThreadExecution.Execute and writes its
 * result into a captured local. CreateDataset reads that local once the try block ends. Progress
 * moves through 30, 85 and 90 around the query and publish steps.
 */
using System;

using AutoMate.Plugins.ActiveDirectory.Client;
using AutoMate.Plugins.ActiveDirectory.Constructs;
using AutoMate.Plugins.ActiveDirectory.Binders.ActiveDirectory;
using AutoMate.Plugins.ActiveDirectory.Activities.ActiveDirectory;

using AutoMate.Plugins.Types;

using AutoMate.Plugins.Runtime;
using AutoMate.Resources.Plugins.ActiveDirectory;


namespace AutoMate.Plugins.ActiveDirectory.Runtime.Activities.ActiveDirectory
{
    /// <summary>
    /// GetGroupMembers RUNTIME
    /// </summary>
    [ActivityRuntime(Executes = typeof(GetGroupMembersActivity))]
    public class GetGroupMembersRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (GetGroupMemberBinder)args.Binder;

            var ldapPath = binder.RLDAPPath;
            var resultDatasetName = binder.RDataset;

            Log(R.ActivityRunningADGetGroupMembers, ldapPath, resultDatasetName);

            Progress = 30;

            // Initialized to null because only the lambda assigns it, and a local written only
            // inside a lambda is not definitely assigned afterwards. Null is what CreateDataset
            // receives if the call never assigns it.
            DataSet resultDataset= null;
            try
            {
                var adClient = new ActiveDirectoryClient(new CredentialsConstruct(
                    ldapPath,
                    binder.AuthType,
                    binder.UserName,
                    GetCredentialValue(binder.UserPassword)
                    ));

                ThreadExecution.Execute(() =>
                {
                    resultDataset = adClient.GetGroupMembers();
                }, this);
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

/*
 * Loads the object at the bound LDAP path as a dataset and stores it under the binder's dataset
 * name. The path and credentials go into a new ActiveDirectoryClient, and GetObjectDataset runs
 * through ThreadExecution.Execute. Its return value leaves the lambda in a captured local, so
 * CreateDataset can run after the error handling.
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
    /// GetObjectDataset RUNTIME
    /// </summary>
    [ActivityRuntime(Executes = typeof(GetObjectDatasetActivity))]
    public class GetObjectDatasetRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (GetObjectDatasetBinder)args.Binder;

            var ldapPath = binder.RLDAPPath;
            var resultDatasetName = binder.RDataset;

            Log(R.ActivityRunningADGetObjectDataset, resultDatasetName, ldapPath);

            Progress = 30;
            // Starts as null because the assignment inside the lambda alone would not make it
            // definitely assigned for the read below.
            DataSet resultDataset = null;
            try
            {
                var adClient = new ActiveDirectoryClient(new CredentialsConstruct(
                    ldapPath,
                    binder.AuthType,
                    binder.UserName,
                    GetCredentialValue(binder.UserPassword)
                    ));
                
                ThreadExecution.Execute(()=> {
                    resultDataset = adClient.GetObjectDataset();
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

            // Publishing happens outside the try, so an exception thrown by CreateDataset is not
            // routed through the LDAP error handler and carries no path.
            Progress = 85;
            CreateDataset(resultDatasetName, resultDataset);
            Progress = 90;
        }
    }
}

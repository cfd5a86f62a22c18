/*
 * Renames the object at the bound LDAP path to the name taken from the binder. A new
 * ActiveDirectoryClient is built for that object with the bound authentication type, user name and
 * resolved password. RenameObject runs through ThreadExecution.Execute, with Progress at 30 before
 * and 90 after.
 */
using System;

using AutoMate.Plugins.ActiveDirectory.Client;
using AutoMate.Plugins.ActiveDirectory.Constructs;
using AutoMate.Plugins.ActiveDirectory.Binders.ActiveDirectory;
using AutoMate.Plugins.ActiveDirectory.Activities.ActiveDirectory;

using AutoMate.Plugins.Runtime;
using AutoMate.Resources.Plugins.ActiveDirectory;

namespace AutoMate.Plugins.ActiveDirectory.Runtime.Activities.ActiveDirectory
{
    /// <summary>
    /// RenameObject RUNTIME
    /// </summary>
    [ActivityRuntime(Executes = typeof(RenameObjectActivity))]
    public class RenameObjectRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (RenameObjectBinder)args.Binder;

            var ldapPath = binder.RLDAPPath;
            var newName = binder.RName;

            Log(R.ActivityRunningADRenameObject, ldapPath, newName);
            Progress = 30;
            try
            {
                var adClient = new ActiveDirectoryClient(new CredentialsConstruct(
                    ldapPath,
                    binder.AuthType,
                    binder.UserName,
                    GetCredentialValue(binder.UserPassword)
                    ));

                // The call produces no value, so nothing has to leave the lambda and there is no
                // captured result local, unlike the lookup steps.
                ThreadExecution.Execute(() =>
                {
                    adClient.RenameObject(newName);
                }, this);
            }
            catch (AmAbortException) { throw; }
            catch (AutoMateException) { throw; }
            catch (Exception ex) //General error
            {
                // Other exception types are handed to Utilities.GetException with the object's
                // original path, not the new name.
                var argError = new ErrorArgs();
                argError.Ldap = ldapPath;
                Utilities.GetException(ex, argError);
            }

            Progress = 90;
        }
    }
}

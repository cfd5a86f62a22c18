/*
 * Moves the object at the bound LDAP path under a new parent given by the binder's new LDAP path.
 * ExecuteStep builds an ActiveDirectoryClient for the object being moved, using the bound
 * credentials. It calls MoveObject with the parent path inside ThreadExecution.Execute and moves
 * Progress from 30 to 90.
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
    /// Move object RUNTIME
    /// </summary>
    
    [ActivityRuntime(Executes = typeof(MoveObjectActivity))]
    public class MoveObjectRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (MoveObjectBinder)args.Binder;

            var ldapPath = binder.RLDAPPath;
            var parentLdap = binder.RNewLDAPPath;

            Log(R.ActivityRunningADMoveObject, ldapPath, parentLdap);

            Progress = 30;
            try
            {
                var adClient = new ActiveDirectoryClient(new CredentialsConstruct(
                    ldapPath,
                    binder.AuthType,
                    binder.UserName,
                    GetCredentialValue(binder.UserPassword)
                    ));

                // The client is bound to the object's own path, so only the destination is passed
                // to the move.
                ThreadExecution.Execute(() =>
                {
                    adClient.MoveObject(parentLdap);
                }, this);
            }
            catch (AmAbortException) { throw; }
            catch (AutoMateException) { throw; }
            catch (Exception ex) //General error
            {
                // The error records the object's current path, not the destination path. Errors of
                // the abort or AutoMate types were rethrown unchanged instead of reaching here.
                var argError = new ErrorArgs();
                argError.Ldap = ldapPath;
                Utilities.GetException(ex, argError);
            }

            Progress = 90;
        }
    }
}

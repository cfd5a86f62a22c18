/*
 * Deletes the directory object at the LDAP path taken from the bound settings, using the
 * activity's authentication type, user name and resolved password. ExecuteStep logs the path,
 * builds an ActiveDirectoryClient for that object and runs the delete through
 * ThreadExecution.Execute. Progress moves from 30 to 90. Other errors go to Utilities.GetException
 * along with the path.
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
    /// Delete object RUNTIME
    /// </summary>
    [ActivityRuntime(Executes = typeof(DeleteObjectActivity))]
    public class DeleteObjectRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            // The cast sits outside the try, so a binder of another type fails with an
            // InvalidCastException that none of the catch clauses below handles.
            var binder = (DeleteObjectBinder)args.Binder;

            var ldapPath = binder.RLDAPPath;

            Log(R.ActivityRunningADDeleteObject, ldapPath);

            Progress = 30;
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
                    adClient.DeleteObject();
                }, this);
            }
            catch (AmAbortException) { throw; }
            catch (AutoMateException) { throw; }
            catch (Exception ex) //General error
            {
                // Exceptions of the abort and AutoMate types were rethrown unchanged above.
                // Everything else reaches here and carries the LDAP path into the error handler.
                var argError = new ErrorArgs();
                argError.Ldap = ldapPath;
                Utilities.GetException(ex, argError);
            }

            Progress = 90;
        }
    }
}

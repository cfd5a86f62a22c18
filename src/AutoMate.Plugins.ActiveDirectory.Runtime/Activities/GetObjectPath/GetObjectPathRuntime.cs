/*
 * Looks up the LDAP path of a named object of a chosen object type, searching from the bound LDAP
 * path, and writes it into a result variable. ExecuteStep reads the name, the type mode and the
 * target variable from the binder. It builds an ActiveDirectoryClient with the bound credentials
 * and calls GetObjectPath inside ThreadExecution.Execute. It then passes the captured string to
 * UpdateVariable.
 */
using System;
 
using AutoMate.Plugins.ActiveDirectory.Client;
using AutoMate.Plugins.ActiveDirectory.Constructs;
using AutoMate.Plugins.ActiveDirectory.Binders.ActiveDirectory;
using AutoMate.Plugins.ActiveDirectory.Activities.ActiveDirectory;
using AutoMate.Plugins.ActiveDirectory.Actions;

using AutoMate.Plugins.Runtime;
using AutoMate.Resources.Plugins.ActiveDirectory;

namespace AutoMate.Plugins.ActiveDirectory.Runtime.Activities.ActiveDirectory
{
    /// <summary>
    /// GetObjectPath RUNTIME
    /// </summary>
    [ActivityRuntime(Executes = typeof(GetObjectPathActivity))]
    public class GetObjectPathRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (GetObjectPathBinder)args.Binder;

            var ldapPath = binder.RLDAPPath;
            var objectName = binder.RName;
            var resultVariable = binder.RResultVariable;
            var objectType = binder.ObjectTypeMode;

            Log(R.ActivityRunningADGetObjectPath, objectName, objectType, resultVariable);

            Progress = 30;

            // Starts as an empty string so the captured local is definitely assigned. The result
            // variable receives this empty value if the lookup never assigns it.
            var objectLdap = string.Empty;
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
                    objectLdap = adClient.GetObjectPath(objectName, objectType);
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
            // Runs after the try, so the variable is written only once control has passed the
            // error handling, with either the found path or the initial value.
            UpdateVariable(resultVariable, objectLdap);
            Progress = 90;
        }
    }
}

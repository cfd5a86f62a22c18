/*
 * Reads one property of the object at the bound LDAP path and stores its value as a string in a
 * result variable. The property name comes from the binder, and the client is built from the path
 * and the bound credentials. GetObjectProperty runs through ThreadExecution.Execute, and the value
 * leaves the lambda through a captured local that UpdateVariable consumes after the error
 * handling.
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
    /// GetObjectProperty RUNTIME
    /// </summary>
    [ActivityRuntime(Executes = typeof(GetObjectPropertyActivity))]
    public class GetObjectPropertyRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            var binder = (GetObjectPropertyBinder)args.Binder;

            var ldapPath = binder.RLDAPPath;
            var propertyName = binder.RName;
            var resultVariable = binder.RResultVariable;

            Log(R.ActivityRunningADGetObjectProperty, ldapPath, propertyName, resultVariable);
            Progress = 30;
            
            // Empty string by default, because the write inside the lambda does not count as
            // definite assignment. This value is what reaches UpdateVariable if the call never
            // sets it.
            var propertyValue = string.Empty;
            try
            {
                // GetCredentialValue is evaluated here inside the try, so a failure while
                // resolving the password is handled by the catch clauses below.
                var adClient = new ActiveDirectoryClient(new CredentialsConstruct(
                    ldapPath,
                    binder.AuthType,
                    binder.UserName,
                    GetCredentialValue(binder.UserPassword)
                    ));

                ThreadExecution.Execute(() =>
                {
                    propertyValue = adClient.GetObjectProperty(propertyName);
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
            UpdateVariable(resultVariable, propertyValue);
            Progress = 90;
        }
    }
}

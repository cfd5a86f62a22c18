using AutoMate.Plugins.ActiveDirectory.Activities.ActiveDirectory;
using AutoMate.Plugins.ActiveDirectory.Binders.ActiveDirectory;
using AutoMate.Plugins.ActiveDirectory.Client;
using AutoMate.Plugins.ActiveDirectory.Constructs;
using AutoMate.Plugins.Runtime;
using AutoMate.Resources.Plugins.ActiveDirectory;
using System;
using System.Linq;
using AutoMate.Plugins.ActiveDirectory.Actions;

namespace AutoMate.Plugins.ActiveDirectory.Runtime.Activities.ActiveDirectory
{
    /// <summary>
    /// Registers this runtime for ModifyUserActivity. The binder must be a ModifyUserBinder.
    /// </summary>
    [ActivityRuntime(Executes = typeof(ModifyUserActivity))]
    public class ModifyUserRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            ModifyUserBinder binder = (ModifyUserBinder)args.Binder;
            // Expand AutoMate strings, from user-specified to real-expanded value
            string ldapUrl = binder.RLDAPPath;
            UserAction userAction = binder.UserAction;
            // these may or may not needed, dependent on the action
            string newName = string.Empty;
            string newPassword = string.Empty;

            //(AM-7797) get the changes of the UserAction
            if (userAction == UserAction.Move)
            {
                // For Move, RName holds the destination container path, not a new user name.
                newName = binder.RName;
            }
            if (userAction == UserAction.ResetPassword)
            {
                // The reset password is resolved only for ResetPassword. Other actions never read
                // binder.ResetPassword.
                newPassword = GetCredentialValue(binder.ResetPassword);
            }
            Log(R.ActivityRunningADModifyUser, userAction, ldapUrl);
            // appearance - 30% indicates that the activity has begun
            Progress = 30;

            ///////////////
            // EXECUTION

            try
            {
                ActiveDirectoryClient adClient = new ActiveDirectoryClient(new CredentialsConstruct(ldapUrl,
                                                                      binder.AuthType,
                                                                      binder.UserName,
                                                                      GetCredentialValue(binder.UserPassword)));
                // execution is on a different thread so that we can update the progress bar and abort
                ThreadExecution.Execute(() =>
                {
                    adClient.ModifyUser(userAction, newName, newPassword); // <- here is all the magic
                }
                , this);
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
                // GetException always throws, so Progress reaches 90 only on success.
                Utilities.GetException(e, errArgs);
            }
            // appearance - 90% indicates that the activity has completed the main work by now
            Progress = 90;
        }
    }
}

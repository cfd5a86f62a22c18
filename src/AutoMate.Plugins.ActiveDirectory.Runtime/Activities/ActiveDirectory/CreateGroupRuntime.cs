using AutoMate.Plugins.ActiveDirectory.Activities.ActiveDirectory;
using AutoMate.Plugins.ActiveDirectory.Binders.ActiveDirectory;
using AutoMate.Plugins.ActiveDirectory.Client;
using AutoMate.Plugins.ActiveDirectory.Constructs;
using AutoMate.Plugins.Runtime;
using AutoMate.Resources.Plugins.ActiveDirectory;
using System;
using System.Linq;

namespace AutoMate.Plugins.ActiveDirectory.Runtime.Activities.ActiveDirectory
{
    /// <summary>
    /// Registers this runtime for CreateGroupActivity. The host's binder must be a
    /// CreateGroupBinder, or the cast below throws InvalidCastException.
    /// </summary>
    [ActivityRuntime(Executes = typeof(CreateGroupActivity))]
    public class CreateGroupRuntime: ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            CreateGroupBinder binder = (CreateGroupBinder)args.Binder;
            // Expand AutoMate strings, from user-specified to real-expanded value
            CreateGroupConstruct groupConstruct = new CreateGroupConstruct();
            string ldapUrl = binder.RLDAPPath;
            groupConstruct.Name = binder.RName;
            groupConstruct.DisplayName = binder.Display;
            groupConstruct.Desc = binder.Description;
            groupConstruct.Type = binder.GroupType;
            groupConstruct.Scope = binder.GroupScope;

            Log(R.ActivityRunningADCreateGroup, groupConstruct.Name);
            // appearance - 30% indicates that the activity has begun
            Progress = 30;

            ///////////////
            // EXECUTION
            try
            {
                // The client is built inside the try so that connection and credential failures go
                // through the same error mapping as the create itself.
                ActiveDirectoryClient adClient = new ActiveDirectoryClient(new CredentialsConstruct(ldapUrl, 
                                                                    binder.AuthType, 
                                                                    binder.UserName, 
                                                                    GetCredentialValue(binder.UserPassword)));
                // execution is on a different thread so that we can update the progress bar and abort
                ThreadExecution.Execute(() =>
                {
                    adClient.CreateGroup(groupConstruct); // <- here is all the magic
                }
                , this);
            }
            catch (AmAbortException)
            {
                // Abort and AutoMate exceptions pass through unchanged. Only other exceptions are
                // translated below.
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
                // GetException always throws, so Progress reaches 90 only after a successful
                // create.
                Utilities.GetException(e, errArgs);
            }
            // appearance - 90% indicates that the activity has completed the main work by now
            Progress = 90;
        }
    }
}

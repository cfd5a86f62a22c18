/*
 * Runs the Modify Group activity. It reads the group action and related values from the binder and
 * expands each selected member's LDAP path. It then hands everything to
 * ActiveDirectoryClient.ModifyGroup on a ThreadExecution worker, so progress and abort keep
 * working. Errors other than abort and already-translated AutoMate errors become activity errors
 * through Utilities.GetException.
 */
using AutoMate.Plugins.ActiveDirectory.Actions;
using AutoMate.Plugins.ActiveDirectory.Binders.ActiveDirectory;
using AutoMate.Plugins.ActiveDirectory.Client;
using AutoMate.Plugins.ActiveDirectory.Constructs;
using AutoMate.Plugins.ActiveDirectory.Activities.ActiveDirectory;
using AutoMate.Plugins.Runtime;
using AutoMate.Resources.Plugins.ActiveDirectory;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AutoMate.Plugins.ActiveDirectory.Runtime.Activities.ActiveDirectory
{
    [ActivityRuntime(Executes = typeof(ModifyGroupActivity))]
    public class ModifyGroupRuntime : ActivityRuntime
    {
        protected override void ExecuteStep(ExecuteArgs args)
        {
            ModifyGroupBinder binder = (ModifyGroupBinder)args.Binder;
            // Expand AutoMate strings, from user-specified to real-expanded value
            string ldapUrl = binder.RLDAPPath;
            GroupAction groupAction = binder.GroupAction;
            // Name and CommonName are passed on as read from the binder; only the member paths
            // below go through ExpandAutoMateString here.
            string newName = binder.Name;
            string rootLdap = binder.CommonName;
            List<string> userLdaps = new List<string>();
            foreach (var item in binder.UserAttribute)
            {
                // One entry per UserAttribute item, in the same order; an empty UserAttribute list
                // passes an empty list to ModifyGroup.
                userLdaps.Add(ExpandAutoMateString(item.Ldap));
            }
            Log(R.ActivityRunningADModifyGroup, groupAction, ldapUrl);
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
                    // All four values are passed whatever groupAction is; this runtime does not
                    // filter them by action.
                    adClient.ModifyGroup(groupAction, newName, userLdaps, rootLdap); // <- here is all the magic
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
                // GetException always throws, so the Progress = 90 line is reached only on
                // success.
                Utilities.GetException(e, errArgs);
            }
            // appearance - 90% indicates that the activity has completed the main work by now
            Progress = 90;
        }
    }
}

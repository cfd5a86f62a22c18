using AutoMate.Plugins.ActiveDirectory.Actions;
using AutoMate.Plugins.ActiveDirectory.Binders.ActiveDirectory;
using AutoMate.Plugins.ActiveDirectory.Client;
using AutoMate.Plugins.ActiveDirectory.Constructs;
using AutoMate.Plugins.ActiveDirectory.Activities.ActiveDirectory;
using AutoMate.Plugins.Runtime;
using AutoMate.Resources.Plugins.ActiveDirectory;
using System;
using System.Linq;

namespace AutoMate.Plugins.ActiveDirectory.Runtime.Activities.ActiveDirectory
{
    /// <summary>
    /// A conditional runtime. The boolean from Evaluate becomes the step's result that the host
    /// branches on.
    /// </summary>
    [ActivityRuntime(Executes = typeof(ObjectExistActivity))]
    public class ObjectExistRuntime : ConditionalActivityRuntime
	{
        protected override bool Evaluate(EvaluateArgs args)
        {
            ObjectExistBinder binder = (ObjectExistBinder)args.Binder;
            // Expand AutoMate strings, from user-specified to real-expanded value
            string ldapUrl = binder.RLDAPPath;

            string objectName = binder.RName;
            ObjectType objectType = binder.ObjectType;

            Log(R.ActivityRunningADObjectExist, objectName, objectType);
            // appearance - 30% indicates that the activity has begun
            Progress = 30;

            ///////////////
            // EXECUTION
            bool objectExist = false;
            // objectExist stays false unless the worker sets it. It is read only after Execute
            // returns.
            try
            {
                ActiveDirectoryClient adClient = new ActiveDirectoryClient(new CredentialsConstruct(ldapUrl, 
                                                                        binder.AuthType, 
                                                                        binder.UserName, 
                                                                        GetCredentialValue(binder.UserPassword)));
                // execution is on a different thread so that we can update the progress bar and abort
                ThreadExecution.Execute(() =>
                {
                    objectExist = adClient.ObjectExist(objectName, objectType); // <- here is all the magic
                }
                , this);
            }
            catch (AmAbortException)
            {
                throw;
            }
            catch(AutoMateException)
            {
                throw;
            }
            catch (Exception e)
            {
                ErrorArgs errArgs = new ErrorArgs();
                errArgs.Ldap = ldapUrl;
                // GetException always throws, so a directory error surfaces as an exception and
                // never as a false result.
                Utilities.GetException(e, errArgs);
            }
            // appearance - 90% indicates that the activity has completed the main work by now
            Progress = 90;
            return objectExist;
        }
   	}
}

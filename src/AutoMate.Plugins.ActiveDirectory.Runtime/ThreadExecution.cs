/*
 * Runs a delegate on a new thread while the calling thread polls every 100 ms. Each poll pumps
 * messages, raises the activity's Progress by one while it is below 80, and checks for a task
 * abort. An exception from the delegate is kept and rethrown on the calling thread once the worker
 * ends. On abort, the worker is aborted and AmAbortException is thrown.
 */
using AutoMate.Plugins.Runtime;
using System;
using System.Threading;

namespace AutoMate.Plugins.ActiveDirectory.Runtime
{
    public class ThreadExecution
    {
        public delegate void Function();

        public static void Execute(Function function, ActivityRuntime activityRuntime)
        {
            bool threadEnded = false;
            Exception threadException = null;
            Thread t = new Thread(() =>
            {
                try
                {
                    function();
                }
                catch (Exception e)
                {
                    threadException = e;
                }
                finally
                {
                    threadEnded = true;
                }
            });
            t.Start();
            while (!threadEnded)
            {
                // Starting from a Progress of 30, the bar reaches 80 after 50 polls, about five
                // seconds.
                Thread.Sleep(100);

                // In case that the client cannot pump messages
                activityRuntime.PumpMessages();

                // progress update
                if (activityRuntime.Progress < 80)
                    activityRuntime.Progress++;

                if (activityRuntime.IsTaskAborting)
                {
                    t.Abort();
                    throw new AmAbortException();
                }
            }
            if (threadException != null)
                throw threadException;
        }
    }
}

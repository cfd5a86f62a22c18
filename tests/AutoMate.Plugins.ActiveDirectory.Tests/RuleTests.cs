/*
 * Tests two helpers without a directory: ThreadExecution, which runs work on behalf of a step, and
 * Utilities.GetException, which turns an error message into an ActivityException carrying a code.
 */
using System;
using System.Threading;
using AutoMate.Plugins.ActiveDirectory.Actions;
using AutoMate.Plugins.ActiveDirectory.Runtime;
using AutoMate.Plugins.Runtime;
using Xunit;

namespace AutoMate.Plugins.ActiveDirectory.Tests
{
    public class RuleTests
    {
        private class Step : ActivityRuntime { }

        [Fact]
        public void ThreadExecution_HandsTheWorkersExceptionToTheCaller_AndStopsOnAbort()
        {
            var failure = new InvalidOperationException("worker failed");
            // The worker's exception reaches the caller as the same instance, not wrapped.
            Assert.Same(failure, Assert.Throws<InvalidOperationException>(() => ThreadExecution.Execute(() => throw failure, new Step())));

            var step = new Step { IsTaskAborting = true };
            // With the step already marked as aborting, Execute is expected to throw
            // AmAbortException for a worker that would sleep for ten seconds.
            Assert.Throws<AmAbortException>(() => ThreadExecution.Execute(() => Thread.Sleep(10000), step));
        }

        /// <summary>
        /// The last row's wording differs from the existing-object message, and it falls to the
        /// general ActiveDirectoryFailed code.
        /// </summary>
        [Theory]
        [InlineData("Unspecified error", ActiveDirectoryErrors.InvalidLDAP)]
        [InlineData("Logon failure: unknown user name or bad password.", ActiveDirectoryErrors.Unauthorized)]
        [InlineData("Access is denied.", ActiveDirectoryErrors.AccessDenied)]
        [InlineData("There is no such object on the server.", ActiveDirectoryErrors.ADObjectDoesNotExist)]
        [InlineData("The object already exists.", ActiveDirectoryErrors.ADObjectAlreadyExist)]
        [InlineData("The search filter is invalid.", ActiveDirectoryErrors.InvalidFilter)]
        [InlineData("Entry Already Exists", ActiveDirectoryErrors.ActiveDirectoryFailed)]
        public void GetException_MapsTheMessageToItsErrorCode(string message, ActiveDirectoryErrors code)
        {
            // GetException throws rather than returns, so the code is read from the thrown
            // exception.
            var error = Assert.Throws<ActivityException>(() =>
                Utilities.GetException(new Exception(message), new ErrorArgs { Ldap = "LDAP://dc/CN=x" }));
            Assert.Equal(code, error.Code);
        }
    }
}

/*
 * Checks that IpcFileLock, taken by name, keeps a second holder out until the first releases it.
 * TryAcquireOnOtherThread tries the lock with a 100 timeout on a thread of its own and returns
 * what the attempt threw, or null when it got the lock and let it go.
 */
using System;
using System.Threading;
using WpfCommonLib;
using Xunit;

namespace SecureBrowser.Tests.WpfCommonLib
{
    public class IpcFileLockTests
    {
        private static Exception TryAcquireOnOtherThread(string name)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    using (IpcFileLock.Acquire(name, 100)) { }
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            thread.Start();
            thread.Join();
            return error;
        }

        [Fact]
        public void SecondHolderTimesOutWhileHeldAndGetsItAfterRelease()
        {
            // A new GUID in the name keeps this lock apart from those of any other run.
            var name = "IpcFileLockTests-" + Guid.NewGuid().ToString("N");
            using (IpcFileLock.Acquire(name, 100))
            {
                Assert.IsType<TimeoutException>(TryAcquireOnOtherThread(name));
            }
            Assert.Null(TryAcquireOnOtherThread(name));
        }
    }
}

/*
 * Checks that BrowserProcessUtil.Exsits tells the browser's process name from the login's by
 * running real processes under each name. StartNamed copies /bin/sleep under the wanted file name
 * so that the process takes that name. The finally block kills whichever processes started and
 * deletes the folder, even when an assert fails.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using CsCore;
using Xunit;

namespace SecureBrowser.Tests.OneGateLogin
{
    public class BrowserProcessUtilTests
    {
        // Runs a copy of sleep under the given name and waits until the process list shows it.
        private static Process StartNamed(string dir, string name)
        {
            string path = Path.Combine(dir, name);
            File.Copy("/bin/sleep", path, true);
            var process = Process.Start(new ProcessStartInfo(path, "30") { UseShellExecute = false });
            // /proc/<pid>/comm holds the running program's name cut to 15 characters;
            // "SecureBrowserII" has exactly 15, so it matches, while a longer name would never
            // match and this loop would not end.
            while (File.ReadAllText("/proc/" + process.Id + "/comm").Trim() != name)
            {
                Thread.Sleep(10);
            }
            return process;
        }

        [Fact]
        public void ExsitsSeesTheBrowserProcessButNotTheLoginProcess()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            Process login = null, browser = null;
            try
            {
                login = StartNamed(dir, "SecureBrowser");
                Assert.False(BrowserProcessUtil.Exsits());

                browser = StartNamed(dir, "SecureBrowserII");
                Assert.True(BrowserProcessUtil.Exsits());
            }
            finally
            {
                foreach (var p in new[] { login, browser })
                {
                    if (p != null) { p.Kill(); p.WaitForExit(); }
                }
                Directory.Delete(dir, true);
            }
        }
    }
}

/*
 * Checks that Logger writes error and fatal entries, with their format arguments filled in, to
 * logDir inside a folder named by the day in yyyyMMdd. The static settings are set after Instance
 * is read and before the first write, and the finally block deletes the whole folder.
 */
using System;
using System.IO;
using WpfCommonLib;
using Xunit;

namespace SecureBrowser.Tests.WpfCommonLib
{
    public class LoggerTests
    {
        [Fact]
        public void ErrorLineIsWrittenToTheFileOfItsDay()
        {
            var dir = Path.Combine(Path.GetTempPath(), "LoggerTests-" + Guid.NewGuid().ToString("N"));
            var logger = Logger.Instance;
            Logger.logDir = dir;
            Logger.logFile = "test.log";
            // A queue of 100 entries is far more than this test writes, so finding the text shows
            // the entries were not held back until the queue filled.
            Logger.queueSize = 100;
            Logger.maxLogAge = 3600;
            try
            {
                // An error is flushed at once, without waiting for the queue to fill.
                logger.WriteErrorLog("disk {0} full", "C");

                var path = Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd"), "test.log");
                var text = File.ReadAllText(path);
                Assert.Contains("[ERROR]", text);
                Assert.Contains("disk C full", text);

                // So is a fatal entry.
                logger.WriteFatalLog("out of memory");
                Assert.Contains("[FATAL]", File.ReadAllText(path));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}

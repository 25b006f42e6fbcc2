/*
 * Checks FilePathHelper's name and path tests: reserved device names with or without an extension
 * and in either letter case, forbidden characters, a trailing dot and a byte limit are refused.
 */
using WpfCommonLib;
using Xunit;

namespace SecureBrowser.Tests.WpfCommonLib
{
    public class FilePathHelperTests
    {
        [Fact]
        public void UnsafeNamesAndPathsAreRefused()
        {
            Assert.True(FilePathHelper.IsSafeLocalFileName("report.txt"));
            Assert.False(FilePathHelper.IsSafeLocalFileName("con"));
            Assert.False(FilePathHelper.IsSafeLocalFileName("COM1.txt"));
            Assert.False(FilePathHelper.IsSafeLocalFileName("a<b.txt"));
            Assert.False(FilePathHelper.IsSafeLocalFileName("name."));
            Assert.False(FilePathHelper.IsSafeLocalFileName("CLOCK$"));

            Assert.True(FilePathHelper.IsSafeRemotePath("docs/2024/report.txt"));
            // A reserved device name is refused as a folder part of a remote path, not only as its
            // last part.
            Assert.False(FilePathHelper.IsSafeRemotePath("docs/LPT1/report.txt"));
            Assert.False(FilePathHelper.IsSafeRemoteFileName("a?b"));

            Assert.True(FilePathHelper.IsSafeByteCount(new string('あ', 85)));
            Assert.False(FilePathHelper.IsSafeByteCount(new string('あ', 86)));
        }
    }
}

using System.IO;
using WpfCommonLib;
using Xunit;

namespace SecureBrowser.Tests.WpfCommonLib
{
    public class SysUtilTests
    {
        [Fact]
        public void ZipEntriesLeavingTheExtractFolderAreRefused()
        {
            var dir = Path.Combine(Path.GetTempPath(), "extract");
            Assert.True(SysUtil.CheckCVE202448510(dir, "docs/a.txt", false));
            Assert.True(SysUtil.CheckCVE202448510(dir, "docs/../a.txt", false));
            Assert.False(SysUtil.CheckCVE202448510(dir, "../evil.txt", false));
            Assert.False(SysUtil.CheckCVE202448510(dir, "docs/../../evil.txt", false));
            Assert.False(SysUtil.CheckCVE202448510(dir, "../extract2/evil.txt", false));
            Assert.False(SysUtil.CheckCVE202448510(dir, Path.Combine(Path.GetTempPath(), "evil.txt"), false));
            // Flattened, only the file name counts.
            Assert.True(SysUtil.CheckCVE202448510(dir, "../evil.txt", true));
        }

        [Fact]
        public void EncryptedStringComesBackOnlyWithItsKey()
        {
            var cipher = SysUtil.EncryptString("p@ss", "dummy1");
            Assert.NotEqual(cipher, SysUtil.EncryptString("p@ss", "dummy1"));
            Assert.Equal("p@ss", SysUtil.DecryptString(cipher, "dummy1"));
            try
            {
                Assert.NotEqual("p@ss", SysUtil.DecryptString(cipher, "dummy2"));
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                // A wrong key mostly breaks the padding.
            }
        }
    }
}

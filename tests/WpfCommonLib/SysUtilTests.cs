/*
 * Tests SysUtil's check of zip entry paths against an extract folder, and the string encryption
 * used for entry names. Entries must resolve to a path inside the folder, and encrypted names must
 * contain no slash yet decrypt back to the input.
 */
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
            // Allowed because '..' cancels 'docs', so the result stays inside the folder.
            Assert.True(SysUtil.CheckCVE202448510(dir, "docs/../a.txt", false));
            Assert.False(SysUtil.CheckCVE202448510(dir, "../evil.txt", false));
            Assert.False(SysUtil.CheckCVE202448510(dir, "docs/../../evil.txt", false));
            // A sibling folder whose name begins with 'extract' must be refused, even though its
            // path starts with the same text.
            Assert.False(SysUtil.CheckCVE202448510(dir, "../extract2/evil.txt", false));
            Assert.False(SysUtil.CheckCVE202448510(dir, Path.Combine(Path.GetTempPath(), "evil.txt"), false));
            // Flattened, only the file name counts.
            Assert.True(SysUtil.CheckCVE202448510(dir, "../evil.txt", true));
        }

        [Fact]
        public void EncryptedTextServesAsAZipEntryNameAndDecryptsBack()
        {
            // The random IV makes each cipher text differ; with plain Base64 some hold a '/'.
            for (int i = 0; i < 64; i++)
            {
                var name = SysUtil.EncryptString("docs/report.xdw", "20240101120000");
                // A '/' would split the name into folders inside the zip.
                Assert.DoesNotContain("/", name);
                Assert.Equal("docs/report.xdw", SysUtil.DecryptString(name, "20240101120000"));
            }
        }
    }
}

using System;
using System.Runtime.InteropServices;
using SecureBrowserUserControl;
using Xunit;

namespace SecureBrowser.Tests.SecureBrowserUserControl
{
    public class ShFileInfoTests
    {
        [Fact]
        public void FieldsSitWhereTheShellWritesThem()
        {
            // The shell's struct: an icon handle, then a 4-byte icon index and 4-byte attributes.
            Assert.Equal(IntPtr.Size + 4, (int)Marshal.OffsetOf(typeof(SHFILEINFO), "dwAttributes"));
            Assert.Equal(IntPtr.Size + 8, (int)Marshal.OffsetOf(typeof(SHFILEINFO), "szDisplayName"));
        }
    }
}

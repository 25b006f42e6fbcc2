using CsCore;
using Xunit;

namespace SecureBrowser.Tests.OneGateLogin
{
    public class OptionsTests
    {
        [Fact]
        public void ParseAndLoadReadsEachOptionWhateverItsPrefixAndCase()
        {
            var options = Options.ParseAndLoad(new[] { "/clearcert", @"--CacheDir=C:\cache=1\dir", "-DEBUG" });

            Assert.True(options.ClearCert);
            Assert.Equal(@"C:\cache=1\dir", options.CacheDir);
            Assert.True(options.IsDebugMode);
        }

        [Fact]
        public void ParseAndLoadIgnoresUnknownArgumentsAndCacheDirWithoutValue()
        {
            var options = Options.ParseAndLoad(new[] { "https://example.invalid/", "/cachedir", "/clearcerts" });

            Assert.False(options.ClearCert);
            Assert.Null(options.CacheDir);
            Assert.False(options.IsDebugMode);
        }
    }
}

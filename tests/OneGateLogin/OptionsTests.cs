/*
 * Checks Options.ParseAndLoad: "/" and "--" prefixes and any letter case are accepted, and a value
 * is everything after the first "=". An unknown argument, a near miss such as /clearcerts, or
 * /cachedir without a value leaves the defaults.
 */
using CsCore;
using Xunit;

namespace SecureBrowser.Tests.OneGateLogin
{
    public class OptionsTests
    {
        [Fact]
        public void ParseAndLoadReadsEachOptionWhateverItsPrefixAndCase()
        {
            var options = Options.ParseAndLoad(new[] { "/clearcert", @"--CacheDir=C:\cache=1\dir" });

            Assert.True(options.ClearCert);
            Assert.Equal(@"C:\cache=1\dir", options.CacheDir);

            // Unknown arguments and a cachedir without value are ignored.
            var ignored = Options.ParseAndLoad(new[] { "https://example.invalid/", "/cachedir", "/clearcerts" });
            Assert.False(ignored.ClearCert);
            Assert.Null(ignored.CacheDir);
        }
    }
}

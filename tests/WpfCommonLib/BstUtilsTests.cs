using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using BST;
using Microsoft.Win32;
using Xunit;

namespace SecureBrowser.Tests.WpfCommonLib
{
    public class BstUtilsTests
    {
        [Fact]
        public void RedirectTakesTheBrowserOfTheFirstMatchingRuleByOrder()
        {
            // The settings file is Base64 of gzip of JSON; rule 1 (a regex) comes before rule 2 (a
            // wildcard) by Order, not by place.
            const string json = @"{""DefaultBrowser"":""ssb2"",""URLPatterns"":[
                {""Order"":2,""URL"":""https://*.example.com/*"",""Browser"":""edge"",""Regex"":0},
                {""Order"":1,""URL"":""^https://intra\\.example\\.com/"",""Browser"":""ssb2"",""Regex"":1}]}";
            var file = Path.GetTempFileName();
            using (var raw = new MemoryStream())
            {
                using (var gzip = new GZipStream(raw, CompressionMode.Compress, true))
                {
                    var bytes = Encoding.UTF8.GetBytes(json);
                    gzip.Write(bytes, 0, bytes.Length);
                }
                File.WriteAllText(file, Convert.ToBase64String(raw.ToArray()));
            }
            // Init reads the install mark and the settings path from the registry (Mono keeps its own).
            var installKey = @"Installer\Dependencies\" + (Environment.Is64BitOperatingSystem ? Utils.ProductIdBSTx64 : Utils.ProductIdBSTx86);
            try
            {
                using (var key = Registry.ClassesRoot.CreateSubKey(installKey))
                    key.SetValue("DisplayName", Utils.ProductName);
                using (var key = Registry.LocalMachine.CreateSubKey(Utils.RegistryProductBSTRoot))
                    key.SetValue(Utils.RegistrySettingsPathValue, file);
                Utils.Init();

                Assert.False(Utils.Redirect("https://intra.example.com/a"));
                // Handed to another browser: true even though no browser can be started here.
                Assert.True(Utils.Redirect("https://www.example.com/a"));
                // A wildcard must match the whole URL, not a part of it; with no match the default (ssb2) keeps it.
                Assert.False(Utils.Redirect("http://other.test/?https://www.example.com/a"));
            }
            finally
            {
                Registry.ClassesRoot.DeleteSubKeyTree(installKey, false);
                Registry.LocalMachine.DeleteSubKeyTree(Utils.RegistryProductBSTRoot, false);
                File.Delete(file);
            }
        }
    }
}

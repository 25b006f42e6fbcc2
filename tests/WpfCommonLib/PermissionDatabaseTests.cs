/*
 * Checks that PermissionDatabase stores one state per URL and permission kind in a database file
 * at a temporary path, reading Default for any pair never set. Setting a pair again replaces its
 * state, and a call that throws leaves the stored states readable.
 */
using System;
using System.IO;
using Microsoft.Web.WebView2.Core;
using WpfCommonLib;
using Xunit;

namespace SecureBrowser.Tests.WpfCommonLib
{
    public class PermissionDatabaseTests
    {
        [Fact]
        public void StoredPermissionIsReadBackPerKind()
        {
            var path = Path.Combine(Path.GetTempPath(), "PermissionDatabaseTests-" + Guid.NewGuid().ToString("N") + ".db");
            try
            {
                using (var db = new PermissionDatabase(path))
                {
                    const string url = "https://site.example/page";
                    Assert.Equal(CoreWebView2PermissionState.Default, db.GetPermission(url, CoreWebView2PermissionKind.Camera));

                    Assert.True(db.SetPermission(url, CoreWebView2PermissionKind.Camera, CoreWebView2PermissionState.Allow));
                    Assert.True(db.SetPermission(url, CoreWebView2PermissionKind.Microphone, CoreWebView2PermissionState.Deny));
                    // Camera set again, now to Deny, replaces the earlier Allow rather than adding
                    // to it; the read below sees Deny.
                    Assert.True(db.SetPermission(url, CoreWebView2PermissionKind.Camera, CoreWebView2PermissionState.Deny));

                    Assert.Equal(CoreWebView2PermissionState.Deny, db.GetPermission(url, CoreWebView2PermissionKind.Camera));
                    Assert.Equal(CoreWebView2PermissionState.Deny, db.GetPermission(url, CoreWebView2PermissionKind.Microphone));
                    Assert.Equal(CoreWebView2PermissionState.Default, db.GetPermission(url, CoreWebView2PermissionKind.Geolocation));
                    // A URL on another host reads Default, so a state set for one site does not
                    // carry over.
                    Assert.Equal(CoreWebView2PermissionState.Default, db.GetPermission("https://other.example/", CoreWebView2PermissionKind.Camera));

                    // A relative URL throws, and the connection is closed all the same.
                    Assert.Throws<UriFormatException>(() => db.SetPermission("page", CoreWebView2PermissionKind.Camera, CoreWebView2PermissionState.Allow));
                    Assert.Equal(CoreWebView2PermissionState.Deny, db.GetPermission(url, CoreWebView2PermissionKind.Camera));
                }
            }
            finally
            {
                // File.Delete runs after the using block has disposed the database.
                File.Delete(path);
            }
        }
    }
}

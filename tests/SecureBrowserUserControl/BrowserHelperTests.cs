using SecureBrowserUserControl;
using Xunit;

namespace SecureBrowser.Tests.SecureBrowserUserControl
{
    public class BrowserHelperTests
    {
        [Fact]
        public void CookieUrlGivesHostAndPathWithoutQuery()
        {
            // BrowserControl hands these to the WebView2 cookie manager as domain and "/" + path.
            var cookie = new Webview2Cookie("https://portal.example.com/app/login?next=1#top", "sid", "42");

            Assert.Equal("portal.example.com", cookie.Host);
            Assert.Equal("app/login", cookie.Path);
            Assert.Equal("sid", cookie.Name);
            Assert.Equal("42", cookie.Value);
        }

        [Fact]
        public void ApplicationServerHostUriIsNullUnlessHostParses()
        {
            Assert.Equal("mail.example.com", new ApplicationServerInfo("https://mail.example.com", "443").HostUri.Host);
            Assert.Null(new ApplicationServerInfo().HostUri);
            Assert.Null(new ApplicationServerInfo("mail example", "443").HostUri);
        }
    }
}

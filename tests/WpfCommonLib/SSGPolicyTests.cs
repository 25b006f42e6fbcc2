/*
 * Checks that DataContractJsonSerializer reads an SSGPolicy, mapping the hyphenated JSON keys to
 * its members, filling what the JSON leaves out and splitting the attribute ids at "@".
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using WpfCommonLib;
using Xunit;

namespace SecureBrowser.Tests.WpfCommonLib
{
    public class SSGPolicyTests
    {
        [Fact]
        public void PortalSiteItemReadsWithItsDefaultsAndAttributeParts()
        {
            const string json = @"{""general"":{""portal"":""https://portal.example/"",""sso-enable"":true},
                ""portal-site"":{""item"":[{""URL"":""https://app.example/login"",""sso-acc-id"":""name@user"",""sso-pwd-id"":""a@b@c"",""sso-form-submit"":true}]}}";
            SSGPolicy policy;
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                policy = (SSGPolicy)new DataContractJsonSerializer(typeof(SSGPolicy)).ReadObject(ms);
            }

            Assert.Equal("https://portal.example/", policy.general.portal);
            Assert.True(policy.general.ssoenable);

            var item = policy.portalsite.item[0];
            Assert.True(item.IsSSOEnable);
            Assert.False(item.IsSmartOn);
            Assert.True(item.ssoenable);
            Assert.Equal("name", item.SsoAccAttrName);
            Assert.Equal("user", item.SsoAccAttrValue);
            // "a@b@c", with two "@" signs, gives an empty attribute name rather than "a", so such
            // an id is not split at its first "@".
            Assert.Equal("", item.SsoPwdAttrName);
        }
    }
}

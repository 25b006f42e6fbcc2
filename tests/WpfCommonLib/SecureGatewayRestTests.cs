/*
 * Checks that gateway replies in JSON read into their reply classes, with Read<T> running
 * DataContractJsonSerializer for the type given.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using WpfCommonLib;
using Xunit;

namespace SecureBrowser.Tests.WpfCommonLib
{
    public class SecureGatewayRestTests
    {
        private static T Read<T>(string json)
        {
            using (var ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(ms);
            }
        }

        [Fact]
        public void GatewayRepliesReadIntoTheReplyClasses()
        {
            var info = Read<SSGUserInfoResonse>(@"{""errors"":[{""reason"":13,""message"":""not found""}],""data"":""H4sI""}");
            // The number 13 must read as ATTRIBUTE_IS_NOT_FOUND, which ties that enum member's
            // value to the code in the reply.
            Assert.Equal(SSGUserInfoResonseCode.ATTRIBUTE_IS_NOT_FOUND, info.errors[0].reason);
            Assert.Equal("not found", info.errors[0].message);
            Assert.Equal("H4sI", info.data);

            var login = Read<SSGRestLoginResponse>(@"{""ticket"":{""code"":""T-1"",""expired"":""2030-01-01""},""user"":{""general"":{""account"":""taro""}}}");
            Assert.Equal("T-1", login.ticket.code);
            Assert.Equal("taro", login.user.general.account);

            var pass = Read<SSGRestPassData>(@"{""user"":{""Pass"":{""PassEntry"":[{""FORM_V1"":{""URL"":""https://app.example/"",""ELEMENT_ACCOUNT"":""uid"",""ELEMENT_BUTTON"":""""}}]}}}");
            // Member names differ from the JSON keys, as from_v1 for FORM_V1 and passEntry for
            // PassEntry, so the data contract names carry the mapping.
            var form = pass.user.pass.passEntry[0].from_v1;
            Assert.Equal("https://app.example/", form.url);
            Assert.Equal("uid", form.element_account);
            // An empty ELEMENT_BUTTON reads as an empty string, not as null.
            Assert.Equal("", form.element_button);
        }
    }
}

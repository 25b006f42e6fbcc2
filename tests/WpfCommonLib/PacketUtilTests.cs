/*
 * Checks PacketUtil's framing of the authentication exchange against frames built by hand.
 * ServerFrame lays out a 12-byte header: four fixed bytes, then a 4-byte big-endian length
 * counting header and body, then type, status and two reserved bytes. The body follows the header.
 */
using System;
using System.Linq;
using System.Text;
using WpfCommonLib;
using Xunit;

namespace SecureBrowser.Tests.WpfCommonLib
{
    public class PacketUtilTests
    {
        private static readonly byte[] SessionId = { 1, 2, 3, 4, 5, 6, 7, 8 };

        /// <summary>A server frame: magic, big-endian length, type, status, reserved, body.</summary>
        private static byte[] ServerFrame(byte type, byte status, byte[] body)
        {
            // Example: the 8-byte session id as body gives length 20, written as 0, 0, 0, 20; only
            // the low two length bytes are set here.
            int length = 12 + body.Length;
            return new byte[] { 0x53, 0x53, 0x42, 0x54, 0, 0, (byte)(length >> 8), (byte)length, type, status, 0, 0 }
                .Concat(body).ToArray();
        }

        [Fact]
        public void AuthInfoAnswersTheIndicationWithItsSessionIdAndCredentials()
        {
            var indicate = ServerFrame(PacketUtil.TYPE_AUTH_INDICATE, PacketUtil.AUTH_INDICATE_IDPW, SessionId);
            Assert.Equal(0, PacketUtil.GetAuthIndicate(indicate));

            var auth = PacketUtil.CreateAuthInfo(indicate, "user", "pw");

            Assert.True(PacketUtil.CheckMagicNumber(auth));
            Assert.True(PacketUtil.CheckPacketLength(auth));
            Assert.False(PacketUtil.CheckPacketLength(auth.Take(auth.Length - 1).ToArray()));
            Assert.Equal(PacketUtil.TYPE_AUTH_INFO, auth[8]);
            // The reply puts the indication's 8-byte body, the session id, right after its own
            // 12-byte header.
            Assert.Equal(SessionId, auth.Skip(12).Take(8));
            // Each credential follows as a 2-byte big-endian length and its UTF-8 bytes: 0, 4 then
            // "user", then 0, 2 then "pw".
            Assert.Equal(new byte[] { 0, 4 }.Concat(Encoding.UTF8.GetBytes("user")).Concat(new byte[] { 0, 2 }).Concat(Encoding.UTF8.GetBytes("pw")),
                auth.Skip(20));
        }

        [Fact]
        public void AuthResultGivesSuccessAndSessionIdOnlyForItsOwnFrame()
        {
            var ok = ServerFrame(PacketUtil.TYPE_AUTH_RESULT, PacketUtil.AUTH_RESULT_OK, SessionId);
            Assert.True(PacketUtil.GetAuthResult(ok));
            Assert.Equal(SessionId, PacketUtil.GetSessionId(ok));

            Assert.False(PacketUtil.GetAuthResult(ServerFrame(PacketUtil.TYPE_AUTH_RESULT, 1, SessionId)));
            // A result frame given to GetAuthIndicate yields -1, so that parser checks the frame
            // type.
            Assert.Equal(-1, PacketUtil.GetAuthIndicate(ok));

            // A frame cut short, or a stray reply, holds no session: eight 0x00 bytes.
            Assert.Equal(new byte[8], PacketUtil.GetSessionId(ok.Take(15).ToArray()));
            Assert.Equal(new byte[8], PacketUtil.GetSessionId(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\n\r\n")));
            Assert.False(PacketUtil.CheckMagicNumber(Encoding.ASCII.GetBytes("HTTP")));
        }
    }
}

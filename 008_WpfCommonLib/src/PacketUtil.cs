using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace WpfCommonLib
{
    /// <summary>
    /// Frames of the gateway tunnel (SslTcpClient, LocalProxyManager).
    /// Every frame starts with a 12-byte header:
    /// [0..3] magic "SSBT", [4..7] length of the whole frame, header included (big endian),
    /// [8] frame type, [9] status (auth indication or auth result), [10..11] reserved; the body follows.
    /// The session frames (auth indication, auth result) carry the 8-byte session id first in their
    /// body. Data relayed afterwards has no header: it is prefixed with that session id, and eight
    /// 0x00 bytes in its place mean the server holds no session for the connection.
    /// </summary>
    public static class PacketUtil
    {
        public static readonly byte[] MagicNumber = { 0x53, 0x53, 0x42, 0x54 };
        public const int HeaderSize = 12;
        public const int SessionIdSize = 8;

        /// <summary>client → server: OS, client address and version</summary>
        public const byte TYPE_CLIENT_INFO = 0x01;
        /// <summary>server → client: which authentication the server asks for, status = AUTH_INDICATE_*</summary>
        public const byte TYPE_AUTH_INDICATE = 0x02;
        /// <summary>client → server: user id and password</summary>
        public const byte TYPE_AUTH_INFO = 0x03;
        /// <summary>server → client: status = AUTH_RESULT_OK or an error</summary>
        public const byte TYPE_AUTH_RESULT = 0x04;

        /// <summary>認証指示 0:IDPW</summary>
        public const byte AUTH_INDICATE_IDPW = 0;
        public const byte AUTH_RESULT_OK = 0;

        /// <summary>
        /// True when the buffer starts with the magic number.
        /// </summary>
        public static bool CheckMagicNumber(byte[] buf)
        {
            if (buf == null || buf.Length < MagicNumber.Length)
            {
                return false;
            }
            for (int i = 0; i < MagicNumber.Length; i++)
            {
                if (buf[i] != MagicNumber[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// True when the whole frame the header announces has been received.
        /// </summary>
        public static bool CheckPacketLength(byte[] buf)
        {
            if (buf == null || buf.Length < HeaderSize)
            {
                return false;
            }
            long length = ((long)buf[4] << 24) | ((long)buf[5] << 16) | ((long)buf[6] << 8) | buf[7];
            return buf.Length >= length;
        }

        /// <summary>
        /// Client information sent right after the TLS connection is made.
        /// Body: OS code, service pack major, service pack minor (one byte each), client IP, app version.
        /// </summary>
        public static byte[] CreateClientInfoPacket()
        {
            var ginfo = GrobalSettingInfo.GetInstance();
            GetOsInfo(out byte osVersion, out byte spMajor, out byte spMinor);
            var body = new List<byte> { osVersion, spMajor, spMinor };
            AppendString(body, ginfo.ClientIp);
            AppendString(body, ginfo.AppVersion);
            return CreatePacket(TYPE_CLIENT_INFO, 0, body);
        }

        /// <summary>
        /// 認証指示を取得する (0:IDPW)。Not an auth indication frame: -1.
        /// </summary>
        public static int GetAuthIndicate(byte[] packet)
        {
            if (!IsPacket(packet, TYPE_AUTH_INDICATE))
            {
                return -1;
            }
            return packet[9];
        }

        /// <summary>
        /// Answer to an auth indication: its session id, then the user id and the password.
        /// </summary>
        public static byte[] CreateAuthInfo(byte[] indicatePacket, string userId, string password)
        {
            var body = new List<byte>(GetSessionId(indicatePacket));
            AppendString(body, userId);
            AppendString(body, password);
            return CreatePacket(TYPE_AUTH_INFO, 0, body);
        }

        /// <summary>
        /// True when the frame is an auth result that reports success.
        /// </summary>
        public static bool GetAuthResult(byte[] packet)
        {
            return IsPacket(packet, TYPE_AUTH_RESULT) && packet[9] == AUTH_RESULT_OK;
        }

        /// <summary>
        /// Session id of an auth indication or auth result frame; eight 0x00 bytes when the frame
        /// holds none.
        /// </summary>
        public static byte[] GetSessionId(byte[] packet)
        {
            var sessionId = new byte[SessionIdSize];
            if ((IsPacket(packet, TYPE_AUTH_INDICATE) || IsPacket(packet, TYPE_AUTH_RESULT))
                && packet.Length >= HeaderSize + SessionIdSize)
            {
                Array.Copy(packet, HeaderSize, sessionId, 0, SessionIdSize);
            }
            return sessionId;
        }

        private static bool IsPacket(byte[] packet, byte type)
        {
            return CheckMagicNumber(packet) && CheckPacketLength(packet) && packet[8] == type;
        }

        private static byte[] CreatePacket(byte type, byte status, List<byte> body)
        {
            var packet = new byte[HeaderSize + body.Count];
            Array.Copy(MagicNumber, packet, MagicNumber.Length);
            packet[4] = (byte)(packet.Length >> 24);
            packet[5] = (byte)(packet.Length >> 16);
            packet[6] = (byte)(packet.Length >> 8);
            packet[7] = (byte)packet.Length;
            packet[8] = type;
            packet[9] = status;
            body.CopyTo(packet, HeaderSize);
            return packet;
        }

        /// <summary>
        /// UTF-8 text with its byte count in front (2 bytes, big endian).
        /// </summary>
        private static void AppendString(List<byte> body, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text ?? "");
            body.Add((byte)(bytes.Length >> 8));
            body.Add((byte)bytes.Length);
            body.AddRange(bytes);
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public ushort wServicePackMajor;
            public ushort wServicePackMinor;
            public ushort wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }

        /// <summary>
        /// Unlike GetVersionEx, reports the real version whatever the application manifest says.
        /// </summary>
        [DllImport("ntdll.dll")]
        private static extern int RtlGetVersion(ref OSVERSIONINFOEX versionInfo);

        /// <summary>
        /// OSのバージョンを取得する.
        /// osVersion: 1:2000 2:XP 3:2003 4:Vista 5:7 6:8 8:8.1 9:10 or later, 0:unknown.
        /// </summary>
        public static void GetOsInfo(out byte osVersion, out byte servicePackMajor, out byte servicePackMinor)
        {
            var info = new OSVERSIONINFOEX { dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX)) };
            try
            {
                RtlGetVersion(ref info);
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                // Not Windows: the runtime's own idea of the version.
                info.dwMajorVersion = Environment.OSVersion.Version.Major;
                info.dwMinorVersion = Environment.OSVersion.Version.Minor;
            }
            servicePackMajor = (byte)info.wServicePackMajor;
            servicePackMinor = (byte)info.wServicePackMinor;

            int version = info.dwMajorVersion * 10 + info.dwMinorVersion;
            if (info.dwMajorVersion >= 10) osVersion = 9;
            else if (version == 63) osVersion = 8;
            else if (version == 62) osVersion = 6;
            else if (version == 61) osVersion = 5;
            else if (version == 60) osVersion = 4;
            else if (version == 52) osVersion = 3;
            else if (version == 51) osVersion = 2;
            else if (version == 50) osVersion = 1;
            else osVersion = 0;
        }
    }
}

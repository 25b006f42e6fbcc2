/*
 * Declares P/Invoke entry points into TrayPlugin.dll, TrayUtil.dll, wEventNotify.dll,
 * LogClient.dll and kernel32, the structs they exchange, and thin managed wrappers around them.
 * Wrappers that need configuration or file-manager state bracket the native call with its
 * initialize and terminate pair, using the current process's session id. They pass StringBuilder
 * buffers of fixed capacity for the native side to fill. Integer results treat zero as success,
 * and 1 is returned when no session id can be found. EventLog_value and its nested Header and
 * Elements are filled by EventLogSender.Send.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Runtime;

namespace WpfCommonLib
{
    public static class TrayPluginWrapper
    {
        /// <summary>
        /// Thirty seconds in milliseconds; it is the default RequestTimeout_ms of UnderSandboxTree,
        /// compiled into each call that omits the argument.
        /// </summary>
        private const uint DefaultTimeout = 30000;

        public const int TRAYPLUGIN_MODE_SSB2ONLY = 0;
        public const int TRAYPLUGIN_MODE_WRAPPINGBOX = 1;
        public const int TRAYPLUGIN_MODE_unknown = -1;

        /// <summary>
        /// Win32 error that RunProgram returns when the program may not be started.
        /// </summary>
        public const int ERROR_ACCESS_DENIED = 5;

        /// <summary>
        /// Result codes of the ssbauth calls (values as in GrobalSettingInfo.SSBAUTH_*).
        /// </summary>
        public enum SSBERR : uint
        {
            ERROR_SUCCESS = GrobalSettingInfo.SSBAUTH_SUCCESS,
            SSBAUTH_ERR_UNTRUSTED_ROOT_SRV = GrobalSettingInfo.SSBAUTH_UNTRUSTED_ROOT_SRV,
            SSBAUTH_ERR_BUFFER_SHORT = GrobalSettingInfo.SSBAUTH_INFO_BUFFER_SHORT
        }

        /// <summary>
        /// Callers pass their own process id and treat a session id of 0 as failure; the bool
        /// result is not checked.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern bool ProcessIdToSessionId(uint dwProcessId, out uint pSessionId);

        /// <summary>
        /// Opens the configuration state used by the config_* calls; LoadTunneledSSG and
        /// GetJSONpath close it with TRAYPLUGIN_config_terminate, but only after a non-positive
        /// initialize result.
        /// </summary>
        [DllImport("TrayPlugin.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        static extern int TRAYPLUGIN_config_initialize(uint SessionID);
        [DllImport("TrayPlugin.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        static extern void TRAYPLUGIN_config_terminate();

        /// <summary>
        /// With CharSet.Unicode the StringBuilder is passed as a writable UTF-16 buffer; capacities
        /// are passed as UIntPtr and counted in characters.
        /// </summary>
        [DllImport("TrayPlugin.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true, CharSet = CharSet.Unicode)]
        static extern Int32 TRAYPLUGIN_config_LoadTunneledSSG(StringBuilder pServer, UIntPtr server_capacity, out UInt16 pServerPort);

        [DllImport("TrayPlugin.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true, CharSet = CharSet.Unicode)]
        static extern Int32 TRAYPLUGIN_config_GetJSONpath(StringBuilder pDefaultJsonPath, UIntPtr default_json_capacity, 
                                                                    StringBuilder pCustomJsonPath, UIntPtr custom_json_capacity);

        [DllImport("TrayPlugin.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true, CharSet = CharSet.Unicode)]
        static extern Int32 TRAYPLUGIN_config_LoadCurrentSSG(StringBuilder pServer, UIntPtr server_capacity);

        [DllImport("TrayPlugin.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        static extern Int32 TRAYPLUGIN_init(uint SessionID);
        [DllImport("TrayPlugin.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        static extern void TRAYPLUGIN_term();
        [DllImport("TrayPlugin.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        static extern Int32 TRAYPLUGIN_LoadServerCount(out uint pCount);
        /// <summary>
        /// Fills one SecureGatewayInfo for an index below the count from
        /// TRAYPLUGIN_LoadServerCount.
        /// </summary>
        [DllImport("TrayPlugin.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true, CharSet = CharSet.Unicode)]
        static extern Int32 TRAYPLUGIN_LoadServerInfo(UInt32 index, out SecureGatewayInfo pInfo);

        [DllImport("TrayPlugin.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true, CharSet = CharSet.Unicode)]
        static extern Int32 TRAYPLUGIN_config_GetCertificateExtraData(
                                                            StringBuilder pCertificateName, out ClientCertificateExtra pExtraData);

        [DllImport("TrayPlugin.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true, CharSet = CharSet.Unicode)]
        static extern Int32 TRAYPLUGIN_SSBP_GetSSBPParamOutputPathEx(Int32 pid,StringBuilder pFilePath, UIntPtr path_capacity);

        [DllImport("TrayPlugin.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        static extern UInt32 TRAYPLUGIN_SSBP_GetExitCommandMessage();
        [DllImport("TrayPlugin.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        static extern UInt32 TRAYPLUGIN_SSBP_GetParamOutputCommandMessage();
        [DllImport("TrayPlugin.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        static extern UInt32 TRAYPLUGIN_SSBP_GetSSGChangedCommandMessage();

        [DllImport("TrayPlugin.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool TRAYPLUGIN_FileManager_IsRunning([MarshalAs(UnmanagedType.LPWStr)] string pProgramName);

        [DllImport("TrayPlugin.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true, CharSet = CharSet.Unicode)]
        static extern Int32 TRAYPLUGIN_FileManager_GetSSBDownloadPath(StringBuilder pFilePath, UIntPtr path_capacity);

        /// <summary>
        /// This is the only TrayPlugin import declared public, so callers outside this class supply
        /// their own buffer and its length.
        /// </summary>
        [DllImport("TrayPlugin.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool TRAYPLUGIN_ConvertFilePathToNormal(string source, StringBuilder path, uint length);

        [DllImport("TrayPlugin.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool TRAYPLUGIN_FileManager_GetAssociatedProgramName(string fileName, StringBuilder pgName, uint pgNameLength);

        [DllImport("TrayPlugin.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool TRAYPLUGIN_FileManager_initialize(uint sessionId);

        [DllImport("TrayPlugin.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true, CharSet = CharSet.Unicode)]
        static extern void TRAYPLUGIN_FileManager_terminate();

        [DllImport("TrayPlugin.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true, CharSet = CharSet.Unicode)]
        static extern Int32 TRAYPLUGIN_MODE_GetInfo();

        [DllImport("TrayPlugin.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool TRAYPLUGIN_config_IsUsableSSBP();

        [DllImport("TrayPlugin.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true, CharSet = CharSet.Unicode)]
        static extern uint TRAYPLUGIN_RunProgram(bool isLogon, bool isAdmin, [MarshalAs(UnmanagedType.LPWStr)] string path);

        [DllImport("TrayPlugin.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        static extern bool TRAYPLUGIN_IsBuiltInAccount(uint SessionID, out bool pIsBuiltIn);

        [DllImport("TrayPlugin.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        static extern bool TRAYPLUGIN_ILIsHigh(uint ProcessID, out bool pIsHigh);

        [DllImport("TrayPlugin.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true, CharSet = CharSet.Unicode)]
        static extern uint TRAYPLUGIN_RunProgram_Medium([MarshalAs(UnmanagedType.LPWStr)] string commandLine);

        [DllImport("TrayPlugin.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool TRAYPLUGIN_GetStartProgramViewNameLength(string path, out uint length);

        [DllImport("TrayPlugin.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool TRAYPLUGIN_GetStartProgramViewName(string path, StringBuilder name, uint length);

        [DllImport("TrayPlugin.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool TRAYPLUGIN_FileManager_GetSystemAssociatedApp(string pPath, StringBuilder pAppPath, int app_capacity);

        [DllImport("TrayUtil.dll", CallingConvention = CallingConvention.StdCall, SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool TRAYUTIL_OutputDebugLog(string message);

        /// <summary>
        /// Exported as wEventNotify_UnderSandboxTree; the answer comes back in pIsExisted.
        /// </summary>
        [DllImport("wEventNotify.dll", EntryPoint = "wEventNotify_UnderSandboxTree", CallingConvention = CallingConvention.StdCall, SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool UnderSandboxTree(uint ProcessID, out bool pIsExisted, uint RequestTimeout_ms = DefaultTimeout);

        /// <summary>
        /// No CallingConvention is given, so the platform default (StdCall on Windows) applies, the
        /// same as the explicit StdCall imports.
        /// </summary>
        [DllImport("LogClient.dll", EntryPoint = "LOGCLIENT_init", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool LogInitialize();

        [DllImport("LogClient.dll", EntryPoint = "LOGCLIENT_term", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern void LogTerminate();

        /// <summary>
        /// The struct is passed by reference, so the native side receives a pointer to one
        /// marshaled EventLog_value; the string pointers inside must stay allocated until this
        /// returns.
        /// </summary>
        [DllImport("LogClient.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern bool LOGCLIENT_output(ref EventLog_value pEvent);

        /// <summary>
        /// ByValTStr with SizeConst 261 embeds a fixed array of 261 UTF-16 characters in the
        /// struct, so each value holds at most 260 characters plus the terminator.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ClientCertificateExtra 
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 261)]
            public string SerialNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 261)]
            public string NotAfter;
        }

        /// <summary>
        /// Without a StructLayout attribute a C# struct is still laid out sequentially, so field
        /// order here is the native order; each IntPtr is an unmanaged UTF-16 string, or zero when
        /// absent.
        /// </summary>
        public struct Elements
        {
            public uint procId;
            public uint errCode;
            public IntPtr acc;
            public IntPtr cn;
            public IntPtr msg;
            public IntPtr procName;
            public IntPtr filePath;
            public IntPtr destPath;
            public IntPtr copyData;
            public IntPtr printerName;
            public IntPtr printTitle;
            public IntPtr url;
            public IntPtr windowTitle;
            public IntPtr brType;
            public IntPtr rdpHost;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct EventLog_value
        {
            /// <summary>
            /// Holds the full code from EventLogSender.MakeLogCode: the group in the top byte and
            /// the sub id in the low 24 bits.
            /// </summary>
            public uint LogCode;
            public Header header;
            public Elements elements;
        }

        /// <summary>
        /// Character counts paired in order with the pointers in Elements; brType_length pairs with
        /// brType, which EventLogSender fills from its type argument.
        /// </summary>
        public struct Header
        {
            public int acc_length;
            public int cn_length;
            public int msg_length;
            public int procName_length;
            public int filePath_length;
            public int destPath_length;
            public int copyData_length;
            public int printerName_length;
            public int printTitle_length;
            public int url_length;
            public int windowTitle_length;
            public int brType_length;
            public int rdpHost_length;
        }

        /// <summary>
        /// CharSet.Auto resolves to Unicode on Windows, so the ByValTStr fields are inline UTF-16
        /// arrays of 128 or 261 characters. IsLastUsed is marshaled as a 4-byte Win32 BOOL and
        /// ServerPort as an unsigned 16-bit value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SecureGatewayInfo 
        {
            [MarshalAs(UnmanagedType.Bool)]
            public bool   IsLastUsed;   // 最新使用Flag trueで最新

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string ServerAddress;    // サーバーアドレス
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 ServerPort;       // サーバーポート番号
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 TLSVersion;       // TLSバージョン

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 261)]
            public string CertificateName;  // 証明書名
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 261)]
            public string SerialNumber;     // 証明書のシリアルナンバー
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 261)]
            public string AccountName;      // アカウント名
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 261)]
            public string Password;         // パスワード
        };

        public struct WBMessageInfo
        {
            /// <summary>
            /// Holds the message ids returned by the three TRAYPLUGIN_SSBP_Get*CommandMessage
            /// calls, gathered by GetMessageId.
            /// </summary>
            public uint ParamOutputCommandMessage;
            public uint ExitCommandMessage;
            public uint SSGChangedCommandMessage;
        }

        /// <summary>
        /// サーバー情報を取得する
        /// </summary>
        /// <param name="server"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public static Int32 LoadTunneledSSG(out string server, out UInt16 port)
        {
            // Starts at 1 so that a missing session id is reported as a nonzero status without
            // calling into TrayPlugin.
            Int32 ret = 1;
            server = "";
            port = 0;
            uint sessionId = 0;

            // SessionID取得
            ProcessIdToSessionId((uint)Process.GetCurrentProcess().Id, out sessionId);
            // sessionId is unsigned, so this only catches 0.
            if ( sessionId <= 0)
            {
                return ret;
            }

            // 初期化
            ret = TRAYPLUGIN_config_initialize(sessionId);
            // Only a positive result aborts, and it does so without TRAYPLUGIN_config_terminate;
            // zero or a negative value goes on to the load.
            if (ret > 0)
            {
                return ret;
            }

            // Dllから結果を取得する関数呼び出し
            var ssgIPORHost = new StringBuilder(253);
            // The buffer's capacity of 253 characters is passed as its size; server is copied out
            // only when the call returns 0.
            ret = TRAYPLUGIN_config_LoadTunneledSSG(ssgIPORHost, (UIntPtr)ssgIPORHost.Capacity, out port);

            // 成功チェック
            if (ret == 0)
            {
                server = ssgIPORHost.ToString();
            }

            // 終了
            TRAYPLUGIN_config_terminate();

            // Returns the load result; TRAYPLUGIN_config_terminate has run whenever initialize did
            // not return a positive value.
            return ret;
        }

        /// <summary>
        /// TrayPlugin初期化処理
        /// </summary>
        public static Int32 TraypluginInit()
        {
            // Returns 1 for session 0 and otherwise TRAYPLUGIN_init's status; TraypluginTerminate
            // is its counterpart.
            Int32 ret = 1;
            uint sessionId = 0;

            // SessionID取得
            ProcessIdToSessionId((uint)Process.GetCurrentProcess().Id, out sessionId);
            if ( sessionId <= 0)
            {
                return ret;
            }

            // 初期化
            ret = TRAYPLUGIN_init(sessionId);

            return ret;
        }

        /// <summary>
        /// TrayPlugin終了処理
        /// </summary>
        public static void TraypluginTerminate()
        {
            // 終了
            TRAYPLUGIN_term();
        }

        /// <summary>
        /// セキュアゲートウェイ情報を登録しているサーバー情報を取得する
        /// </summary>
        /// <param name="ssgList"></param>
        /// <returns></returns>
        public static Int32 LoadServerInfo(out List<SecureGatewayInfo> ssgList)
        {
            // Unlike the config wrappers, this opens no session, and ssgList is always a new list,
            // empty if the count call fails.
            Int32 ret = 1;
            ssgList = new List<SecureGatewayInfo>();
            uint count = 0;

            ret = TRAYPLUGIN_LoadServerCount(out count);

            // A positive count result returns at once with the empty list; zero or a negative
            // value continues, and a count of 0 returns that status unchanged.
            if (ret > 0)
            {
                return ret;
            }

            for (uint i = 0; i < count; i++)
            {
                // インデックスを指定し、セキュアゲートウェイのサーバー情報を取得する
                var item = new SecureGatewayInfo();
                // A failing index is skipped rather than stopping the loop, and ret keeps only the
                // last index's status; e.g. with count 3, index 1 failing and index 2 succeeding,
                // the list has two entries and the method returns 0.
                ret = TRAYPLUGIN_LoadServerInfo(i, out item);

                // 情報を設定する
                if (ret == 0)
                {
                    // 成功したら追加
                    ssgList.Add(item);
                }
            }

            return ret;
        }

        /// <summary>
        /// JSONファイルのパスを取得する
        /// </summary>
        /// <returns></returns>
        public static Int32 GetJSONpath(out string defaultPath, out string privatePath)
        {
            // Follows the same 1-on-session-0 and initialize rules as LoadTunneledSSG.
            Int32 ret = 1;
            defaultPath = "";
            privatePath = "";
            uint sessionId = 0;

            // SessionID取得
            ProcessIdToSessionId((uint)Process.GetCurrentProcess().Id, out sessionId);
            if ( sessionId <= 0)
            {
                return ret;
            }

            // 初期化
            ret = TRAYPLUGIN_config_initialize(sessionId);
            if (ret > 0)
            {
                return ret;
            }

            // Dllから結果を取得する関数呼び出し
            var defaultJsonPath = new StringBuilder(253);
            var customJsonPath = new StringBuilder(253);
            // Both buffers have 253 characters; the paths are copied out only on a 0 result, and
            // otherwise both stay empty strings.
            ret = TRAYPLUGIN_config_GetJSONpath(defaultJsonPath, (UIntPtr)defaultJsonPath.Capacity, 
                                                                 customJsonPath, (UIntPtr)customJsonPath.Capacity);

            // 成功チェック
            if (ret == 0)
            {
                // 取得したパスを設定する
                defaultPath = defaultJsonPath.ToString();
                privatePath = customJsonPath.ToString();
            }

            var grobalSettingInfo = GrobalSettingInfo.GetInstance();
            // Runs whether or not the path call succeeded, but before TRAYPLUGIN_config_terminate,
            // so the flag is read while the configuration is still initialized.
            grobalSettingInfo.IsSSBPUsable = TRAYPLUGIN_config_IsUsableSSBP();

            // 終了
            TRAYPLUGIN_config_terminate();

            return ret;
        }

        public static Int32 GetCertificateExtraData(string certName, out ClientCertificateExtra pExtraData)
        {
            Int32 ret = 1;
            // Dllから結果を取得する関数呼び出し
            var decoratedCertName = new StringBuilder(certName);
            ret = TRAYPLUGIN_config_GetCertificateExtraData(decoratedCertName, out pExtraData);

            return ret;
        }

        /// <summary>
        /// メッセージIDを取得する
        /// </summary>
        /// <returns></returns>
        public static WBMessageInfo GetMessageId()
        {
            // Queries the three message ids directly, with no initialize call around them.
            return new WBMessageInfo
            {
                ParamOutputCommandMessage = TRAYPLUGIN_SSBP_GetParamOutputCommandMessage(),
                ExitCommandMessage = TRAYPLUGIN_SSBP_GetExitCommandMessage(),
                SSGChangedCommandMessage = TRAYPLUGIN_SSBP_GetSSGChangedCommandMessage()
            };
        }

        /// <summary>
        /// SSBPパラメータ情報のパスを取得する
        /// </summary>
        /// <returns></returns>
        public static string GetSSBPParamOutputPath()
        {
            // Dllから結果を取得する関数呼び出し
            var ssbpParamOutputPath = new StringBuilder(253);
            // Passes the current process id; a nonzero result gives an empty string rather than an
            // error.
            var ret = TRAYPLUGIN_SSBP_GetSSBPParamOutputPathEx(Process.GetCurrentProcess().Id,ssbpParamOutputPath, (UIntPtr)ssbpParamOutputPath.Capacity);
            if (ret == 0)
            {
                return ssbpParamOutputPath.ToString();
            }
            return "";
        }

        /// <summary>
        /// プログラムが起動しているかを確認する
        /// </summary>
        /// <param name="pProgramName"></param>
        /// <returns></returns>
        public static bool FileManager_IsRunning(string pProgramName)
        {
            // The session id comes from Process.SessionId here, and the bool from
            // FileManager_initialize is ignored; terminate runs before the running state is
            // returned.
            TRAYPLUGIN_FileManager_initialize((uint)Process.GetCurrentProcess().SessionId);

            var ret = TRAYPLUGIN_FileManager_IsRunning(pProgramName);

            TRAYPLUGIN_FileManager_terminate();
            return ret;
        }

        /// <summary>
        /// SSBのダウンロード先としているパスを取得する
        /// </summary>
        /// <returns>パス</returns>
        public static string FileManager_GetSSBDownloadPath()
        {
            TRAYPLUGIN_FileManager_initialize((uint)Process.GetCurrentProcess().SessionId);

            // Dllから結果を取得する関数呼び出し
            var downloadPath = new StringBuilder(253);
            // Terminate is called before ret is checked; the StringBuilder already holds the path
            // by then, so the copy below still works.
            var ret = TRAYPLUGIN_FileManager_GetSSBDownloadPath(downloadPath, (UIntPtr)downloadPath.Capacity);

            TRAYPLUGIN_FileManager_terminate();

            if (ret == 0)
            {
                return downloadPath.ToString();
            }
            return "";
        }

        public static bool OutputDebugLog(string message)
        {
            // Each % is doubled before the native call, e.g. "50% done" is sent as "50%% done"; a
            // null message throws NullReferenceException here.
            message = message.Replace("%", "%%");
            return TRAYUTIL_OutputDebugLog(message);
        }

        public static int GetModeInfo()
        {
            return TRAYPLUGIN_MODE_GetInfo();
        }

        public static int RunProgram(bool isLogon, bool isAdmin, string path)
        {
            // The native uint is cast to int, so Win32 codes such as ERROR_ACCESS_DENIED keep
            // their value, while a value above int.MaxValue would come out negative in an
            // unchecked context.
            return (int)TRAYPLUGIN_RunProgram(isLogon, isAdmin, path);
        }

        // The two checks return true on failure; the answer is in the out parameter.
        public static bool IsBuiltInAccount(uint SessionID, out bool pIsBuiltIn)
        {
            return TRAYPLUGIN_IsBuiltInAccount(SessionID, out pIsBuiltIn);
        }

        public static bool ILIsHigh(uint ProcessID, out bool pIsHigh)
        {
            return TRAYPLUGIN_ILIsHigh(ProcessID, out pIsHigh);
        }

        // Starts the command line at medium integrity; returns 0 or a Win32 error code.
        public static uint RunProgram_Medium(string commandLine)
        {
            return TRAYPLUGIN_RunProgram_Medium(commandLine);
        }

        public static bool ExistsAssociatedProgram(string path)
        {
            // The bool from GetAssociatedProgramName leaves ret false either way; only a non-empty
            // name in the 1024-character buffer makes the result true.
            bool ret = false;
            TRAYPLUGIN_FileManager_initialize((uint)Process.GetCurrentProcess().SessionId);
            StringBuilder appName = new StringBuilder(1024);
            if (TRAYPLUGIN_FileManager_GetAssociatedProgramName(path, appName, (uint)appName.Capacity))
            {
                ret = false;
            }
            if(!string.IsNullOrEmpty(appName.ToString()))
            {
                ret = true;
            }
            TRAYPLUGIN_FileManager_terminate();
            return ret;
        }
        public static bool GetStartProgramViewName(string path, out string name, int length)
        {
            // Capacity equals the requested length, which is passed to the native call as the
            // buffer size; name gets the buffer's text whatever the result.
            StringBuilder view_name = new StringBuilder(length);
            bool ret = TRAYPLUGIN_GetStartProgramViewName(path, view_name, (uint)view_name.Capacity);
            name = view_name.ToString();
            return ret;
        }
        public static bool GetStartProgramViewName(string path, out string name)
        {
            name = null;
            // When the length query returns true, the method returns true at once with name null;
            // only a false result leads to a read with a buffer of the reported length, e.g. 12
            // gives a 12-character StringBuilder.
            if (TRAYPLUGIN_GetStartProgramViewNameLength(path, out uint length))
            {
                return true;
            }
            return GetStartProgramViewName(path, out name, (int)length);
        }
        public static bool FileManagerGetSystemAssociatedApp(string pPath, out string pAppPath)
        {
            // Uses a 260-character buffer and, unlike the other file-manager wrappers, no
            // FileManager initialize or terminate; pAppPath is set from the buffer whatever the
            // result.
            StringBuilder appName = new StringBuilder(260);
            bool ret = TRAYPLUGIN_FileManager_GetSystemAssociatedApp(pPath, appName, appName.Capacity);
            pAppPath = appName.ToString();
            return ret;
        }
    }
}

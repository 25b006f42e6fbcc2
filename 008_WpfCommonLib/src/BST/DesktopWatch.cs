using System;
using System.Runtime.InteropServices;

namespace BST
{
    /// <summary>
    /// DesktopWatch(64).dll: hands a request to the desktop hook, which runs it in explorer.exe.
    /// </summary>
    public class DesktopWatch : DllLoader
    {
        /// <summary>
        /// Request type: start the process whose command line is MessageData.
        /// </summary>
        public const UInt32 MessageDataTypeCreateProcess = 1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct HookDllMessageData
        {
            public UInt32 Type;
            /// <summary>Byte count of MessageData in UTF-16, without the terminator.</summary>
            public UInt32 DataLength;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string MessageData;
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private delegate int SendMessage2ExplorerProc(ref HookDllMessageData messageData);

        private readonly SendMessage2ExplorerProc _sendMessage2Explorer;

        public DesktopWatch(string modulePath) : base(modulePath)
        {
            _sendMessage2Explorer = LoadFunction<SendMessage2ExplorerProc>("SendMessage2Explorer");
        }

        /// <summary>
        /// 0 on success.
        /// </summary>
        public int SendMessage2Explorer(ref HookDllMessageData messageData)
        {
            return _sendMessage2Explorer(ref messageData);
        }
    }
}

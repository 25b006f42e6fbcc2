/*
 * Builds one log event from a group, a sub-event id and optional text fields, and hands it to the
 * native log client. Send copies each non-empty string into unmanaged UTF-16 memory. It records
 * each string's length in a Header and its pointer in an Elements block, and packs the group into
 * the top byte of the log code. It then calls TrayPluginWrapper.LOGCLIENT_output and frees every
 * buffer afterwards.
 */
using System;
using System.Runtime.InteropServices;

namespace WpfCommonLib
{
    public static class EventLogSender
    {
        /// <summary>
        /// Sub-event ids for the logCode argument of Send; only their low 24 bits survive
        /// MakeLogCode.
        /// </summary>
        public const uint LOGCLIENT_WEB_WEBACCESS = 6001;
        public const uint LOGCLIENT_FOLDER_RENAME = 3006;
        public const uint LOGCLIENT_FOLDER_DELETE = 3008;

        /// <summary>
        /// Null and empty strings both map to IntPtr.Zero, so no memory is allocated for them; any
        /// other string gets an unmanaged UTF-16 copy that must be released with FreeHGlobal.
        /// </summary>
        private static IntPtr MakePtrOrNull(string s)
            => string.IsNullOrEmpty(s) ? IntPtr.Zero : Marshal.StringToHGlobalUni(s);

        /// <summary>
        /// The group goes in bits 24-31 and the sub id in bits 0-23, with higher sub-id bits
        /// dropped; e.g. File (1) with 3006 gives 0x01000000 + 3006 = 16780222, and Web (7) with
        /// 6001 gives 117446513.
        /// </summary>
        private static uint MakeLogCode(EventGroup group, uint subEventId)
            => (uint)((byte)group << 24) | (subEventId & 0x00FFFFFFu);

        public static bool Send(
            uint logCode,
            EventGroup group,
            uint procId = 0,
            uint errCode = 0,
            string acc = null,
            string cn = null,
            string msg = null,
            string procName = null,
            string filePath = null,
            string destPath = null,
            string copyData = null,
            string printerName = null,
            string printTitle = null,
            string url = null,
            string windowTitle = null,
            string type = null,
            string rdpHost = null
        )
        {
            // Counts UTF-16 code units and gives 0 whenever MakePtrOrNull yields IntPtr.Zero, so
            // each header length matches its pointer.
            int L(string s) => string.IsNullOrEmpty(s) ? 0 : s.Length;
            void Free(IntPtr p) { if (p != IntPtr.Zero) Marshal.FreeHGlobal(p); }

            var accPtr = MakePtrOrNull(acc);
            var cnPtr = MakePtrOrNull(cn);
            var msgPtr = MakePtrOrNull(msg);
            var procPtr = MakePtrOrNull(procName);
            var filePtr = MakePtrOrNull(filePath);
            var destPtr = MakePtrOrNull(destPath);
            var copyPtr = MakePtrOrNull(copyData);
            var pnPtr = MakePtrOrNull(printerName);
            var ptPtr = MakePtrOrNull(printTitle);
            var urlPtr = MakePtrOrNull(url);
            var wtPtr = MakePtrOrNull(windowTitle);
            var typePtr = MakePtrOrNull(type);
            var rdpPtr = MakePtrOrNull(rdpHost);

            uint logCodeValue = MakeLogCode(group, logCode);

            var ev = new TrayPluginWrapper.EventLog_value
            {
                LogCode = logCodeValue,
                header = new TrayPluginWrapper.Header
                {
                    acc_length = L(acc),
                    cn_length = L(cn),
                    msg_length = L(msg),
                    procName_length = L(procName),
                    filePath_length = L(filePath),
                    destPath_length = L(destPath),
                    copyData_length = L(copyData),
                    printerName_length = L(printerName),
                    printTitle_length = L(printTitle),
                    url_length = L(url),
                    windowTitle_length = L(windowTitle),
                    brType_length = L(type),
                    rdpHost_length = L(rdpHost),
                },
                elements = new TrayPluginWrapper.Elements
                {
                    procId = procId,
                    errCode = errCode,
                    acc = accPtr,
                    cn = cnPtr,
                    msg = msgPtr,
                    procName = procPtr,
                    filePath = filePtr,
                    destPath = destPtr,
                    copyData = copyPtr,
                    printerName = pnPtr,
                    printTitle = ptPtr,
                    url = urlPtr,
                    windowTitle = wtPtr,
                    brType = typePtr,
                    rdpHost = rdpPtr,
                }
            };

            try
            {
                bool ok = TrayPluginWrapper.LOGCLIENT_output(ref ev);
                // Returns the negation of the native result: false from LOGCLIENT_output yields
                // true here.
                return !ok;
            }
            finally
            {
                // Runs whether the native call returns or throws, so the unmanaged copies live
                // only for the duration of LOGCLIENT_output; Free skips the zero pointers of
                // absent fields.
                Free(accPtr);
                Free(cnPtr);
                Free(msgPtr);
                Free(procPtr);
                Free(filePtr);
                Free(destPtr);
                Free(copyPtr);
                Free(pnPtr);
                Free(ptPtr);
                Free(urlPtr);
                Free(wtPtr);
                Free(typePtr);
                Free(rdpPtr);
            }
        }

        /// <summary>
        /// Stored as a byte so it fits the top byte of the log code; WEB is an alias with the same
        /// value 7 as Web.
        /// </summary>
        public enum EventGroup : byte
        {
            File = 1,
            App = 2,
            Print = 3,
            ClipBoad = 4,
            Login = 5,
            Rdp = 6,
            Web = 7,
            WEB = Web
        }

        /// <summary>
        /// Sub IDs passed as logCode, cast to uint by the callers.
        /// </summary>
        public enum EventId : uint
        {
            RENAMEDIRECTORY = LOGCLIENT_FOLDER_RENAME,
            DELETEDIRECTORY = LOGCLIENT_FOLDER_DELETE
        }
    }
}

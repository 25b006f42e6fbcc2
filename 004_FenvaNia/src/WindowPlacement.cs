/*
 * Saves and restores a window's position, size and show state by round-tripping the Win32
 * WINDOWPLACEMENT structure through XML text. GetWindowPosition reads the placement from the
 * window's native handle and serializes it. SetWindowPosition deserializes such text, resets a few
 * fields and applies the result to the handle. Both need a window whose native handle has been
 * created, since WindowInteropHelper.Handle is zero before that.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Xml.Serialization;

namespace FenvaNia
{
    /// <summary>
    /// ウィンドウの位置と状態を文字列（XML）で保存・復元する
    /// </summary>
    public static class WindowPlacement
    {
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;

        /// <summary>
        /// These structs use sequential layout to match the native structures for marshalling;
        /// their public fields are also what XmlSerializer writes and reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        [Serializable]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        [Serializable]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        [Serializable]
        public struct WINDOWPLACEMENT
        {
            public int length;
            public int flags;
            public int showCmd;
            public POINT minPosition;
            public POINT maxPosition;
            public RECT normalPosition;
        }

        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(WINDOWPLACEMENT));

        /// <summary>
        /// 保存した位置を適用する。最小化で保存されていた場合は通常表示に戻す。
        /// 不正な文字列の場合は何もしない。
        /// </summary>
        public static void SetWindowPosition(string placementXml, Window window)
        {
            if (string.IsNullOrEmpty(placementXml))
            {
                return;
            }
            WINDOWPLACEMENT placement;
            try
            {
                using (var reader = new StringReader(placementXml))
                {
                    // XmlSerializer reports malformed or mismatched XML as
                    // InvalidOperationException, so only that exception is caught and treated as
                    // nothing to restore.
                    placement = (WINDOWPLACEMENT)serializer.Deserialize(reader);
                }
            }
            catch (InvalidOperationException)
            {
                return;
            }
            // The native call expects length to equal the structure size, so it is set here rather
            // than taken from the text, and flags are cleared.
            placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
            placement.flags = 0;
            // A window saved while minimised (showCmd 2) comes back as normal (1); any other saved
            // state, such as maximised, is applied unchanged.
            placement.showCmd = (placement.showCmd == SW_SHOWMINIMIZED ? SW_SHOWNORMAL : placement.showCmd);
            SetWindowPlacement(new WindowInteropHelper(window).Handle, ref placement);
        }

        /// <summary>
        /// 現在の位置と状態を文字列にする
        /// </summary>
        public static string GetWindowPosition(Window window)
        {
            WINDOWPLACEMENT placement;
            GetWindowPlacement(new WindowInteropHelper(window).Handle, out placement);
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, placement);
                return writer.ToString();
            }
        }
    }
}

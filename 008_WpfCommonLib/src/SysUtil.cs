using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace WpfCommonLib
{
    /// <summary>
    /// 共通ユーティリティ: files and folders, text and encodings, hashes and AES, compression,
    /// clipboard, visual tree and the windows of the other browser processes.
    /// </summary>
    public static class SysUtil
    {
        #region 定数

        /// <summary>
        /// 年からミリ秒までの日時書式 (unique folder and file names)
        /// </summary>
        public const string FORMAT_YEARtoMILISEC = "yyyyMMddHHmmssfff";

        /// <summary>
        /// Shift_JIS: a half-width character counts 1 byte, a full-width one 2.
        /// </summary>
        private const int CODEPAGE_SJIS = 932;

        private const int SW_RESTORE = 9;

        #endregion

        #region Win32

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        #endregion

        #region 日時

        /// <summary>
        /// ミリ秒以下を切り捨てる
        /// </summary>
        public static DateTime TruncMillSecond(DateTime time)
        {
            return new DateTime(time.Ticks - time.Ticks % TimeSpan.TicksPerSecond, time.Kind);
        }

        #endregion

        #region ファイル・フォルダ

        /// <summary>
        /// ファイル削除 (read-only too); a missing file is no error.
        /// </summary>
        public static void DeleteFile(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }
            File.SetAttributes(path, FileAttributes.Normal);
            File.Delete(path);
        }

        /// <summary>
        /// フォルダを中身ごと削除 (read-only files too); a missing folder is no error.
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            if (!Directory.Exists(path))
            {
                return;
            }
            foreach (var file in Directory.GetFiles(path))
            {
                DeleteFile(file);
            }
            foreach (var dir in Directory.GetDirectories(path))
            {
                DeleteDirectory(dir);
            }
            new DirectoryInfo(path).Attributes = FileAttributes.Directory;
            Directory.Delete(path, false);
        }

        /// <summary>
        /// フォルダを中身ごとコピー (existing files are overwritten)
        /// </summary>
        public static void CopyDirectory(string sourceDir, string destDir)
        {
            Directory.CreateDirectory(destDir);
            foreach (var file in Directory.GetFiles(sourceDir))
            {
                File.Copy(file, Path.Combine(destDir, Path.GetFileName(file)), true);
            }
            foreach (var dir in Directory.GetDirectories(sourceDir))
            {
                CopyDirectory(dir, Path.Combine(destDir, Path.GetFileName(dir)));
            }
        }

        /// <summary>
        /// ファイル名変更: a file already at the new name is replaced.
        /// </summary>
        public static void RenameFile(string sourcePath, string destPath)
        {
            if (!string.Equals(sourcePath, destPath, StringComparison.OrdinalIgnoreCase))
            {
                DeleteFile(destPath);
            }
            File.Move(sourcePath, destPath);
        }

        /// <summary>
        /// フォルダ名変更: a folder already at the new name is replaced. A change of case alone goes
        /// through a temporary name, since Directory.Move refuses the same path.
        /// </summary>
        public static void RenameDirectory(string sourcePath, string destPath)
        {
            if (string.Equals(sourcePath, destPath, StringComparison.OrdinalIgnoreCase))
            {
                var tmpPath = sourcePath.TrimEnd(Path.DirectorySeparatorChar) + "." + Guid.NewGuid().ToString("N");
                Directory.Move(sourcePath, tmpPath);
                sourcePath = tmpPath;
            }
            else
            {
                DeleteDirectory(destPath);
            }
            Directory.Move(sourcePath, destPath);
        }

        /// <summary>
        /// Zip slip check (CVE-2024-48510): true when the entry, extracted under extractDir, stays
        /// inside it. With flattenFolders only the entry's file name is used.
        /// </summary>
        public static bool CheckCVE202448510(string extractDir, string entryName, bool flattenFolders)
        {
            if (string.IsNullOrEmpty(entryName))
            {
                return false;
            }
            try
            {
                var name = entryName.Replace('\\', '/');
                if (flattenFolders)
                {
                    name = name.Substring(name.LastIndexOf('/') + 1);
                }
                var root = Path.GetFullPath(extractDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                var target = Path.GetFullPath(Path.Combine(root, name.Replace('/', Path.DirectorySeparatorChar)));
                return target.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is NotSupportedException || ex is PathTooLongException)
            {
                return false;
            }
        }

        /// <summary>
        /// URLのアイコンファイル（favicon / touch icon）が保存されているか.
        /// Icons are kept per host: dirPath\host.ext, e.g. www.example.com.png. anyExtension false
        /// looks for the .png only; true takes the host's file whatever its extension (.ico, .png, ...).
        /// </summary>
        public static bool IsExistsUrlIconFile(string dirPath, string url, out string filePath, bool anyExtension = false)
        {
            filePath = null;
            if (string.IsNullOrEmpty(dirPath) || !Directory.Exists(dirPath)
                || !Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || string.IsNullOrEmpty(uri.Host))
            {
                return false;
            }
            var name = ReplaceInvalidFileNameChars(uri.Host, "_");
            if (anyExtension)
            {
                filePath = Directory.GetFiles(dirPath, name + ".*")
                    .FirstOrDefault(p => string.Equals(Path.GetFileNameWithoutExtension(p), name, StringComparison.OrdinalIgnoreCase));
            }
            else if (File.Exists(Path.Combine(dirPath, name + ".png")))
            {
                filePath = Path.Combine(dirPath, name + ".png");
            }
            return filePath != null;
        }

        #endregion

        #region 文字列

        /// <summary>
        /// 辞書のキーの文字列を値で置換する (e.g. InvalidFileCharDic: invalid character → full width)
        /// </summary>
        public static string ReplaceChars(string text, Dictionary<string, string> replaceDic)
        {
            if (string.IsNullOrEmpty(text) || replaceDic == null)
            {
                return text;
            }
            foreach (var kv in replaceDic)
            {
                text = text.Replace(kv.Key, kv.Value);
            }
            return text;
        }

        /// <summary>
        /// ファイル名に使えない文字を置換する
        /// </summary>
        public static string ReplaceInvalidFileNameChars(string fileName, string replacement)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }
            foreach (var c in Path.GetInvalidFileNameChars())
            {
                fileName = fileName.Replace(c.ToString(), replacement);
            }
            return fileName;
        }

        /// <summary>
        /// Escapes backslashes and quotes for a string literal; null gives "".
        /// </summary>
        public static string EscapeString(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            return text.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"");
        }

        /// <summary>
        /// JavaScriptの文字列リテラル用にエスケープする (quotes, backslash and line breaks); null gives "".
        /// </summary>
        public static string EscapeStringForJS(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            var sb = new StringBuilder(text.Length);
            foreach (var c in text)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '\'': sb.Append("\\'"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\u2028': sb.Append("\\u2028"); break;
                    case '\u2029': sb.Append("\\u2029"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// バイト数 (Shift_JIS)
        /// </summary>
        public static int GetByteLength(string text)
        {
            return string.IsNullOrEmpty(text) ? 0 : Encoding.GetEncoding(CODEPAGE_SJIS).GetByteCount(text);
        }

        /// <summary>
        /// 指定バイト数 (Shift_JIS) に収まるよう切り詰める; a character is never split.
        /// </summary>
        public static string CutByteLength(string text, int byteLength)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            var enc = Encoding.GetEncoding(CODEPAGE_SJIS);
            int total = 0;
            int i = 0;
            for (; i < text.Length; i++)
            {
                total += enc.GetByteCount(text.Substring(i, 1));
                if (total > byteLength)
                {
                    break;
                }
            }
            return text.Substring(0, i);
        }

        /// <summary>
        /// 指定文字数に切り詰める; a surrogate pair is never split.
        /// </summary>
        public static string CutCharLength(string text, int length)
        {
            if (string.IsNullOrEmpty(text) || text.Length <= length)
            {
                return text;
            }
            if (length > 0 && char.IsHighSurrogate(text[length - 1]))
            {
                length--;
            }
            return text.Substring(0, length);
        }

        /// <summary>
        /// 文字コード判定: ISO-2022-JP, ASCII, UTF-8, Shift_JIS, EUC-JP in that order; null when the
        /// bytes are none of them.
        /// </summary>
        public static Encoding GetCode(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
            {
                return null;
            }
            bool ascii = true;
            for (int i = 0; i < bytes.Length; i++)
            {
                // ESC $ or ESC ( starts a JIS shift sequence.
                if (bytes[i] == 0x1B && i + 1 < bytes.Length && (bytes[i + 1] == 0x24 || bytes[i + 1] == 0x28))
                {
                    return Encoding.GetEncoding("iso-2022-jp");
                }
                if (bytes[i] >= 0x80)
                {
                    ascii = false;
                }
            }
            if (ascii)
            {
                return Encoding.ASCII;
            }
            foreach (var codePage in new[] { 65001, CODEPAGE_SJIS, 51932 })
            {
                try
                {
                    var strict = Encoding.GetEncoding(codePage, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback);
                    strict.GetString(bytes);
                    return Encoding.GetEncoding(codePage);
                }
                catch (Exception ex) when (ex is DecoderFallbackException || ex is ArgumentException || ex is NotSupportedException)
                {
                    // Not this encoding, or the code page is not installed.
                }
            }
            return null;
        }

        /// <summary>
        /// URLの%エンコードされた部分の文字コード; UTF-8 when it cannot be told.
        /// </summary>
        public static Encoding GetEnc(string url)
        {
            var raw = Encoding.UTF8.GetBytes(url ?? "");
            return GetCode(WebUtility.UrlDecodeToBytes(raw, 0, raw.Length)) ?? Encoding.UTF8;
        }

        #endregion

        #region ハッシュ・暗号化

        /// <summary>
        /// SHA-256 of the UTF-8 text, as lower-case hex.
        /// </summary>
        public static string GetSHA256Hash(string text)
        {
            using (var sha = SHA256.Create())
            {
                return ToHex(sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")));
            }
        }

        /// <summary>
        /// SHA-256 of the file's content, as lower-case hex.
        /// </summary>
        public static string ComputeFileHash(string filePath)
        {
            using (var sha = SHA256.Create())
            using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return ToHex(sha.ComputeHash(fs));
            }
        }

        private static string ToHex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>
        /// AES-256 key taken from any text: SHA-256 of its UTF-8 bytes.
        /// </summary>
        private static byte[] DeriveAesKey(string key)
        {
            using (var sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(key ?? ""));
            }
        }

        /// <summary>
        /// AES-256-CBC encryption without a given IV: a random IV is made and put in front of the
        /// cipher text; the result is Base64.
        /// </summary>
        public static string EncryptAesData2Base64withoutIV(string key, string plainText)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = DeriveAesKey(key);
                aes.GenerateIV();
                var plain = Encoding.UTF8.GetBytes(plainText ?? "");
                using (var enc = aes.CreateEncryptor())
                {
                    return Convert.ToBase64String(aes.IV.Concat(enc.TransformFinalBlock(plain, 0, plain.Length)).ToArray());
                }
            }
        }

        /// <summary>
        /// Reverse of EncryptAesData2Base64withoutIV; a wrong key throws CryptographicException.
        /// </summary>
        public static string DecryptAesData4Base64withoutIV(string key, string base64Data)
        {
            var data = Convert.FromBase64String(base64Data);
            using (var aes = Aes.Create())
            {
                aes.Key = DeriveAesKey(key);
                aes.IV = data.Take(aes.BlockSize / 8).ToArray();
                using (var dec = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(dec.TransformFinalBlock(data, aes.IV.Length, data.Length - aes.IV.Length));
                }
            }
        }

        /// <summary>
        /// AES-CBC decryption of Base64 data with the given IV and key (their UTF-8 bytes; 16 bytes
        /// of IV, a key of 16, 24 or 32).
        /// </summary>
        public static string DecryptAesData4Base64(string iv, string key, string base64Data)
        {
            var data = Convert.FromBase64String(base64Data);
            using (var aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.IV = Encoding.UTF8.GetBytes(iv);
                using (var dec = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(dec.TransformFinalBlock(data, 0, data.Length));
                }
            }
        }

        /// <summary>
        /// 文字列暗号化 (URL-safe Base64: no '/', so it also serves as a file or zip entry name);
        /// DecryptString with the same key gives the text back.
        /// </summary>
        public static string EncryptString(string plainText, string key)
        {
            return EncryptAesData2Base64withoutIV(key, plainText).Replace('+', '-').Replace('/', '_');
        }

        /// <summary>
        /// 文字列復号
        /// </summary>
        public static string DecryptString(string cipherText, string key)
        {
            return DecryptAesData4Base64withoutIV(key, cipherText.Replace('-', '+').Replace('_', '/'));
        }

        /// <summary>
        /// ストリーム暗号化: AES-256-CBC, the random IV written first.
        /// </summary>
        public static void EncryptData(Stream input, Stream output, string key)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = DeriveAesKey(key);
                aes.GenerateIV();
                output.Write(aes.IV, 0, aes.IV.Length);
                using (var enc = aes.CreateEncryptor())
                using (var cs = new CryptoStream(output, enc, CryptoStreamMode.Write))
                {
                    input.CopyTo(cs);
                }
            }
        }

        #endregion

        #region 圧縮・Base64

        /// <summary>
        /// GZip圧縮
        /// </summary>
        public static byte[] CompressBytes(byte[] data)
        {
            using (var ms = new MemoryStream())
            {
                using (var gzip = new GZipStream(ms, CompressionMode.Compress))
                {
                    gzip.Write(data, 0, data.Length);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// GZip解凍
        /// </summary>
        public static byte[] UnCompressBytes(byte[] data)
        {
            using (var gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var ms = new MemoryStream())
            {
                gzip.CopyTo(ms);
                return ms.ToArray();
            }
        }

        public static string EncodeBase64(byte[] data)
        {
            return Convert.ToBase64String(data);
        }

        public static byte[] DecodeBase64(string text)
        {
            return Convert.FromBase64String(text);
        }

        #endregion

        #region クリップボード

        /// <summary>
        /// Runs a clipboard call, trying again while another program holds the clipboard.
        /// </summary>
        private static T TryClipboard<T>(Func<T> action, int retryCount, T failed)
        {
            for (int i = 0; i < retryCount; i++)
            {
                try
                {
                    return action();
                }
                catch (ExternalException)
                {
                    Thread.Sleep(10);
                }
            }
            return failed;
        }

        public static bool TryContainsTextFromClipboad(int retryCount)
        {
            return TryClipboard(() => Clipboard.ContainsText(), retryCount, false);
        }

        /// <summary>
        /// Clipboard text; "" when there is none or the clipboard stays busy.
        /// </summary>
        public static string TryGetTextFromClipboad(int retryCount)
        {
            return TryClipboard(() => Clipboard.GetText(), retryCount, string.Empty);
        }

        public static bool TrySetObjectToClipboad(object data, int retryCount = 5)
        {
            return TryClipboard(() => { Clipboard.SetDataObject(data, true); return true; }, retryCount, false);
        }

        #endregion

        #region ビジュアルツリー

        /// <summary>
        /// First descendant of type T, depth first; with childName, the one of that Name.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, string childName = null) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }
            return parent.Descendants<T>().FirstOrDefault(p => string.IsNullOrEmpty(childName) || (p as FrameworkElement)?.Name == childName);
        }

        /// <summary>
        /// ビジュアルツリー上の子孫のうち型Tのものを上から順に返す
        /// </summary>
        public static IEnumerable<T> Descendants<T>(this DependencyObject element) where T : DependencyObject
        {
            int count = VisualTreeHelper.GetChildrenCount(element);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                if (child is T)
                {
                    yield return (T)child;
                }
                foreach (var item in child.Descendants<T>())
                {
                    yield return item;
                }
            }
        }

        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            return FindChild<T>(parent);
        }

        /// <summary>
        /// The characters of source in a random order (dummy key material).
        /// </summary>
        public static IEnumerable<char> Shuffle(this string source)
        {
            using (var rng = RandomNumberGenerator.Create())
            {
                return source.OrderBy(c => NextRandom(rng)).ToArray();
            }
        }

        private static int NextRandom(RandomNumberGenerator rng)
        {
            var bytes = new byte[4];
            rng.GetBytes(bytes);
            return BitConverter.ToInt32(bytes, 0);
        }

        public static T GetVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            return FindChild<T>(parent);
        }

        /// <summary>
        /// Nearest ancestor of type T, through the visual tree and, where it ends, the logical one.
        /// Also callable as element.FindParent&lt;T&gt;().
        /// </summary>
        public static T FindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            var parent = GetParent(child);
            while (parent != null && !(parent is T))
            {
                parent = GetParent(parent);
            }
            return parent as T;
        }

        private static DependencyObject GetParent(DependencyObject child)
        {
            if (child is Visual || child is Visual3D)
            {
                return VisualTreeHelper.GetParent(child) ?? LogicalTreeHelper.GetParent(child);
            }
            return child == null ? null : LogicalTreeHelper.GetParent(child);
        }

        /// <summary>
        /// Cursor position in the client area of the window that shows the visual.
        /// </summary>
        public static Point GetCurrentCusorPos(Visual visual)
        {
            return CursorInfo.GetNowPosition(visual);
        }

        #endregion

        #region ウィンドウ

        /// <summary>
        /// ウィンドウをアクティブにする (restored first when minimized)
        /// </summary>
        public static void ActiveWindow(IntPtr hWnd)
        {
            if (hWnd == IntPtr.Zero)
            {
                return;
            }
            if (IsIconic(hWnd))
            {
                ShowWindow(hWnd, SW_RESTORE);
            }
            SetForegroundWindow(hWnd);
        }

        /// <summary>
        /// Main windows of the processes of this program in this session, this one's when includeSelf.
        /// </summary>
        public static List<IntPtr> GetTargetMainWindows(bool includeSelf)
        {
            var list = new List<IntPtr>();
            using (var current = Process.GetCurrentProcess())
            {
                foreach (var p in Process.GetProcessesByName(current.ProcessName))
                {
                    using (p)
                    {
                        if (p.SessionId == current.SessionId && (includeSelf || p.Id != current.Id) && p.MainWindowHandle != IntPtr.Zero)
                        {
                            list.Add(p.MainWindowHandle);
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Posts the message to the main windows of the other processes of this program.
        /// </summary>
        public static void NotifySameExeMainWindows(uint msg)
        {
            foreach (var hWnd in GetTargetMainWindows(false))
            {
                PostMessage(hWnd, msg, IntPtr.Zero, IntPtr.Zero);
            }
        }

        #endregion
    }
}

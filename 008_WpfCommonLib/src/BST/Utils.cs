/*
 * Routes http and https URLs to a browser chosen by ordered pattern rules from a settings file,
 * and launches it by sending a command line through a desktop hook library. Init runs once under
 * s_objectLocker: it checks an installer dependency key, loads the hook DLL from a registry
 * install folder, loads and sorts the settings, and starts a one-minute timer whose handler
 * reloads them. The settings file is found by registry value, per-user folder or install folder,
 * then Base64-decoded, gunzipped and parsed as JSON. Redirect reads the shared settings under a
 * read lock while reloads swap them under a write lock.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using WpfCommonLib;

namespace BST
{
    public class Utils
    {
        /// <summary>
        /// Browser Switching Tool をアンインストールする際の ProductId（32bit）
        /// </summary>
        public static readonly string ProductIdBSTx86 = "{A359B1CF-61D6-48E3-9A01-1670A11969C8}";

        /// <summary>
        /// Browser Switching Tool をアンインストールする際の ProductId（64bit）
        /// </summary>
        public static readonly string ProductIdBSTx64 = "{91AC1E4C-23F8-4ED6-BC7F-B7324CEDDAC8}";

        /// <summary>
        /// Browser Switching Tool のレジストリパス
        /// </summary>
        public static readonly string RegistryProductBSTRoot = @"SOFTWARE\Talvora Systems K.K.\Talvora Browser Switching Tool";

        /// <summary>
        /// WrappingBox/SCMan のレジストリパス
        /// </summary>
        public static readonly string RegistryProductWBRoot = @"SOFTWARE\Talvora Systems K.K.\WrappingBox";

        /// <summary>
        /// Browser Switching Tool の設定ファイルパスのレジストリ値
        /// </summary>
        public static readonly string RegistrySettingsPathValue = @"SettingsPath";

        /// <summary>
        /// WrappingBox/SCManのインストールパスのレジストリ値
        /// </summary>
        public static readonly string RegistryInstallFolderValue = @"InstallFolder";

        /// <summary>
        /// AppPath のレジストリパス
        /// </summary>
        public static readonly string RegistryAppPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\";

        /// <summary>
        /// ProgId ChromeHTML
        /// </summary>
        public static readonly string ProgIdChromeHTML = @"ChromeHTML";

        /// <summary>
        /// ProgId MSEdgeHTM
        /// </summary>
        public static readonly string ProgIdMSEdgeHTM = @"MSEdgeHTM";

        /// <summary>
        /// Browser Switching Tool製品名
        /// </summary>
        public static readonly string ProductName = @"Talvora Browser Switching Tool";

        /// <summary>
        /// 設定ファイル名
        /// </summary>
        public static readonly string SettingsFileName = "BrowserSwitchingTool.dat";

        /// <summary>
        /// Desktopフック用 DLL ファイル名（32bit，\WrappingBox\conf フォルダベース）
        /// </summary>
        public static readonly string DesktopMoniterDllName32 = "DesktopWatch.dll";

        /// <summary>
        /// Desktopフック用 DLL ファイル名（64bit，\WrappingBox\conf フォルダベース）
        /// </summary>
        public static readonly string DesktopMoniterDllName64 = "DesktopWatch64.dll";

        /// <summary>
        /// 設定ファイル：ブラウザ　Chrome
        /// </summary>
        public static readonly string SettingValueChrome = "chrome";

        /// <summary>
        /// 設定ファイル：ブラウザ　MS Edge
        /// </summary>
        public static readonly string SettingValueEdge = "edge";

        /// <summary>
        /// 設定ファイル：ブラウザ　SSBII
        /// </summary>
        public static readonly string SettingValueSSBII = "ssb2";

        /// <summary>
        /// Set only at the end of a complete Init under s_objectLocker; Redirect returns false
        /// until it is true, and Init returns at once after it is.
        /// </summary>
        private static bool s_inited = false;
        private static readonly object s_objectLocker = new object();
        /// <summary>
        /// Guards s_settings: Redirect matches under the read lock, while Init and OnUpdateEvent
        /// assign a newly built object under the write lock, so a reload replaces the reference
        /// instead of editing the rules in place.
        /// </summary>
        private static readonly ReaderWriterLockSlim s_settingsLocker = new ReaderWriterLockSlim();
        private static readonly Logger s_logger = Logger.Instance;
        private static Settings s_settings = null;

        /// <summary>
        /// Interval is 60 * 1000 ms, one minute; Elapsed handlers run on thread-pool threads, so
        /// OnUpdateEvent can overlap with Redirect calls.
        /// </summary>
        private static readonly System.Timers.Timer s_updateTimer = new System.Timers.Timer(60 * 1000);
        /// <summary>
        /// Stays null when the InstallFolder value is missing from the registry; Redirect then
        /// throws after choosing a browser, logs, and still returns true.
        /// </summary>
        private static DesktopWatch s_desktopWatch = null;

        /// <summary>
        /// Edge 存在フラグ
        /// </summary>
        private static bool? s_msEdgeExists = null;

        /// <summary>
        /// Chrome 存在フラグ
        /// </summary>
        private static bool? s_chromeExists = null;

        /// <summary>
        /// BST存在フラグ
        /// </summary>
        private static bool? s_bstExists = null;

        /// <summary>
        /// 設定データ
        /// </summary>
        [DataContract]
        private class Settings : IExtensibleDataObject
        {
            /// <summary>
            /// デフォルトブラウザ設定 dat key  “defaultBrowser" の値
            /// </summary>
            [DataMember(Name = "DefaultBrowser")]
            public string DefaultBrowser { get; set; }

            /// <summary>
            /// URL 設定リスト		dat key “urlPatterns" の値
            /// </summary>
            [DataMember(Name = "URLPatterns")]
            public URLPatterns[] Patterns { get; set; }

            /// <summary>
            /// Holds JSON members this contract does not declare, so the serializer keeps unknown
            /// keys instead of dropping them.
            /// </summary>
            public ExtensionDataObject ExtensionData { get; set; }

            public Settings() { }

            /// <summary>
            /// URL設定
            /// </summary>
            [DataContract]
            public class URLPatterns : IExtensibleDataObject
            {
                /// <summary>
                /// URL が設定した順番（1,...）	dat key “order" の値
                /// </summary>
                [DataMember(Name = "Order")]
                public int Order { get; set; }

                /// <summary>
                /// URL (正規表現)	dat key “url" の値
                /// </summary>
                [DataMember(Name = "URL")]
                public string URL { get; set; }

                /// <summary>
                /// 　使用するブラウザ	dat key “browser" の値 
                /// </summary>
                [DataMember(Name = "Browser")]
                public string Browser { get; set; }

                /// <summary>
                /// 正規表現を使用するかどうか「1」で使用する　：　「0」で使用しない	dat key “regex" の値
                /// </summary>
                [DataMember(Name = "Regex")]
                public int Regex { get; set; }

                /// <summary>
                /// 備考	dat key “remarks" の値
                /// </summary>
                [DataMember(Name = "Remarks")]
                public string Remarks { get; set; }

                public ExtensionDataObject ExtensionData { get; set; }

                public URLPatterns() { }
            }
        }

        /// <summary>
        /// A second call returns at the s_inited check. If the product is not installed, or an
        /// exception is thrown before the end, s_inited stays false and the error is only logged,
        /// so a later call tries again.
        /// </summary>
        public static void Init()
        {
            try
            {
                lock (s_objectLocker)
                {
                    if (s_inited)
                    {
                        return;
                    }

                    if (!BSTExists())
                    {
                        s_logger.WriteInfoLog("Browser Switching Tool not found.");
                        return;
                    }

                    string installFolder = null;

                    // The registry value is read through the 32-bit view; the DLL chosen matches
                    // the process bitness, since a process can only load a library of its own
                    // bitness.
                    if (RegGetStringValue(RegistryProductWBRoot, RegistryInstallFolderValue, ref installFolder))
                    {
                        if (Environment.Is64BitProcess)
                        {
                            // 64 bit
                            String desktopMonitorDLL = Path.Combine(installFolder, DesktopMoniterDllName64);
                            s_desktopWatch = new DesktopWatch(desktopMonitorDLL);
                        }
                        else
                        {
                            // 32 bit
                            String desktopMonitorDLL = Path.Combine(installFolder, DesktopMoniterDllName32);
                            s_desktopWatch = new DesktopWatch(desktopMonitorDLL);
                        }
                    }

                    var newSettings = (Settings)null;
                    // ImportSettings returns false for no file or any decode or parse error;
                    // s_settings then stays null and each Redirect fails and returns false until a
                    // timer reload succeeds.
                    if (ImportSettings(GetSettingsFile(), ref newSettings))
                    {
                        // Sorting by Order makes the first matching rule in Redirect the one with
                        // the lowest Order; e.g. rules with Order 3, 1, 2 are tried as 1, 2, 3.
                        Array.Sort(newSettings.Patterns, (left, right) =>
                        {
                            return left.Order - right.Order;
                        });
                        s_settingsLocker.EnterWriteLock();
                        try
                        {
                            s_settings = newSettings;
                        }
                        catch (Exception ex)
                        {
                            s_logger.WriteErrorLog(ex.Message);
                        }
                        finally
                        {
                            s_settingsLocker.ExitWriteLock();
                        }
                    }

                    // 一分ごとに更新
                    s_updateTimer.Elapsed += new ElapsedEventHandler(OnUpdateEvent); ;
                    // AutoReset keeps the timer firing every minute rather than once.
                    s_updateTimer.AutoReset = true;
                    s_updateTimer.Start();

                    s_inited = true;
                }
                // Reached only after a full initialization; both early returns leave the method
                // before this line.
                s_logger.WriteInfoLog("Initialization completed.");
            }
            catch (Exception ex)
            {
                s_logger.WriteErrorLog(ex.Message);
            }
        }

        /// <summary>
        /// Returns false when the URL is left to the caller: not initialized, not an absolute http
        /// or https URL, no settings, a matching error, or the chosen browser is SettingValueSSBII.
        /// Once result is set to true, later failures (unknown browser path, null hook, launch
        /// error) are logged and true is still returned.
        /// </summary>
        public static bool Redirect(string url)
        {
            lock (s_objectLocker)
            {
                // Only the flag check holds s_objectLocker; matching and launching run outside it.
                if (!s_inited)
                {
                    return false;
                }
            }

            var result = false;
            try
            {
                Uri uri;
                if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                {
                    throw new Exception(string.Format("Failed to TryCreate. [{0}]", url));
                }

                // Any scheme other than http or https, e.g. ftp or file, returns false without
                // logging; an invalid or relative URL throws and is logged.
                var scheme = string.IsNullOrEmpty(uri.Scheme) ? "" : uri.Scheme.ToLower();
                if (scheme != "http" && scheme != "https")
                {
                    return false;
                }

                var match = false;
                // Starts as SettingValueSSBII and is replaced only by a matching rule's Browser
                // or, when no rule matches, by DefaultBrowser.
                var browser = SettingValueSSBII;
                s_settingsLocker.EnterReadLock();
                try
                {
                    if (s_settings == null)   
                    {
                        throw new Exception(string.Format("BST setting not found."));
                    }

                    // Rules are tried in sorted Order and the loop stops at the first match; with
                    // Regex nonzero the URL field is a regex that may match anywhere in the URL,
                    // otherwise it is a wildcard that must cover the whole URL, so "example"
                    // matches as a regex but needs "*example*" as a wildcard.
                    foreach (var pattern in s_settings.Patterns)
                    {
                        if (pattern.Regex != 0)
                        {
                            match = Regex.IsMatch(url, pattern.URL);
                        }
                        else
                        {
                            match = MatchWildcard(url, pattern.URL);
                        }

                        if (match)
                        {
                            browser = pattern.Browser;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A bad regex or missing settings ends here; returning from inside the try
                    // still runs the finally, so the read lock is released.
                    s_logger.WriteErrorLog(ex.Message);
                    return false;
                }
                finally
                {
                    s_settingsLocker.ExitReadLock();
                }

                // With no matching rule the default applies; e.g. an empty pattern list sends
                // every http URL to DefaultBrowser.
                if (!match)
                {
                    browser = s_settings.DefaultBrowser;
                }

                // SettingValueSSBII means nothing is launched and false is returned.
                if (browser == SettingValueSSBII)
                {
                    return result;
                }

                result = true;

                var browserFullPath = (string)null;
                if (!GetBrowserPath(browser, ref browserFullPath))
                {
                    throw new Exception(string.Format("Browser path not found. [{0}]", browser));
                }

                var cl = "\"" + browserFullPath + "\" \"" + url.Replace("\"", "%22") + "\"";

                if (s_desktopWatch == null)
                {
                    throw new Exception(string.Format("DesktopWatch cannot be initialized. [{0}]", browser));
                }

                // DataLength is the UTF-16 byte count of the command line without a terminator;
                // e.g. a 10-character command line gives 20.
                DesktopWatch.HookDllMessageData messageData;
                messageData.Type = DesktopWatch.MessageDataTypeCreateProcess;
                messageData.DataLength = (UInt32)Encoding.Unicode.GetByteCount(cl);
                messageData.MessageData = cl;

                // A return value of 0 counts as success; any other value throws and is logged, but
                // result is already true.
                if (s_desktopWatch.SendMessage2Explorer(ref messageData) == 0)    // send cl to explore.exe
                {
                    s_logger.WriteInfoLog("Launched. [{0}]", cl);
                }
                else
                {
                    throw new Exception(string.Format("Failed to launch. [{0}]", cl));
                }
            }
            catch (Exception ex)
            {
                s_logger.WriteErrorLog(ex.Message);
            }

            return result;
        }    

        /// <summary>
        /// MS Edge 存在チェック
        /// </summary>
        /// <returns> true if exists, otherwise false</returns>
        public static bool MSEdgeExists()
        {
            // The cached flag is set only when the command value is found, so a missing key or
            // value leaves it null and the next call looks again, while a found result, true or
            // false, is kept for the life of the process.
            if (s_msEdgeExists != null)
            {
                return (bool)s_msEdgeExists;
            }

            try
            {
                RegistryKey key = Registry.ClassesRoot.OpenSubKey(string.Format(@"{0}\shell\open\command", ProgIdMSEdgeHTM), false);
                if (key != null)
                {
                    object value = key.GetValue(null);
                    if (value != null)
                    {
                        string str = value.ToString();
                        // Splits on whitespace that has an even number of double quotes after it,
                        // i.e. whitespace outside quotes; e.g. "C:\Program Files\App\app.exe"
                        // --flag %1 yields the quoted path as cl[0], whose quotes are then removed
                        // before File.Exists.
                        var cl = new Regex(@"\s+(?=(?:[^""]*""[^""]*"")*[^""]*$)").Split(str);

                        string path = cl[0].Replace(@"""", "");
                        s_msEdgeExists = File.Exists(path);
                    }
                }
            }
            catch (Exception ex)
            {
                s_logger.WriteErrorLog(ex.Message);
            }

            return s_msEdgeExists != null && (bool)s_msEdgeExists;
        }

        /// <summary>
        /// Chrome 存在チェック
        /// </summary>
        /// <returns> true if exists, otherwise false</returns>
        public static bool ChromeExists()
        {
            // Same cached lookup as MSEdgeExists, for the ProgIdChromeHTML ProgId.
            if (s_chromeExists != null)
            {
                return (bool)s_chromeExists;
            }

            try
            {
                RegistryKey key = Registry.ClassesRoot.OpenSubKey(string.Format(@"{0}\shell\open\command", ProgIdChromeHTML), false);
                if (key != null)
                {
                    object value = key.GetValue(null);
                    if (value != null)
                    {
                        string str = value.ToString();
                        var cl = new Regex(@"\s+(?=(?:[^""]*""[^""]*"")*[^""]*$)").Split(str);

                        string path = cl[0].Replace(@"""", "");
                        s_chromeExists = File.Exists(path);
                    }
                }
            }
            catch (Exception ex)
            {
                s_logger.WriteErrorLog(ex.Message);
            }

            return s_chromeExists != null && (bool)s_chromeExists;
        }

        /// <summary>
        /// BST 存在チェック
        /// </summary>
        /// <returns> true if exists, otherwise false</returns>
        private static bool BSTExists()
        {
            // The id is chosen by operating system bitness, not process bitness, so a 32-bit
            // process on 64-bit Windows checks ProductIdBSTx64; IsBSTInstalled catches its own
            // errors, so the flag is set on the first call and a false result is also kept until
            // the process ends.
            if (s_bstExists != null)
            {
                return (bool)s_bstExists;
            }

            try
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    s_bstExists = IsBSTInstalled(ProductIdBSTx64);
                }
                else
                {
                    s_bstExists = IsBSTInstalled(ProductIdBSTx86);
                }
            }
            catch (Exception ex)
            {
                s_logger.WriteErrorLog(ex.Message);
            }

            return s_bstExists != null && (bool)s_bstExists;
        }

        private static bool IsBSTInstalled(string productId)
        {
            var result = false;

            try
            {
                // Requires the DisplayName under Installer\Dependencies\{productId} in
                // HKEY_CLASSES_ROOT to equal ProductName ignoring case; a missing key, a missing
                // value or an empty name gives false.
                RegistryKey key = Registry.ClassesRoot.OpenSubKey(String.Format(@"Installer\Dependencies\{0}", productId), false);
                if (key != null)
                {
                    object value = key.GetValue("DisplayName");
                    if (value != null)
                    {
                        string str = value.ToString();

                        if (!string.IsNullOrEmpty(str))
                        {
                            result = string.Equals(str, ProductName, StringComparison.OrdinalIgnoreCase);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                s_logger.WriteErrorLog(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// 更新イベント
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private static void OnUpdateEvent(object source, ElapsedEventArgs e)
        {
            // Rereads and reparses the file on each tick even when it has not changed; if it is
            // gone or unreadable the previous s_settings is kept, since it is replaced only when
            // ImportSettings succeeds.
            try
            {
                var newSettings = (Settings)null;
                if (ImportSettings(GetSettingsFile(), ref newSettings))
                {
                    Array.Sort(newSettings.Patterns, (left, right) =>
                    {
                        return left.Order - right.Order;
                    });
                    s_settingsLocker.EnterWriteLock();
                    try
                    {
                        s_settings = newSettings;
                    }
                    catch (Exception ex)
                    {
                        s_logger.WriteErrorLog(ex.Message);
                    }
                    finally
                    {
                        s_settingsLocker.ExitWriteLock();
                    }
                    s_logger.WriteInfoLog("Update completed.[{0}]", e.SignalTime);

                }
            }
            catch (Exception ex)
            {
                s_logger.WriteErrorLog(ex.Message);
            }
        }

        /// <summary>
        /// Reads HKEY_LOCAL_MACHINE through the 32-bit view, so on 64-bit Windows it looks in the
        /// WOW6432Node branch; non-string values are converted with ToString, and value is left
        /// unchanged when false is returned.
        /// </summary>
        private static bool RegGetStringValue(string subKey, string name, ref string value)
        {
            var result = false;

            try
            {
                using (RegistryKey rootKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (RegistryKey baseKey = rootKey.OpenSubKey(subKey))
                {
                    if (baseKey != null)
                    {
                        var valueObj = baseKey.GetValue(name);
                        if (valueObj != null)
                        {
                            value = valueObj.ToString();
                            result = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                s_logger.WriteErrorLog(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Looks up the App Paths key for exeName in HKEY_CURRENT_USER first, then
        /// HKEY_LOCAL_MACHINE, both in the 64-bit view, taking the key's default value as the
        /// executable path; path is left unchanged when neither has it.
        /// </summary>
        public static bool RegGetAppPath(string exeName, ref string path)
        {
            const bool Result = true;

            try
            {
                var subKey = RegistryAppPath + exeName;
                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
                using (RegistryKey baseKey = key.OpenSubKey(subKey))
                {
                    if (baseKey != null)
                    {
                        var valueObj = baseKey.GetValue(null);
                        if (valueObj != null)
                        {
                            path = valueObj.ToString();
                            return Result;
                        }
                    }
                }

                using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey baseKey = key.OpenSubKey(subKey))
                {
                    if (baseKey != null)
                    {
                        var valueObj = baseKey.GetValue(null);
                        if (valueObj != null)
                        {
                            path = valueObj.ToString();
                            return Result;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                s_logger.WriteErrorLog(ex.Message);
            }

            return false;
        }

        /// <summary>
        ///  設定ファイルパスを取得
        /// </summary>
        /// <returns>設定ファイルパス</returns>
        private static string GetSettingsFile()
        {
            // Returns the first existing file from three places in order: the SettingsPath
            // registry value, SettingsFileName in the per-user folder, then SettingsFileName in
            // the InstallFolder value under the same product key. Returns null when none exists,
            // which ImportSettings treats as no settings.
            try
            {
                // アップデートを優先
                String settingsPath = null;
                if (RegGetStringValue(RegistryProductBSTRoot, RegistrySettingsPathValue, ref settingsPath))
                {
                    if (File.Exists(settingsPath))
                    {
                        return settingsPath;
                    }
                }

                // ユーザフォルダ
                settingsPath = Path.Combine(GetLocalAppDataPath(), SettingsFileName);
                if (File.Exists(settingsPath))
                {
                    return settingsPath;
                }

                // インストールフォルダ
                if (RegGetStringValue(RegistryProductBSTRoot, RegistryInstallFolderValue, ref settingsPath))
                {
                    settingsPath = Path.Combine(settingsPath, SettingsFileName);
                    if (File.Exists(settingsPath))
                    {
                        return settingsPath;
                    }
                }
            }
            catch (Exception ex)
            {
                s_logger.WriteErrorLog(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// ユーザフォルダパスを取得
        /// </summary>
        /// <returns>ユーザフォルダパス</returns>
        private static string GetLocalAppDataPath()
        {
            // Yields LocalApplicationData\ProductName; the folder is not created here.
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                ProductName);
        }

        /// <summary>
        ///  BrowserSwitchingTool.datからBSTの設定情報を読みこみます。
        /// </summary>
        /// <returns>BSTの設定情報</returns>
        private static bool ImportSettings(string path, ref Settings settings)
        {
            var result = false;

            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    return result;
                }

                if (!File.Exists(path))
                {
                    return result;
                }

                using (var fs = File.OpenRead(path))
                {
                    // Reads the whole file into a buffer sized to its length; the loop covers
                    // short reads and stops early if the stream ends sooner.
                    var bytes = new byte[fs.Length];

                    var size = (int)fs.Length;
                    var pos = 0;
                    while (size > 0)
                    {
                        var numBytesRead = fs.Read(bytes, pos, size);
                        if (numBytesRead == 0)
                        {
                            break;
                        }
                        pos += numBytesRead;
                        size -= numBytesRead;
                    }

                    // The file text is Base64 of gzip data that decompresses to UTF-8 JSON, with
                    // trailing NUL characters trimmed. A Base64 error throws here, and a gzip
                    // error makes GZipDecompress return null so GetString throws; both make the
                    // method log and return false.
                    var text = Encoding.UTF8.GetString(bytes);
                    var gzip = Convert.FromBase64String(text);
                    var raw = GZipDecompress(gzip);
                    var json = Encoding.UTF8.GetString(raw).TrimEnd('\0');
                    var array = Encoding.UTF8.GetBytes(json);
                    // Empty JSON after trimming returns false and leaves settings unchanged.
                    if (array.Length == 0)
                    {
                        return result;
                    }
                    // This instance only supplies the type for the serializer; ReadObject then
                    // assigns a newly created object to settings.
                    if (settings == null)
                    {
                        settings = new Settings();
                    }

                    using (MemoryStream ms = new MemoryStream(array))
                    {
                        var serializer = new DataContractJsonSerializer(settings.GetType());
                        settings = serializer.ReadObject(ms) as Settings;
                    }
                }

                result = true;
            }
            catch (Exception ex)
            {
                s_logger.WriteErrorLog(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Copies the decompressed stream into memory in 4096-byte chunks until Read returns 0; on
        /// invalid gzip data the error is logged and null is returned.
        /// </summary>
        private static byte[] GZipDecompress(byte[] data)
        {
            byte[] result = null;

            try
            {
                using (var raw = new MemoryStream(data))
                using (var store = new MemoryStream())
                using (GZipStream gzip = new GZipStream(raw, CompressionMode.Decompress))
                {
                    byte[] buffer = new byte[4096];
                    int current = 0;

                    while ((current = gzip.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        store.Write(buffer, 0, current);
                    }
                    result = store.ToArray();
                }
            }
            catch (Exception ex)
            {
                s_logger.WriteErrorLog(ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Maps the setting values to executable names looked up under App Paths; any other browser
        /// value returns false, which Redirect turns into a logged error.
        /// </summary>
        private static bool GetBrowserPath(string browserName, ref string path)
        {
            if (browserName == SettingValueChrome)
            {
                return RegGetAppPath("chrome.exe", ref path);
            }
            else if (browserName == SettingValueEdge)
            {
                return RegGetAppPath("msedge.exe", ref path);
            }
            else if (browserName == SettingValueSSBII)
            {
                return RegGetAppPath("SandboxMain.exe", ref path);
            }
            return false;
        }

        /// <summary>
        /// ワイルドカードによるマッチング判定
        /// </summary>
        /// <param name="text">判定対象の文字列</param>
        /// <param name="wildcard">ワイルドカードパターンの文字列</param>
        /// <returns> true if matches, otherwise false</returns>
        private static bool MatchWildcard(string text, string wildcard)
        {
            string pattern = "^" + Regex.Escape(wildcard).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            return Regex.IsMatch(text, pattern);
        }
    }
}

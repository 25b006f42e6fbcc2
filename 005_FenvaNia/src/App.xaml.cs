/*
 * Starts and shuts down a single-instance WPF browser that hosts the IE engine. The constructor
 * tries to take a named mutex without waiting, shows a splash screen only when it gets the mutex,
 * and installs default font styles. OnStartup either passes a command-line URL to the running
 * instance over UDP and quits, or it checks the parent process and the IE version and then
 * configures the engine through volatile HKCU FeatureControl values, per-process urlmon features
 * and the InterceptionLibrary.dll exports. Along the way it creates the per-user data folders,
 * prunes old logs, fills the shared GrobalInfo singleton, syncs the gateway config file with
 * TrayPluginWrapper's list and shows the main window. OnExit frees the native library, clears
 * session information and releases the mutex, and it does nothing when an early-exit path has
 * already set _mutex to null.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Input;

using Microsoft.Win32;
using System.Windows.Controls;
using WpfCommonLib;
using System.Reflection;
using System.Net.NetworkInformation;
using System.Management;
using System.Diagnostics;
using System.Windows.Interop;
using FenvaNia.Properties;
using System.Xml.Serialization;
using SecureBrowserUserControl;
using System.Windows.Media;
using System.Threading;

using static WpfCommonLib.TrayPluginWrapper;

namespace FenvaNia
{
	public partial class App : Application
	{
		[DllImport("kernel32", SetLastError = true, PreserveSig = true)]
		static extern IntPtr LoadLibrary(string lpFileName);

		[DllImport("kernel32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		static extern bool FreeLibrary(IntPtr hModule);

		// 
		// 保存先ディレクトリパス設定
		//
		[DllImport("InterceptionLibrary.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		static extern void SetRedirectPath(string path);

		//
		// 保存先ディレクトリパス設定
		//
		[DllImport("InterceptionLibrary.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		static extern void SetRedirectPathA([MarshalAs(UnmanagedType.LPStr)] string path);

		//
		// レジストリパス設定
		//
		[DllImport("InterceptionLibrary.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		static extern void CreateHookRegistry(string appName);

		//
		// トレースモード設定
		//
		[DllImport("InterceptionLibrary.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		static extern void SetTraceMode(int mode);

		//
		// UserAgent設定
		//
		[DllImport("InterceptionLibrary.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		static extern void SetAdditionalUserAgent(string useragent);

		//
		// 印刷ダイアログ表示メッセージ設定
		//
		[DllImport("InterceptionLibrary.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		static extern void SetPrintInterceptMessage(IntPtr handle, string title, string msg);

		//
		// 互換表示URL
		//
		[DllImport("InterceptionLibrary.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		static extern void SetCompatibleUrl(string compatiUrl);

		//
		// UserAgent設定
		//
		[DllImport("InterceptionLibrary.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
		static extern void SetUserAgentString(string nomarUa, string compatiUa, string version);

		public static string BackupClipText = "";

		/// <summary>
		/// Process-wide settings object. OnStartup writes paths, versions, settings, localized
		/// strings and user-agent data into it before the main window and view model are created,
		/// and stores the view model and window handle in it afterwards.
		/// </summary>
		GrobalSettingInfo GrobalInfo = GrobalSettingInfo.GetInstance();
		Logger logger = Logger.Instance;

		/**IEの第三者Cookie利用のための機能の設定**/
		private enum INTERNETFEATURELIST
		{
			/// <summary>
			/// パフォーマンスを向上(実行が遅くなり応答性が低下するのを防ぐ)するために、コンテンツをキャッシュする機能を設定します。既定値はFALSEです。
			/// </summary>
			FEATURE_OBJECT_CACHING,
			/// <summary>
			/// ゾーンに基づいて特権コンテンツのアンマネージ コードへのアクセスをセキュリティで保護する機能を設定します。既定値はFALSEです。
			/// </summary>
			FEATURE_ZONE_ELEVATION,
			/// <summary>
			/// アプリケーションの実行ファイルで unbind ファイルの拡張子を検査し、コンテンツに従って IMimeFilter オブジェクトの結合および使用を制御する機能を設定します。既定値は FALSE です。
			/// </summary>
			FEATURE_MIME_HANDLING,
			/// <summary>
			/// コンテンツの MIME をネゴシエートおよび検出する方法を制御する機能を設定します。値が TRUE の場合はセキュリティ保護された処理が有効になり、既定値は FALSE です。
			/// </summary>
			FEATURE_MIME_SNIFFING,
			/// <summary>
			/// 新しいウィンドウをそのサイズおよび位置と共に開くスクリプトの使用を制限します。既定値は FALSE です。
			/// </summary>
			FEATURE_WINDOW_RESTRICTIONS,
			/// <summary>
			/// WebOC ポップアップ マネージャを実装して有効または無効にする機能を設定します。
			/// </summary>
			FEATURE_WEBOC_POPUPMANAGEMENT,
			/// <summary>
			/// 動的プロパティ、表示フィルタ、ブラシなどのビヘイビアのダウンロードの動作を設定する機能を設定します。既定値は FALSE です。
			/// </summary>
			FEATURE_BEHAVIORS,
			/// <summary>
			/// 避けられている、Mksys の代替ポロトコル使用を無効にする機能を設定します。既定値は FALSE です。
			/// </summary>
			FEATURE_DISABLE_MK_PROTOCOL,
			/// <summary>
			/// 起動アプリケーションが Local Machine ゾーンにある場合にそれを厳しくロックダウンする機能を設定します。値が TRUE の場合はセキュリティ保護された処理が有効になり、既定値は FALSE です。
			/// </summary>
			FEATURE_LOCALMACHINE_LOCKDOWN,
			/// <summary>
			/// (SP2 で) ダウンロード時のセキュリティ プロンプトを表示する機能をブロックします。「FEATURE_RESTRICT_FILEDOWNLOAD」を参照してください。
			/// </summary>
			FEATURE_SECURITYBAND,
			/// <summary>
			/// ウィンドウ モードにおける ActiveX コントロールのインストールを制限する機能を設定します。既定値は FALSE です。
			/// </summary>
			FEATURE_RESTRICT_ACTIVEXINSTALL,
			/// <summary>
			/// IWebBrowser2::Navigate2 メソッドに渡される URL が無効なプロトコルを含まないことを確認する機能を設定します。値が TRUE の場合はセキュリティ保護された処理が有効になり、既定値は FALSE です。
			/// </summary>
			FEATURE_VALIDATE_NAVIGATE_URL,
			/// <summary>
			/// (SP2 で) ダウンロードを試みた場合にファイル ダウンロードのセキュリティ プロンプトを表示するかどうかを設定する機能を設定します。「FEATURE_SECURITYBAND」を参照してください。
			/// </summary>
			FEATURE_RESTRICT_FILEDOWNLOAD,
			/// <summary>
			/// 登録済みの ActiveX コントロール、ツールバー、およびブラウザー拡張機能を管理する機能を設定します。既定値は FALSE です。
			/// </summary>
			FEATURE_ADDON_MANAGEMENT,
			/// <summary>
			/// プロトコルを保護し、不明なプロトコルによってほかのゾーンのプロトコルのふりをすることを防止する機能を設定します。既定値は TRUE です。
			/// </summary>
			FEATURE_PROTOCOL_LOCKDOWN,
			/// <summary>
			/// 信頼できる UNC パス経由を除くアプリケーションの hypertext transfer protocol (HTTP) によるユーザー名とパスワードの使用を禁止する機能を設定します。既定値は TRUE です。
			/// </summary>
			FEATURE_HTTP_USERNAME_PASSWORD_DISABLE,
			/// <summary>
			/// オブジェクトを安全に初期化、スクリプト化できるかどうかを、呼び出し元アプリケーションが判断することを許可します。値が TRUE の場合はセキュリティ保護された処理が有効になり、既定値は FALSE です。
			/// </summary>
			FEATURE_SAFE_BINDTOOBJECT,
			/// <summary>
			/// 呼び出し元アプリケーションがサーバー上の共有場所 (たとえば、\\<server>\<share>\) にあるローカル ファイルをブラウザー オブジェクト内で開こうとしたときに、警告を返す機能を設定します。既定値は TRUE です。
			/// </summary>
			FEATURE_UNC_SAVEDFILECHECK,
			/// <summary>
			/// Document.URL プロパティと Document.location プロパティにおいて、適切なエスケープ解除を行わない機能を設定します。値が TRUE の場合はセキュリティ保護された処理が有効になり、既定値は FALSE です。
			/// </summary>
			FEATURE_GET_URL_DOM_FILEPATH_UNENCODED,
			/// <summary>
			/// 2 つのドキュメントを 1 と 2 の操作のように、タブベースのインタフェースで開く機能を設定します。
			/// </summary>
			FEATURE_TABBED_BROWSING,
			/// <summary>
			/// セキュリティに注意している、SSL 接続上での以前のプロトコルでの通信を回避できるように、SSL チェックボックスをオンにした場合に、サーバー上でサポートされているセキュア接続の場合にいくつわれのプロトコル接続が試行なるかを制御する機能を設定します。値が TRUE の場合はセキュリティ保護された処理が有効になり、既定値は FALSE です。
			/// </summary>
			FEATURE_SSLUX,
			/// <summary>
			/// ハイパーリンクをクリックしたり、メニューやボタンを使用したときに音響効果を再生するかどうかを制御する機能を設定します。既定値は TRUE です。
			/// </summary>
			FEATURE_DISABLE_NAVIGATION_SOUNDS,
			/// <summary>
			/// 識別系データを含む HTTP 応答が転送される可能性のある HTTP サーバーへの以前の圧縮プロトコルの使用を無効にする機能を設定します。
			/// </summary>
			FEATURE_DISABLE_LEGACY_COMPRESSION,
			/// <summary>
			/// ステータス バーおよびアドレス バーを強制的に使用する機能を設定します。既定値は FALSE です。
			/// </summary>
			FEATURE_FORCE_ADDR_AND_STATUS,
			/// <summary>
			/// (SP2 で) XMLHTTP オブジェクトのセキュリティ動作を設定する機能を設定します。既定値は TRUE ...。
			/// </summary>
			FEATURE_XMLHTTP,
			FEATURE_DISABLE_TELNET_PROTOCOL,
			FEATURE_FEEDS,
			/// <summary>
			/// (SP2 で) ユーザーがプロンプトをブロックしないように選択した場合でも、入力要求をユーザーに表示する機能を設定します。既定値は FALSE です。
			/// </summary>
			FEATURE_BLOCK_INPUT_PROMPTS,
			/// <summary>
			/// FEATURE_ENTRY_COUNT closes the list. Every member takes its value from its position,
			/// starting at zero, and urlmon identifies the feature by that number. Inserting or
			/// reordering members would change which feature each CoInternetSetFeatureEnabled call
			/// switches.
			/// </summary>
			FEATURE_ENTRY_COUNT
		}

		/// <summary>
		/// Used once in OnStartup with URLMON_OPTION_USERAGENT to read the engine's current
		/// user-agent string. The StringBuilder's capacity is passed as the buffer length.
		/// </summary>
		[DllImport("urlmon.dll", CharSet = CharSet.Ansi)]
		private static extern int UrlMkGetSessionOption(Int32 dwOption, System.Text.StringBuilder pBuffer, int dwBufferLength, ref Int32 pdwBufferLength, int dwReserved);

		[DllImport("urlmon.dll", CharSet = CharSet.Ansi)]
		private static extern int UrlMkSetSessionOption(int dwOption, string pBuffer, int dwBufferLength, int dwReserved);

		private const int URLMON_OPTION_USERAGENT = 0x10000001;

		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern uint QueryDosDevice
		(
			[In] string lpDeviceName,
			[Out] System.Text.StringBuilder lpTargetPath,
			[In] int ucchMax
		);

		private const int INTERNET_OPTION_AUTH_FLAGS = 85;
		private const int AUTH_FLAG_DISABLE_NEGOTIATE = 0x01;

		[System.Runtime.InteropServices.DllImport("wininet.dll", SetLastError = true)]
		private static extern bool InternetSetOption
		(
			IntPtr hInternet,
			int dwOption,
			IntPtr lpBuffer,
			int lpdwBufferLength);

		/// <summary>
		/// OnStartup calls this with flag 0x00000002 (SET_FEATURE_ON_PROCESS), so each setting
		/// applies only to this process and is not stored in the registry. The returned HRESULT is
		/// not inspected by any caller here.
		/// </summary>
		[DllImport("urlmon.dll", SetLastError = false, CharSet = CharSet.Auto)]
		[return: MarshalAs(UnmanagedType.Error)]
		static extern int CoInternetSetFeatureEnabled(INTERNETFEATURELIST FeatureEntry,
													  [MarshalAs(UnmanagedType.U4)] Int32 dwFlags,
													  bool fEnable);

		/// <summary>
		/// Runs before OnStartup. The mutex is created unowned, and WaitOne(0) tries to take it
		/// without blocking. A false result means another process holds it, so m_AlreadyRun is set
		/// and OnStartup will forward arguments and quit. A true result keeps ownership until
		/// OnExit releases it, and this instance shows the splash screen that OnStartup closes
		/// later.
		/// </summary>
		public App()
		{

			/**アプリの二重起動を捕捉するためのMutexオブジェクトの作成**/
			string mutex_name = @"SecureBrowser-{729BF6DC-DD9C-4D98-85ED-3E7634CD2163}";
			_mutex = new Mutex(false, mutex_name);
			bool hasHandle = _mutex.WaitOne(0, false);
			if (!hasHandle)
			{
				m_AlreadyRun = true;
			}
			else
			{
				screen = new SplashScreen("resources/splash_light.png");
				screen.Show(false);
			}

			FontFamily defaultFont = null;
			// Windows with a major version of 10 or higher gets Yu Gothic UI; any older version
			// gets Meiryo UI.
			if (Environment.OSVersion.Version.Major >= 10)
			{
				defaultFont = new FontFamily(@"Yu Gothic UI");
			}
			else
			{
				defaultFont = new FontFamily(@"Meiryo UI");
			}

			// One Setter is shared by three styles. Overriding StyleProperty metadata makes each
			// style the default Style for Window, Control and TextBlock, so those elements use the
			// font unless they are given their own Style. A second override for the same type
			// throws, so this must run only once, which the single App construction ensures.
			var setter = new Setter { Property = Control.FontFamilyProperty, Value = defaultFont };
			var window = new Style(typeof(Window));
			window.Setters.Add(setter);
			FrameworkElement.StyleProperty.OverrideMetadata(typeof(Window), new FrameworkPropertyMetadata(window));

			var control = new Style(typeof(Control));
			control.Setters.Add(setter);
			FrameworkElement.StyleProperty.OverrideMetadata(typeof(Control), new FrameworkPropertyMetadata(control));

			var tb = new Style(typeof(TextBlock));
			tb.Setters.Add(setter);
			FrameworkElement.StyleProperty.OverrideMetadata(typeof(TextBlock), new FrameworkPropertyMetadata(tb));

		}

		/// <summary>
		/// A null _mutex means an OnStartup exit path has already closed it, including the
		/// second-instance path where the mutex was never owned. Returning here avoids
		/// ReleaseMutex, which throws when the calling thread does not own the mutex.
		/// </summary>
		protected override void OnExit(ExitEventArgs e)
		{
			if (_mutex == null)
			{
				return;
			}

			logger.WriteInfoLog("Exit Talvora SecureBrowser.");

			// Releases the reference to InterceptionLibrary.dll that LoadLibrary took in
			// OnStartup.
			FreeLibrary(library);

			BrowserProxySetting.ClearSessionInfo();

			// Mutexを解放する。
			_mutex.ReleaseMutex();
			_mutex.Close();
			// Clearing the field makes any later call return at the null check above.
			_mutex = null;
		}

		/// <summary>
		/// Module handle returned by LoadLibrary for InterceptionLibrary.dll. It stays IntPtr.Zero
		/// until OnStartup loads the library and is handed to FreeLibrary in OnExit.
		/// </summary>
		IntPtr library = IntPtr.Zero;

		SSBProMainWindow mainWindow = null;

		MainWindowViewModel mainVM = null;

		/// <summary>
		/// Set by the constructor when the single-instance mutex is already held elsewhere.
		/// OnStartup checks it before anything else.
		/// </summary>
		private bool m_AlreadyRun = false;

		/// <summary>
		/// スプラッシュ スクリーン
		/// </summary>
		private SplashScreen screen = null;

		/// <summary>
		/// Static, so the named mutex stays referenced for the whole process. Ownership taken in
		/// the constructor is released only in OnExit.
		/// </summary>
		private static Mutex _mutex;

		/// <summary>
		/// Steps run in a fixed order: instance check, parent check, IE version check, registry and
		/// feature setup, folders and logging, settings, user agent, gateway config, then window
		/// creation. Failures before the folder step close the mutex and call Shutdown. Fatal
		/// errors from the folder step onward call Environment.Exit(0).
		/// </summary>
		protected override void OnStartup(StartupEventArgs e)
		{

			// 二重起動チェック
			if (m_AlreadyRun)
			{
				// A second instance with no arguments has nothing to forward and simply quits. A
				// null argument array and an empty one are handled the same way.
				if (e.Args == null || e.Args.Length == 0)
				{
					_mutex.Close();
					_mutex = null;
					this.Shutdown();
					return;
				}

				string persedArgs = e.Args[0];

				if (!string.IsNullOrEmpty(persedArgs))
				{
					// Replace strips every "ssg+" occurrence, so an argument of the form
					// ssg+https… becomes https…. Only http and https URLs, checked
					// case-insensitively, are forwarded.
					string url = persedArgs.Replace("ssg+", "");
					if (!string.IsNullOrEmpty(url))
					{
						if (url.ToLower().StartsWith("http://") || url.ToLower().StartsWith("https://"))
						{
							/// <summary>
							/// UDPブロードキャストアドレス
							/// </summary>
							string BROADCAST_IPADDRESS = "127.0.0.1";

							/// <summary>
							/// UDPポート番号
							/// </summary>
							int BROADCAST_PORTNO = 51924;

							// The URL is sent as UTF-8 bytes in one datagram to port 51924 on the
							// loopback address. No reply is awaited.
							UdpClient udp = new UdpClient(BROADCAST_IPADDRESS, BROADCAST_PORTNO);
							byte[] sendBytes = Encoding.UTF8.GetBytes(url);
							udp.Send(sendBytes, sendBytes.Length);
							udp.Close();
						}
					}
				}
				/* 二重起動時は終了 */
				_mutex.Close();
				// Setting _mutex to null makes OnExit return early, because this process never
				// owned the mutex. The instance then shuts down whether or not a URL was sent.
				_mutex = null;
				this.Shutdown();
				return;
			}


			// The process must have been started by a parent named sandboxmain. Otherwise a
			// warning is shown and the app shuts down.
			if (!CheckParent())
			{
				MessageBox.Show(FenvaNia.Properties.Resources.msgParentProcError, FenvaNia.Properties.Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
				_mutex.Close();
				_mutex = null;
				this.Shutdown();
				return;
			}

			// Add TLS1.2 2017/09/04
			System.Net.ServicePointManager.SecurityProtocol
				= SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

			bool IsTrace = false;
			var browserEmulationMode = 0;

			byte ieVer = 0;
			bool RenderingMode = false;

			//// IE取得
			PacketUtil.GetIeVersion(out ieVer);
			// IE versions below 9 are rejected. ieVer is reused later for the rendering version,
			// the choice of user-agent format and GrobalInfo.
			if (ieVer < 9)
			{
				MessageBox.Show(FenvaNia.Properties.Resources.dlgNotSupported, FenvaNia.Properties.Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
				_mutex.Close();
				_mutex = null;
				this.Shutdown();
				return;
			}

			// These keys go under the app's own HKCU branch with RegistryOptions.Volatile, so a
			// key created here lasts only until the system restarts.
			using (RegistryKey regkey = Registry.CurrentUser.CreateSubKey(@"Software\Talvora Systems\SecureBrowser\PDFUserChoice", RegistryKeyPermissionCheck.Default, RegistryOptions.Volatile))
			{

				if (regkey != null)
				{
					regkey.SetValue("Progid", @"pdf_auto_file", RegistryValueKind.String);
					regkey.Close();
				}
			}

			using (RegistryKey regkey = Registry.CurrentUser.CreateSubKey(@"Software\Talvora Systems\SecureBrowser\PDFAdoon", RegistryKeyPermissionCheck.Default, RegistryOptions.Volatile))
			{

				if (regkey != null)
				{
					regkey.SetValue("Flags", 1, RegistryValueKind.DWord);
					regkey.SetValue("Version", @"*", RegistryValueKind.String);
					regkey.Close();
				}
			}

			//// DLLロード
			library = LoadLibrary(@"./InterceptionLibrary.dll");

			// IEバージョン設定
			GrobalInfo.IeVersion = (int)ieVer;

			if (RenderingMode)
			{
				GrobalInfo.IeRenderingVersion = Settings.Default.IeRenderingVersion;
			}
			else
			{
				GrobalInfo.IeRenderingVersion = (int)ieVer;
			}

			// IEレンダリングモード設定
			browserEmulationMode = (int)GrobalInfo.IeRenderingVersion * 1000;

			// 起動アプリ取得
			Assembly asmbly = Assembly.GetExecutingAssembly();
			// titleAttr supplies GrobalInfo.AppTitle later. appName is the executable's file name,
			// which serves as the value name in every FeatureControl key written below.
			AssemblyTitleAttribute titleAttr = (Attribute.GetCustomAttribute(asmbly, typeof(AssemblyTitleAttribute))) as AssemblyTitleAttribute;
			string appName = Path.GetFileName(asmbly.Location);


			// FEATURE_BROWSER_EMULATION削除
			using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl", true))
			{
				// Every subkey under FeatureControl is scanned, and any value named after this
				// executable or the two fixed exe names is deleted. Feature values that the block
				// below does not rewrite therefore do not stay in effect.
				if (regKey != null)
				{
					string[] subkeynames = regKey.GetSubKeyNames();

					foreach (string subkeyname in subkeynames)
					{
						using (RegistryKey subRegKey = regKey.OpenSubKey(subkeyname, true))
						{
							if (subRegKey != null)
							{
								string[] valnames = subRegKey.GetValueNames();
								foreach (string valname in valnames)
								{
									if (String.Equals(valname, appName) || String.Equals(valname, "FenvaNia.exe") || String.Equals(valname, "FenvaNiaPro.exe"))
									{
										subRegKey.DeleteValue(valname, false);
									}
								}
								subRegKey.Close();
							}
						}
					}
					regKey.Close();
				}
			}

			// 各機能を有効にする
			if (ieVer > 0)
			{
				// Each key is created volatile under HKCU FeatureControl and gets a DWORD named
				// after this executable. FEATURE_BROWSER_EMULATION receives IeRenderingVersion ×
				// 1000; for example, version 11 gives 11000 and version 9 gives 9000.
				using (RegistryKey keyregimd = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION", RegistryKeyPermissionCheck.Default, RegistryOptions.Volatile))
				using (RegistryKey keyal = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_ALIGNED_TIMERS", RegistryKeyPermissionCheck.Default, RegistryOptions.Volatile))
				using (RegistryKey keyhf = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_ALLOW_HIGHFREQ_TIMERS", RegistryKeyPermissionCheck.Default, RegistryOptions.Volatile))
				using (RegistryKey keygpu = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_GPU_RENDERING", RegistryKeyPermissionCheck.Default, RegistryOptions.Volatile))
				using (RegistryKey key10 = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_MAXCONNECTIONSPER1_0SERVER", RegistryKeyPermissionCheck.Default, RegistryOptions.Volatile))
				using (RegistryKey keyps = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_MAXCONNECTIONSPERSERVER", RegistryKeyPermissionCheck.Default, RegistryOptions.Volatile))
				using (RegistryKey keywb = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_ENABLE_WEB_CONTROL_VISUALS", RegistryKeyPermissionCheck.Default, RegistryOptions.Volatile))
				using (RegistryKey keyurl = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_ENABLE_SCRIPT_PASTE_URLACTION_IF_PROMPT", RegistryKeyPermissionCheck.Default, RegistryOptions.Volatile))
				using (RegistryKey keydp = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_LEGACY_DISPPARAMS", RegistryKeyPermissionCheck.Default, RegistryOptions.Volatile))
				using (RegistryKey keyom = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_USE_WEBOC_OMNAVIGATOR_IMPLEMENTATION", RegistryKeyPermissionCheck.Default, RegistryOptions.Volatile))

				using (RegistryKey keyadmn = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_ADDON_MANAGEMENT", RegistryKeyPermissionCheck.Default, RegistryOptions.Volatile))
				using (RegistryKey keyie8 = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_ADDITIONAL_IE8_MEMORY_CLEANUP", RegistryKeyPermissionCheck.Default, RegistryOptions.Volatile))
				using (RegistryKey keyds = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_IVIEWOBJECTDRAW_DMLT9_WITH_GDI", RegistryKeyPermissionCheck.Default, RegistryOptions.Volatile))
				using (RegistryKey keysu = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_SCRIPTURL_MITIGATION", RegistryKeyPermissionCheck.Default, RegistryOptions.Volatile))

				using (RegistryKey keysbt = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_STATUS_BAR_THROTTLING", RegistryKeyPermissionCheck.Default, RegistryOptions.Volatile))
				using (RegistryKey keytdqme = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_USE_QME_FOR_TOPLEVEL_DOCS", RegistryKeyPermissionCheck.Default, RegistryOptions.Volatile))

				using (RegistryKey keyvl = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_VIEWLINKEDWEBOC_IS_UNSAFE", RegistryKeyPermissionCheck.Default, RegistryOptions.Volatile))
				using (RegistryKey keytb = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_TABBED_BROWSING", RegistryKeyPermissionCheck.Default, RegistryOptions.Volatile))
				using (RegistryKey key9 = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_NINPUT_LEGACYMODE", RegistryKeyPermissionCheck.Default, RegistryOptions.Volatile))
				using (RegistryKey keyzoom = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_WEBOC_DOCUMENT_ZOOM", RegistryKeyPermissionCheck.Default, RegistryOptions.Volatile))

				{
					///// レンダリングモードを常時標準モードにする
					keyregimd.SetValue(appName, browserEmulationMode, RegistryValueKind.DWord);					//// Javascriptタイマーを改善する
					keyal.SetValue(appName, 0x00000001, RegistryValueKind.DWord);					//// Javascriptのセットタイムアウトの実行間に所定時間待たせる機能を無効にする
					keyhf.SetValue(appName, 0x00000001, RegistryValueKind.DWord);					//// GPUレンダリングを有効する
					keygpu.SetValue(appName, 0x00000001, RegistryValueKind.DWord);					//// 同時接続数設定
					// FEATURE_MAXCONNECTIONSPER1_0SERVER and FEATURE_MAXCONNECTIONSPERSERVER both
					// receive 6. They limit concurrent connections per HTTP 1.0 server and per
					// HTTP 1.1 server respectively.
					key10.SetValue(appName, 0x00000006, RegistryValueKind.DWord);					//// 同時接続数設定
					keyps.SetValue(appName, 0x00000006, RegistryValueKind.DWord);					//// ActiveX, フロースタイル、およびウィンドウを含む追加の機能を無効にする///✔213
					keywb.SetValue(appName, 0x00000001, RegistryValueKind.DWord);					//// HTMLが動的に追加されたときの展開ボタン [+] を無効にします。
					keyurl.SetValue(appName, 0x00000000, RegistryValueKind.DWord);					//// レガシー DISPPARAMS 規則の使用を強制します。
					keydp.SetValue(appName, 0x00000000, RegistryValueKind.DWord);					//// カスタム WebOC は、インターネット オプション コントロール パネルの [詳細設定] タブを介して「サード パーティのブラウザー拡張機能を有効にする」を無効にすることはできません
					keyom.SetValue(appName, 0x00000000, RegistryValueKind.DWord);					//// IE 管理アドオン
					keyadmn.SetValue(appName, 0x00000001, RegistryValueKind.DWord);					//// Internet Explorer 8 のコントロールを、ドキュメントが読み込まれるときに解放するように強制します。
					keyie8.SetValue(appName, 0x00000001, RegistryValueKind.DWord);					//// IViewObjectDraw::Draw メソッドは、DrawToHDC呼び出しにIDirect3DRMWinDevice::Handle代わりにハンドルを渡します
					keyds.SetValue(appName, 0x00000000, RegistryValueKind.DWord);					//// スクリプト間の潜在的な衝突を高頻度の更新で軽減します
					keysu.SetValue(appName, 0x00000001, RegistryValueKind.DWord);					//// unload(new)の挙動：true：newのみ実行、false：new&old両方実行
					keysbt.SetValue(appName, 0x00000001, RegistryValueKind.DWord);					//// ステータスバーの挙動を調整
					keytdqme.SetValue(appName, 0x00000001, RegistryValueKind.DWord);                //// トップレベルドキュメント上のフランクエリまたはフラグメントID内に識別子情報が含ま
					keyvl.SetValue(appName, 0x00000001, RegistryValueKind.DWord);					//// ホストはブラウザー内のドキュメントとしてリンクした WebOC を表示する場合、WebOC が危険なドメインのメンバーであるか、応答コードが 200 (OK) のときに危険なパスの上にある場合は、要求はターゲット フレームで処理されません
					keytb.SetValue(appName, 0x00000001, RegistryValueKind.DWord);
					key9.SetValue(appName, 0x00000000, RegistryValueKind.DWord);
					keyzoom.SetValue(appName, 0x00000001, RegistryValueKind.DWord);
				}
			}

			// user agent取得
			string useragent = "1.0.1.17";
			// useragent keeps the literal default when the key or its FullVersion value is absent.
			// Any exception while reading HKLM is only logged, and the default is kept.
			try
			{
				using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"Software\Talvora Systems K.K.\WrappingBox", false))
				{
					if (regKey != null)
					{
						object obj = regKey.GetValue("FullVersion");
						if (obj != null)
						{
							useragent = obj.ToString();
						}
						regKey.Close();
					}
				}
			}
			catch (Exception ex)
			{
				logger.WriteErrorLog(ex.Message);
				logger.WriteErrorLog(ex.StackTrace);
			}

			GrobalInfo.WBVersion = string.Format("WrappingBox/{0}", useragent);


			// 第三者Cookie許可設定を有効にする
			// P3Pの設定部分の追加
			CoInternetSetFeatureEnabled(INTERNETFEATURELIST.FEATURE_OBJECT_CACHING, 0x00000002, true);

			// P3Pの設定部分の追加
			CoInternetSetFeatureEnabled(INTERNETFEATURELIST.FEATURE_ZONE_ELEVATION, 0x00000002, true);

			// MIME handling follows the EnabledMimeHandling setting, which is also kept in
			// GrobalInfo. Every other call in this block uses a fixed value.
			GrobalInfo.EnabledMimeHendling = Settings.Default.EnabledMimeHandling;
			CoInternetSetFeatureEnabled(INTERNETFEATURELIST.FEATURE_MIME_HANDLING, 0x00000002, GrobalInfo.EnabledMimeHendling);

			CoInternetSetFeatureEnabled(INTERNETFEATURELIST.FEATURE_MIME_SNIFFING, 0x00000002, true);
			CoInternetSetFeatureEnabled(INTERNETFEATURELIST.FEATURE_WINDOW_RESTRICTIONS, 0x00000002, true);

			// P3Pの設定部分の追加
			CoInternetSetFeatureEnabled(INTERNETFEATURELIST.FEATURE_BEHAVIORS, 0x00000002, true);
			CoInternetSetFeatureEnabled(INTERNETFEATURELIST.FEATURE_DISABLE_MK_PROTOCOL, 0x00000002, true);
			CoInternetSetFeatureEnabled(INTERNETFEATURELIST.FEATURE_LOCALMACHINE_LOCKDOWN, 0x00000002, true);
			CoInternetSetFeatureEnabled(INTERNETFEATURELIST.FEATURE_VALIDATE_NAVIGATE_URL, 0x00000002, true);
			CoInternetSetFeatureEnabled(INTERNETFEATURELIST.FEATURE_PROTOCOL_LOCKDOWN, 0x00000002, true);

			// 訳）UNC ファイルを開く場合の認証を有効にしておくと、Windows PC 開発ドキュメント Web Ex 接続などの場合に必要。
			CoInternetSetFeatureEnabled(INTERNETFEATURELIST.FEATURE_HTTP_USERNAME_PASSWORD_DISABLE, 0x00000002, true);

			// P3Pの設定部分の追加
			CoInternetSetFeatureEnabled(INTERNETFEATURELIST.FEATURE_SAFE_BINDTOOBJECT, 0x00000002, true);
			CoInternetSetFeatureEnabled(INTERNETFEATURELIST.FEATURE_UNC_SAVEDFILECHECK, 0x00000002, true);
			// Apart from MIME handling, this feature and FEATURE_BLOCK_INPUT_PROMPTS below are the
			// only ones switched off; all the others are switched on.
			CoInternetSetFeatureEnabled(INTERNETFEATURELIST.FEATURE_GET_URL_DOM_FILEPATH_UNENCODED, 0x00000002, false);
			CoInternetSetFeatureEnabled(INTERNETFEATURELIST.FEATURE_SSLUX, 0x00000002, true);
			CoInternetSetFeatureEnabled(INTERNETFEATURELIST.FEATURE_DISABLE_NAVIGATION_SOUNDS, 0x00000002, true);

			CoInternetSetFeatureEnabled(INTERNETFEATURELIST.FEATURE_DISABLE_LEGACY_COMPRESSION, 0x00000002, true);
			CoInternetSetFeatureEnabled(INTERNETFEATURELIST.FEATURE_XMLHTTP, 0x00000002, true);
			CoInternetSetFeatureEnabled(INTERNETFEATURELIST.FEATURE_DISABLE_TELNET_PROTOCOL, 0x00000002, true);
			CoInternetSetFeatureEnabled(INTERNETFEATURELIST.FEATURE_FEEDS, 0x00000002, true);
			CoInternetSetFeatureEnabled(INTERNETFEATURELIST.FEATURE_BLOCK_INPUT_PROMPTS, 0x00000002, false);

			// アプリフォルダパス設定
			string appdataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			GrobalInfo.AppFilePath = Path.Combine(appdataPath, @"Talvora SecureBrowser Pro", string.Format(@"{0}.{1}", Environment.UserName, Environment.UserDomainName));

			// 共通アプリケーションフォルダのパス
			string commonAppFilePath = Path.Combine(appdataPath, @"Talvora SecureBrowser Pro");

			// ログ出力
			GrobalInfo.IsTraceMode = IsTrace;
			// AppFilePath is already absolute, so Path.Combine discards appdataPath and logs go to
			// AppFilePath\LogDir.
			GrobalInfo.LogDirPath = Path.Combine(appdataPath, GrobalInfo.AppFilePath, Settings.Default.LogDir);
			// Logger's static settings are assigned before DeleteLog and before the first log
			// write, so both use this folder. maxLogAge is 60, and the queue size is 1 in trace
			// mode and 10 otherwise.
			Logger.logDir = GrobalInfo.LogDirPath;
			Logger.logFile = Settings.Default.LogFileName;
			Logger.maxLogAge = 60;
			if (GrobalInfo.IsTraceMode)
			{
				Logger.queueSize = 1;
			}
			else
			{
				Logger.queueSize = 10;
			}

			// ログ廃棄
			DeleteLog();

			logger.WriteInfoLog("Start Talvora SecureBrowser Pro.");

			// アプリデータフォルダ作成
			try
			{
				// When the shared parent folder is first created, it gets an Allow rule for
				// Everyone (WorldSid) with ReadAndExecute and CreateDirectories and no
				// inheritance. That lets any account create its own subfolder there.
				if (!Directory.Exists(commonAppFilePath))
				{
					Directory.CreateDirectory(commonAppFilePath);

					SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
					FileSystemAccessRule rule = new System.Security.AccessControl.FileSystemAccessRule(sid, System.Security.AccessControl.FileSystemRights.ReadAndExecute | System.Security.AccessControl.FileSystemRights.CreateDirectories, System.Security.AccessControl.InheritanceFlags.None, System.Security.AccessControl.PropagationFlags.None, AccessControlType.Allow);

					DirectorySecurity dirSecurity = Directory.GetAccessControl(commonAppFilePath);
					dirSecurity.SetAccessRule(rule);
					Directory.SetAccessControl(commonAppFilePath, dirSecurity);
				}
				// When the per-user folder is first created, it grants the current user
				// FullControl, inherited by all subfolders and files.
				if (!Directory.Exists(GrobalInfo.AppFilePath))
				{
					Directory.CreateDirectory(GrobalInfo.AppFilePath);

					SecurityIdentifier sid = WindowsIdentity.GetCurrent().User;
					FileSystemAccessRule rule = new System.Security.AccessControl.FileSystemAccessRule(sid, System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit, System.Security.AccessControl.PropagationFlags.None, AccessControlType.Allow);

					DirectorySecurity dirSecurity = Directory.GetAccessControl(GrobalInfo.AppFilePath);
					dirSecurity.SetAccessRule(rule);
					Directory.SetAccessControl(GrobalInfo.AppFilePath, dirSecurity);
				}
				WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent();
				// Whether or not the folder was just created, its owner must be the current user's
				// SID or the token's owner SID. A folder owned by any other account raises
				// UnauthorizedAccessException, which the catch below turns into an error box and
				// an exit.
				SecurityIdentifier folderOwner = (SecurityIdentifier)Directory.GetAccessControl(GrobalInfo.AppFilePath, AccessControlSections.Owner).GetOwner(typeof(SecurityIdentifier));
				if (folderOwner != currentIdentity.User && folderOwner != currentIdentity.Owner)
				{
					throw new UnauthorizedAccessException(string.Format("The folder {0} is owned by another account.", GrobalInfo.AppFilePath));
				}
				// Four subfolders are created if missing, and their paths are stored in
				// GrobalInfo. SsgDirPath in particular is needed by SetSsgConfigFile later.
				string dirTmpPath = Path.Combine(GrobalInfo.AppFilePath, Settings.Default.TmpDir);
				if (!Directory.Exists(dirTmpPath))
				{
					Directory.CreateDirectory(dirTmpPath);
				}
				GrobalInfo.TmpDirPath = dirTmpPath;
				string dirSsgPath = Path.Combine(GrobalInfo.AppFilePath, @"SSG");
				if (!Directory.Exists(dirSsgPath))
				{
					Directory.CreateDirectory(dirSsgPath);
				}
				GrobalInfo.SsgDirPath = dirSsgPath;

				string dirDownload = Path.Combine(GrobalInfo.AppFilePath, Settings.Default.DownloadDir);
				if (!Directory.Exists(dirDownload))
				{
					Directory.CreateDirectory(dirDownload);
				}
				GrobalInfo.DownloadDir = dirDownload;
				string dirTrush = Path.Combine(GrobalInfo.AppFilePath, Settings.Default.TrushDir);
				if (!Directory.Exists(dirTrush))
				{
					Directory.CreateDirectory(dirTrush);
				}
				GrobalInfo.TrushDir = dirTrush;

			}

			catch (System.Exception error_)
			{
				// Any failure in folder setup, including the ownership check, shows the exception
				// message and ends the process at once with exit code 0.
				MessageBox.Show(error_.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				Environment.Exit(0);
			}

			logger.WriteInfoLog("Directory setting done.");

			//******************
			// パラメータ設定
			//****************		

			// ClientIP取得
			string hostName = Dns.GetHostName();
			// The first IPv4 address of the host is used. If the host has none, ClientIp stays
			// 127.0.0.1.
			IPAddress[] adrList = Dns.GetHostAddresses(hostName);
			IPAddress ip = IPAddress.Parse("127.0.0.1");
			foreach (IPAddress adr in adrList)
			{
				if (adr.AddressFamily == AddressFamily.InterNetwork)
				{
					ip = adr;
					break;
				}
			}

			// Debug
			GrobalInfo.IsDebug = File.Exists(Path.Combine(GrobalInfo.AppFilePath, @"is_debug"));

			// ネゴシエート取得
			object enablenego = 1;
			// enablenego defaults to 1, but it becomes null if the key exists without an
			// EnableNegotiate value. It is copied into the app's own registry branch later unless
			// integrated authentication is turned off.
			using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings", RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey))
			{
				if (regKey != null)
				{
					enablenego = regKey.GetValue("EnableNegotiate");
					regKey.Close();
				}
			}

			//// トレースモード設定
			if (IsTrace)
			{
				SetTraceMode(1);
			}
			else
			{
				// With trace mode off, the native library is told so. Leftover trace logs and the
				// is_debug marker in AppFilePath are then deleted one by one, and each failed
				// deletion is ignored.
				SetTraceMode(0);
				// 不要となったログファイルを削除

				// HTTP_TRACE.log
				if (File.Exists(Path.Combine(GrobalInfo.AppFilePath, @"HTTP_TRACE.log")))
				{
					try
					{
						File.Delete(Path.Combine(GrobalInfo.AppFilePath, @"HTTP_TRACE.log"));
					}
					catch
					{

					}
				}
				// ssbauth.log
				if (File.Exists(Path.Combine(GrobalInfo.AppFilePath, @"ssbauth.log")))
				{
					try
					{
						File.Delete(Path.Combine(GrobalInfo.AppFilePath, @"ssbauth.log"));
					}
					catch
					{

					}
				}
				// SSLWrap_Init.log
				if (File.Exists(Path.Combine(GrobalInfo.AppFilePath, @"SSLWrap_Init.log")))
				{
					try
					{
						File.Delete(Path.Combine(GrobalInfo.AppFilePath, @"SSLWrap_Init.log"));
					}
					catch
					{

					}
				}
				// SSLWrap_Connect.log
				if (File.Exists(Path.Combine(GrobalInfo.AppFilePath, @"SSLWrap_Connect.log")))
				{
					try
					{
						File.Delete(Path.Combine(GrobalInfo.AppFilePath, @"SSLWrap_Connect.log"));
					}
					catch
					{

					}
				}
				// SSLWrap_Handshake.log
				if (File.Exists(Path.Combine(GrobalInfo.AppFilePath, @"SSLWrap_Handshake.log")))
				{
					try
					{
						File.Delete(Path.Combine(GrobalInfo.AppFilePath, @"SSLWrap_Handshake.log"));
					}
					catch
					{

					}
				}
				// LocalProxy.log
				if (File.Exists(Path.Combine(GrobalInfo.AppFilePath, @"LocalProxy.log")))
				{
					try
					{
						File.Delete(Path.Combine(GrobalInfo.AppFilePath, @"LocalProxy.log"));
					}
					catch
					{

					}
				}
				if (File.Exists(Path.Combine(GrobalInfo.AppFilePath, @"is_debug")))
				{
					try
					{
						File.Delete(Path.Combine(GrobalInfo.AppFilePath, @"is_debug"));
					}
					catch
					{

					}
				}
			}

			logger.WriteInfoLog("dll setting done.");

			//// 各国語リソース
			GrobalInfo.dlgTitleErr = FenvaNia.Properties.Resources.dlgTitleErr;
			GrobalInfo.ctxAlldelete = FenvaNia.Properties.Resources.ctxAlldelete;
			GrobalInfo.ctxCopy = FenvaNia.Properties.Resources.ctxCopy;
			GrobalInfo.ctxCopyUrl = FenvaNia.Properties.Resources.ctxCopyUrl;
			GrobalInfo.ctxCut = FenvaNia.Properties.Resources.ctxCut;
			GrobalInfo.ctxGoBack = FenvaNia.Properties.Resources.ctxGoBack;
			GrobalInfo.ctxGoForword = FenvaNia.Properties.Resources.ctxGoForword;
			GrobalInfo.ctxOpenNewTab = FenvaNia.Properties.Resources.ctxOpenNewTab;
			GrobalInfo.ctxPaste = FenvaNia.Properties.Resources.ctxPaste;
			GrobalInfo.ctxSelectAll = FenvaNia.Properties.Resources.ctxSelectAll;
			GrobalInfo.ctxRemoveQA = FenvaNia.Properties.Resources.ctxRemoveQA;
			GrobalInfo.delAllHistory = FenvaNia.Properties.Resources.delAllHistory;
			GrobalInfo.dirPast = FenvaNia.Properties.Resources.dirPast;
			GrobalInfo.dirToday = FenvaNia.Properties.Resources.dirToday;
			GrobalInfo.dirYesterday = FenvaNia.Properties.Resources.dirYesterday;
			GrobalInfo.dlgNotDLError = FenvaNia.Properties.Resources.dlgNotDLError;
			GrobalInfo.dlgOpenFileError = FenvaNia.Properties.Resources.dlgOpenFileError;
			GrobalInfo.sideBookmark = FenvaNia.Properties.Resources.sideBookmark;
			GrobalInfo.sideCommonBookmark = FenvaNia.Properties.Resources.sideCommonBookmark;
			GrobalInfo.sideHistory = FenvaNia.Properties.Resources.sideHistory;
			GrobalInfo.tabDefault = FenvaNia.Properties.Resources.tabDefault;
			GrobalInfo.tipAddress = FenvaNia.Properties.Resources.tipAddress;
			GrobalInfo.tipTitle = FenvaNia.Properties.Resources.tipTitle;
			GrobalInfo.ctxReload = FenvaNia.Properties.Resources.ctxReload;
			GrobalInfo.dlgComTitle = FenvaNia.Properties.Resources.dlgComTitle;
			GrobalInfo.ctxSaveToFile = FenvaNia.Properties.Resources.ctxSaveToFile;
			GrobalInfo.dlgDownloadComplete = FenvaNia.Properties.Resources.dlgDlComplete;

			//******************
			// メイン部分
			//******************

			// アドレス
			GrobalInfo.ServerIpAddress = Settings.Default.SecureProxyAddress;

			GrobalInfo.ServerCN = Settings.Default.SecureProxyServerCN;

			// ポート
			int defPort = 0;
			// SecureProxyPort is used when it parses as an integer. Otherwise
			// DefaultSecureProxyPort is parsed with Int32.Parse, which throws if that setting is
			// not numeric either.
			if (Int32.TryParse(Settings.Default.SecureProxyPort, out defPort))
			{
				GrobalInfo.ServerPort = defPort;
			}
			else
			{
				GrobalInfo.ServerPort = Int32.Parse(Settings.Default.DefaultSecureProxyPort);
			}

			/// // プロキシ
			GrobalInfo.ProxyString = Settings.Default.ProxyString;

			// 表示名
			GrobalInfo.ServerDispName = Settings.Default.SecureProxyDisplayName;

			//検索エンジンINDEX
			GrobalInfo.SearchEngineSelectedIndex = Settings.Default.SerchEngineSelectedIndex;

			// クライアント認証
			GrobalInfo.IsClientAuth = Settings.Default.IsClientAuth;

			//ユーザー認証
			GrobalInfo.IsUserAuth = Settings.Default.IsUserAuth;

			GrobalInfo.AppName = appName;
			GrobalInfo.AppTitle = titleAttr.Title;
			GrobalInfo.ClientIp = ip.ToString();
			GrobalInfo.IEVersion = ieVer;

			// バックグラウンド削除間隔（秒）
			GrobalInfo.DelBackgroudSec = Settings.Default.DelBackgroudSec;

			// mailToスキーム
			GrobalInfo.IsArrowMailTo = Settings.Default.IsArrowMailTo;

			// The background deletion interval has a floor of 60 seconds: a setting of 30 becomes
			// 60, while 90 stays 90.
			if (GrobalInfo.DelBackgroudSec < 60)
			{
				GrobalInfo.DelBackgroudSec = 60;
			}

			// In the first instance, the first argument gets the same ssg+ stripping and
			// http/https check as the forwarding path, and a match becomes LaunchUrl. All
			// arguments are logged in either case.
			if (e.Args != null && e.Args.Length > 0)
			{
				string url = e.Args[0].Replace("ssg+", "");
				if (!string.IsNullOrEmpty(url))
				{
					if (url.ToLower().StartsWith("http://") || url.ToLower().StartsWith("https://"))
					{
						GrobalInfo.LaunchUrl = url;
					}
				}

				logger.WriteInfoLog("Argument:{0}", string.Join(",", e.Args));
			}

			// DOMStore パスの取得
			using (RegistryKey regKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\5.0\Cache\Extensible Cache\DOMStore", false))
			using (RegistryKey regKeyLow = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\5.0\LowCache\Extensible Cache\DOMStore", false))
			{
				// The DOMStore cache paths for the normal and low-integrity caches are read from
				// the user's Internet Settings, each only when its key exists.
				if (regKey != null)
				{
					GrobalInfo.DomstorePath = regKey.GetValue("CachePath").ToString();
					regKey.Close();
				}
				if (regKeyLow != null)
				{
					GrobalInfo.DomstoreLowPath = regKeyLow.GetValue("CachePath").ToString();
					regKeyLow.Close();
				}
			}

			// SSO遅延時間
			GrobalInfo.SsoDelayMsec = Settings.Default.SsoDelayMsec;

			// Persists IsInit = true to the user settings file, together with any other changed
			// settings.
			Settings.Default.IsInit = true;
			Settings.Default.Save();

			GrobalInfo.SSGConfigDataPath = Path.Combine(GrobalInfo.AppFilePath, Settings.Default.SSGConfigFileName);
			logger.WriteInfoLog("App setting done.");

			System.Text.StringBuilder szBuffer = new System.Text.StringBuilder(255);
			Int32 nLength = 0;

			// Reads up to the buffer's 255-character capacity. The text is stored as
			// DefaultUserAgent and also passed unchanged as the first argument to
			// SetUserAgentString.
			int i_result = UrlMkGetSessionOption(URLMON_OPTION_USERAGENT, szBuffer, szBuffer.Capacity, ref nLength, 0);

			Version oVersion = asmbly.GetName().Version;
			string originalUserAgent = szBuffer.ToString();
			string UserAgent = originalUserAgent;

			GrobalInfo.DefaultUserAgent = UserAgent;

			string customUserAgent = originalUserAgent;

			////OSのバージョンを取得
			byte osVersion;
			byte serviceVersion_Major;
			byte serviceVersion_Minor;
			PacketUtil.GetOsInfo(out osVersion, out serviceVersion_Major, out serviceVersion_Minor);
			GrobalInfo.OsVersion = osVersion;
			// For IE below 11, the existing string is edited token by token. For IE 11, a complete
			// compatible-mode string is built instead.
			if (ieVer < 11)
			{
				//// 偽装
				if (originalUserAgent.Contains("Mozilla"))
				{
					int nChangeStartPos = originalUserAgent.IndexOf(@"Mozilla");
					int nChangeEndPos = originalUserAgent.IndexOf(@" ", nChangeStartPos);
					// nChangeCount reduces to nChangeEndPos − nChangeStartPos, the token length
					// without its delimiter. For "Mozilla/5.0 (compatible; …", the start is 0 and
					// the first space is at 11, so "Mozilla/5.0" is replaced with "Mozilla/4.0".
					int nChangeCount = originalUserAgent.Substring(0, nChangeEndPos + 1).Length - originalUserAgent.Substring(0, nChangeStartPos + 1).Length;
					string strOldUserAgent = originalUserAgent.Substring(nChangeStartPos, nChangeCount);

					customUserAgent = customUserAgent.Replace(strOldUserAgent, "Mozilla/4.0");
				}

				if (originalUserAgent.Contains("MSIE"))
				{
					int nChangeStartPos = originalUserAgent.IndexOf(@"MSIE");
					int nChangeEndPos = originalUserAgent.IndexOf(@";", nChangeStartPos);
					// The same arithmetic applies with ';' as the delimiter. In "…; MSIE 9.0; …",
					// the token "MSIE 9.0", without its semicolon, is replaced with "MSIE 7.0".
					int nChangeCount = originalUserAgent.Substring(0, nChangeEndPos + 1).Length - originalUserAgent.Substring(0, nChangeStartPos + 1).Length;
					string strOldUserAgent = originalUserAgent.Substring(nChangeStartPos, nChangeCount);

					customUserAgent = customUserAgent.Replace(strOldUserAgent, "MSIE 7.0");
				}
			}
			else
			{
				//// IE11仕様
				string OsMajorVersion = "6.1";
				string WindowsWow64 = "";
				// osVersion selects the NT version text: 6 gives 6.2, 8 gives 6.3, 9 gives 10.0,
				// and any other value keeps 6.1.
				if (osVersion == 6)
				{
					OsMajorVersion = "6.2";
				}
				else if (osVersion == 8)
				{
					OsMajorVersion = "6.3";
				}
				else if (osVersion == 9)
				{
					OsMajorVersion = "10.0";
				}
				else
				{
					OsMajorVersion = "6.1";
				}

				// "WOW64; " is added only when serviceVersion_Minor is 0.
				if (serviceVersion_Minor == 0)
				{
					WindowsWow64 = "WOW64; ";
				}

				// For example, osVersion 9 with serviceVersion_Minor 0 produces "Mozilla/4.0
				// (compatible; MSIE 7.0; Windows NT 10.0; WOW64; Trident/7.0) ", including the
				// trailing space.
				customUserAgent = string.Format("Mozilla/4.0 (compatible; MSIE 7.0; Windows NT {0}; {1}Trident/7.0) ", OsMajorVersion, WindowsWow64);
			}

			// The native library receives the unmodified user agent, the custom one, and a suffix
			// made of a leading space, a fixed product token and the assembly version.
			SetUserAgentString(originalUserAgent, customUserAgent, " SecureBrowserPro/" + oVersion.ToString());

			//// アプリバージョン
			GrobalInfo.AppVersion = oVersion.ToString();

			//// アプリケーションのuseragent
			GrobalInfo.CustomUserAgent = customUserAgent;

			logger.WriteInfoLog("Agent setting done.");
			logger.WriteInfoLog("Default UA:{0}", GrobalInfo.DefaultUserAgent);
			logger.WriteInfoLog("AppFilePath:{0}", GrobalInfo.AppFilePath);
			logger.WriteInfoLog("IE Rendering Version:{0}", GrobalInfo.IeRenderingVersion.ToString());
			// When the DisabledWinIntegAuth setting is true, EnableNegotiate is forced to 0 in the
			// app's volatile Internet Explorer\Main key. Otherwise the user's own value read
			// earlier is copied there, and nothing is written if that value was null.
			GrobalInfo.IsWinIntegAuthEnabled = Settings.Default.DisabledWinIntegAuth;
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Talvora Systems\SecureBrowser\Internet Explorer\Main", RegistryKeyPermissionCheck.Default, RegistryOptions.Volatile))
			{
				if (key != null)
				{
					if (GrobalInfo.IsWinIntegAuthEnabled)
					{
						key.SetValue("EnableNegotiate", 0, RegistryValueKind.DWord);
					}
					else if (enablenego != null)
					{
						key.SetValue("EnableNegotiate", enablenego, RegistryValueKind.DWord);
					}

					key.Close();
				}
			}

			List<TrayPluginWrapper.SecureGatewayInfo> ssgList;

			// Any positive return code from LoadServerInfo counts as failure: it is logged, an
			// error box is shown and the process exits. Zero or a negative value continues with
			// ssgList.
			int ret = TrayPluginWrapper.LoadServerInfo(out ssgList);
			if (ret > 0)
			{
				logger.WriteErrorLog("Load SSG Info failed.[{0}]", ret.ToString());
				MessageBox.Show(FenvaNia.Properties.Resources.msgDriverError, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				Environment.Exit(0);
			}

			// Must run after SSGConfigDataPath and SsgDirPath are set above, because it reads and
			// rewrites that file and may delete folders under SsgDirPath.
			SetSsgConfigFile(ssgList);

			BrowserProxySetting.SetSuppressCookiePERSIST();

			logger.WriteInfoLog("MainWindow Create Start.");

			mainWindow = new SSBProMainWindow();
			mainVM = new MainWindowViewModel(mainWindow);

			// The policy is read for the gateway flagged IsLastUsed; FirstOrDefault yields the
			// type's default when none is flagged. A positive result ends the process in the same
			// way as the load failure above.
			ret = mainVM.ReadSsgPolicyFromWB(ssgList.FirstOrDefault(p => p.IsLastUsed));

			if (ret > 0)
			{
				logger.WriteErrorLog("Get Json file failed.");
				MessageBox.Show(FenvaNia.Properties.Resources.msgDriverError, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				Environment.Exit(0);
			}

			mainVM.SetInitInfo();

			logger.WriteInfoLog("MainWindow Create End.");

			mainWindow.DataContext = mainVM;
			GrobalInfo.ViewModel = mainVM;

			// The splash screen from the constructor fades out over 100 ms. It exists here because
			// only the first instance reaches this point.
			screen.Close(TimeSpan.FromMilliseconds(100));

			mainWindow.IsInit = true;
			mainWindow.Show();

			IntPtr handle = new IntPtr();
			// The handle is read after Show because WindowInteropHelper.Handle stays zero until
			// the window's HWND has been created.
			handle = new WindowInteropHelper(mainWindow).Handle;

			// CompatiSiteList entries are joined with commas into one string for the native
			// library.
			SetCompatibleUrl(SysUtil.JoinStringCollection(Settings.Default.CompatiSiteList, ","));

			SetPrintInterceptMessage(handle, FenvaNia.Properties.Resources.dlgComTitle,
				FenvaNia.Properties.Resources.dlgPrintError);

			GrobalInfo.MainWindowHandle = handle;

			// Navigation to the portal starts last, after the native library has its
			// compatible-site list and its print message bound to the window handle.
			mainVM.NavigatePortalSite();
		}
		/// <summary>
		/// Handles the application losing activation. When the view model exists and reports an
		/// active secure-proxy login, browser history is deleted, and any exception from that
		/// deletion is swallowed.
		/// </summary>
		private void Application_Deactivated(object sender, EventArgs e)
		{
			if ((mainVM == null) == false)
			{
				if (mainVM.IsSecureProxyLogin)
				{
					try
					{
						mainVM.DeleteBrowserHistory();
					}
					catch
					{

					}
				}
			}
		}

		/// <summary>
		/// ログ廃棄
		/// </summary>
		private void DeleteLog()
		{
			var storeLogDays = Settings.Default.StoreLogDays;

			// A StoreLogDays value of 0 or less turns logging off and deletes the whole log
			// folder.
			if (storeLogDays <= 0)
			{
				Logger.isOutLog = false;
				SysUtil.DeleteDirectory(GrobalInfo.LogDirPath);
				return;
			}

			// 日付ディレクトリの削除
			if (string.IsNullOrEmpty(GrobalInfo.LogDirPath) || !Directory.Exists(GrobalInfo.LogDirPath))
			{
				return;
			}

			DateTime delDate;
			DateTime nowDate = DateTime.Now.Date;

			// With StoreLogDays = 7, the cutoff is today minus seven days, and a folder dated on
			// or before the cutoff is deleted. Folders for today and the six days before it
			// remain.
			delDate = nowDate.AddDays(-1 * storeLogDays);
			string[] logDates = Directory.GetDirectories(GrobalInfo.LogDirPath);

			foreach (string logDate in logDates)
			{
				DateTime logDir;
				DateTime dtDir = DateTime.Now;

				// Only subfolders whose names parse exactly as yyyyMMdd are considered; folders
				// with any other name are kept.
				if (DateTime.TryParseExact(Path.GetFileName(logDate), "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out dtDir))
				{
					logDir = dtDir.Date;

					// one day before
					if ((logDir - delDate).TotalMilliseconds <= 0)
					{
						try
						{
							// A folder that cannot be deleted is skipped without error and is
							// tried again on the next start.
							Directory.Delete(logDate, true);
						}
						catch
						{

						}
					}
				}
			}
		}


		static void OnAccessKeyPressed(object sender, AccessKeyPressedEventArgs e)
		{
		}

		/// <summary>
		/// [ローカル除外サイト]登録処理
		/// </summary>
		void SetClearableListData()
		{
			// [ローカル除外サイト]登録
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Talvora Systems\SecureBrowser\Internet Explorer\BrowserEmulation\ClearableListData", RegistryKeyPermissionCheck.Default, RegistryOptions.Volatile))
			{

				// Any previous UserFilter value is removed first, so an empty CompatiSiteList
				// leaves no value behind.
				if (key != null)
				{
					key.DeleteValue("UserFilter", false);
				}
			}
			if (Settings.Default.CompatiSiteList.Count == 0)
			{
				return;
			}

			try
			{

				int list_len = Settings.Default.CompatiSiteList.Count;

				List<byte> Tmp = new List<byte>();

				List<byte> p = new List<byte>() { 0x41, 0x1F, 0x00, 0x00, 0x53, 0x08, 0xAD, 0xBA };
				List<byte> u = new List<byte>();

				// The entry count is written as a 4-byte integer right after the fixed 8 header
				// bytes.
				p.AddRange(BitConverter.GetBytes(list_len).ToList());

				foreach (var item in Settings.Default.CompatiSiteList)
				{

					// Each entry has 4 fixed bytes, then the 8-byte DateTime.ToBinary value of the
					// current time, then 4 more fixed bytes.
					u.AddRange(new List<byte>() { 0x0C, 0x00, 0x00, 0x00 });
					u.AddRange(BitConverter.GetBytes(DateTime.Now.ToBinary()).ToList());
					u.AddRange(new List<byte>() { 0x01, 0x00, 0x00, 0x00 });

					// Next come the character count as a 16-bit value and each char as 2 bytes.
					// For example, "ab.jp" contributes 4 + 8 + 4 + 2 + 10 = 28 bytes.
					u.AddRange(BitConverter.GetBytes((Int16)item.Length).ToList());

					foreach (char moji in item.ToCharArray())
					{
						u.AddRange(BitConverter.GetBytes(moji).ToList());
					}
				}

				// resulutLen is the entry bytes plus 12, so a single 28-byte entry gives 40.
				int resulutLen = u.Count + 8 + 4;
				p.AddRange(BitConverter.GetBytes(resulutLen).ToList());
				p.AddRange(new List<byte>() { 0x01, 0x00, 0x00, 0x00 });

				p.AddRange(BitConverter.GetBytes(list_len).ToList());

				// The final buffer is 24 header bytes (8 fixed, count, length, 4 fixed, count
				// again) followed by all the entries.
				Tmp.AddRange(p);
				Tmp.AddRange(u);

				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Talvora Systems\SecureBrowser\Internet Explorer\BrowserEmulation\ClearableListData", RegistryKeyPermissionCheck.Default, RegistryOptions.Volatile))
				{

					if (key != null)
					{
						// Stored as REG_BINARY under a volatile key. Any exception while building
						// or writing the data is swallowed.
						key.SetValue("UserFilter", Tmp.ToArray(), RegistryValueKind.Binary);
					}
				}
			}
			catch
			{

			}
		}

		/**親プロセスチェック**/
		private bool CheckParent()
		{

			var result = false;

			try
			{
				UInt32 ppid = 0;

				var proc_my = Process.GetCurrentProcess();
				var mypid = proc_my.Id;

				// Queries WMI's Win32_Process for the ParentProcessId of this process's PID.
				String Query
				= "SELECT ParentProcessId" +
				  " FROM Win32_Process" +
				  " WHERE ProcessId = " + mypid;

				using (ManagementObjectSearcher mos
				  = new ManagementObjectSearcher(@"root\CIMV2", Query))
				using (ManagementObjectCollection moc = mos.Get())
				using (ManagementObjectCollection.ManagementObjectEnumerator moEnum = moc.GetEnumerator())
				{
					// A query with no row throws. The catch below logs the error, and the method
					// returns false.
					if (!moEnum.MoveNext())
					{ throw new ApplicationException("Couldn't Get ParrentProcessId."); }
					ManagementBaseObject mo = moEnum.Current;
					ppid = (UInt32)mo["ParentProcessId"];
				}

				// A ppid of 0 leaves the result false. If the parent has already exited,
				// GetProcessById throws and the method also returns false. The name comparison
				// ignores case.
				if (ppid > 0)
				{
					string parentname = Process.GetProcessById((int)ppid).ProcessName;
					result = String.Compare(parentname, "sandboxmain", true) == 0;
				}
			}
			catch (Exception ex)
			{
				logger.WriteErrorLog(ex.Message);
				logger.WriteErrorLog(ex.StackTrace);
			}

			return result;
		}

		/// <summary>
		/// SSG設定ファイル作成
		/// </summary>
		/// <param name="ssgList"></param>
		private void SetSsgConfigFile(List<SecureGatewayInfo> ssgList)
		{
			// configList starts empty. It is loaded from the file, pruned of servers that ssgList
			// no longer has, merged with ssgList and written back. If the file cannot be read, it
			// stays empty and the rewrite builds the file from ssgList alone.
			List<SSGConfig> configList = new List<SSGConfig>();

			// SSG設定ファイルが無い場合は、空で作成
			try
			{
				// A missing file is first created holding a serialized empty list, so the read
				// below has something to open. A failure is only logged.
				if (!File.Exists(GrobalInfo.SSGConfigDataPath))
				{
					XmlSerializer serializer = new XmlSerializer(typeof(List<SSGConfig>));
					using (FileStream fs = new FileStream(GrobalInfo.SSGConfigDataPath, FileMode.Create, FileAccess.ReadWrite))
					{
						serializer.Serialize(fs, configList);
						fs.Close();
					}
				}
			}
			catch (Exception ex)
			{
				logger.WriteErrorLog("SSG Setting File CreateNew failed.[{0}]", ex.Message);
			}

			try
			{
				XmlSerializer ser = new XmlSerializer(typeof(List<SSGConfig>));
				using (FileStream fs = new FileStream(GrobalInfo.SSGConfigDataPath, FileMode.Open))
				{
					configList = (List<SSGConfig>)ser.Deserialize(fs);
					fs.Close();
				}

			}
			catch (Exception ex)
			{
				logger.WriteErrorLog(ex.Message);
				logger.WriteErrorLog(ex.StackTrace);
			}

			// ssgInfo にないSSG情報は、設定ファイルから削除
			for (int i = configList.Count - 1; i >= 0; i--)
			{
				// The loop runs backwards so RemoveAt does not skip entries. An entry counts as
				// gone when the gateway matched by case-insensitive address has a null or empty
				// ServerAddress.
				if (String.IsNullOrEmpty(ssgList.FirstOrDefault(p => String.Compare(p.ServerAddress, configList[i].ServerAddress, true) == 0).ServerAddress))
				{
					var dirPath = Path.Combine(GrobalInfo.SsgDirPath, configList[i].DirectoryName);
					logger.WriteWarnLog("list not found.{0}", configList[i].ServerAddress);

					// ディレクトリも削除
					logger.WriteWarnLog("Delete dir:{0}[{1}]", dirPath, Directory.Exists(dirPath).ToString());
					// An entry is dropped only when its folder existed and was deleted
					// successfully. Otherwise it stays in configList and is written back.
					if (Directory.Exists(dirPath))
					{
						try
						{
							SysUtil.DeleteDirectory(dirPath);
							configList.RemoveAt(i);
						}
						catch (Exception ex)
						{
							logger.WriteErrorLog(ex.Message);
							logger.WriteErrorLog(ex.StackTrace);
						}
					}
				}
			}

			// SSG情報から設定ファイル更新
			foreach (SecureGatewayInfo info in ssgList)
			{
				// Matching is by ServerAddress, ignoring case, so each gateway maps to at most the
				// first entry with that address.
				SSGConfig conf = configList.FirstOrDefault(p => String.Compare(p.ServerAddress, info.ServerAddress, true) == 0);

				if (conf == null)
				{
					conf = new SSGConfig();

					conf.IsSelected = info.IsLastUsed;
					conf.ServerAddress = info.ServerAddress;
					conf.ServerAlias = info.ServerAddress;
					conf.ServerPort = info.ServerPort.ToString();
					conf.ClientCertName = info.CertificateName;
					conf.ClientCertSerialNo = info.SerialNumber;
					conf.UseTlsVersion = info.TLSVersion;
					// New entries get a timestamp-based folder name.
					conf.DirectoryName = DateTime.Now.ToString(SysUtil.FORMAT_YEARtoMILISEC);
					configList.Add(conf);
					// The 10 ms pause makes consecutive new entries get different timestamps.
					Thread.Sleep(10);
				}
				else
				{
					// Existing entries are refreshed from ssgList, but DirectoryName is kept so
					// the entry stays linked to its existing data folder.
					conf.IsSelected = info.IsLastUsed;
					conf.ServerAddress = info.ServerAddress;
					conf.ServerAlias = info.ServerAddress;
					conf.ServerPort = info.ServerPort.ToString();
					conf.ClientCertName = info.CertificateName;
					conf.ClientCertSerialNo = info.SerialNumber;
					conf.UseTlsVersion = info.TLSVersion;
				}

				// Both authentication flags are only ever set to true here; a flag saved earlier
				// is not cleared when its account or certificate name becomes empty.
				if (!String.IsNullOrEmpty(info.AccountName))
				{
					conf.IsUserAuth = true;
				}

				if (!String.IsNullOrEmpty(info.CertificateName))
				{
					conf.IsClientCertAuth = true;
				}
			}

			try
			{
				// FileMode.Create overwrites the whole file with the merged list. A write failure
				// is logged, and the old contents may be lost.
				using (FileStream fs = new FileStream(GrobalInfo.SSGConfigDataPath, FileMode.Create))
				{
					//XMLファイルの保存 
					XmlSerializer ser = new XmlSerializer(typeof(List<SSGConfig>));
					ser.Serialize(fs, configList);
					fs.Close();
				}
			}
			catch (System.Exception ex)
			{
				logger.WriteErrorLog(ex.Message);
				logger.WriteErrorLog(ex.StackTrace);
			}
		}
	}
}

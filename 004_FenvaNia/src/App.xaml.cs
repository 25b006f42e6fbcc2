/*
 * Starts a WPF browser shell and wires how its instances cooperate. The constructor turns on
 * startup JIT profiling, checks a machine-wide close-confirm mutex, forces default fonts and
 * initialises the tray plugin. OnStartup then does several things in turn: it parses arguments and
 * hands a URL to a running instance over a named pipe, and it checks the parent process tree and
 * the WebView2 runtime. It also prepares folders and fills the GrobalSettingInfo singleton from
 * settings and registry, syncs the SSG XML file with the driver's server list, and shows the main
 * window. Finally it starts a per-process pipe server, whose ServiceEventReceived handler opens
 * tabs and answers file-dialog and print hooks from other components.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Xml.Serialization;
using Microsoft.Win32;
using SecureBrowserUserControl;
using WpfCommonLib;

namespace FenvaNia
{
	/// <summary>
	/// App.xaml の相互作用ロジック
	/// </summary>
	public partial class App : Application
	{

		/// <summary>
		/// Called once, in OnStartup, with the LogClient.dll path just before
		/// TrayPluginWrapper.LogInitialize; the returned module handle is discarded.
		/// </summary>
		[DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
		internal static extern IntPtr LoadLibrary(string lpFileName);
		public static string BackupClipText = "";
		/// <summary>
		/// Becomes true only after LogInitialize succeeds in OnStartup; OnExit calls LogTerminate
		/// only when it is set, so exits taken earlier (blocked startup, URL forwarded, parent
		/// check failed) skip log termination.
		/// </summary>
		private static bool IsInitLogclient = false;


		private Logger logger = Logger.Instance;
		/// <summary>
		/// Assigned at the top of OnStartup and null before that; DeleteLog and SetSsgConfigFile
		/// read paths from it and so must run after that assignment.
		/// </summary>
		private GrobalSettingInfo GrobalInfo;

		/// <summary>
		/// Created late in OnStartup, after all directory and registry setup; mainVM is built from
		/// it and set as its DataContext.
		/// </summary>
		private SSBProMainWindow mainWindow;
		private MainWindowViewModel mainVM;

		private bool m_AlreadyRun = false;

		public const string SSB2_PIPE = "SSB2Pipe-" + "3D9943B9-9D93-4F26-BBF3-B5E6176E9410";

		// 終了処理の排他用Mutex名（全プロセス共通）
		private const string CloseOrderMutexName = @"Global\SSB2-CloseOrder-1F6E9B5C-7D6F-4E3A-8E62-2A58F9C1B2D4";
		/// <summary>
		/// Created by EnterCloseOrder; _hasCloseOrderMutex records whether this instance owns it,
		/// so ExitCloseOrder releases only an owned mutex. A Mutex is thread-affine, so the release
		/// must happen on the thread that acquired it.
		/// </summary>
		private Mutex _closeOrderMutex;
		private bool _hasCloseOrderMutex;

		// 終了確認（Return to Portal / Close Browser）の排他用Mutex名（全プロセス共通）
		private const string CloseConfirmMutexName = @"Global\SSB2-CloseConfirm-6F8428D6-4D12-4E67-9A3E-2E8F5A2B9C11";
		/// <summary>
		/// Probed without waiting by TryEnterCloseConfirm; while another process holds this global
		/// mutex, a new instance refuses to start.
		/// </summary>
		private Mutex _closeConfirmMutex;
		private bool _hasCloseConfirmMutex;

		// 起動途中での終了を防ぐためのフラグ
		private bool _startupBlocked;

		public const string PipeMsgOpenNewTab = "OPEN_NEWTAB:";
		public const string PipeMsgOpenSameTab = "OPEN_SAMETAB:";

		/// <summary>
		/// Peers are found by this process name in TrySendToLastProcess; an instance running under
		/// a different executable name is not found.
		/// </summary>
		private const string ProcessName = "SecureBrowserII";
		/// <summary>
		/// Static so the server object lives for the whole process; it is started on a pool thread
		/// at the end of OnStartup, so its callback runs off the UI thread.
		/// </summary>
		private static NamedPipeServer _PipeServer;

		/// <summary>
		/// Runs before OnStartup. When the close-confirm probe fails, it sets _startupBlocked and
		/// returns before the font and tray-plugin setup, and OnStartup then only calls Shutdown.
		/// </summary>
		public App()
		{
			// JIT プロファイルの保存先ディレクトリを作成し、保存を開始する
			string jitProfileDir = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
				"TalvoraWB",
				"JitProfiles");
			// CreateDirectory does nothing if the folder exists, and the profile root must exist
			// before SetProfileRoot and StartProfile can record which methods get compiled during
			// startup.
			Directory.CreateDirectory(jitProfileDir);
			ProfileOptimization.SetProfileRoot(jitProfileDir);
			ProfileOptimization.StartProfile("SSBIIStartup.ssbp");

			// 終了確認の最中なら起動しないように先頭で排他
			try
			{
				// Only a probe: the finally below releases the mutex at once, so this process
				// never holds it past the constructor; it fails only while another process owns
				// it.
				bool enterStartupCloseOrder = TryEnterCloseConfirm();
				if (!enterStartupCloseOrder)
				{
					_startupBlocked = true;
					return;
				}
			}
			finally
			{
				// Runs on both paths, including the early return above; it releases only if the
				// probe succeeded, then disposes the handle and clears the field.
				ExitCloseConfirm();
			}

			// App Compat レイヤーの環境変数をクリア（プロセスローカルのため他プロセスには影響しない）
			try
			{
				// The variable is removed only from this process's environment block, so children
				// started later (such as SandboxMain.exe) inherit the environment without it.
				if (Environment.GetEnvironmentVariable("__COMPAT_LAYER") != null)
					Environment.SetEnvironmentVariable("__COMPAT_LAYER", null);
			}
			catch (Exception) { /* 権限不足時は無視 */ }

			FontFamily ff = null;
			// Major version 10 or higher selects Yu Gothic UI; anything lower selects Meiryo UI.
			// The same family is used for all three default styles below.
			if (Environment.OSVersion.Version.Major >= 10) {
				ff = new FontFamily("Yu Gothic UI");
			} else {
				ff = new FontFamily("Meiryo UI");
			}

			// WindowのデフォルトのFontFamilyを強制的に切り替え
			Style winStyle = new Style(typeof(Window));
			// The style becomes the default Style value for Window through OverrideMetadata, so
			// windows that set no Style of their own get this font at size 12.
			winStyle.Setters.Add(new Setter(Window.FontFamilyProperty, ff));
			winStyle.Setters.Add(new Setter(Window.FontSizeProperty, (double)12));
			FrameworkElement.StyleProperty.OverrideMetadata(typeof(Window), new FrameworkPropertyMetadata(winStyle));

			// ControlのデフォルトのFontFamilyを強制的に切り替え
			Style cltStyle = new Style(typeof(Control));
			// Window.FontFamilyProperty and Control.FontFamilyProperty are the same dependency
			// property shared through AddOwner, so this setter is valid on a Control-typed style.
			cltStyle.Setters.Add(new Setter(Window.FontFamilyProperty, ff));
			cltStyle.Setters.Add(new Setter(Window.FontSizeProperty, (double)12));
			FrameworkElement.StyleProperty.OverrideMetadata(typeof(Control), new FrameworkPropertyMetadata(cltStyle));

			// TextBlockのデフォルトのFontFamilyを強制的に切り替え
			Style cltTxbStyle = new Style(typeof(TextBlock));
			// TextBlock does not derive from Control, so it needs its own default style to get the
			// same font and size.
			cltTxbStyle.Setters.Add(new Setter(TextBlock.FontFamilyProperty, ff));
			cltTxbStyle.Setters.Add(new Setter(TextBlock.FontSizeProperty, (double)12));
			FrameworkElement.StyleProperty.OverrideMetadata(typeof(TextBlock), new FrameworkPropertyMetadata(cltTxbStyle));

			// A result above zero counts as failure; Environment.Exit ends the process from inside
			// the constructor, so OnStartup never runs.
			int ret = TrayPluginWrapper.TraypluginInit();
			if (ret > 0)
			{
				logger.WriteErrorLog("Trayplugin Init failed.[{0}]", ret.ToString());
				MessageBox.Show(FenvaNia.Properties.Resources.msgDriverError, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				Environment.Exit(0);
			}
		}

		/// <summary>
		/// Swallows any exception from disposing the shared stores so that OnExit still goes on to
		/// release the close-order mutex.
		/// </summary>
		private static void SafeDisposeAll()
		{
			try
			{
				SharedTextStoreManager.DisposeAll();
			}
			catch { }
		}

		/// <summary>
		/// Order: end the log client (only if it was initialised), end the tray plugin, write the
		/// exit log, dispose the shared stores, then release the close-order mutex.
		/// </summary>
		protected override void OnExit(ExitEventArgs e)
		{
			try
			{
				// 独自ログクライアントの終了処理
				if (IsInitLogclient)
					TrayPluginWrapper.LogTerminate();
			}
			catch { }

			TrayPluginWrapper.TraypluginTerminate();
			logger.WriteInfoLog("Exit Talvora SecureBrowser.");
			SafeDisposeAll();

			try { ExitCloseOrder(); } catch { }
		}

		/// <summary>
		/// An async void override: each await returns control to the dispatcher, so the window can
		/// paint and respond while the later initialisation steps finish.
		/// </summary>
		protected async override void OnStartup(StartupEventArgs e)
		{
			// 起動終了確認の最中なら即終了する
			if (_startupBlocked)
			{
				// Shutdown raises OnExit, where IsInitLogclient is still false, so only the tray
				// terminate, the logging, the store disposal and the mutex cleanup run.
				Shutdown();
				return;
			}

			GrobalInfo = GrobalSettingInfo.GetInstance();

			// Fixed at false, so IsTraceMode is false and Logger.queueSize below becomes 10.
			bool isTraceMode = false;

			var app_file_path = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Talvora SecureBrowser Pro", Environment.UserName + '.' + Environment.UserDomainName);
			GrobalInfo.AppFilePath = app_file_path;

			var commonAppFilePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Talvora SecureBrowser Pro");
			
			GrobalInfo.IsTraceMode = isTraceMode;
			GrobalInfo.InstallMode = TrayPluginWrapper.GetModeInfo();
			// AppFilePath is already rooted, so Path.Combine discards the ProgramData part and the
			// result is AppFilePath\<LogDir>.
			GrobalInfo.LogDirPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), GrobalInfo.AppFilePath, FenvaNia.Properties.Settings.Default.LogDir);
			Logger.logDir = GrobalInfo.LogDirPath;
			Logger.logFile = FenvaNia.Properties.Settings.Default.LogFileName;
			Logger.maxLogAge = 60;

			Logger.queueSize = GrobalInfo.IsTraceMode ? 1 : 10;

			logger.WriteInfoLog("Start Talvora SecureBrowser II.");

			bool isSameTab = false;
			bool isNewWindow = false;

			// コマンドラインパラメータチェック
			//   アプリケーションの引数でURIを渡された場合
			if (e.Args != null && e.Args.Length > 0)
			{
				foreach (var item in e.Args)
				{
					if (item.StartsWith("/initpos=", StringComparison.OrdinalIgnoreCase) ||
						item.StartsWith("-initpos=", StringComparison.OrdinalIgnoreCase) ||
						item.StartsWith("--initpos=", StringComparison.OrdinalIgnoreCase))
					{
						// Takes everything after the first '=', so any further '=' characters stay
						// part of the value.
						var _initPos = item.Substring(item.IndexOf('=') + 1);
						GrobalInfo.InitPos = _initPos;
					}
					else if (item.StartsWith("ssg+", StringComparison.OrdinalIgnoreCase) ||
						item.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
						item.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
					{
						// Replace removes "ssg+" wherever it occurs in the argument, not only at
						// its start.
						var url = item.Replace("ssg+", "");
						if (!string.IsNullOrEmpty(url))
						{
							GrobalInfo.LaunchUrl = url;

						}
					}
					else if (string.Compare(item.TrimStart('/', '-'), "sametab", StringComparison.OrdinalIgnoreCase) == 0)
					{
						isSameTab = true;
					}
					else if (string.Compare(item.TrimStart('/', '-'), "newwindow", StringComparison.OrdinalIgnoreCase) == 0)
					{
						isNewWindow = true;
					}
				}
			}

			// 既存プロセスが起動している場合はNamedPipeで通知して終了する
			if (!string.IsNullOrEmpty(GrobalInfo.LaunchUrl) && !isNewWindow)
			{
				var msg = (isSameTab ? PipeMsgOpenSameTab : PipeMsgOpenNewTab) + GrobalInfo.LaunchUrl;
				if (TrySendToLastProcess(msg))
				{
					logger.WriteInfoLog("Sent to existing process. exit. [{0}]", msg);
					Shutdown();
					return;
				}
			}

			//Sandboxmain.exeからの起動チェック
			try
			{
				bool bExists;
				// Startup continues only when CheckParent returns true and reports exists as true.
				// Otherwise the process tries to start SandboxMain.exe and quits. An exception
				// from either step lands in the catch below.
				if (CheckParent(out bExists) == false || bExists == false)
				{
					// 実行ファイルのパスをベースにSandboxMain.exeのパス作成
					var exePath = Environment.GetCommandLineArgs()[0];
					if (!string.IsNullOrEmpty(exePath))
					{
						// The launcher is looked for two levels up from the executable path: for
						// "C:\A\B\app.exe" this gives "C:\A\SandboxMain.exe".
						DirectoryInfo dirInfo = Directory.GetParent(Directory.GetParent(exePath).FullName);
						string sandboxMainPath = System.IO.Path.Combine(dirInfo.FullName, "SandboxMain.exe");
						if (File.Exists(sandboxMainPath))
						{
							// No arguments are passed, so a URL given to this process is not
							// handed on to the launcher.
							Process.Start(sandboxMainPath);
						}
						else
						{
							// The suffix tells the failure apart: [1] launcher not found, [0]
							// empty executable path, [2] an exception during the check.
							MessageBox.Show(FenvaNia.Properties.Resources.msgParentProcError + "[1]", FenvaNia.Properties.Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
						}
					}
					else
					{
						MessageBox.Show(FenvaNia.Properties.Resources.msgParentProcError + "[0]", FenvaNia.Properties.Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
					}
					Shutdown();
					return;
				}
			}
			catch
			{
				MessageBox.Show(FenvaNia.Properties.Resources.msgParentProcError + "[2]", FenvaNia.Properties.Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
				Shutdown();
				return;
			}

			logger.WriteInfoLog("OS:" + Environment.OSVersion.VersionString);
			if (e.Args != null && e.Args.Length > 0)
			{
				logger.WriteInfoLog("Argument:{0}", string.Join(",", e.Args));
			}

			// Check admin mode
			try
			{
				var identity = WindowsIdentity.GetCurrent();
				var principal = new WindowsPrincipal(identity);
				// Only logged; failing to read the identity is not fatal.
				logger.WriteInfoLog("IsRunAdmin:" + principal.IsInRole(WindowsBuiltInRole.Administrator).ToString());
			}
			catch (Exception ex)
			{
				logger.WriteErrorLog(ex.Message);
				logger.WriteErrorLog(ex.StackTrace);
			}

			// Webview2.RunTimeがインストールされているかチェックする
			var path = @"SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
			// On a 64-bit OS the machine-wide client key sits under the WOW6432Node view; on a
			// 32-bit OS it sits under the plain path. The per-user key below always uses the plain
			// path.
			if (Environment.Is64BitOperatingSystem == false)
			{
				path = @"SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
			}
			try
			{
				// Both keys absent means no runtime. If the machine key exists, only its "pv"
				// value decides, even when the user key also exists; the user key's "pv" is read
				// only when the machine key is absent.
				using (var r1 = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}", RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey))
				using (var r2 = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path, RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey))
				{
					if (r1 == null && r2 == null)
					{
						MessageBox.Show(FenvaNia.Properties.Resources.msgRuntimeNotFound, FenvaNia.Properties.Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
						Shutdown();
						return;
					}
					if (r2 != null)
					{
						var pv = r2.GetValue("pv") as string;
						if (string.IsNullOrEmpty(pv))
						{
							MessageBox.Show(FenvaNia.Properties.Resources.msgRuntimeNotFound, FenvaNia.Properties.Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
							Shutdown();
							return;
						}
					}
					else if (r1 != null)
					{
						var pv = r1.GetValue("pv") as string;
						if (string.IsNullOrEmpty(pv))
						{
							MessageBox.Show(FenvaNia.Properties.Resources.msgRuntimeNotFound, FenvaNia.Properties.Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
							Shutdown();
							return;
						}
					}
				}
			}
			catch (Exception ex)
			{
				logger.WriteErrorLog(ex.Message);
				logger.WriteErrorLog(ex.StackTrace);
			}
			logger.WriteInfoLog("Check Webview2Runtime OK.");

			// Sets the process-wide protocol list that ServicePointManager-based HTTP APIs use to
			// TLS 1.0, 1.1 and 1.2.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

			// 実行アセンブリバージョン
			var executingAsm = Assembly.GetExecutingAssembly();
			// The assembly needs an AssemblyTitleAttribute: titleAttr.Title is read later without
			// a null check.
			var titleAttr = Attribute.GetCustomAttribute(executingAsm, typeof(AssemblyTitleAttribute)) as AssemblyTitleAttribute;
			// 実行アセンブリ名の取得
			string moduleName = Path.GetFileName(executingAsm.Location);

			// DLLのバージョンを取得
			string liVersion = "2.0.0.0";
			// liVersion keeps its default unless the key and its FullVersion value both exist;
			// read errors are only logged.
			try
			{
				using (RegistryKey logInfo = Registry.LocalMachine.OpenSubKey(@"Software\Talvora Systems K.K.\WrappingBox", false))
				{
					if (logInfo != null)
					{
						object ver = logInfo.GetValue("FullVersion");
						if (ver != null)
						{
							liVersion = ver.ToString();
						}

						logInfo.Close();
					}
				}
			}
			catch (Exception ex)
			{
				logger.WriteErrorLog(ex.Message);
				logger.WriteErrorLog(ex.StackTrace);
			}

			string currdir = Path.GetDirectoryName(executingAsm.Location);
			string parentPath = Directory.GetParent(currdir).FullName;
			// The log client DLL is looked for in the folder one level above this assembly's
			// folder.
			string logClientPath = Path.Combine(parentPath, "LogClient.dll");

			logger.WriteInfoLog("Get VersionInfo done.");

			logger.WriteInfoLog("Directory setting start.");

			// Started now on a pool thread so the native path lookup overlaps with folder setup
			// and window creation; it is awaited only after the window is shown.
			var downloadDirTask = ResolveDownloadDirectoryAsync();

			try
			{
				// The shared base folder must be ensured before the per-user one. Creating the
				// per-user folder first would also create its parent, and the Exists check would
				// then skip the Everyone rule for that parent.
				EnsureDirectoryWithWorldFullControl(commonAppFilePath);
				logger.WriteInfoLog("Program Data directory ensured.");



				EnsureDirectoryWithWorldFullControl(GrobalInfo.AppFilePath);
				logger.WriteInfoLog("App File directory ensured.");


				var tmpdir = System.IO.Path.Combine(GrobalInfo.AppFilePath, FenvaNia.Properties.Settings.Default.TmpDir);
				// Plain CreateDirectory: it also creates missing parents and does nothing if the
				// folder exists. Each resulting path is stored in GrobalInfo right after the
				// folder is ensured.
				EnsureDirectory(tmpdir);
				logger.WriteInfoLog("Tmp directory ensured.");
				GrobalInfo.TmpDirPath = tmpdir;

				var ssgdir = System.IO.Path.Combine(GrobalInfo.AppFilePath, "SSG");
				EnsureDirectory(ssgdir);
				logger.WriteInfoLog("SSG directory ensured.");
				GrobalInfo.SsgDirPath = ssgdir;

				var trushdir = System.IO.Path.Combine(GrobalInfo.AppFilePath, FenvaNia.Properties.Settings.Default.TrushDir);
				EnsureDirectory(trushdir);
				logger.WriteInfoLog("Trush directory ensured.");
				GrobalInfo.TrushDir = trushdir;

				// Web2認証で出るDesktop追加確認ダイアログを回避するための対応
				// default以下ディレクトリが無いと自動登録ができないため、自動登録用ファイルをダミー作成
				var webView2EnvUserDataPath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Talvora\\SecureBrowser Pro\\User Data\\EBWebView\\Default";
				EnsureDirectory(webView2EnvUserDataPath);
				logger.WriteInfoLog("WebView2 environment directory ensured.");
				var prefPath = Path.Combine(webView2EnvUserDataPath, "Preferences");
				// Written only when absent, so an existing profile's Preferences are never
				// overwritten. The content is plain ASCII, so the encoding choice does not change
				// the bytes.
				if (!File.Exists(prefPath))
				{
					using (var sw = new StreamWriter(prefPath, false, Encoding.Default))
					{
						sw.WriteLine("{ \"custom_handlers\": { \"enabled\": false, \"ignored_protocol_handlers\": [], \"registered_protocol_handlers\": [] } }");
					}
					logger.WriteInfoLog("Preferences file ensured.");
				}
			}
			catch (Exception ex)
			{
				// Any folder or file failure in this block is fatal: the message is shown and the
				// process exits with code 0.
				MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				Environment.Exit(0);
			}
			logger.WriteInfoLog("Directory setting done.");

			// クライアントの有効なIPアドレスを取得（0.0.0.0 対応のため127.0.0.1をデフォルトとする）
			//	アクセスログに記録する情報のため、プロキシに送る必要はない。代理認証でクライアントのIPが必要な場合はプロキシ自身が取得しているはず
			var name = Dns.GetHostName();
			IPAddress[] adrList = Dns.GetHostAddresses(name);
			IPAddress ipAddr = IPAddress.Parse("127.0.0.1");
			foreach (IPAddress adr in adrList)
			{
				if (adr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
				{
					ipAddr = adr;
					break;
				}
			}
			logger.WriteInfoLog("Get client IP done.");

			// AppSettingのセット
			GrobalInfo.dlgComTitle = FenvaNia.Properties.Resources.dlgComTitle;
			GrobalInfo.ServerIpAddress = FenvaNia.Properties.Settings.Default.SecureProxyAddress;
			GrobalInfo.ServerCN = FenvaNia.Properties.Settings.Default.SecureProxyServerCN;
			int _tmpPort = 0;
			// A port setting that is not an integer (e.g. "" or "abc") falls back to
			// DefaultSecureProxyPort, which is parsed with int.Parse and throws if that is not an
			// integer either.
			if (int.TryParse(FenvaNia.Properties.Settings.Default.SecureProxyPort, out _tmpPort))
			{
				GrobalInfo.ServerPort = (_tmpPort);
			}
			else
			{
				GrobalInfo.ServerPort = int.Parse(FenvaNia.Properties.Settings.Default.DefaultSecureProxyPort);
			}

			GrobalInfo.ProxyString = FenvaNia.Properties.Settings.Default.ProxyString;
			GrobalInfo.ServerDispName = FenvaNia.Properties.Settings.Default.SecureProxyDisplayName;
			GrobalInfo.SearchEngineSelectedIndex = FenvaNia.Properties.Settings.Default.SerchEngineSelectedIndex;
			GrobalInfo.IsClientAuth = FenvaNia.Properties.Settings.Default.IsClientAuth;
			GrobalInfo.IsUserAuth = FenvaNia.Properties.Settings.Default.IsUserAuth;
			GrobalInfo.AppName = moduleName;
			GrobalInfo.AppTitle = titleAttr.Title;

			GrobalInfo.ClientIp = ipAddr.ToString();
			GrobalInfo.SsoDelayMsec = FenvaNia.Properties.Settings.Default.SsoDelayMsec;
			GrobalInfo.SSGConfigDataPath = System.IO.Path.Combine(GrobalInfo.AppFilePath, FenvaNia.Properties.Settings.Default.SSGConfigFileName);
			logger.WriteInfoLog("App setting done.");

			// ブラウザの初期設定
			var ua = FenvaNia.Properties.Settings.Default.PreUserAgent;
			GrobalInfo.DefaultUserAgent = ua;
			GrobalInfo.MouseMiddleClickOpenActive = FenvaNia.Properties.Settings.Default.MouseMiddleClickOpenActive;
			GrobalInfo.IsWinIntegAuthEnabled = FenvaNia.Properties.Settings.Default.DisabledWinIntegAuth;
			GrobalInfo.IsOpenAppOffice = FenvaNia.Properties.Settings.Default.IsOpenAppOffice;
			GrobalInfo.IsOpenAppPdf = FenvaNia.Properties.Settings.Default.IsOpenAppPdf;
			GrobalInfo.IsDirectOpenApp = FenvaNia.Properties.Settings.Default.IsDirectOpenApp;

			Version version = executingAsm.GetName().Version;
			// Only the major OS version is stored; minor and build are read and then dropped.
			PacketUtil.GetOsInfo(out var major, out var minor, out var build);
			GrobalInfo.OsVersion = major;
			// The assembly version is only a fallback: when the registry key exists, its
			// FullVersion replaces it. If that value is missing, ToString throws and the outer
			// catch skips every remaining registry read below.
			GrobalInfo.AppVersion = version.ToString();
			try
			{
				using (RegistryKey logInfo = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Talvora Systems K.K.\WrappingBox", RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey))
				{
					if (logInfo != null)
					{
						GrobalInfo.AppVersion = logInfo.GetValue("FullVersion").ToString();
						logger.WriteInfoLog("get version from Registry.[{0}]", GrobalInfo.AppVersion);
						try
						{
							var v = logInfo.GetValue("EnableDevTools");
							// logInfo.GetValue は、指定した名前が存在しない場合にnullを返す
							if (v != null && (int)v == 1)
							{
								logger.WriteInfoLog("DevToolEnabled:True");
								GrobalInfo.DevToolEnabled = true;
							}
						}
						catch (Exception ex)
						{
							logger.WriteErrorLog(ex.Message);
							logger.WriteErrorLog(ex.StackTrace);
						}

						try
						{
							var v = logInfo.GetValue("EnableHttp2");
							// Only an explicit 0 turns HTTP/2 off; a missing value or any other
							// number leaves Http2Enabled at its existing value.
							if (v != null && (int)v == 0)
							{
								logger.WriteInfoLog("Http2Enabled:False");
								GrobalInfo.Http2Enabled = false;
							}
						}
						catch (Exception ex)
						{
							logger.WriteErrorLog(ex.Message);
							logger.WriteErrorLog(ex.StackTrace);
						}

						try
						{
							var v = logInfo.GetValue("AdditionalArguments") as string;
							if (v != null)
							{
								// Split on single spaces, so two spaces in a row give an empty
								// entry: "--a  --b" becomes ["--a", "", "--b"].
								var arr = v.Split(' ');
								GrobalInfo.AdditionalBrowserArgList = arr.ToList();
								logger.WriteInfoLog("AdditionalArguments:{0}", v);
							}
						}
						catch (Exception ex)
						{
							logger.WriteErrorLog(ex.Message);
							logger.WriteErrorLog(ex.StackTrace);
						}
						// 最大256文字
						// Key.len <= 256
						// value.len <= 256
						// value文字セット制限 0x20～0x7e、0x09
						try
						{
							// A multi-string value read as key/value pairs: ["a.com", "UA1",
							// "b.org", "UA2"] gives two entries. With an odd count, the last
							// unpaired key is ignored.
							var v = logInfo.GetValue("ModifyUA") as string[];
							if (v != null && v.Length >= 2)
							{
								for (var i = 0; i < v.Length; i += 2)
								{
									if (i + 1 >= v.Length)
									{
										break;
									}
									else
									{
										// One key or value over 256 characters, or one value that
										// is empty or has characters outside 0x20–0x7E and tab,
										// clears the whole list, including pairs accepted earlier,
										// and stops. Keys get only the length check.
										if (v[i].Length > 256 || v[i + 1].Length > 256)
										{
											GrobalInfo.UaChangeList.Clear();
											break;
										}
										else if (Regex.IsMatch(v[i + 1], @"^[\x20-\x7e\t]+$") == false)
										{
											GrobalInfo.UaChangeList.Clear();
											break;
										}
										else
										{
											// For a duplicate key the first value wins, and the
											// later pair is logged and skipped.
											if (!GrobalInfo.UaChangeList.ContainsKey(v[i]))
											{
												GrobalInfo.UaChangeList.Add(v[i], v[i + 1]);
											}
											else
											{
												logger.WriteWarnLog("duplicate URL.[{0}]", v[i]);
												continue;
											}
										}
									}
								}
							}
						}
						catch (Exception ex)
						{
							GrobalInfo.UaChangeList.Clear();
							// The list is cleared, then the exception is rethrown to the outer
							// catch, which logs it and skips the rest of this block.
							throw ex;
						}

						logInfo.Close();
					}
				}
			}
			catch (Exception ex)
			{
				logger.WriteErrorLog(ex.Message);
				logger.WriteErrorLog(ex.StackTrace);
			}

			if (GrobalInfo.InstallMode == 1)
			{
				GrobalInfo.WBVersion = string.Format("WrappingBox/{0}", GrobalInfo.AppVersion);
			}
			else
			{
				GrobalInfo.WBVersion = string.Format("SecureBrowserPro/{0}", GrobalInfo.AppVersion);
			}
			logger.WriteInfoLog("Agent setting done.");

			logger.WriteInfoLog("Default UA:{0}", ua);
			logger.WriteInfoLog("AppFilePath:{0}", GrobalInfo.AppFilePath);

			//DLLロード
			LoadLibrary(logClientPath);

			// 独自ログクライアントの初期化
			TrayPluginWrapper.LogInitialize();
			// Set only after LogInitialize returns, so OnExit's LogTerminate pairs with a
			// completed initialisation.
			IsInitLogclient = true;

			List<TrayPluginWrapper.SecureGatewayInfo> ssgList;
			// A result above zero is fatal. ssgList is used both for the SSG file sync below and
			// to find the last-used server after the window is shown.
			var ret = TrayPluginWrapper.LoadServerInfo(out ssgList);
			if (ret > 0)
			{
				logger.WriteErrorLog("Load SSG Info failed.[{0}]", ret.ToString());
				MessageBox.Show(FenvaNia.Properties.Resources.msgDriverError, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				Environment.Exit(0);
			}

			// Must run after SSGConfigDataPath and SsgDirPath are set above, because it builds
			// file and folder paths from them.
			SetSsgConfigFile(ssgList);

			// プロセス間共有メモリ（フォーム認証のマスターパスワード、アップロード中、セキュア無効化）
			GrobalInfo.FormAuthStore = SharedTextStoreManager.GetOrCreate(GrobalSettingInfo.FORMAUTH_STORE, GrobalSettingInfo.FIXED_KEY, GrobalSettingInfo.FORMAUTH_STORE_SIZE);
			GrobalInfo.FileZenStore = SharedTextStoreManager.GetOrCreate(GrobalSettingInfo.FILEZEN_STORE, GrobalSettingInfo.FIXED_KEY);
			GrobalInfo.DisableSecureStore = SharedTextStoreManager.GetOrCreate(GrobalSettingInfo.DISABLE_SECURE_STORE, GrobalSettingInfo.FIXED_KEY);

			logger.WriteInfoLog("MainWindow Create Start.");
			GrobalInfo.BrowserZoomRatio = FenvaNia.Properties.Settings.Default.BrowserZoomRatio;//初期値記憶
			mainWindow = new SSBProMainWindow();
			mainVM = new MainWindowViewModel(mainWindow);
			logger.WriteInfoLog("MainWindow Create End.");
			// The DataContext is set before Show, so bindings resolve on first render;
			// ServiceEventReceived also finds the view model through this DataContext.
			mainWindow.DataContext = mainVM;

			GrobalInfo.ViewModel = mainVM;
			GrobalInfo.DisableAutoSecure = GrobalInfo.SetDisableSecureMemory(FenvaNia.Properties.Settings.Default.DisableAutoSecure);
			logger.WriteInfoLog("DisableAutoSecure:" + GrobalInfo.DisableAutoSecure.ToString());


			mainWindow.IsInit = true;
			mainWindow.Show();

			// Adds a tab right after Show, before the slower initialisation below.
			mainVM.AddStartupPlaceholderTabIfNeeded();

			// Awaiting an empty callback at ContextIdle priority lets the dispatcher finish layout
			// and rendering of the shown window before the remaining startup work continues.
			await mainWindow.Dispatcher.InvokeAsync(() => { }, System.Windows.Threading.DispatcherPriority.ContextIdle);

			// Log cleanup runs on a pool thread and is not awaited; its exceptions are logged
			// inside the task.
			Task.Run(() =>
			{
				try
				{
					DeleteLog();
					logger.WriteInfoLog("Log Delete done.");
				}
				catch (Exception ex)
				{
					logger.WriteErrorLog(ex.Message);
					logger.WriteErrorLog(ex.StackTrace);
				}
			});

			try
			{
				// Item1 is the raw path from the driver and becomes RedirectDownloadDir; Item2 is
				// its normalised form and becomes DownloadDir.
				var downloadDirs = await downloadDirTask;
				GrobalInfo.RedirectDownloadDir = downloadDirs.Item1;
				GrobalInfo.DownloadDir = downloadDirs.Item2;
			}
			catch (Exception ex)
			{
				logger.WriteErrorLog("ResolveDownloadDirectoryAsync failed.");
				logger.WriteErrorLog(ex.Message);
				logger.WriteErrorLog(ex.StackTrace);
				if (String.IsNullOrEmpty(GrobalInfo.DownloadDir))
				{
					// Fallback used when the lookup throws: AppFilePath\Download\SSB is created,
					// and RedirectDownloadDir falls back to the same folder.
					GrobalInfo.DownloadDir = System.IO.Path.Combine(GrobalInfo.AppFilePath, "Download\\SSB");
					EnsureDirectory(GrobalInfo.DownloadDir);
				}

				if (String.IsNullOrEmpty(GrobalInfo.RedirectDownloadDir))
				{
					GrobalInfo.RedirectDownloadDir = GrobalInfo.DownloadDir;
				}
			}

			// When no server has IsLastUsed, lastUsed is the element type's default value.
			var lastUsed = ssgList.FirstOrDefault(p => p.IsLastUsed);

			var iRet = await mainVM.InitializeAfterShowAsync(lastUsed);

			// A result above zero from the view model's initialisation is fatal: logged, shown,
			// and the process exits.
			if (iRet > 0)
			{
				logger.WriteErrorLog("Get Json file failed.");
				MessageBox.Show(FenvaNia.Properties.Resources.msgDriverError, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				Environment.Exit(0);
			}

			IntPtr mainWindowHandle = IntPtr.Zero;
			// The handle exists only after Show has created the native window, so this must follow
			// mainWindow.Show.
			mainWindowHandle = (new WindowInteropHelper(mainWindow)).Handle;
			GrobalInfo.MainWindowHandle = mainWindowHandle;

			// One pipe per process: the fixed prefix plus "-" plus the PID, e.g. PID 4321 gives
			// "<prefix>-4321". TrySendToLastProcess builds the same name from each peer's PID.
			String pipeName = String.Format("{0}-{1}", "SecureBrowserPro-64B368B1-51C7-40FC-BEAF-01422B0D391B", Process.GetCurrentProcess().Id.ToString());

			// Little-endian UTF-16 without a byte order mark, matching the encoding the sender
			// uses in TrySendToLastProcess.
			_PipeServer = new NamedPipeServer(pipeName, new UnicodeEncoding(false, false), (message) =>
			{
				return ServiceEventReceived(message);
			});
			Task.Run(() =>
			{
				_PipeServer.Start();
			});

			// Portal navigation comes last, after the pipe server is started and all settings are
			// in place.
			mainVM.NavigatePortalSite();
		}

		/// <summary>
		/// Called on the pipe server's thread. The returned string is the reply: "PassThru",
		/// "Cancel", a path, or a folder. URL messages are posted to the dispatcher with
		/// BeginInvoke, so "PassThru" is returned before the tab opens. Dialog names must match
		/// exactly, ignoring case, and the "(Folder)" variants are handled the same as the plain
		/// ones.
		/// </summary>
		private static string ServiceEventReceived(string message)
		{
			if (message.StartsWith(PipeMsgOpenNewTab, StringComparison.OrdinalIgnoreCase))
			{
				string url = message.Substring(PipeMsgOpenNewTab.Length);
				Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					// Null-conditional access makes the call do nothing when there is no main
					// window yet or its DataContext is not the main view model.
					var vm = Current.MainWindow?.DataContext as MainWindowViewModel;
					vm?.OpenUrlInNewTab(url);
					ActivateMainWindow();
				}));
				return "PassThru";
			}
			else if (message.StartsWith(PipeMsgOpenSameTab, StringComparison.OrdinalIgnoreCase))
			{
				string url = message.Substring(PipeMsgOpenSameTab.Length);
				Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					var vm = Current.MainWindow?.DataContext as MainWindowViewModel;
					vm?.NavigateUrl(url);
					ActivateMainWindow();
				}));
				return "PassThru";
			}
			else if (string.Equals(message, "HookIFileOpenDialog::Show(SingleSelect)", StringComparison.OrdinalIgnoreCase)
				  || string.Equals(message, "HookIFileOpenDialog::Show(SingleSelect)(Folder)", StringComparison.OrdinalIgnoreCase))
				return HookIFileOpenDialogShow(false);
			else if (string.Equals(message, "HookIFileOpenDialog::Show(MultiSelect)", StringComparison.OrdinalIgnoreCase)
				  || string.Equals(message, "HookIFileOpenDialog::Show(MultiSelect)(Folder)", StringComparison.OrdinalIgnoreCase))
				return HookIFileOpenDialogShow(true);
			else if (string.Equals(message, "HookIFileSaveDialog::Show", StringComparison.OrdinalIgnoreCase))
				return HookIFileSaveDialogShow();
			else if (message.StartsWith("HookPrintDialog::Show", StringComparison.OrdinalIgnoreCase))
				return HookIFilePrintDialogShow(message.Replace("HookPrintDialog::Show", ""));
			else
				return "PassThru";
		}


		/// <summary>
		/// Blocks the calling thread until the UI dialogs close. ProhibitedUpload returns "Cancel"
		/// at once. An upload mode other than 2 or 3 returns "PassThru". Mode 3 first asks where to
		/// pick from and continues only if that choice is confirmed with the download side
		/// selected. Mode 2 goes straight to the file picker.
		/// </summary>
		private static string HookIFileOpenDialogShow(bool multiSelect)
		{
			var info = GrobalSettingInfo.GetInstance();

			// アップロード抑止設定状態なら停止する
			if (info.ProhibitedUpload)
			{
				// Posted without waiting, so "Cancel" reaches the caller before the warning box
				// appears.
				Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					MessageBox.Show(Current.MainWindow, FenvaNia.Properties.Resources.dlgFileUpError,
						FenvaNia.Properties.Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
				}));
				return "Cancel";
			}

			if (info.FileUploadMode != 3 &&
				info.FileUploadMode != 2)
			{
				return "PassThru";
			}

			bool? result = false;

			bool completed = false;

			if (info.FileUploadMode == 3)
			{
				SecureBrowserUserControl.SelectUploadPlaceDialog SelectUploadPlaceDlg = null;
				bool isDownloadSelected = false;
				Current.Dispatcher.BeginInvoke(new Action(() =>
				{
					SelectUploadPlaceDlg = new SecureBrowserUserControl.SelectUploadPlaceDialog();
					SelectUploadPlaceDlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
					SelectUploadPlaceDlg.ShowDialog();
					result = SelectUploadPlaceDlg.WindowResult;
					isDownloadSelected = SelectUploadPlaceDlg.IsDownloadSelected;
					completed = true;
				}));

				// Polls every 10 ms for the dialog posted to the UI thread. The method must
				// therefore be called off the dispatcher thread: on the UI thread the posted
				// dialog could never run and the loop would not end.
				while (!completed)
				{
					System.Threading.Thread.Sleep(10);
				}

				if (result != true)
				{
					return "Cancel";
				}

				if (!isDownloadSelected)
				{
					return "PassThru";
				}
			}

			// Resets the shared flags so the second wait below is not ended early by the first
			// dialog's result.
			result = false;
			completed = false;
			DownloadItemViewModel selItem = null;
			UploadFileSelectDialog UploadFileSelectDlg = null;
			String selItemPath = "";
			System.Collections.IList list = null;
			// Posted at Send, the highest dispatcher priority, so the picker runs ahead of other
			// queued UI work.
			Current.Dispatcher.BeginInvoke(new Action(() =>
			{
				UploadFileSelectDlg = new UploadFileSelectDialog();
				var UploadFsDlgViewModel = new UploadFileSelectDialogViewModel(true);
				UploadFsDlgViewModel.View = UploadFileSelectDlg;
				UploadFileSelectDlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
				UploadFileSelectDlg.DataContext = UploadFsDlgViewModel;
				UploadFileSelectDlg.SetMultiSelectMode(multiSelect);
				UploadFileSelectDlg.Topmost = false;
				UploadFileSelectDlg.ShowDialog();
				result = UploadFileSelectDlg.WindowResult;
				selItem = UploadFsDlgViewModel.SelectedFile;
				if (selItem != null)
				{
					selItemPath = UploadFsDlgViewModel.SelectedFile.FilePath;
				}
				list = UploadFileSelectDlg.GetSelectedFileList() as System.Collections.IList;
				completed = true;
			}), System.Windows.Threading.DispatcherPriority.Send);

			while (!completed)
			{
				System.Threading.Thread.Sleep(10);
			}

			// Returns "Cancel" unless the dialog returned true and a selected file with a
			// non-empty path exists.
			if (result != true || ((object)selItem == null || string.IsNullOrEmpty(selItemPath)))
				return "Cancel";

			if (multiSelect)
			{
				if (list == null) return "Cancel";

				// A multi-select with one item returns the plain path, the same as single-select.
				if (list.Count == 1) return selItemPath;

				// '?'区切りで複数ファイルパス作成して返す
				StringBuilder multiSelectedPath = new StringBuilder();
				// Format: the folder of the first file, then "?name" for each file, e.g.
				// C:\D\a.txt and C:\D\b.txt give "C:\D?a.txt?b.txt". Folder entries are skipped,
				// and only the first file's folder is written; if every item is a folder, the
				// result is an empty string.
				for (int i = 0; i < list.Count; i++)
				{
					DownloadItemViewModel target = list[i] as DownloadItemViewModel;
					if (target is not null && !target.IsDirectory)
					{
						if (multiSelectedPath.Length == 0)
						{
							multiSelectedPath.Append(System.IO.Path.GetDirectoryName(target.FilePath));
						}
						multiSelectedPath.Append("?");
						multiSelectedPath.Append(System.IO.Path.GetFileName(target.FilePath));
					}
				}
				Logger.Instance.WriteInfoLog("Selected file: " + multiSelectedPath.ToString());

				return multiSelectedPath.ToString();
			}

			Logger.Instance.WriteInfoLog("Selected file: " + selItemPath);

			return selItemPath;
		}

		/// <summary>
		/// The save-dialog hook's reply is the current download folder.
		/// </summary>
		private static string HookIFileSaveDialogShow()
		{
			var info = GrobalSettingInfo.GetInstance();
			return info.DownloadDir;
		}



		/// <summary>
		/// The window notice is posted asynchronously and the download folder is returned as the
		/// reply straight away.
		/// </summary>
		private static string HookIFilePrintDialogShow(string filename)
		{
			var info = GrobalSettingInfo.GetInstance();

			Current.Dispatcher.BeginInvoke(new Action(() =>
			{
				if (App.Current.MainWindow is SSBProMainWindow _SSBProMainWindow)
				{
					_SSBProMainWindow.ShowPrintFileNotify(filename);
				}
			}));
			return info.DownloadDir;

		}


		/// <summary>
		/// Does nothing unless the main window is an SSBProMainWindow. A minimized window is
		/// restored first, because Activate alone does not restore it; then it is activated both
		/// through WPF and through SysUtil using the native handle.
		/// </summary>
		private static void ActivateMainWindow()
		{
			if (System.Windows.Application.Current.MainWindow is not SSBProMainWindow mainWindow)
				return;

			if (mainWindow.WindowState == WindowState.Minimized)
			{
				mainWindow.WindowState = WindowState.Normal;
			}

			mainWindow.Activate();
			SysUtil.ActiveWindow(new System.Windows.Interop.WindowInteropHelper(mainWindow).Handle);
		}

		/// <summary>
		/// Runs on a pool thread. StoreLogDays of zero or less turns logging off and deletes the
		/// whole log folder. Otherwise subfolders named yyyyMMdd dated on or before today minus
		/// that many days are deleted: with 7, a folder dated 7 days ago goes and one dated 6 days
		/// ago stays.
		/// </summary>
		private void DeleteLog()
		{
			var days = FenvaNia.Properties.Settings.Default.StoreLogDays;
			if (days <= 0)
			{
				Logger.isOutLog = false;
				SysUtil.DeleteDirectory(GrobalInfo.LogDirPath);
				return;
			}

			if (String.IsNullOrEmpty(GrobalInfo.LogDirPath) == false && Directory.Exists(GrobalInfo.LogDirPath))
			{
				var currentTime = System.DateTime.Now.Date;
				var limitLogDay = currentTime.AddDays(-1 * days);

				var logDirArr = Directory.GetDirectories(GrobalInfo.LogDirPath);
				foreach (var logDir in logDirArr)
				{
					System.DateTime logDirTime = System.DateTime.Now;
					// Folders whose names do not parse exactly as yyyyMMdd are left alone, and a
					// failed delete is ignored so the remaining folders are still checked.
					if (System.DateTime.TryParseExact(System.IO.Path.GetFileName(logDir), "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out logDirTime))
					{
						if ((logDirTime.Date - limitLogDay).TotalMilliseconds <= 0)
						{
							try
							{
								Directory.Delete(logDir, true);
							}
							catch { }
						}
					}
				}
			}
		}

		private static void OnAccessKeyPressed(object sender, AccessKeyPressedEventArgs e)
		{

		}

		/// <summary>
		/// Passes this process's PID to the wrapper and returns the negation of its result; exists
		/// comes straight from the wrapper. Exceptions are rethrown to OnStartup, which reports
		/// them with suffix [2].
		/// </summary>
		private bool CheckParent(out bool exists)
		{
			bool ret = false;
			exists = false;
			try
			{
				Process pro = Process.GetCurrentProcess();
				if (pro != null)
				{
					int pid = pro.Id;
					ret = TrayPluginWrapper.UnderSandboxTree((uint)pid, out exists, 30000);
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return !ret;
		}

		/// <summary>
		/// SSG
		/// </summary>
		/// <param name="ssgList"></param>
		private void SetSsgConfigFile(List<TrayPluginWrapper.SecureGatewayInfo> ssgList)
		{
			// Keeps the XML server list in line with the driver's list in four steps. It creates
			// an empty file if none exists, then loads the file. It drops entries the driver no
			// longer reports, along with their data folders, and then adds or updates driver
			// entries. Last it writes the list back. Servers are matched by ServerAddress,
			// ignoring case.
			try
			{
				// SSG定義ファイルがなければ作る
				if (!File.Exists(GrobalInfo.SSGConfigDataPath))
				{
					var serializer = new XmlSerializer(typeof(List<SSGConfig>));
					using (FileStream fs = new FileStream(GrobalInfo.SSGConfigDataPath, FileMode.Create, FileAccess.ReadWrite))
					{
						serializer.Serialize(fs, new List<SSGConfig>());
						fs.Close();
					}
					serializer = null;
				}
			}
			catch (Exception ex)
			{
				logger.WriteErrorLog("SSG Setting File CreateNew failed.[{0}]", ex.Message);
			}
			List<SSGConfig> list = new List<SSGConfig>();
			try
			{
				// SSG定義ファイルの情報取得
				var deserializer = new XmlSerializer(typeof(List<SSGConfig>));
				using (FileStream fs = new FileStream(GrobalInfo.SSGConfigDataPath, FileMode.Open))
				{
					// If loading fails the list stays empty, so every driver server is added again
					// below with a new DirectoryName.
					list = (List<SSGConfig>)deserializer.Deserialize(fs);
					fs.Close();
				}
			}
			catch (Exception ex)
			{
				logger.WriteErrorLog(ex.Message);
				logger.WriteErrorLog(ex.StackTrace);
			}

			// ファイルからリストの削除
			for (int i = list.Count - 1; i >= 0; i--)
			{
				// Walks backwards so RemoveAt does not shift entries not yet visited. A missing
				// match comes back as the default element, whose empty ServerAddress marks the
				// entry as gone.
				var item = ssgList.FirstOrDefault(p => string.Compare(p.ServerAddress, list[i].ServerAddress, true) == 0);

				if (String.IsNullOrEmpty(item.ServerAddress))
				{
					// 削除されていたら、定義ファイルから消す
					var path = System.IO.Path.Combine(GrobalInfo.SsgDirPath, list[i].DirectoryName);
					logger.WriteWarnLog("list not found.{0}", list[i].ServerAddress);
					logger.WriteWarnLog("Delete dir:{0}[{1}]", path, Directory.Exists(path).ToString());
					if (Directory.Exists(path))
					{
						try
						{
							SysUtil.DeleteDirectory(path);
						}
						catch (Exception ex)
						{
							logger.WriteErrorLog(ex.Message);
							logger.WriteErrorLog(ex.StackTrace);
						}
					}
					try
					{
						list.RemoveAt(i);
					}
					catch (Exception ex)
					{
						logger.WriteErrorLog(ex.Message);
						logger.WriteErrorLog(ex.StackTrace);
					}
				}
			}

			// ドライバーから分かる情報をSSG定義ファイルに書く
			foreach (var item in ssgList)
			{
				// New entries get a DirectoryName from the current time formatted with
				// SysUtil.FORMAT_YEARtoMILISEC; existing entries keep theirs, so a server's data
				// folder stays the same across runs while its other fields are refreshed from the
				// driver.
				var findSSG = list.FirstOrDefault(p => string.Compare(p.ServerAddress, item.ServerAddress, true) == 0);
				if (findSSG == null)
				{
					findSSG = new SSGConfig();
					findSSG.IsSelected = item.IsLastUsed;
					findSSG.ServerAddress = item.ServerAddress;
					findSSG.ServerAlias = item.ServerAddress;
					findSSG.ServerPort = item.ServerPort.ToString();
					findSSG.ClientCertName = item.CertificateName;
					findSSG.ClientCertSerialNo = item.SerialNumber;
					findSSG.UseTlsVersion = item.TLSVersion;
					findSSG.DirectoryName = System.DateTime.Now.ToString(SysUtil.FORMAT_YEARtoMILISEC);

					list.Add(findSSG);
				}
				else
				{
					findSSG.IsSelected = item.IsLastUsed;
					findSSG.ServerAddress = item.ServerAddress;
					findSSG.ServerAlias = item.ServerAddress;
					findSSG.ServerPort = item.ServerPort.ToString();
					findSSG.ClientCertName = item.CertificateName;
					findSSG.ClientCertSerialNo = item.SerialNumber;
					findSSG.UseTlsVersion = item.TLSVersion;
				}
				// These flags are only ever set to true here and never cleared, so a stored true
				// stays even if the driver later reports no account or certificate.
				if (!string.IsNullOrEmpty(item.AccountName))
				{
					findSSG.IsUserAuth = true;
				}
				if (!string.IsNullOrEmpty(item.CertificateName))
				{
					findSSG.IsClientCertAuth = true;
				}
			}

			try
			{
				// FileMode.Create truncates the existing file, so the written list fully replaces
				// the earlier contents.
				using (FileStream fs = new FileStream(GrobalInfo.SSGConfigDataPath, FileMode.Create))
				{
					var serializer = new XmlSerializer(typeof(List<SSGConfig>));
					serializer.Serialize(fs, list);
					fs.Close();
				}
			}
			catch (Exception ex)
			{
				logger.WriteErrorLog(ex.Message);
				logger.WriteErrorLog(ex.StackTrace);
			}
		}

		//  IHVからのドキュメント
		//	ディレクトリ作成はSSB側で行っているが　権限が足りないために作成失敗を検知した場合、IHV側でディレクトリを作成する必要があります。
		private static void EnsureDirectory(String path)
		{
			// Creates missing parent folders too, does nothing if the folder exists, and lets
			// failures propagate to OnStartup, where they are fatal.
			Directory.CreateDirectory(path);
		}


		//  IHVからのドキュメント
		//	ディレクトリ作成はSSB側で行っているが　権限が足りないために作成失敗を検知した場合、IHV側でディレクトリを作成する必要があります。※すべてのユーザーが読み取り/書き込み/実行権限を持つように設定
		private static void EnsureDirectoryWithWorldFullControl(String path)
		{
			// The Everyone rule is applied only to a folder this call creates; a folder that
			// already exists keeps its ACL. The rule grants full control and is inherited by
			// subfolders and files, and SetAccessRule replaces any existing allow rule for that
			// SID.
			if (Directory.Exists(path) == true) return;

			Directory.CreateDirectory(path);
			var ws = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null);
			FileSystemAccessRule accessRule = new FileSystemAccessRule(
				 ws,
				 FileSystemRights.FullControl,
				 InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
				 PropagationFlags.None,
				 AccessControlType.Allow);

			var directorySecurity = System.IO.Directory.GetAccessControl(path);
			directorySecurity.SetAccessRule(accessRule);
			System.IO.Directory.SetAccessControl(path, directorySecurity);
		}

		private async Task<(string, string)> ResolveDownloadDirectoryAsync()
		{
			// Runs the native calls on a pool thread. The raw path is converted into a buffer of
			// 1024 characters, and both forms are returned as (raw, normalised).
			return await Task.Run(() =>
			{
				logger.WriteInfoLog("DownloadPath: FileManager_GetSSBDownloadPath start.");

				var downloadDirRaw = TrayPluginWrapper.FileManager_GetSSBDownloadPath();

				StringBuilder normalPath = new StringBuilder(1024);
				TrayPluginWrapper.TRAYPLUGIN_ConvertFilePathToNormal(downloadDirRaw, normalPath, 1024);

				string normalized = normalPath.ToString();

				logger.WriteInfoLog("DownloadPath: done.");

				return (downloadDirRaw, normalized);
			});
		}

		public void EnterCloseOrder()
		{
			// Re-entry after a successful wait returns at once. The wait lasts up to 10 seconds;
			// on timeout the flag stays false, but the mutex object is kept so ExitCloseOrder can
			// dispose it.
			if (_hasCloseOrderMutex) return;

			_closeOrderMutex = new Mutex(false, CloseOrderMutexName);
			try
			{
				_hasCloseOrderMutex = _closeOrderMutex.WaitOne(TimeSpan.FromSeconds(10));
			}
			catch (AbandonedMutexException)
			{
				// WaitOne throws AbandonedMutexException when the previous owner ended without
				// releasing; ownership still passes to this thread, so it is recorded as held.
				_hasCloseOrderMutex = true;
			}
		}

		public void ExitCloseOrder()
		{
			// Releases only an owned mutex, then always disposes and clears it, so a second call
			// finds nothing left to do.
			if (_hasCloseOrderMutex && _closeOrderMutex != null)
			{
				_closeOrderMutex.ReleaseMutex();
			}
			_hasCloseOrderMutex = false;

			if (_closeOrderMutex != null)
			{
				_closeOrderMutex.Dispose();
				_closeOrderMutex = null;
			}
		}

		public bool TryEnterCloseConfirm()
		{
			// Non-blocking: a zero timeout returns false immediately while another process owns
			// the mutex. If this instance already holds it, the method returns true without
			// waiting again.
			if (_hasCloseConfirmMutex) return true;

			_closeConfirmMutex = new Mutex(false, CloseConfirmMutexName);
			try
			{
				_hasCloseConfirmMutex = _closeConfirmMutex.WaitOne(0);
				return _hasCloseConfirmMutex;
			}
			catch (AbandonedMutexException)
			{
				_hasCloseConfirmMutex = true;
				return true;
			}
		}

		public void ExitCloseConfirm()
		{
			// Same pattern as ExitCloseOrder: release only if owned, then dispose and clear
			// whatever handle exists.
			if (_hasCloseConfirmMutex && _closeConfirmMutex != null)
			{
				_closeConfirmMutex.ReleaseMutex();
			}
			_hasCloseConfirmMutex = false;

			if (_closeConfirmMutex != null)
			{
				_closeConfirmMutex.Dispose();
				_closeConfirmMutex = null;
			}
		}

		// 現在のプロセスを除く最新のSSB2プロセスにメッセージを送信
		private static bool TrySendToLastProcess(string message)
		{
			// Tries peers with this process's name, newest start time first. A peer whose
			// StartTime cannot be read is given DateTime.MinValue and tried last. Returns true at
			// the first peer that accepts the message and false when none do; the server's reply
			// is not read.
			int currentPid = Process.GetCurrentProcess().Id;
			var encoding = new UnicodeEncoding(false, false);

			// 現在のプロセス除外 → 起動時刻が新しいプロセスを優先
			var processes = Process.GetProcessesByName(ProcessName)
				.Where(p => p.Id != currentPid)
				.OrderByDescending(p =>
				{
					try { return p.StartTime; }
					catch { return DateTime.MinValue; }
				})
				.ToArray();

			foreach (var p in processes)
			{
				string targetPipeName = string.Format("{0}-{1}", "SecureBrowserPro-64B368B1-51C7-40FC-BEAF-01422B0D391B", p.Id);
				try
				{
					using (var client = new NamedPipeClientStream(".", targetPipeName, PipeDirection.InOut))
					{
						// Waits up to 1000 ms for the peer's pipe; a timeout or any write error
						// moves on to the next process.
						client.Connect(1000);
						byte[] data = encoding.GetBytes(message);
						client.Write(data, 0, data.Length);
						client.WaitForPipeDrain();
						return true;
					}
				}
				catch
				{
					continue;
				}
			}

			return false;
		}
	}
}

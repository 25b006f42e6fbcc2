/*
 * Sets up and starts the WPF login application: it clears a compatibility-layer environment
 * variable, sets a default window font and configures the shared logger before startup. On startup
 * it claims a machine-wide named mutex so only one instance runs, parses options, and checks the
 * account and integrity level, relaunching itself at medium level when running high. Errors from
 * those checks are passed as a state object to the view service instead of ending the process. The
 * mutex handle is shared between the check, the relaunch path and exit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using CsCore;
using CsCore.Properties;
using CsCore.Sandbox;
using OneGateLoginView;
using OneGateLoginView.View;
using Logger = WpfCommonLib.Logger;
using TrayPlugin = WpfCommonLib.TrayPluginWrapper;

namespace OneGateLogin {
  /// <summary>
  /// App.xaml の相互作用ロジック
  /// </summary>
  public partial class App : Application {
    private Mutex mutex;
    /// <summary>
    /// Exit code used only when another instance already holds the mutex.
    /// </summary>
    private int EXIT_ALREADY_EXISTS = -1;
    /// <summary>
    /// Messages from the constructor are kept here because they are not written to the logger until
    /// Application_Startup runs.
    /// </summary>
    private readonly List<string> _compatLayerLogs = new List<string>();

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public App () {
      try {
        // Removes the variable from this process's environment only. A failure is recorded as an
        // error message rather than stopping the constructor.
        if (Environment.GetEnvironmentVariable("__COMPAT_LAYER") != null) {
          Environment.SetEnvironmentVariable("__COMPAT_LAYER", null);
          _compatLayerLogs.Add("[INFO] __COMPAT_LAYER removed.");
        }
      } catch (Exception ex) {
        _compatLayerLogs.Add("[ERROR] __COMPAT_LAYER: " + ex.Message);
      }
      ChangeDefaultFont();
      InitLogger();
    }

    public void InitLogger() {
      Logger.logDir = Path.Combine(Env.GetLocalAppDataDir(), "LOG");
      Logger.logFile = "SandBoxMain.exe.log";
      Logger.maxLogAge = 60;
      Logger.queueSize = 1;
      // queueSize 1 together with UseSandBoxLog configures the shared static Logger, which every
      // later WriteDebugLog call uses.
      Logger.Instance.UseSandBoxLog = true;
    }

    // true:を継続 false:中断
    private bool ValidateAccountAndIL(StartupEventArgs e) {
      uint sid = (uint)Process.GetCurrentProcess().SessionId;
      Logger.Instance.WriteDebugLog($"sessionId:{sid}");
      bool isBuiltIn = false;
      // The wrapper's true return is treated as a failed call and raised as SandBoxAPIError.
      // Built-in accounts are rejected with a localized message.
      if (TrayPlugin.IsBuiltInAccount(sid, out isBuiltIn)) {
        Logger.Instance.WriteDebugLog("Failed to IsBuiltInAccount");
        throw new SandBoxAPIError();
      }
      if (isBuiltIn) {
        throw new Exception(CsCore.Properties.Resources.RsStrMsgAdminOrGuestNotAbleToLaunchSecureBrowser);
      }
      bool ILisHigh = false; // false:Medium true:High
      if (TrayPlugin.ILIsHigh((uint)Process.GetCurrentProcess().Id, out ILisHigh)) {
        Logger.Instance.WriteDebugLog("Failed to ILIsHigh");
        throw new SandBoxAPIError();
      }
      if (!ILisHigh) { // continue
        return true;
      } else { // Medium to High process
        Logger.Instance.WriteDebugLog("launching SecorBrowser.exe as Medium for UAC 10533");
        try {
          // Releases this instance's handle to the single-instance mutex before the relaunch.
          // Errors, including a mutex that was never created, are ignored.
          mutex.Close();
        } catch { }
        string AppFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        string SecureBrowserPath = Path.Combine(AppFolder, "SecureBrowser.exe");
        StringBuilder args = new StringBuilder();
        args.Append($"\"{SecureBrowserPath}\"");
        if (e.Args.Length > 0) {
          args.Append(" ");
          // Each original argument is re-quoted so that the relaunched command line splits back
          // into the same arguments.
          args.Append(String.Join(" ", e.Args.Select(QuoteArgument)));
        }
        uint err = TrayPlugin.RunProgram_Medium(args.ToString());
        if (err != 0) {
          var ex = new Win32Exception((int)err);
          Logger.Instance.WriteDebugLog($"Failed to RunProgram_Medium.error:{err} {ex.Message}");
          throw ex;
        }
        // False tells Application_Startup to shut down this high-level instance.
        return false;  // warlk-around
      }
    }

    private static string QuoteArgument(string arg) {
      // An empty argument falls through and becomes "" so it is not lost.
      if (arg.Length > 0 && arg.IndexOfAny(new[] { ' ', '\t', '"' }) < 0) {
        return arg;
      }
      var quoted = new StringBuilder("\"");
      int backslashes = 0;
      foreach (char ch in arg) {
        if (ch == '\\') {
          backslashes++;
          continue;
        }
        // Backslashes are literal unless a quote follows. Before a quote they are doubled, plus
        // one more to escape it, so say "hi" becomes "say \"hi\"".
        quoted.Append('\\', ch == '"' ? backslashes * 2 + 1 : backslashes);
        quoted.Append(ch);
        backslashes = 0;
      }
      // Trailing backslashes are doubled so the closing quote stays unescaped. For example, a b\
      // becomes "a b\\".
      quoted.Append('\\', backslashes * 2).Append('"');
      return quoted.ToString();
    }

    private bool IsAlreadyRunning() {
      try {
        // A Global\ name is shared across sessions. Access denied means another user created it.
        mutex = new Mutex(false, @"Global\LoginProcess-{B25073BC-CE90-4C80-A07F-10FA62AAF302}");
      } catch (UnauthorizedAccessException) {
        // 他のユーザーが起動
        throw new SandBoxUnavailableError(CsCore.Properties.Resources.RsStrMsgErrAnotherUserRunsSandboxMain);
      }
      // https://msdn.microsoft.com/ja-jp/library/system.threading.mutex(v=vs.110).aspx
      // 既定のグローバル名前空間での単一インスタンスアプリケーション用のMutexの使用
      // 次のコードは、グローバル名前空間で名前付き Mutex オブジェクトを
      // 作成し、クライアントコンピューターの現在の Windows セッションで
      // アプリケーションが既に実行されているかどうかを確認します。
      // この関数は、コンピューターにインストールされているアプリケーションの
      // インスタンスが1つだけ常に実行するように強制する場合に使用できます。
      // このコードの例を実行するには、Mutex クラスのクラス概要で
      // 提供されているコードの最後の手順を参照してください。
      if (!mutex.WaitOne(0, false)) {
        // When the mutex is held elsewhere, the browser process is brought forward if it exists,
        // otherwise the login process is.
        if (BrowserProcessUtil.Exsits()) {
          BrowserProcessUtil.Activate();
        } else {
          LoginProcessUtil.Activate();
        }
        return true;
      }
      return false;
    }
    private void Application_Startup(object sender, StartupEventArgs e) {
      try {
        Logger.Instance.WriteDebugLog("--- Application_Startup ---");
        Logger.Instance.WriteDebugLog("UserName:{0}", Environment.UserName);
        Logger.Instance.WriteDebugLog("MachineName:{0}", Environment.MachineName);

        // flush compat-layer logs
        foreach (var m in _compatLayerLogs) {
          if (m.StartsWith("[INFO]"))
            Logger.Instance.WriteInfoLog(m);
          else if (m.StartsWith("[WARN]"))
            Logger.Instance.WriteWarnLog(m);
          else
            Logger.Instance.WriteErrorLog(m);
        }
        _compatLayerLogs.Clear();

        // Any exception from the duplicate check, option parsing or validation is kept here and
        // passed to ConfigureService so the window can report it.
        Exception SandBoxState = null;
        Options options = null;
        try {
          if (IsAlreadyRunning()) {
            // 多重起動
            Shutdown(EXIT_ALREADY_EXISTS); //exit with -1
            return;
          }
          options = Options.ParseAndLoad(e.Args);
          if (!ValidateAccountAndIL(e)) {
            //for medium to high 
            Shutdown();
            return;
          }
        } catch (Exception ex) {
          SandBoxState = ex;
        }
        // 何かしらのエラーが起きるとoptionsはnullになる
        // この後でServiceにオブジェクトが渡され初めて0じゃなくなる
        if (options == null) {
          // Falls back to default options when parsing failed or threw.
          options = new Options();
        }
        if (options.ClearCert) {
          // 1度DBに書いたらアプリケーションが終了するまでClearCertの有無に
          // かかわらずDBのZClientCertはクリアされているはずなので、
          // DBクリアをクロームが起動する前に一度やればよいが、
          // 念のため、ここでもClearSelectedCert()をやっておく。
          // BrowserFormInitMainでもやっているがあちらは変更を検知してクリアしている
          var setting = new SettingDatabase();
          setting.ClearSelectedCert();
        }
        Logger.Instance.WriteDebugLog("CacheDir:{0}", options.CacheDir);
        // Debug mode is forced off whatever the parsed options say.
        options.IsDebugMode = false;
        OneGateLoginView.Main.ConfigureService(options, SandBoxState);
        System.Windows.Window win = new MainWindow();
        win.Show();
      } catch (Exception ex) {
        Logger.Instance.WriteDebugLog("An error has occurred. " + ex.ToString());
        // Errors outside the inner block are only logged, then the application shuts down.
        Shutdown();
      }
    }

    private void Application_Exit(object sender, ExitEventArgs e) {
      // The mutex is null when startup failed before IsAlreadyRunning created it.
      if (this.mutex != null) {
        this.mutex.Dispose();
      }
      Logger.Instance.WriteDebugLog($"--- Application_Exit ---");
    }

    private void ChangeDefaultFont() {
      try {
        var FontFamily = new System.Windows.Media.FontFamily("Meiryo UI");
        var FontStyle = new Style(typeof(System.Windows.Window));
        FontStyle.Setters.Add(new Setter(System.Windows.Controls.Control.FontFamilyProperty, FontFamily));
        // Overrides the default Style of the Window type so that windows without their own Style
        // get this font. Any failure leaves the system font in place.
        FrameworkElement.StyleProperty.OverrideMetadata(typeof(System.Windows.Window), new FrameworkPropertyMetadata(FontStyle));
      } catch {
      }
    }
  }
}

namespace CsCore {
  /// <summary>
  /// The browser process (SecureBrowserII) of this session.
  /// </summary>
  public static class BrowserProcessUtil {
    private const string ProcessName = "SecureBrowserII";

    public static bool Exsits() {
      return SessionProcess.Find(ProcessName).Length > 0;
    }

    public static void Activate() {
      SessionProcess.Activate(ProcessName);
    }
  }
}

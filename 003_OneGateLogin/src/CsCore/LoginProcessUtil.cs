namespace CsCore {
  /// <summary>
  /// The login process (SecureBrowser) of this session.
  /// </summary>
  public static class LoginProcessUtil {
    private const string ProcessName = "SecureBrowser";

    public static void Activate() {
      SessionProcess.Activate(ProcessName);
    }
  }
}

using System;

namespace CsCore {
  /// <summary>
  /// Start options from the command line: /clearcert and /cachedir=PATH. The prefix may be
  /// '/', '-' or '--' and names are case-insensitive; other arguments are ignored.
  /// </summary>
  public class Options {
    public bool ClearCert { get; set; }
    public string CacheDir { get; set; }
    public bool IsDebugMode { get; set; }

    public static Options ParseAndLoad(string[] args) {
      var options = new Options();
      foreach (string arg in args) {
        string name = arg.TrimStart('/', '-');
        string value = null;
        int eq = name.IndexOf('=');
        if (eq >= 0) {
          value = name.Substring(eq + 1);
          name = name.Substring(0, eq);
        }
        if (string.Equals(name, "clearcert", StringComparison.OrdinalIgnoreCase)) {
          options.ClearCert = true;
        } else if (string.Equals(name, "cachedir", StringComparison.OrdinalIgnoreCase) && value != null) {
          options.CacheDir = value;
        }
      }
      return options;
    }
  }
}

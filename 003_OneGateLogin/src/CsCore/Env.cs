using System;
using System.IO;

namespace CsCore {
  public static class Env {
    /// <summary>
    /// The product's folder under the user's local application data.
    /// </summary>
    public static string GetLocalAppDataDir() {
      return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Talvora", "SecureBrowser Pro");
    }
  }
}

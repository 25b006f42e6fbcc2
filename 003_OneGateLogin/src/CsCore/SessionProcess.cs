using System;
using System.Diagnostics;
using System.Linq;
using WpfCommonLib;

namespace CsCore {
  /// <summary>
  /// Finds another process of this Windows session by name and brings its main window to the front.
  /// </summary>
  internal static class SessionProcess {
    /// <summary>
    /// Processes of that name in the current session, the current process left out.
    /// </summary>
    public static Process[] Find(string processName) {
      using (Process current = Process.GetCurrentProcess()) {
        int sessionId = current.SessionId;
        int id = current.Id;
        return Process.GetProcessesByName(processName).Where(p => p.Id != id && p.SessionId == sessionId).ToArray();
      }
    }

    /// <summary>
    /// Brings the first main window among the processes to the front, restored when minimized.
    /// </summary>
    public static void Activate(string processName) {
      Process target = Find(processName).FirstOrDefault(p => p.MainWindowHandle != IntPtr.Zero);
      if (target == null) {
        return;
      }
      SysUtil.ActiveWindow(target.MainWindowHandle);
    }
  }
}

using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace CsCore {
  /// <summary>
  /// Finds another process of this Windows session by name and brings its main window to the front.
  /// </summary>
  internal static class SessionProcess {
    private const int SW_RESTORE = 9;

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);
    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
    [DllImport("user32.dll")]
    private static extern bool IsIconic(IntPtr hWnd);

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
      IntPtr hWnd = target.MainWindowHandle;
      if (IsIconic(hWnd)) {
        ShowWindow(hWnd, SW_RESTORE);
      }
      SetForegroundWindow(hWnd);
    }
  }
}

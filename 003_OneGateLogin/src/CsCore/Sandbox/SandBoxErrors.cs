using System;

namespace CsCore.Sandbox {
  /// <summary>
  /// A call into the sandbox's native API (TrayPlugin) failed.
  /// </summary>
  public class SandBoxAPIError : Exception {
    public SandBoxAPIError() : base("A sandbox API call failed.") {
    }
  }

  /// <summary>
  /// The sandbox cannot be used by this user, e.g. while another user runs it.
  /// </summary>
  public class SandBoxUnavailableError : Exception {
    public SandBoxUnavailableError(string message) : base(message) {
    }
  }
}

using System;
using CsCore;

namespace OneGateLoginView {
  /// <summary>
  /// Holds what the start code hands to the login view before its window is created.
  /// </summary>
  public static class Main {
    /// <summary>
    /// The error met while starting, or null when the start went well.
    /// </summary>
    public static Exception SandBoxState { get; private set; }

    public static void ConfigureService(Options options, Exception sandBoxState) {
      SandBoxState = sandBoxState;
    }
  }
}

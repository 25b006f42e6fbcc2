// Stand-in for the launcher's sign-in screen, which is not in these sources: this window only
// shows the startup error handed to Main.ConfigureService. It neither signs in nor starts the browser.
using System.Windows;

namespace OneGateLoginView.View {
  /// <summary>
  /// The login window: shows the startup error handed to Main.ConfigureService, if any.
  /// </summary>
  public partial class MainWindow : Window {
    public MainWindow() {
      InitializeComponent();
      if (Main.SandBoxState != null) {
        StateText.Text = Main.SandBoxState.Message;
      }
    }
  }
}

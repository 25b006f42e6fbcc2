using System.Data.SQLite;
using System.IO;

namespace CsCore {
  /// <summary>
  /// The user's settings database (Setting.db in the local application data folder).
  /// </summary>
  public class SettingDatabase {
    /// <summary>
    /// Clears the client certificate selected for the browser (ZClientCert).
    /// </summary>
    public void ClearSelectedCert() {
      string dir = Env.GetLocalAppDataDir();
      Directory.CreateDirectory(dir);
      var builder = new SQLiteConnectionStringBuilder { DataSource = Path.Combine(dir, "Setting.db") };
      using (var connection = new SQLiteConnection(builder.ConnectionString)) {
        connection.Open();
        using (var cmd = connection.CreateCommand()) {
          cmd.CommandText = "CREATE TABLE IF NOT EXISTS Setting(ZClientCert TEXT)";
          cmd.ExecuteNonQuery();
          cmd.CommandText = "UPDATE Setting SET ZClientCert = NULL";
          cmd.ExecuteNonQuery();
        }
      }
    }
  }
}

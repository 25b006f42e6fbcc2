/*
 * Stores WebView2 permission decisions in a SQLite table keyed by page URL, with one integer
 * column per permission kind. The constructor only builds the connection string. InitTables
 * creates the table lazily on the first GetPermission or SetPermission call. Each of those calls
 * opens the connection, runs its commands and closes it again in a finally block. GetColumnName
 * turns a permission kind into a column name, and SetPermission chooses UPDATE or INSERT after
 * checking whether a row for the URL exists.
 */
using System;
using System.Data.SQLite;
using Microsoft.Web.WebView2.Core;

namespace WpfCommonLib
{
    public class PermissionDatabase : IDisposable
    {
        private bool m_inited = false;
        private bool m_Disposed  = false;
        private SQLiteConnection m_connection = null;

        /// <summary>
        /// Nothing touches the disk here. The database file is first opened on the first Open call.
        /// </summary>
        public PermissionDatabase(string path)
        {
            m_connection = new SQLiteConnection();
            m_connection.ConnectionString = new SQLiteConnectionStringBuilder()
            {
                DataSource = path
            }.ConnectionString;
        }

        ~PermissionDatabase()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Repeated calls do nothing because of m_Disposed. The connection is disposed only on the
        /// explicit Dispose path, not from the finalizer, where it may already have been finalized.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(!m_Disposed)
            {
                if(disposing)
                {
                    if(null != m_connection)
                    {
                        m_connection.Dispose();
                    }
                }
                m_Disposed = true;
            }

        }

        public CoreWebView2PermissionState GetPermission(string pageUrl, CoreWebView2PermissionKind kind)
        {
            if (false == InitTables())
            {
                return CoreWebView2PermissionState.Default;
            }

            Uri uri = new Uri(pageUrl);
            string columnName = GetColumnName(kind);

            m_connection.Open();
            try
            {
                var cmd = m_connection.CreateCommand();
                // A column name cannot be a SQL parameter, so it is spliced in from
                // GetColumnName's fixed list, while the URL goes through @url.
                cmd.CommandText = "SELECT " + columnName + " FROM Permissions WHERE Url=@url ";
                cmd.Parameters.AddWithValue("@url", uri.ToString());

                // 返回值
                CoreWebView2PermissionState state = CoreWebView2PermissionState.Default;
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        var value = reader[GetColumnName(kind)];
                        // The stored integer is cast straight to the enum. If the row was created
                        // for another kind, this column still holds DEFAULT 0, which is
                        // CoreWebView2PermissionState.Default. When no row exists at all, Default
                        // is also returned.
                        state = (CoreWebView2PermissionState)Convert.ToInt32(value);
                    }
                }

                return state;
            }
            finally
            {
                m_connection.Close();
            }
        }

        public bool SetPermission(string pageUrl, CoreWebView2PermissionKind kind, CoreWebView2PermissionState state)
        {
            if (false == InitTables())
            {
                return false;
            }

            // Opened here rather than in the helpers, so PermissionExists and the following UPDATE
            // or INSERT share one open connection.
            m_connection.Open();

            bool store_result = false;
            try
            {
                // Existence is checked per URL, not per kind. If the URL already has a row for any
                // kind, only this kind's column in that row is updated, so one row accumulates
                // every kind for that URL.
                if (PermissionExists(pageUrl, kind))
                {
                    store_result = UpdatePermission(pageUrl, kind, state);
                }
                else
                {
                    store_result = InsertPermission(pageUrl, kind, state);
                }
            }
            finally
            {
                m_connection.Close();
            }

            return store_result;
        }

        private bool InitTables()
        {
            // m_inited is set only after CREATE succeeds, so a first attempt that throws is
            // retried on the next call. IF NOT EXISTS keeps an existing table and its data.
            if (m_inited) return true;

            m_connection.Open();
            try
            {
                string createTableSql = "CREATE TABLE IF NOT EXISTS Permissions(Id INTEGER PRIMARY KEY,Url LONGVARCHAR NOT NULL,Unknown INTEGER DEFAULT 0,Microphone INTEGER DEFAULT 0,Camera INTEGER DEFAULT 0,Geolocation INTEGER DEFAULT 0,Notifications INTEGER DEFAULT 0,GenericSensors INTEGER DEFAULT 0,Clipboard INTEGER DEFAULT 0)";

                SQLiteCommand cmd = m_connection.CreateCommand();
                cmd.CommandText = createTableSql;
                cmd.ExecuteNonQuery();
            }
            finally
            {
                m_connection.Close();
            }

            m_inited = true;

            return true;
        }

        private string GetColumnName(CoreWebView2PermissionKind kind)
        {
            switch (kind)
            {
                case CoreWebView2PermissionKind.Microphone: return "Microphone";
                case CoreWebView2PermissionKind.Camera: return "Camera";
                case CoreWebView2PermissionKind.Geolocation: return "Geolocation";
                case CoreWebView2PermissionKind.Notifications: return "Notifications";
                // OtherSensors is stored in the GenericSensors column; below it, ClipboardRead is
                // stored in Clipboard.
                case CoreWebView2PermissionKind.OtherSensors: return "GenericSensors";
                case CoreWebView2PermissionKind.ClipboardRead: return "Clipboard";
                // Every other kind shares the Unknown column, so setting one such kind overwrites
                // the value that another of them reads back.
                default: return "Unknown";
            }
        }

        private bool PermissionExists(string pageUrl, CoreWebView2PermissionKind kind)
        {
            Uri uri = new Uri(pageUrl);
            string columnName = GetColumnName(kind);

            var cmd = m_connection.CreateCommand();
            cmd.CommandText = "SELECT " + columnName + " FROM Permissions WHERE Url=@url ";
            cmd.Parameters.AddWithValue("@url", uri.ToString());
            bool result = false;
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                if (reader.Read())
                {
                    result = true;
                }
            }

            return result;
        }
        private bool UpdatePermission(string pageUrl, CoreWebView2PermissionKind kind, CoreWebView2PermissionState state)
        {
            Uri uri = new Uri(pageUrl);

            string columnName = GetColumnName(kind);

            var cmd = m_connection.CreateCommand();
            // The UPDATE matches every row with this URL. Url has no UNIQUE constraint, so
            // SetPermission's existence check is what keeps rows from piling up per URL.
            cmd.CommandText = "UPDATE Permissions SET "+columnName+"=@value WHERE Url=@url ";
            cmd.Parameters.AddWithValue("@value", (Int32)state);
            cmd.Parameters.AddWithValue("@url", uri.ToString());
            cmd.ExecuteNonQuery();

            return true;
        }

        private bool InsertPermission(string pageUrl, CoreWebView2PermissionKind kind, CoreWebView2PermissionState state)
        {
            Uri uri = new Uri(pageUrl);

            string columnName = GetColumnName(kind);

            var cmd = m_connection.CreateCommand();
            // Only Url and the one column are given. The other kind columns take DEFAULT 0, the
            // Default state, until they are set later.
            cmd.CommandText = "INSERT INTO Permissions (Url, " + columnName + ") VALUES (@url, @value)";
            cmd.Parameters.AddWithValue("@value", (Int32)state);
            cmd.Parameters.AddWithValue("@url", uri.ToString());
            cmd.ExecuteNonQuery();

            return true;
        }
    }
}

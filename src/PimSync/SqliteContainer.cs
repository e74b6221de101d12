using System;
using SyncLibrary;
using System.IO;
using DesktopClientLib.Services;
using System.Diagnostics.CodeAnalysis;
using System.Data.SQLite;

namespace DeviceSync.PimSync
{
    /// <summary>
    /// Create sqlite Connection
    /// </summary>
    class SqliteContainer:IDisposable
    {
        #region fields
        private volatile SQLiteConnection sqliteConnection = null;
        private String dbFilePath = null;
        #endregion fields

        #region Methods
        public SQLiteConnection GetSqliteConnect()
        {
            if (sqliteConnection != null)
            {
                return sqliteConnection;
            }
            // Double-checked lock: only one thread creates and opens the temporary database.
            lock (this)
            {
                if (sqliteConnection == null)
                {
                    // The field is set only once the connection is open, so a thread that skips
                    // the lock never gets an unopened one.
                    SQLiteConnection connection = new SQLiteConnection();
                    // Example: a temporary file named tmpAB12.tmp becomes tmpAB12.db; the empty
                    // .tmp file created by GetTempFileName keeps the name taken until both are
                    // deleted.
                    dbFilePath = Path.GetTempFileName().Replace(".tmp", ".db");
                    connection.ConnectionString = "Data Source=\"" + dbFilePath + "\"";
                    connection.Open();
                    sqliteConnection = connection;
                }
            }

            return sqliteConnection;
        }

        private void DeleteDBFile()
        {
            if (dbFilePath != null)
            {
                try
                {
                    File.Delete(dbFilePath);
                    File.Delete(Path.ChangeExtension(dbFilePath, ".tmp"));
                }
                catch (IOException)
                {
                    //catch the exception here to make sure the delete sqlite database file error will not fail the app
                }
            }
        }

        ~SqliteContainer()
        {
            Dispose(false);
        }

        /// <summary>
        /// The finalizer path does nothing, so the connection closes and the file is deleted only
        /// through Dispose.
        /// </summary>
        void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                if (sqliteConnection != null)
                {
                    sqliteConnection.Close();
                    sqliteConnection = null;
                }
                DeleteDBFile();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion Methods
    }
}

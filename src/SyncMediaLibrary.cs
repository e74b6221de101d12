namespace DeviceSync
{
    using System;
    using System.Data.EntityClient;
    using System.Data.SQLite;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using File = System.IO.File;
    using System.Security;
    using System.Threading;
    using System.Windows;
    using System.Windows.Resources;
    using System.Windows.Threading;
    using Nero.Framework.MediaLibrary;
    using Nero.Framework.Toolkit;
    using System.Collections.Generic;

    /// <summary>
    /// Provides methods for interacting with the sync database.
    /// </summary>
    /// <threadsafety static="true" instance="false" />
    public class SyncMediaLibrary : DispatcherObject
    {
        /// <summary>
        /// Data store connection string. Has one string parameter, the path to the store file.
        /// </summary>
        private const string ConnectionStringTemplate =
            @"metadata=res://*/SyncMediaLibrary.csdl|res://*/SyncMediaLibrary.ssdl|res://*/SyncMediaLibrary.msl;provider=System.Data.SQLite;provider connection string='data source=""{0}"";cache size=16000'";

        /// <summary>
        /// Not referenced in this class; the schema script is read from the pack resource instead.
        /// </summary>
        private const string constSQLSourcePath = "../../DeviceSync/MediaSync/Resources/SyncDBScheme.sql";

        /// <summary>
        /// Contains the path of the database file.
        /// </summary>
        private readonly string dataStoreFilePath;

        /// <summary>
        /// Holds one context per thread; it is created lazily by the ActiveContext setter, so the
        /// static members that read it throw until a library has been constructed.
        /// </summary>
        private static Dictionary<Thread, SyncEntities> contextDictionary;

        /// <summary>
        /// Gets the data context.
        /// </summary>
        public SyncEntities SyncEntities { get; private set; }

        /// <summary>
        /// Has to be called when a thread is done with its library, otherwise a later
        /// SyncMediaLibrary constructed on the same thread throws (a failed construction calls it
        /// itself).
        /// </summary>
        internal static void RemoveCurrentThreadFromActiveContext()
        {
            Thread currentThread = Thread.CurrentThread;
            if (contextDictionary.ContainsKey(currentThread))
            {
                contextDictionary.Remove(currentThread);
            }
        }

        /// <summary>
        /// Gets the data context.
        /// </summary>
        public static SyncEntities ActiveContext
        {
            // Only the thread that constructed a library can read its context; any other thread
            // gets an InvalidOperationException.
            get
            {
                Thread currentThread = Thread.CurrentThread;
                if (!contextDictionary.ContainsKey(currentThread))
                {
                    throw new InvalidOperationException("Calling library from invalid thread!");
                }
                return contextDictionary[currentThread];
            }
            // The dictionary is not locked, so libraries must not be constructed on several
            // threads at once.
            private set
            {
                Thread currentThread = Thread.CurrentThread;
                if (contextDictionary == null)
                {
                    contextDictionary = new Dictionary<Thread, SyncEntities>();
                }
                // Only one library per thread: a second construction on the same thread throws.
                if (contextDictionary.ContainsKey(currentThread))
                {
                    throw new InvalidOperationException("Creating library from invalid thread!");
                }
                contextDictionary[currentThread] = value;
            }
        }

        /// <summary>
        /// Becomes part of the file name, for example "{prefix}.1.db", so changing it starts a
        /// fresh database file.
        /// </summary>
        private readonly String version = "1";
        /// <summary>
        /// Initializes a new instance of the <see cref="SyncMediaLibrary"/> class and loads the database.
        /// </summary>
        /// <param name="fileNamePrefix">The name prefix of the library files. The database filename will follow the format:<br /> "{prefix}.{version}.db".</param>
        /// <exception cref="SQLiteException">The database could not be opened or upgraded.</exception>
        public SyncMediaLibrary(string fileNamePrefix)
        {
            try
            {
                dataStoreFilePath = Path.Combine(MediaLibrary.LibraryFolder, fileNamePrefix + "." + version + ".db");
                SyncEntities = CreateObjectContext();

                // Registered before the upgrade; if the upgrade throws, the entry is removed
                // again below.
                ActiveContext = SyncEntities;

                UpgradeDatabase();
            }
            catch (SQLiteException ex)
            {
                Trace.TraceError("Fatal sync database error, will attempt to reset the database: " + ex.ToString());

                // The context and its connection are closed and this thread's entry dropped, so
                // that the file can be moved aside and a new library can be built on this thread.
                if (SyncEntities != null)
                {
                    RemoveCurrentThreadFromActiveContext();
                    Dispose();
                }

                // The broken file is moved aside so that the next construction creates a new
                // database, and the exception is still rethrown to the caller.
                ResetDatabase(dataStoreFilePath);

                throw;
            }
        }

        /// <summary>
        /// Renames the specified database file if it exists.
        /// </summary>
        /// <param name="path">The path.</param>
        private static void ResetDatabase(string path)
        {
            try
            {
                if (File.Exists(path) == true)
                {
                    // For example, "sync.1.db" becomes "sync.1.bk"; an older backup with that name
                    // is deleted first.
                    string newPath = Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + ".bk");

                    if (File.Exists(newPath) == true)
                    {
                        File.Delete(newPath);
                    }

                    File.Move(path, newPath);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("error renaming broken sync database: " + ex.ToString());
                // IO failures are only logged, so the original SQLite exception still reaches the
                // caller; other failures replace it.
                if (ex.IsIORelatedException() == false)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Saves the changes in the database.
        /// </summary>
        /// <remarks>
        /// Can only be used as a synchronous method.
        /// </remarks>
        public void Save()
        {
            // Throws if called from a thread other than the one that created this object.
            VerifyAccess();
            SyncEntities.SaveChanges();
        }

        /// <summary>
        /// Throws if called from a thread other than the one that created this object (Mono's
        /// DispatcherObject.VerifyAccess throws on every thread, so this one asks CheckAccess).
        /// </summary>
        public new void VerifyAccess()
        {
            if (!CheckAccess())
            {
                throw new InvalidOperationException("The calling thread is not the same as the creation thread");
            }
        }

        #region IDisposable

        /// <summary>
        /// Disposes the instance of this class and frees all resources taken by it.
        /// </summary>
        public void Dispose()
        {
            if (SyncEntities != null)
            {
                SyncEntities.Dispose();
                SyncEntities = null;
            }
        }

        #endregion

        #region Private functions
        /// <summary>
        /// Calls the safe read.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <param name="data">The data.</param>
        /// <exception cref="ArgumentNullException">
        /// data
        /// or
        /// stream
        /// </exception>
        /// <exception cref="System.IO.EndOfStreamException">read file failed!</exception>
        public static void SafeRead(Stream stream, byte[] data)
        {
            int offset = 0;

            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            // Reads data from a stream until the buffer is filled. An
            // EndOfStreamException is thrown if the stream ends early.
            int remaining = data.Length;

            // read data
            while (remaining > 0)
            {
                // Read may return fewer bytes than requested, so reading continues until the
                // buffer is full.
                int read = stream.Read(data, offset, remaining);
                // A return of zero means end of stream; treating it as an error avoids looping
                // forever.
                if (read <= 0)
                {
                    throw new EndOfStreamException("read file failed!");
                }

                remaining -= read;
                offset += read;
            }
        }

        /// <summary>
        /// Upgrades the database to the current scheme version.
        /// </summary>
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        private void UpgradeDatabase()
        {
            SQLiteConnection storeConnection = (SQLiteConnection)((EntityConnection)this.SyncEntities.Connection).StoreConnection;
            int dataStoreSchemeVersion = GetCurrentDataStoreSchemeVersion(storeConnection);
            // A user_version of 0 means a new or empty file; the whole schema script is applied
            // once and brings the version to 1.
            while (dataStoreSchemeVersion < 1)
            {
                // Incremented before the script runs so that the loop ends even if the script
                // itself does not set user_version.
                dataStoreSchemeVersion++;
                if (storeConnection.State != System.Data.ConnectionState.Open)
                {
                    storeConnection.Open();
                }

                using (SQLiteCommand storeCommand = new SQLiteCommand(storeConnection))
                {
                    // An empty script is returned when the resource is missing, and the loop then
                    // runs without creating any schema.
                    storeCommand.CommandText = GetSqlScriptFromResources();
                    storeCommand.ExecuteNonQuery();
                }
            }
        }

        private static string GetSqlScriptFromResources()
        {
            // Needs a running WPF Application to resolve the pack URI.
            Uri uri = new Uri("pack://application:,,,/DeviceSync;component/MediaSync/Resources/SyncDBScheme.sql");
            StreamResourceInfo sri = Application.GetResourceStream(uri);
            if (sri == null) 
                return string.Empty;

            using (StreamReader sr = new StreamReader(sri.Stream))
            {
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// Gets the version of the current data store scheme.
        /// </summary>
        /// <param name="storeConnection">The store connection.</param>
        /// <returns>Updated data store scheme version.</returns>
        private static int GetCurrentDataStoreSchemeVersion(SQLiteConnection storeConnection)
        {
            if (storeConnection.State != System.Data.ConnectionState.Open)
            {
                storeConnection.Open();
            }

            using (SQLiteCommand storeCommandFetchVersion = new SQLiteCommand(storeConnection))
            {
                storeCommandFetchVersion.CommandText = "PRAGMA user_version;";

                long result = 0;

                using (SQLiteDataReader rdr = storeCommandFetchVersion.ExecuteReader(System.Data.CommandBehavior.SingleRow))
                {
                    if (rdr.Read() == true)
                    {
                        result = (long)rdr[0];
                    }
                }

                return (int)result;
            }
        }

        /// <summary>
        /// Builds the connection string.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>The connection string.</returns>
        private static string BuildConnectionString(string filePath)
        {
            // Creates the library folder on first run so that SQLite can create the file.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));

            // Single quotes are doubled because the path sits inside the quoted provider
            // connection string.
            string escapedFilePath = filePath.Replace("'", "''");
            return string.Format(CultureInfo.InvariantCulture, ConnectionStringTemplate, escapedFilePath);
        }

        /// <summary>
        /// Creates the object context.
        /// </summary>
        /// <returns>
        /// Returns an instance of the <see cref="SyncEntities"/> object.
        /// </returns>
        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "e")]
        private SyncEntities CreateObjectContext()
        {
            try
            {
                string connectionString = BuildConnectionString(dataStoreFilePath);

                // Gives the context a link back to this library.
                return new SyncEntities(connectionString) { SyncMediaLibrary = this };
            }
            catch (Exception e)
            {
                Trace.TraceError(e.Message);
                throw;
            }
        }
        #endregion
    }
}

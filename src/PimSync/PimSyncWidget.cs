/*
 * Stages left and right item snapshots and a pairing table in SQLite temp tables, then turns
 * sync-policy flags into queries that list which items to copy, add or remove. InitSyncDatabase
 * must run first: it fixes the three table names from a hex suffix, formats the new and
 * non-matched queries, and creates and empties the tables. Callers fill the tables through AddData
 * and AddVersionTracking. They read results through GetModifiedContacts, GetAddedContacts and
 * GetDeletedContacts, each of which builds a list of Stmt entries, runs them in order on one
 * command and maps each row to a PimSyncData. All state sits in static fields shared by every
 * caller, and ClearSyncDatabase disposes the container until the next InitSyncDatabase.
 */
namespace DeviceSync.PimSync
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Data.SQLite;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// Every member is static and works on the same static fields, so all callers share one set of
    /// tables and statements; only the read of the suffix is done under a lock.
    /// </summary>
    public static class PimSyncWidget
    {
        /// <summary>
        /// SELECT list shared by every changed-item query, with a join template appended after
        /// FROM. Columns 0 to 2 are the left row, 3 to 8 the version row and 9 to 11 the right row.
        /// GetModifiedContacts reads them by those indexes, so reordering here must be matched
        /// there.
        /// </summary>
        private const string selectChangedStatementTemplate =
               @"SELECT l.entryID, l.lastModificationTime, l.deleted, v.leftID, v.rightID,
                             v.leftVersionR, v.rightVersionW, v.leftVersionW, v.rightVersionR,
                             r.entryID, r.lastModificationTime, r.deleted
                      FROM ";

        #region haven't sync data
        /// <summary>
        /// In the join templates {0} is the left table, {1} the version table and {2} the right
        /// table. The version table drives the join, so each pair yields one row even when its left
        /// or right item is gone, and that side's columns then come back NULL. This template and
        /// selectAllR2L have no WHERE and return every pair.
        /// </summary>
        private const string selectAllL2R =
            "{1} AS v LEFT JOIN {0} AS l ON l.entryID==v.leftID LEFT JOIN {2} AS r ON v.rightID==r.entryID";

        private const string selectAllR2L =
            "{1} AS v LEFT JOIN {0} AS l ON l.entryID==v.leftID LEFT JOIN {2} AS r ON v.rightID==r.entryID";

        /// <summary>
        /// Picks pairs whose right item changed since it was last read or no longer exists.
        /// Example: rightVersionR 100 against a right time of 150 matches, and a pair with no right
        /// row matches through IS NULL.
        /// </summary>
        private const string selectR2LWithConflicts =
            @"{1} AS v LEFT JOIN {0} AS l ON l.entryID==v.leftID LEFT JOIN {2} AS r ON v.rightID==r.entryID
              WHERE (v.rightVersionR != r.lastModificationTime OR r.lastModificationTime IS NULL)";

        /// <summary>
        /// Right changed and left untouched since it was last written. A comparison with NULL is
        /// never true, so pairs missing either row drop out. Example: rightVersionR 100, right time
        /// 150, leftVersionW 200 and left time 200 is selected; with a left time of 250 the pair is
        /// skipped.
        /// </summary>
        private const string selectR2LWithoutConflicts =
            @"{1} AS v LEFT JOIN {0} AS l ON l.entryID==v.leftID LEFT JOIN {2} AS r ON v.rightID==r.entryID
              WHERE (v.rightVersionR != r.lastModificationTime AND v.leftVersionW == l.lastModificationTime)";

        /// <summary>
        /// Every pair whose left side still has the time recorded at the last write, whether or not
        /// the right changed; pairs with no left row drop out.
        /// </summary>
        private const string selectR2LAllItemsWithoutConflicts =
            @"{1} AS v LEFT JOIN {0} AS l ON l.entryID==v.leftID LEFT JOIN {2} AS r ON v.rightID==r.entryID
               WHERE v.leftVersionW == l.lastModificationTime";

        /// <summary>
        /// Left-side mirror of selectR2LWithConflicts: a pair is picked when leftVersionR differs
        /// from the left row's time or the left row is gone.
        /// </summary>
        private const string selectL2RWithConflicts =
            @"{1} AS v LEFT JOIN {0} AS l ON l.entryID==v.leftID LEFT JOIN {2} AS r ON v.rightID==r.entryID
               WHERE v.leftVersionR != l.lastModificationTime OR l.lastModificationTime IS NULL";

        /// <summary>
        /// Left changed since it was last read while the right still equals rightVersionW; pairs
        /// missing either row drop out because their NULL comparisons fail.
        /// </summary>
        private const string selectL2RWithoutConflicts =
            @"{1} AS v LEFT JOIN {0} AS l ON l.entryID==v.leftID LEFT JOIN {2} AS r ON v.rightID==r.entryID
                WHERE (v.leftVersionR != l.lastModificationTime AND v.rightVersionW == r.lastModificationTime)";

        /// <summary>
        /// Every pair whose right side is unchanged since the last write, whether or not the left
        /// changed.
        /// </summary>
        private const string selectL2RAllItemsWithoutConflicts =
            @"{1} AS v LEFT JOIN {0} AS l ON l.entryID==v.leftID LEFT JOIN {2} AS r ON v.rightID==r.entryID
               WHERE v.rightVersionW == r.lastModificationTime";
        #endregion
        #region should sync data
        /// <summary>
        /// Left items not marked deleted that no version row names as leftID, that is, items never
        /// paired. {0} is the data table and {1} the version table, filled in by InitSyncDatabase.
        /// </summary>
        private const string selectNewLeftStatementTemplate = 
            @"SELECT l.entryID
                   FROM {0} AS l
                   WHERE l.deleted == 0 AND NOT EXISTS (
                   SELECT v.leftID FROM {1} AS v WHERE
                   l.entryID == v.leftID LIMIT 1)";

        /// <summary>
        /// The same test for the right table, checked against rightID.
        /// </summary>
        private const string selectNewRightStatementTemplate = 
            @"SELECT r.entryID
                    FROM {0} AS r
                    WHERE r.deleted == 0 AND NOT EXISTS (
                            SELECT v.rightID FROM {1} AS v WHERE
                               r.entryID == v.rightID LIMIT 1)";

        /// <summary>
        /// The column named in the subquery does not affect NOT EXISTS, so this matches the same
        /// left rows as selectNewLeftStatementTemplate. GetDeletedContacts reads them as left items
        /// to remove rather than to add.
        /// </summary>
        private const string selectNonMatchedLeftStatementTemplate =
                     @"SELECT l.entryID
                    FROM {0} AS l
                    WHERE l.deleted == 0 AND NOT EXISTS (
                            SELECT v.rightID FROM {1} AS v WHERE
                               l.entryID == v.leftID LIMIT 1)";

        /// <summary>
        /// Likewise matches the same right rows as selectNewRightStatementTemplate, read by
        /// GetDeletedContacts as right items to remove.
        /// </summary>
        private const string selectNonMatchedRightStatementTemplate =
                     @"SELECT r.entryID
                    FROM {0} AS r
                    WHERE r.deleted == 0 AND NOT EXISTS (
                            SELECT v.rightID FROM {1} AS v WHERE
                                   v.rightID == r.entryID LIMIT 1)";

        #endregion

        /// <summary>
        /// The three table names and four formatted statements are set by InitSyncDatabase and read
        /// by the other methods without checks, so that call must come first.
        /// </summary>
        private static string leftTableName;
        
        private static string rightTableName;

        private static string versionTrackerTableName;

        private static string selectNewLeftStatement;

        private static string selectNewRightStatement;

        private static string selectNonMatchedLeftStatement;

        private static string selectNonMatchedRightStatement;

        /// <summary>
        /// Suffix shared by all three table names.
        /// </summary>
        private static long databaseSuffix = 1;

        /// <summary>
        /// Guards only the read of databaseSuffix in GetTableSuffix.
        /// </summary>
        private static object staticLocker = new object();

        /// <summary>
        /// Supplies the connection for all table work; ClearSyncDatabase sets it to null and
        /// InitSyncDatabase recreates it.
        /// </summary>
        private static SqliteContainer sqliteContainer = new SqliteContainer();

        /// <summary>
        /// Copies databaseSuffix while holding staticLocker and returns the copy.
        /// </summary>
        private static long GetTableSuffix ()
        {
            long databaseSuffixCopy;
            lock (staticLocker)
            {
                databaseSuffixCopy = databaseSuffix;
            }
            return databaseSuffixCopy;
        }

        public static void InitSyncDatabase()
        {
            long databaseSuffixCopy = GetTableSuffix();
            // Upper-case hex with no padding: suffix 1 gives Left_1, Right_1 and Version_1, and
            // suffix 26 would give Left_1A.
            var hexSuffix = databaseSuffixCopy.ToString("X", CultureInfo.CurrentCulture);
            leftTableName = "Left_" + hexSuffix;
            rightTableName = "Right_" + hexSuffix;
            versionTrackerTableName = "Version_" + hexSuffix;

            // Only the new-item and non-matched queries are formatted here. The changed-item
            // queries are formatted on each call to CreateStatementForR2LSync and
            // CreateStatementForL2RSync, because the template they use depends on the flags.
            selectNewLeftStatement = string.Format(CultureInfo.CurrentCulture,
                                                   selectNewLeftStatementTemplate, 
                                                   leftTableName, versionTrackerTableName);
            selectNewRightStatement = string.Format(CultureInfo.CurrentCulture, 
                                                    selectNewRightStatementTemplate, 
                                                    rightTableName, versionTrackerTableName);
            selectNonMatchedLeftStatement = string.Format(CultureInfo.CurrentCulture, 
                                                          selectNonMatchedLeftStatementTemplate, 
                                                          leftTableName, versionTrackerTableName);
            selectNonMatchedRightStatement = string.Format(CultureInfo.CurrentCulture, 
                                                           selectNonMatchedRightStatementTemplate,
                                                           rightTableName, versionTrackerTableName);

            // Recreates the container after ClearSyncDatabase so the module can be initialized
            // again.
            if (sqliteContainer == null)
            {
                sqliteContainer = new SqliteContainer();
            }
            // InitTables creates any missing tables and deletes all their rows, so each
            // initialization starts from empty tables.
            InitTables(sqliteContainer.GetSqliteConnect(), leftTableName, rightTableName, versionTrackerTableName);
        }
        
        /// <summary>
        /// Disposes the container and drops it. AddData, AddVersionTracking and the Get methods use
        /// sqliteContainer without a null check, so InitSyncDatabase must run again before any of
        /// them.
        /// </summary>
        public static void ClearSyncDatabase()
        {
            if (sqliteContainer != null)
            {
                sqliteContainer.Dispose();
                sqliteContainer = null;
            }
        }
        
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        private static bool CreateDataTable(SQLiteConnection connection, string tablename)
        {
            // The table name is concatenated into the SQL text because identifiers cannot be bound
            // as parameters; the names come from InitSyncDatabase.
            string cmdText = "CREATE TEMP TABLE IF NOT EXISTS " + tablename + " (entryID TEXT, lastModificationTime INTEGER, deleted INTEGER)";
            
            var cmd = new SQLiteCommand(connection);
            cmd.CommandText = cmdText;
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (SQLiteException sqlError)
            {
                Trace.TraceInformation(sqlError.ToString());
                return false;
            }
            /// Create index on ID for faster searching.
            /// When modify this function, need to rewrite the AddData function below to withstand the
            /// feature of uniqueness - new data added using the same ID will override old ones.
            
            string indexName = tablename + "_index";
            // Because of this unique index, AddData's plain INSERT of an entryID already in the
            // table fails; the error is traced, AddData returns false and the first row stays.
            cmd.CommandText = "CREATE UNIQUE INDEX IF NOT EXISTS " + indexName + " ON " + tablename + " (entryID)";
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (SQLiteException sqlError)
            {
                Trace.TraceInformation(sqlError.ToString());
                return false;
            }

            // Emptying the table means a repeat initialization starts clean even when the table
            // already existed on this connection.
            cmd.CommandText = "DELETE FROM " + tablename;
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (SQLiteException sqlError)
            {
                Trace.TraceInformation(sqlError.ToString());
                return false;
            }
            finally
            {
                cmd.Dispose();
            }

            return true;
        }


        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        private static bool InitTables(SQLiteConnection connection,
                                string leftTablename, string rightTablename, string versionTrackerTablename)
        {
            if (!CreateDataTable(connection, leftTablename))
            {
                return false;
            }
            
            if (!CreateDataTable(connection, rightTablename))
            {
                return false;
            }
            
            // The version columns default to 0, so any version value not supplied reads back as 0.
            string cmdText = "CREATE TEMP TABLE IF NOT EXISTS " + versionTrackerTablename +
                    " (leftID TEXT, rightID TEXT, " +
                    " leftVersionR INTEGER DEFAULT 0, rightVersionR INTEGER DEFAULT 0," +
                    " leftVersionW INTEGER DEFAULT 0, rightVersionW INTEGER DEFAULT 0)";
            var cmd = new SQLiteCommand(connection);
            cmd.CommandText = cmdText;
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (SQLiteException sqlError)
            {
                Trace.TraceInformation(sqlError.ToString());
                return false;
            }
            /// Create index on ID for faster searching.
            /// When modify this function, need to rewrite the AddVersionTracking function below to withstand the
            /// feature of uniqueness - new added version tracking using the same ID will override old ones.
            // leftID index
            string indexName = versionTrackerTablename + "_leftIndex";
            // With unique indexes on both leftID and rightID, each left item and each right item
            // can belong to at most one pair.
            cmd.CommandText = "CREATE UNIQUE INDEX IF NOT EXISTS " + indexName + " ON " + versionTrackerTablename + " (leftID)";
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (SQLiteException sqlError)
            {
                Trace.TraceInformation(sqlError.ToString());
                return false;
            }

            // rightID index
            indexName = versionTrackerTablename + "_rightIndex";
            cmd.CommandText = "CREATE UNIQUE INDEX IF NOT EXISTS " + indexName + " ON " + versionTrackerTablename + " (rightID)";
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (SQLiteException sqlError)
            {
                Trace.TraceInformation(sqlError.ToString());
                return false;
            }

            // Clears pairs left over from an earlier initialization on the same connection.
            cmd.CommandText = "DELETE FROM " + versionTrackerTablename;
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (SQLiteException sqlError)
            {
                Trace.TraceInformation(sqlError.ToString());
                return false;
            }
            finally
            {
                cmd.Dispose();
            }

            return true;
        }

        private static ulong syncSetting = 0;
        public static ulong SyncOptions { get { return syncSetting; } }

        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public static bool AddData(bool isLeft, string entryId, bool isDeleted, long lastModificationTime)
        {
            var cmd = new SQLiteCommand(sqliteContainer.GetSqliteConnect());
            // entryId is bound as a parameter, while the time and the deleted flag (1 or 0) are
            // written straight into the SQL text.
            cmd.CommandText = "INSERT INTO " + (isLeft ? leftTableName : rightTableName) +
                                " (entryID, lastModificationTime, deleted) VALUES (@entryId, " +
                                lastModificationTime + ", " + (isDeleted ? "1" : "0") + ")";
            // A null id is stored as an empty string. On the right side, GetModifiedContacts
            // counts an empty id as deleted.
            cmd.Parameters.AddWithValue("@entryId", entryId ?? string.Empty);
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (SQLiteException sqlError)
            {
                Trace.TraceInformation(sqlError.ToString());
                return false;
            }
            finally
            {
                cmd.Dispose();
            }

            return true;
        }

        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public static bool AddVersionTracking(string leftId, string rightId, long leftVersionR, long rightVersionR,
                                                                        long leftVersionW, long rightVersionW)
        {
            var cmd = new SQLiteCommand(sqliteContainer.GetSqliteConnect());
            // INSERT OR REPLACE deletes every existing row that clashes on either unique index
            // before it inserts. Example: with pairs (A,X) and (B,Y) present, adding (A,Y) removes
            // both rows and leaves only (A,Y).
            cmd.CommandText = "INSERT OR REPLACE INTO " + versionTrackerTableName +
                              " (leftID, rightID, leftVersionR, rightVersionR, leftVersionW, rightVersionW)" +
                              " VALUES (@leftId, @rightId, " +
                              leftVersionR + ", " + rightVersionR + ", " +
                              leftVersionW + ", " + rightVersionW + ")";
            // Null ids become empty strings, so two pairs with a null id on the same side collide
            // on the unique index and the later one replaces the earlier.
            cmd.Parameters.AddWithValue("@leftId", leftId ?? string.Empty);
            cmd.Parameters.AddWithValue("@rightId", rightId ?? string.Empty);
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (SQLiteException sqlError)
            {
                Trace.TraceInformation(sqlError.ToString());
                return false;
            }
            finally
            {
                cmd.Dispose();
            }

            return true;
        }

        /// <summary>
        /// True when any bit of flag is set in options; for a single-bit flag, that means the
        /// policy is on.
        /// </summary>
        private static bool IS_FLAG_SET(ulong options, SyncPolicies flag)
        {
            return ((options & (ulong)flag) != 0);
        }

        /// <summary>
        /// Appends one right-to-left query chosen by the IgnoreConflicts and Refresh bits.
        /// IgnoreConflicts alone gives changed right with unchanged left, neither bit gives changed
        /// or missing right, both give every pair with unchanged left, and Refresh alone gives
        /// every pair. The false passed to Stmt tags the rows as right-to-left.
        /// </summary>
        private static void CreateStatementForR2LSync(ulong lFlags, List<Stmt> stmts)
        {
            if (IS_FLAG_SET(lFlags, SyncPolicies.IgnoreConflicts) && !IS_FLAG_SET(lFlags, SyncPolicies.Refresh))
            {
                // Just sync changed data -- left is the device while right is the PC
                // Ignore changes on right(pc), make left(phone) and right(pc) consistent.
                // Use : rightVersionR as definition of change on right, leftVersionW as definition of change on left
                // rightVersionW, leftVersionR and leftVersionW are still old
                stmts.Add(new Stmt(
                    string.Format(CultureInfo.CurrentCulture,
                    selectChangedStatementTemplate +
                    selectR2LWithoutConflicts,
                    leftTableName, versionTrackerTableName, rightTableName), false));
            }
            else if (!IS_FLAG_SET(lFlags, SyncPolicies.IgnoreConflicts) && !IS_FLAG_SET(lFlags, SyncPolicies.Refresh))
            {
                // Update disconnected change, and if there is conflict change:
                /// Update (conflicts or not conflicts) based on timestamp
                stmts.Add(new Stmt(
                    string.Format(CultureInfo.CurrentCulture,
                    selectChangedStatementTemplate +
                    selectR2LWithConflicts,
                     leftTableName, versionTrackerTableName, rightTableName), false));
            }
            else if (IS_FLAG_SET(lFlags, SyncPolicies.IgnoreConflicts) && IS_FLAG_SET(lFlags, SyncPolicies.Refresh))
            {
                // refresh and force all
                stmts.Add(new Stmt(
                    string.Format(CultureInfo.CurrentCulture,
                    selectChangedStatementTemplate +
                    selectR2LAllItemsWithoutConflicts,
                    leftTableName, versionTrackerTableName, rightTableName), false));
            }
            else
            {
                // refresh in case of corruption
                stmts.Add(new Stmt(
                    string.Format(CultureInfo.CurrentCulture,
                    selectChangedStatementTemplate +
                    selectAllR2L,
                    leftTableName, versionTrackerTableName, rightTableName), false));
            }
        }

        /// <summary>
        /// The main criteria for L2R sync is: Conflicts or not.
        /// We won't consider the corrupt on the phone as we believe the device is the source for now
        /// We should consider the corrupt on the pc side in the future.
        /// </summary>
        /// <param name="lFlags"></param>
        /// <param name="stmts"></param>
        private static void CreateStatementForL2RSync(ulong lFlags, List<Stmt> stmts)
        {
            // Phone -> PC sync should NOT update rightVersionR
            if (IS_FLAG_SET(lFlags, SyncPolicies.IgnoreConflicts) && !IS_FLAG_SET(lFlags, SyncPolicies.Refresh))
            {
                // Just sync changed data -- left is the device while right is the PC
                // Set right(pc) and left(device) consistent.
                // Use : rightVersionR as definition of change on right, leftVersionW as definition of change on left
                // rightVersionW, leftVersionR and leftVersionW are still old
                // Use : rightVersionW as lastModificationTime of right, leftVersionR as lastModificationTime of left
                stmts.Add(new Stmt(
                    string.Format(CultureInfo.CurrentCulture,
                    selectChangedStatementTemplate +
                    selectL2RWithoutConflicts,
                    leftTableName, versionTrackerTableName, rightTableName), true));
            }
            else if (!IS_FLAG_SET(lFlags, SyncPolicies.IgnoreConflicts) && !IS_FLAG_SET(lFlags, SyncPolicies.Refresh))
            {
                // update the device with disconnected change path
                stmts.Add(new Stmt(
                    string.Format(CultureInfo.CurrentCulture,
                    selectChangedStatementTemplate +
                    selectL2RWithConflicts,
                    leftTableName, versionTrackerTableName, rightTableName), true));
            }
            else if (IS_FLAG_SET(lFlags, SyncPolicies.IgnoreConflicts) && IS_FLAG_SET(lFlags, SyncPolicies.Refresh))
            {
                // refresh and force all
                stmts.Add(new Stmt(
                    string.Format(CultureInfo.CurrentCulture,
                    selectChangedStatementTemplate +
                    selectL2RAllItemsWithoutConflicts,
                    leftTableName, versionTrackerTableName, rightTableName), true));
            }
            else
            {
                // refresh in case of corruption
                stmts.Add(new Stmt(
                    string.Format(CultureInfo.CurrentCulture,
                    selectChangedStatementTemplate +
                    selectAllL2R,
                    leftTableName, versionTrackerTableName, rightTableName), true));
            }
        }

        /// <summary>
        /// Create Sql Statements to query the dataabse for changed records
        /// </summary>
        /// <param name="lFlags"></param>
        /// <param name="stmts"></param>
        /// <returns></returns>
        private static bool CreateStatement(ulong lFlags, List<Stmt> stmts)
        {
            // Clears the list first, so the caller gets only the statements from this call.
            stmts.Clear();
            // With both directions on, R2LSyncFirst decides which direction's query comes first,
            // and GetModifiedContacts keeps that order in its result. With neither direction set
            // the list stays empty and GetModifiedContacts returns null.
            if (IS_FLAG_SET(lFlags, SyncPolicies.R2LSync) && IS_FLAG_SET(lFlags, SyncPolicies.L2RSync))
            {
                if (IS_FLAG_SET(lFlags, SyncPolicies.R2LSyncFirst))
                {
                    CreateStatementForR2LSync(lFlags, stmts);
                    CreateStatementForL2RSync(lFlags, stmts);
                }
                else
                {
                    CreateStatementForL2RSync(lFlags, stmts);
                    CreateStatementForR2LSync(lFlags, stmts);
                }
            }
            else if (IS_FLAG_SET(lFlags, SyncPolicies.R2LSync))
            {
                CreateStatementForR2LSync(lFlags, stmts);
            }
            else if (IS_FLAG_SET(lFlags, SyncPolicies.L2RSync))
            {
                CreateStatementForL2RSync(lFlags, stmts);
            }
            // Always true; an empty list is what signals that nothing was requested.
            return true;
        }
        
        /// <summary>
        /// Gets the New added records
        /// select entryId from the device or pc database table which are new
        /// </summary>
        /// <param name="lFlags"></param>
        /// <param name="stmts"></param>
        /// <returns></returns>
        private static bool CreateStatementForNew(ulong lFlags, List<Stmt> stmts)
        {
            // New items are looked for only under ExcessivelySync or AggressivelySync; otherwise
            // the list stays empty and GetAddedContacts returns null. This method appends without
            // clearing the list.
            if (!IS_FLAG_SET(lFlags, SyncPolicies.ExcessivelySync) && !IS_FLAG_SET(lFlags, SyncPolicies.AggressivelySync))
            {
                return true;
            }

            if (IS_FLAG_SET(lFlags, SyncPolicies.R2LSync) && IS_FLAG_SET(lFlags, SyncPolicies.L2RSync))
            {
                if (IS_FLAG_SET(lFlags, SyncPolicies.R2LSyncFirst))
                {
                    // A new right item goes to the left, so its query is tagged right-to-left
                    // (false), and new left items are tagged true.
                    stmts.Add(new Stmt(selectNewRightStatement, false));
                    stmts.Add(new Stmt(selectNewLeftStatement, true));
                }
                else
                {
                    stmts.Add(new Stmt(selectNewLeftStatement, true));
                    stmts.Add(new Stmt(selectNewRightStatement, false));
                }
            }
            else if (IS_FLAG_SET(lFlags, SyncPolicies.R2LSync))
            {
                // only right to left sync 
                stmts.Add(new Stmt(selectNewRightStatement, false));
            }
            else if (IS_FLAG_SET(lFlags, SyncPolicies.L2RSync))
            {
                stmts.Add(new Stmt(selectNewLeftStatement, true));
            }
            return true;
        }

        private static bool CreateStatementForDelete(ulong lFlags, List<Stmt> stmts)
        {
            // Removal queries are built only under AggressivelySync.
            if (!IS_FLAG_SET(lFlags, SyncPolicies.AggressivelySync))
            {
                return true;
            }

            if (IS_FLAG_SET(lFlags, SyncPolicies.R2LSync) && IS_FLAG_SET(lFlags, SyncPolicies.L2RSync))
            {
                if (IS_FLAG_SET(lFlags, SyncPolicies.R2LSyncFirst))
                {
                    // Unpaired left items are tagged false and unpaired right items true;
                    // GetDeletedContacts uses the tag to decide which id field the row fills.
                    stmts.Add(new Stmt(selectNonMatchedLeftStatement, false));
                    stmts.Add(new Stmt(selectNonMatchedRightStatement, true));
                }
                else
                {
                    stmts.Add(new Stmt(selectNonMatchedRightStatement, true));
                    stmts.Add(new Stmt(selectNonMatchedLeftStatement, false));
                }
            }
            else if (IS_FLAG_SET(lFlags, SyncPolicies.R2LSync))
            {
                stmts.Add(new Stmt(selectNonMatchedLeftStatement, false));
            }
            else if (IS_FLAG_SET(lFlags, SyncPolicies.L2RSync))
            {
                stmts.Add(new Stmt(selectNonMatchedRightStatement, true));
            }
            return true;
        }

        #region fetch contacts
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public static IEnumerable<PimSyncData> GetModifiedContacts(ulong setting)
        {
            var stmts = new List<Stmt>();
            if (!CreateStatement(setting, stmts) || stmts.Count == 0)
            {
                return null;
            }

            IList<PimSyncData> res = new List<PimSyncData>();

            // One command object serves every statement; only its text changes.
            var cmd = new SQLiteCommand(sqliteContainer.GetSqliteConnect());
            SQLiteDataReader reader;

            foreach (Stmt stmt in stmts)
            {
                cmd.CommandText = stmt.GetStmt();
                reader = null;
                try
                {
                    reader = cmd.ExecuteReader();
                }
                catch (SQLiteException sqlError)
                {
                    Trace.TraceInformation(sqlError.ToString());
                    // The remaining statements are skipped and the partial list is returned.
                    break;
                }
                while (reader != null && reader.Read())
                {
                    string l_entryID = null;
                    try
                    {
                        // When the left row is absent the LEFT JOIN yields NULL, and the as string
                        // cast gives null.
                        l_entryID = reader[0] as string;
                    }
                    catch (System.InvalidCastException) { }

                    // If reading the column throws InvalidCastException, the 0 default stands.
                    long l_lastModificationTime = 0;
                    try
                    {
                        l_lastModificationTime = reader.GetInt64(1);
                    }
                    catch (System.InvalidCastException) { }

                    // Left deletion starts as no id or an empty id, but the deleted column
                    // replaces that value whenever it can be read; the right side instead ORs the
                    // two. Example: with an empty id and deleted 0, the left ends false and the
                    // right ends true.
                    bool l_deleted = l_entryID == null || (l_entryID.Count() == 0);
                    try
                    {
                        l_deleted = !(reader.GetInt64(2) == 0);
                    }
                    catch (System.InvalidCastException) { }

                    // These come from the driving table and default to 0, so they are read without
                    // guards. Their order is 5 leftVersionR, 6 rightVersionW, 7 leftVersionW and 8
                    // rightVersionR, as in the SELECT.
                    string v_leftID = reader[3] as string;
                    string v_rightID = reader[4] as string;

                    long v_leftVersionR = reader.GetInt64(5);
                    long v_rightVersionW = reader.GetInt64(6);
                    long v_leftVersionW = reader.GetInt64(7);
                    long v_rightVersionR = reader.GetInt64(8);

                    string r_entryID = null;
                    try
                    {
                        r_entryID = reader[9] as string;
                    }
                    catch (System.InvalidCastException) { }
                    
                    long r_lastModificationTime = 0;
                    try
                    {
                        r_lastModificationTime = reader.GetInt64(10);
                    }
                    catch (System.InvalidCastException) { }

                    // A missing or empty right id counts as deleted whatever column 11 holds.
                    bool r_deleted = (r_entryID == null || 
                                     (r_entryID.Count() == 0));                            
                    try
                    {
                            r_deleted = r_deleted || reader.GetInt64(11) != 0;
                    }
                    catch (System.InvalidCastException) { }

                    // Both item ids and both version ids are carried, so a consumer can tell a
                    // missing item (null id) from a present one.
                    res.Add(new PimSyncData
                    {
                        LeftId = l_entryID,
                        LeftLastModifiedTime = l_lastModificationTime,
                        IsLeftDeleted = l_deleted,

                        IsLeftToRight = stmt.IsL2R(),
                        VersionLeftId = v_leftID,
                        VersionRightId = v_rightID,
                        LeftVersionR = v_leftVersionR,
                        RightVersionW = v_rightVersionW,
                        LeftVersionW = v_leftVersionW,
                        RightVersionR = v_rightVersionR,

                        RightId = r_entryID,
                        RightLastModifiedTime = r_lastModificationTime,
                        IsRightDeleted = r_deleted
                    });
                }
                // Each reader is disposed before the command runs the next statement.
                reader.Dispose();
            }
            cmd.Dispose();

            return res;
        }
        #endregion

        #region fetch changes
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public static IEnumerable<PimSyncData> GetAddedContacts(ulong setting)
        {
            var stmts = new List<Stmt>();
            if (!CreateStatementForNew(setting, stmts) || stmts.Count == 0)
            {
                return null;
            }

            IList<PimSyncData> res = new List<PimSyncData>();
            var cmd = new SQLiteCommand(sqliteContainer.GetSqliteConnect());
            SQLiteDataReader reader;

            foreach (Stmt stmt in stmts)
            {
                cmd.CommandText = stmt.GetStmt();
                reader = null;
                try
                {
                    reader = cmd.ExecuteReader();
                }
                catch (SQLiteException sqlError)
                {
                    Trace.TraceInformation(sqlError.ToString());
                    break;
                }
                while (reader != null && reader.Read())
                {
                    // The tag picks which id field receives column 0, the only column these
                    // queries return.
                    if (stmt.IsL2R())
                    {
                        string l_entryID = null;
                        try
                        {
                            l_entryID = reader[0] as string;
                        }
                        catch (System.InvalidCastException) { }
                        res.Add(new PimSyncData
                        {
                            LeftId = l_entryID,
                            IsLeftToRight = stmt.IsL2R()
                        });
                    }
                    else
                    {
                        string r_entryID = null;
                        try
                        {
                            r_entryID = reader[0] as string;
                        }
                        catch (System.InvalidCastException) { }
                        res.Add(new PimSyncData
                        {
                            RightId = r_entryID,
                            IsLeftToRight = stmt.IsL2R()
                        });
                    }
                }
                reader.Dispose();
            }
            cmd.Dispose();

            return res;
        }
        #endregion fetch changes

        #region fetch contacts to be removed
        [SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities")]
        public static IEnumerable<PimSyncData> GetDeletedContacts(ulong setting)
        {
            var stmts = new List<Stmt>();
            if (!CreateStatementForDelete(setting, stmts) || stmts.Count == 0)
            {
                return null;
            }

            IList<PimSyncData> res = new List<PimSyncData>();
            var cmd = new SQLiteCommand(sqliteContainer.GetSqliteConnect());
            SQLiteDataReader reader;

            foreach (Stmt stmt in stmts)
            {
                cmd.CommandText = stmt.GetStmt();
                reader = null;
                try
                {
                    reader = cmd.ExecuteReader();
                }
                catch (SQLiteException sqlError)
                {
                    Trace.TraceInformation(sqlError.ToString());
                    break;
                }
                while (reader != null && reader.Read())
                {
                    if (stmt.IsL2R())
                    {
                        // right does not contain left, remove right
                        string r_entryID = null;
                        try
                        {
                            r_entryID = reader[0] as string;
                        }
                        catch (System.InvalidCastException) { }
                        res.Add(new PimSyncData
                        {
                            RightId = r_entryID,
                            IsLeftToRight = stmt.IsL2R()
                        });
                    }
                    else
                    {
                        // left does not containt right, remove left
                        string l_entryID = null;
                        try
                        {
                            l_entryID = reader[0] as string;
                        }
                        catch (System.InvalidCastException) { }
                        res.Add(new PimSyncData
                        {
                            LeftId = l_entryID,
                            IsLeftToRight = stmt.IsL2R()
                        });
                    }
                }
                reader.Dispose();
            }
            cmd.Dispose();

            return res;
        }
        #endregion fetch contacts to be removed
    }
}

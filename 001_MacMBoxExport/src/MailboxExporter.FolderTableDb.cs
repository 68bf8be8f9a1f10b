/*
 * Reads, inserts and updates one row of a SQLite folder table, which lives in a database file
 * under the user's Documents folder and is keyed by folder key and folder name. Each method builds
 * the database path and returns false if the file is missing. Otherwise it opens its own
 * connection, runs parameterized commands and closes the connection. The three methods share the
 * static ConstantsDll.FolderTableIndex: ReadFolderRecord and InsertFolderRecord set it to the
 * matched or inserted row's id, and UpdateFolderRecord binds it to choose the row to change. So an
 * update should follow a read or insert of the same folder. Most exceptions are caught, logged
 * through LogDll where a message is written, and turned into a false return.
 */
using System;
using System.Data;
using Mono.Data.Sqlite;



namespace MacMBoxExport
{
public partial class MailboxExporter{
#region getFourFGroup

    /// <summary>
    /// Fills obj's counters and status from the row whose key and name match obj.fKey and
    /// obj.fName, and stores that row's first column in ConstantsDll.FolderTableIndex. Returns true
    /// only when a row was actually read; when nothing matches, obj and the index are left as they
    /// were.
    /// </summary>
    public bool ReadFolderRecord( ref FolderTableRecord obj)
    {
        bool bret = false;

        // The same path is rebuilt in all three methods (Documents, root dir, product dir,
        // database name), so a change to the layout must be made in each of them.
        string szappconnstr = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + ConstantsDll.PATHSEP + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.PATHSEP + ConstantsDll.PRODUCTNAMEDIR + ConstantsDll.PATHSEP + ConstantsDll.DBNAME;
        // A missing database file yields false before any connection is created.
        if (!System.IO.File.Exists(szappconnstr))
        {
            return false;
        }

        Mono.Data.Sqlite.SqliteConnection con = null;
        try
        {
            con = new Mono.Data.Sqlite.SqliteConnection(ConstantsDll.SQLITECONNECTIONSTRING + szappconnstr);
            if (con != null)
            {
                con.Open();
                if (con.State != ConnectionState.Open)
                {
                    LogDll.WriteErrorLog(ConstantsDll.LOGDBNOTOPENED);
                    return false;
                }
                Mono.Data.Sqlite.SqliteCommand c = con.CreateCommand();
                if (c != null)
                {
                    // The constant supplies the query up to its filter, and the appended text
                    // restricts it to the folder key and name bound below.
                    String szsql = (ConstantsDll.SELECTFROMFOLDERTABLEINDEXWHERE) + " fkey=@fkey and fname=@fname; ";
                    c.CommandText = szsql;
                    // These parameter names must match @fkey and @fname in the query text, or the
                    // values will not bind.
                    c.Parameters.Add(ConstantsDll.FKEYPARAM, DbType.String).Value = obj.fKey;
                    c.Parameters.Add(ConstantsDll.FNAMEPARAM, DbType.String).Value = obj.fName;
                    try
                    {
                        Mono.Data.Sqlite.SqliteDataReader r = c.ExecuteReader();
                        // Only the first returned row is used; if several rows share the same key
                        // and name, the rest are ignored.
                        if (r.HasRows)
                        {
                            if (!r.Read())
                            {
                                LogDll.WriteErrorLog(ConstantsDll.FOUNDNORECORDS);
                                try
                                {
                                    c.Dispose();
                                }
                                catch
                                {
                                }
                                return false;
                            }
                            // Column 0 goes to the shared static index rather than to obj, because
                            // UpdateFolderRecord later uses it to target this row. Columns 1 to 6
                            // must follow the order of the select constant's column list.
                            ConstantsDll.FolderTableIndex = r.GetInt32(0);
                            obj.uidNext = r.GetInt32(1);
                            obj.totMess = r.GetInt32(2);
                            obj.messSaved = r.GetInt32(3);
                            obj.cmessSaved = r.GetInt32(4);
                            obj.messFailed = r.GetInt32(5);
                            obj.status = r.GetInt32(6);
                            bret = true;
                        }
                    }
                    catch (System.Exception e)
                    {
                        // Any exception while executing or reading is logged with ERROR9 and makes
                        // the result false.
                        String szmsg = String.Format(ConstantsDll.TWELVE, e);
                        bool btrue = LogDll.WriteErrorLog(ConstantsDll.HASH + szmsg + ConstantsDll.ERROR9);
                        bret = false;
                    }
                    try
                    {
                        c.Dispose();
                    }
                    catch
                    {
                    }
                }
            }
        }
        catch
        {
        }
        // The connection is closed on the normal path, and any failure during the close is
        // ignored.
        try
        {
            con.Close();
        }
        catch
        {
        }
        return bret;
    }

    /// <summary>
    /// Adds a row built from obj and sets ConstantsDll.FolderTableIndex to that row's id. If no id
    /// results, it falls back to looking up an existing row with the same key and name.
    /// </summary>
    public bool InsertFolderRecord(FolderTableRecord obj)
    {
        bool bret = false;

        string szappconnstr = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + ConstantsDll.PATHSEP + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.PATHSEP + ConstantsDll.PRODUCTNAMEDIR + ConstantsDll.PATHSEP + ConstantsDll.DBNAME;
        if (!System.IO.File.Exists(szappconnstr))
        {
            return false;
        }

        Mono.Data.Sqlite.SqliteConnection con = null;
        try
        {
            // The index is reset to 0 first, so that a failed insert or a failed id read leaves 0
            // behind, and that 0 triggers the lookup further down.
            ConstantsDll.FolderTableIndex = 0;
            con = new Mono.Data.Sqlite.SqliteConnection(ConstantsDll.SQLITECONNECTIONSTRING + szappconnstr);
            if (con != null)
            {
                con.Open();
                if (con.State != ConnectionState.Open)
                {
                    bool bopen = LogDll.WriteErrorLog(ConstantsDll.LOGDBNOTOPENED);
                    return false;
                }
                Mono.Data.Sqlite.SqliteCommand c = con.CreateCommand();
                if (c != null)
                {
                    try
                    {
                        string szsql = (ConstantsDll.INSERTINTOFOLDERTABLEINDEX);
                        c.CommandText = szsql;
                        c.Parameters.Add(ConstantsDll.FKEYPARAM, DbType.String).Value = obj.fKey;
                        c.Parameters.Add(ConstantsDll.FNAMEPARAM, DbType.String).Value = obj.fName;
                        c.Parameters.Add(ConstantsDll.TOTMESSPARAM, DbType.Int64).Value = obj.totMess;
                        c.Parameters.Add(ConstantsDll.MESSSAVEDPARAM, DbType.Int64).Value = obj.messSaved;
                        c.Parameters.Add(ConstantsDll.CMESSSAVEDPARAM, DbType.Int64).Value = obj.cmessSaved;
                        c.Parameters.Add(ConstantsDll.MESSFAILEDPARAM, DbType.Int64).Value = obj.messFailed;
                        c.Parameters.Add(ConstantsDll.YUIDNEXTPARAM, DbType.Int64).Value = obj.uidNext;
                        c.Parameters.Add(ConstantsDll.STATUSPARAM, DbType.Int64).Value = obj.status;
                        if (c.ExecuteNonQuery() != 1)
                        {
                            bret = false;
                        }
                        // The same command object is reused for the row id query on the same
                        // connection, so the id it returns belongs to this connection's insert.
                        c.CommandText = ConstantsDll.SELECTLASTINSERTROWID;
                        // The scalar is converted to int; for example, a returned 17 sets
                        // FolderTableIndex to 17, and the fallback lookup is then skipped.
                        ConstantsDll.FolderTableIndex = Convert.ToInt32(c.ExecuteScalar());
                        bret = true;
                    }
                    catch (System.Exception e)
                    {
                        // An exception during the insert or the id read is logged with ERROR10.
                        // The index stays 0, so the fallback lookup still runs.
                        string szmsg = String.Format(ConstantsDll.TWELVE, e);
                        bool btrue = LogDll.WriteErrorLog(ConstantsDll.HASH + szmsg + ConstantsDll.ERROR10);
                        bret = false;
                    }
                    try
                    {
                        c.Dispose();
                    }
                    catch
                    {
                    }
                }
                // A zero here means no id came back from the insert path, so the existing row is
                // located by key and name instead.
                if (ConstantsDll.FolderTableIndex == 0)
                {
                    Mono.Data.Sqlite.SqliteCommand cz = con.CreateCommand();

                    // Only @fkey and @fname appear in the appended filter. The other parameters
                    // bound below take effect only if the constant's text refers to them.
                    string szsql = (ConstantsDll.SELECT1FOLDERTABLEINDEX) + " fkey=@fkey and fname=@fname; ";
                    cz.CommandText = szsql;
                    cz.Parameters.Add(ConstantsDll.FKEYPARAM, DbType.String).Value = obj.fKey;
                    cz.Parameters.Add(ConstantsDll.FNAMEPARAM, DbType.String).Value = obj.fName;
                    cz.Parameters.Add(ConstantsDll.TOTMESSPARAM, DbType.Int64).Value = obj.totMess;
                    cz.Parameters.Add(ConstantsDll.MESSSAVEDPARAM, DbType.Int64).Value = obj.messSaved;
                    cz.Parameters.Add(ConstantsDll.CMESSSAVEDPARAM, DbType.Int64).Value = obj.cmessSaved;
                    cz.Parameters.Add(ConstantsDll.YUIDNEXTPARAM, DbType.Int64).Value = obj.uidNext;
                    try
                    {
                        Mono.Data.Sqlite.SqliteDataReader y = cz.ExecuteReader();
                        // If no row matches, bret keeps whatever value the insert attempt left.
                        if (y.HasRows)
                        {
                            if (!y.Read())
                            {
                                bool bfound = LogDll.WriteErrorLog(ConstantsDll.FOUNDNORECORDS);
                                try
                                {
                                    con.Close();
                                }
                                catch
                                {
                                }
                                return false;
                            }
                            // Trace: the insert throws, the index stays 0, and the lookup finds a
                            // row whose first column is 5. FolderTableIndex becomes 5 and the
                            // method returns true.
                            ConstantsDll.FolderTableIndex = y.GetInt32(0);
                            bret = true;
                        }
                    }
                    catch (System.Exception e)
                    {
                        // A lookup failure is logged with ERROR9. The connection is closed and
                        // false is returned directly, ignoring the insert result.
                        string szmsg = string.Format(ConstantsDll.TWELVE, e);
                        LogDll.WriteErrorLog(ConstantsDll.HASH + szmsg + ConstantsDll.ERROR9);
                        try
                        {
                            con.Close();
                        }
                        catch
                        {
                        }
                        return false;
                    }
                }
                // This close is reached on the paths that did not return earlier.
                con.Close();
            }
        }
        catch (System.Exception e)
        {
            // Failures outside the inner try blocks, such as opening the connection, are logged
            // with ERROR11 and leave bret at its current value.
            string szmsg = String.Format(ConstantsDll.TWELVE, e);
            LogDll.WriteErrorLog(ConstantsDll.HASH + szmsg + ConstantsDll.ERROR11);
            if (con != null)
            {
                con.Close();
            }
        }
        return bret;
    }

    /// <summary>
    /// Writes obj's counters, uidNext and status back to the table. It binds
    /// ConstantsDll.FolderTableIndex and obj.fKey to identify the row; obj.fName is not bound.
    /// Returns true only when the command reports exactly one affected row.
    /// </summary>
    public bool UpdateFolderRecord(FolderTableRecord obj)
    {
        bool bret = false;

        string szappconnstr = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + ConstantsDll.PATHSEP + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.PATHSEP + ConstantsDll.PRODUCTNAMEDIR + ConstantsDll.PATHSEP + ConstantsDll.DBNAME;
        if (!System.IO.File.Exists(szappconnstr))
        {
            return false;
        }

        Mono.Data.Sqlite.SqliteConnection con = null;
        try
        {
            con = new Mono.Data.Sqlite.SqliteConnection(ConstantsDll.SQLITECONNECTIONSTRING + szappconnstr);
            if (con != null)
            {
                con.Open();
                if (con.State != ConnectionState.Open)
                {
                    LogDll.WriteErrorLog(ConstantsDll.LOGDBNOTOPENED);
                    return false;
                }
                Mono.Data.Sqlite.SqliteCommand c = con.CreateCommand();
                if (c != null)
                {
                    try
                    {
                        string szsql = (ConstantsDll.UPDATEFOLDERTABLEINDEX);
                        c.CommandText = szsql;
                        c.Parameters.Add(ConstantsDll.TOTMESSPARAM, DbType.Int64).Value = obj.totMess;
                        c.Parameters.Add(ConstantsDll.MESSSAVEDPARAM, DbType.Int64).Value = obj.messSaved;
                        c.Parameters.Add(ConstantsDll.CMESSSAVEDPARAM, DbType.Int64).Value = obj.cmessSaved;
                        c.Parameters.Add(ConstantsDll.MESSFAILEDPARAM, DbType.Int64).Value = obj.messFailed;
                        c.Parameters.Add(ConstantsDll.YUIDNEXTPARAM, DbType.Int64).Value = obj.uidNext;
                        // The row id comes from shared state rather than from obj. Without a prior
                        // successful read or insert for the same folder, it holds whatever row the
                        // last call set, or 0 after a failed insert.
                        c.Parameters.Add(ConstantsDll.ZFOLDERIDPARAM, DbType.Int64).Value = ConstantsDll.FolderTableIndex;
                        c.Parameters.Add(ConstantsDll.FKEYPARAM, DbType.String).Value = obj.fKey;
                        c.Parameters.Add(ConstantsDll.STATUSPARAM, DbType.Int64).Value = obj.status;
                        // Zero affected rows (no match) and more than one affected row both give
                        // false.
                        if (c.ExecuteNonQuery() != 1)
                        {
                            bret = false;
                        }
                        else
                        {
                            bret = true;
                        }
                    }
                    catch (System.Exception e)
                    {
                        // ERROR12 marks a failure of the update command itself, while ERROR13
                        // below marks failures outside it, such as opening the connection.
                        string szmsg = String.Format(ConstantsDll.TWELVE, e);
                        bool btrue = LogDll.WriteErrorLog(ConstantsDll.HASH + szmsg + ConstantsDll.ERROR12);
                        try
                        {
                            c.Dispose();
                        }
                        catch
                        {
                        }
                        bret = false;
                    }
                }
                // The connection is closed whether the update succeeded or failed, and any error
                // from the close is ignored.
                try
                {
                    con.Close();
                }
                catch
                {
                }
            }
        }
        catch (System.Exception e)
        {
            // Exceptions not caught by the inner handler, for example from creating or opening the
            // connection, are logged with ERROR13 and give false.
            string szmsg = String.Format(ConstantsDll.TWELVE, e);
            bool btrue = LogDll.WriteErrorLog(ConstantsDll.HASH + szmsg + ConstantsDll.ERROR13);
            bret = false;
        }
        return bret;

    }


#endregion
    }
}

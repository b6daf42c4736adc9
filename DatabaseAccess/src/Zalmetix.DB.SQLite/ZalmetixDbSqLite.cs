/*
 * Wraps one SQLite database file. Every call opens a fresh connection from a connection string
 * built once in the constructor, runs its work inside its own transaction, and commits on success.
 * On any exception it rolls back, traces the message and stack, and rethrows. The constructor can
 * delete an existing file and creates the file when it is missing. Reads return either a DataSet
 * shaped by table mappings or a list of raw row arrays. Writes build INSERT or UPDATE text from
 * parallel lists of column names, DbTypes and values, bound as numbered parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Text;
using Zalmetix.Tracing;

namespace Zalmetix.DB.SQLite
{
    public class ZalmetixDbSqLite
    {
        /// <summary>
        /// Set only in the constructor and read by every method; no connection is kept between
        /// calls, so each call is independent of earlier ones.
        /// </summary>
        private readonly string _connectionString;
        /// <summary>
        /// Shared by all methods: verbose messages carry statement text and commit or rollback
        /// notices, while info messages carry exception messages.
        /// </summary>
        private readonly ZalmetixTrace _tracer;

        public ZalmetixDbSqLite(string databasePathName, string password = "", bool forceNewDB = false)
        {
            _tracer = new ZalmetixTrace("ZalmetixDatabase", "Zalmetix Database");
            _tracer.TraceVerbose("Database tracing started");

            var sqlcsb = new SQLiteConnectionStringBuilder { DataSource = databasePathName };

            // A null or empty password leaves Password unset, so the connection string has no
            // password entry at all.
            if (!string.IsNullOrEmpty(password))
            {
                sqlcsb.Password = password;
            }

            _connectionString = sqlcsb.ToString();

            // Deletion runs before the existence check below, so forceNewDB on an existing file
            // always ends with a freshly created file.
            if (forceNewDB && File.Exists(databasePathName))
            {
                _tracer.TraceInfo("Delete old database");
                File.Delete(databasePathName);
            }

            if (!File.Exists(databasePathName))
            {
                using (var sqlCon = new SQLiteConnection(_connectionString))
                {
                    // Opening a connection on a missing path makes SQLite create the file;
                    // ChangePassword then runs with the given password even when it is empty.
                    sqlCon.Open();
                    sqlCon.ChangePassword(password);
                    sqlCon.Close();
                }

                _tracer.TraceInfo("New database is created");
            }
        }

        /// <summary>
        /// Fills a DataSet named tableName from the query. Each mapping pair renames a source table
        /// to a DataSet table: with {"Table" → "Users"}, the adapter's first result table, which by
        /// default is named "Table", lands in the DataSet as "Users".
        /// </summary>
        public DataSet Query(string query,
            string tableName,
            IDictionary<string, string> mapping)
        {
            _tracer.TraceVerbose("{0}", query);

            using (var sqlCon = new SQLiteConnection(_connectionString))
            {
                sqlCon.Open();
                using (var transaction = sqlCon.BeginTransaction())
                {
                    using (var sqlCmd = new SQLiteCommand())
                    {
                        sqlCmd.Connection = sqlCon;

                        try
                        {
                            sqlCmd.CommandText = query;
                            var ds = new DataSet(tableName);

                            using (var adapter = new SQLiteDataAdapter())
                            {
                                adapter.SelectCommand = sqlCmd;
                                // A null mapping throws here, inside the try, so it also goes
                                // through the rollback and rethrow path.
                                foreach (var pair in mapping)
                                {
                                    adapter.TableMappings.Add(pair.Key, pair.Value);
                                }
                                adapter.Fill(ds);
                            }

                            // The query only reads, but the commit still closes the transaction
                            // cleanly before the DataSet is returned.
                            transaction.Commit();
                            _tracer.TraceVerbose("committed");

                            return ds;
                        }
                        catch (Exception ex)
                        {
                            // A bare throw keeps the original exception and stack trace for the
                            // caller after the rollback.
                            transaction.Rollback();
                            _tracer.TraceVerbose("rolled back");
                            _tracer.TraceInfo("{0}", ex.Message);
                            _tracer.TraceVerbose(ex.StackTrace);
                            throw;
                        }
                    }
                }
                sqlCon.Close();
            }

            return null;
        }

        /// <summary>
        /// Treats query as a composite format string and substitutes args as text, not as
        /// parameters. For example, "SELECT * FROM t WHERE id={0}" with args {5} runs "SELECT *
        /// FROM t WHERE id=5". Each row becomes an object array of FieldCount values, and the list
        /// is empty when no rows match.
        /// </summary>
        public List<object[]> Query(string query, params object[] args)
        {
            _tracer.TraceVerbose(query, args);
            var results = new List<object[]>();

            using (var sqlCon = new SQLiteConnection(_connectionString))
            {
                sqlCon.Open();
                using (var transaction = sqlCon.BeginTransaction())
                {
                    using (var sqlCmd = new SQLiteCommand())
                    {
                        sqlCmd.Connection = sqlCon;

                        try
                        {
                            // string.Format parses braces even when args is empty, so literal
                            // braces in the SQL must be written doubled.
                            sqlCmd.CommandText = string.Format(query, args);
                            using (var sqlReader = sqlCmd.ExecuteReader())
                            {
                                while (sqlReader.Read())
                                {
                                    // A new array is made for each row because the results list
                                    // keeps every one of them; database NULLs arrive as
                                    // DBNull.Value.
                                    var result = new object[sqlReader.FieldCount];
                                    sqlReader.GetValues(result);
                                    results.Add(result);
                                }
                            }

                            transaction.Commit();
                            _tracer.TraceVerbose("committed");
                        }
                        catch (Exception ex)
                        {
                            transaction.Rollback();
                            _tracer.TraceVerbose("rolled back");
                            _tracer.TraceInfo("{0}", ex.Message);
                            _tracer.TraceVerbose(ex.StackTrace);
                            throw;
                        }
                    }
                }

                sqlCon.Close();
            }

            return results;
        }

        /// <summary>
        /// Formats the statement the same way as the row-returning Query and runs it, discarding
        /// the affected-row count.
        /// </summary>
        public void QueryNoResult(string query, params object[] args)
        {
            _tracer.TraceVerbose(query, args);

            using (var sqlCon = new SQLiteConnection(_connectionString))
            {
                sqlCon.Open();
                using (var transaction = sqlCon.BeginTransaction())
                {
                    using (var sqlCmd = new SQLiteCommand())
                    {
                        sqlCmd.Connection = sqlCon;

                        try
                        {
                            sqlCmd.CommandText = string.Format(query, args);
                            sqlCmd.ExecuteNonQuery();
                            transaction.Commit();
                            _tracer.TraceVerbose("committed");
                        }
                        catch (Exception ex)
                        {
                            transaction.Rollback();
                            _tracer.TraceVerbose("rolled back");
                            _tracer.TraceInfo("{0}", ex.Message);
                            _tracer.TraceVerbose(ex.StackTrace);
                            throw;
                        }
                    }
                }
                sqlCon.Close();
            }
        }

        public void InsertSingle(string tablename,
            List<string> columnNames,
            List<DbType> columnTypes,
            List<object> objects)
        {
            using (var sqlCon = new SQLiteConnection(_connectionString))
            {
                sqlCon.Open();
                using (var transaction = sqlCon.BeginTransaction())
                {
                    using (var sqlCmd = new SQLiteCommand())
                    {
                        sqlCmd.Connection = sqlCon;

                        try
                        {
                            int count = columnNames.Count;
                            var columns = new StringBuilder();
                            var values = new StringBuilder();

                            for (int i = 0; i < count; i++)
                            {
                                columns.Append(columnNames[i]);
                                values.Append("@var");
                                values.Append(i.ToString(CultureInfo.InvariantCulture));
                                // The separator goes only between entries, never after the last
                                // one, so the column list and value list stay well formed.
                                if (i < count - 1)
                                {
                                    columns.Append(", ");
                                    values.Append(", ");
                                }
                                // The parameter name matches the placeholder appended above for
                                // the same index, which pairs each value with its column.
                                sqlCmd.Parameters.Add("@var" + i, columnTypes[i]).Value = objects[i];
                            }

                            sqlCmd.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", tablename, columns, values);

                            _tracer.TraceVerbose("{0}", sqlCmd.CommandText);

                            sqlCmd.ExecuteNonQuery();
                            transaction.Commit();
                            _tracer.TraceVerbose("committed");
                        }
                        catch (Exception ex)
                        {
                            transaction.Rollback();
                            _tracer.TraceVerbose("rolled back");
                            _tracer.TraceInfo("{0}", ex.Message);
                            _tracer.TraceVerbose(ex.StackTrace);
                            throw;
                        }
                    }
                }
                sqlCon.Close();
            }
        }

        /// <summary>
        /// All rows go in under one transaction, so a failure on any row rolls back every earlier
        /// insert in the batch. The count argument, not objects.Count, sets how many rows are
        /// inserted. objects needs at least count arrays, each with at least rownames.Count values,
        /// and types is read by the same index as rownames.
        /// </summary>
        public void InsertMultiple(string tablename, List<string> rownames, List<DbType> types, int count, List<object[]> objects)
        {
            using (var sqlCon = new SQLiteConnection(_connectionString))
            {
                sqlCon.Open();
                using (var transaction = sqlCon.BeginTransaction())
                {
                    try
                    {
                        int length = rownames.Count;
                        var columns = new StringBuilder();
                        var values = new StringBuilder();

                        int i;
                        for (i = 0; i < length; i++)
                        {
                            columns.Append(rownames[i]);
                            values.Append("@var");
                            values.Append(i.ToString(CultureInfo.InvariantCulture));
                            if (i < length - 1)
                            {
                                columns.Append(", ");
                                values.Append(", ");
                            }
                        }

                        // The column and placeholder text is the same for every row, so it is
                        // built once and reused in the row loop below.
                        string cs = columns.ToString();
                        string vs = values.ToString();

                        for (i = 0; i < count; i++)
                        {
                            // A new command is made per row, so the parameters added in the inner
                            // loop never collide with the previous row's parameters.
                            using (var sqlCmd = new SQLiteCommand())
                            {
                                sqlCmd.Connection = sqlCon;

                                for (int j = 0; j < length; j++)
                                {
                                    sqlCmd.Parameters.Add("@var" + j, types[j]).Value = objects[i][j];
                                }

                                sqlCmd.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", tablename, cs, vs);

                                sqlCmd.ExecuteNonQuery();
                            }
                        }

                        transaction.Commit();
                        _tracer.TraceVerbose("committed");
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        _tracer.TraceVerbose("rolled back");
                        _tracer.TraceInfo("{0}", ex.Message);
                        _tracer.TraceVerbose(ex.StackTrace);
                        throw;
                    }
                }
                sqlCon.Close();
            }
        }

        public void UpdateSingle(string tablename, List<string> rownames, List<DbType> rowtype, List<object> objects, string whereClause)
        {
            using (var sqlCon = new SQLiteConnection(_connectionString))
            {
                sqlCon.Open();
                using (var transaction = sqlCon.BeginTransaction())
                {
                    using (var sqlCmd = new SQLiteCommand())
                    {
                        sqlCmd.Connection = sqlCon;

                        try
                        {
                            int length = rownames.Count;
                            var rows = new StringBuilder();

                            rows.Append("UPDATE ");
                            rows.Append(tablename);
                            rows.Append(" SET ");

                            for (int i = 0; i < length; i++)
                            {
                                sqlCmd.Parameters.Add("@var" + i, rowtype[i]).Value = objects[i];

                                rows.Append(rownames[i]);
                                rows.Append("=@var" + i);

                                if (i < length - 1)
                                {
                                    rows.Append(", ");
                                }
                            }

                            // With a null or empty whereClause no WHERE is written, so the
                            // statement updates every row in the table.
                            if (!string.IsNullOrEmpty(whereClause))
                            {
                                rows.Append(" WHERE ");
                                rows.Append(whereClause);
                            }

                            sqlCmd.CommandText = rows.ToString();

                            // The traced text shows the @varN placeholders, not the bound values.
                            _tracer.TraceVerbose("{0}", sqlCmd.CommandText);

                            sqlCmd.ExecuteNonQuery();
                            transaction.Commit();
                            _tracer.TraceVerbose("committed");
                        }
                        catch (Exception ex)
                        {
                            transaction.Rollback();
                            _tracer.TraceVerbose("rolled back");
                            _tracer.TraceInfo("{0}", ex.Message);
                            _tracer.TraceVerbose(ex.StackTrace);
                            throw;
                        }
                    }
                }
                sqlCon.Close();
            }
        }
    }
}

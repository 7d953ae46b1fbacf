using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;
using System.Reflection;
using UnityEngine;
namespace Zenlarel.Utilities
{
    /// <summary>
    /// Personalization SQLite wrapper tool class, encapsulates the SQL query for dictionary data, execution and other methods.
    /// </summary>
    public class SQLiteAccess
    {
        string m_ConnectionString;
        /// <summary>
        /// Only the connection string is kept. Every query and statement opens and disposes its own
        /// connection, so no connection is held between calls.
        /// </summary>
        public SQLiteAccess(string connectionString)
        {
            m_ConnectionString = connectionString;
        }

        /// <summary>
        /// Get generic data items by primary key value.
        /// </summary>
        /// <param name="pkValue">Primary key value.</param>
        /// <param name="tableName">Table name.</param>
        /// <typeparam name="T">Type parameter.</typeparam>
        public T GetItem<T>(string tableName, object pkValue, string primaryKey = "id") where T : class, new()
        {
            // Each returned column is copied into the public field of T with the same name.
            // Columns without such a field are skipped, and a missing row gives null rather than
            // an empty T.
            DynamicDictionary item = GetItem(tableName, pkValue, primaryKey);
            if (item != null)
            {
                T l_Instance = new T();
                item.ForEach((k, v) =>
                {
                    FieldInfo l_FieldInfo = typeof(T).GetField(k);
                    // SetValue needs field types that match what QueryInternal produces: int for
                    // INTEGER, float for REAL, string for TEXT.
                    if (l_FieldInfo != null)
                        l_FieldInfo.SetValue(l_Instance, v);
                });
                return l_Instance;
            }
            return null;
        }

        public int UpsertItem<T>(string tableName, T item, string primaryKey = "id")
        {
            string[] cols = GetTableColumns(tableName);
            DynamicDictionary l_DynamicDictionary = new DynamicDictionary();
            for (int i = 0, l_Len = cols.Length; i < l_Len; i++)
            {
                // Every table column must have a public field of exactly that name on T.
                FieldInfo l_FieldInfo = typeof(T).GetField(cols[i]);
                l_DynamicDictionary.set(cols[i], l_FieldInfo.GetValue(item));
            }
            // The count from the dictionary overload is passed on, -1 when the statement failed.
            return this.UpsertItem(tableName, l_DynamicDictionary, primaryKey);
        }

        /// <summary>
        /// Get universal data items by primary key value.
        /// </summary>
        /// <param name="tableName">Table name.</param>
        /// <param name="pkValue">Primary key value.</param>
        public DynamicDictionary GetItem(string tableName, object pkValue, string primaryKey = "id")
        {
            // Columns come from table_info, so every column of the row is read by name, whatever
            // order SELECT * returns.
            string[] columns = GetTableColumns(tableName);
            // Single quotes in the key are doubled so it stays one SQL string literal, e.g. O'Neil
            // becomes 'O''Neil'. tableName and primaryKey must be plain identifiers; they are
            // placed between backticks as given.
            string sql = string.Format("SELECT * FROM `{0}` WHERE `{1}` = '{2}'", tableName, primaryKey, pkValue.ToString().Replace("'", "''"));
            string error;
            DynamicList dataList = Query(sql, columns, out error);
            // Errors are only logged. A failed query yields an empty list, so the method returns
            // null as for a missing row.
            if (!string.IsNullOrEmpty(error))
            {
                Debug.Log("[SQLiteAccess] GetItem: " + error);
            }

            // Only the first matching row is returned.
            return dataList.Count > 0 ? dataList.Get(0) as DynamicDictionary : null;
        }

        /// <param name="tableName">Table name.</param>
        /// <param name="item">Data item.</param>
        public int UpsertItem(string tableName, DynamicDictionary item, string primaryKey = "id")
        {
            // Without a key value the row can be neither found nor written, so nothing happens and
            // 0 is returned.
            if (item.get(primaryKey) == null)
            {
                return 0;
            }
            string[] columns = GetTableColumns(tableName);
            string column = null;
            bool l_UpdateOrInsert = false;
            string l_Sql = null;
            //Get old data
            DynamicDictionary oldItem = GetItem(tableName, item.get(primaryKey).ToString(), primaryKey);
            //Update
            if (oldItem != null)
            {
                DynamicDictionary l_NewDD = new DynamicDictionary();
                for (int i = 0, l_Len = columns.Length; i < l_Len; i++)
                {
                    column = columns[i];
                    // A column is written only when the new value is non-null and its text differs
                    // from the stored text. For example, 5 against a stored 5 is skipped, and 5
                    // against a stored NULL is written. A null in item means "leave unchanged", so
                    // this path never sets a column to NULL.
                    if (item.get(column) != null && (oldItem.get(column) == null || item.get(column).ToString().CompareTo(oldItem.get(column).ToString()) != 0))
                    {
                        l_NewDD.set(column, item.get(column));
                        l_UpdateOrInsert = true;
                    }
                }
                //update data by item
                if (l_UpdateOrInsert)
                {
                    // The key is always added back because compileUpdateByIdSql builds its WHERE
                    // clause from it. It also appears in SET with the same value.
                    l_NewDD.set(primaryKey, item.get(primaryKey));
                    l_Sql = compileUpdateByIdSql(l_NewDD, tableName, primaryKey);
                    string error = null;
                    int l_Result = Execute(l_Sql, out error);
                    if (!string.IsNullOrEmpty(error))
                    {
                        Debug.Log("[SqliteAccess] UpsertItemById: " + error + ", while execute " + l_Sql);
                    }
                    // -1 when the statement failed, otherwise the number of rows changed.
                    return l_Result;
                }
            }
            //Insert
            else
            {
                DynamicDictionary l_NewDD = new DynamicDictionary();
                for (int i = 0, l_Len = columns.Length; i < l_Len; i++)
                {
                    column = columns[i];
                    // Only non-null columns are inserted, so the others take the table default.
                    // Keys in item that are not table columns are ignored on both paths.
                    if (item.get(column) != null)
                    {
                        l_NewDD.set(column, item.get(column));
                        l_UpdateOrInsert = true;
                    }
                }
                //If any column has a value, insert a new one
                if (l_UpdateOrInsert)
                {
                    //Insert Item
                    l_Sql = compileInsertSql(l_NewDD, tableName);
                    string error = null;
                    int l_Result = Execute(l_Sql, out error);
                    if (!string.IsNullOrEmpty(error))
                    {
                        Debug.Log("[SqliteAccess] UpsertItemById: " + error + ", while execute " + l_Sql);
                    }
                    return l_Result;
                }
            }
            // Reached when nothing differed from the stored row or when item held no value for any
            // column.
            return 0;
        }

        /// <summary>
        /// Get all the field names of the data table
        /// </summary>
        /// <returns>field name</returns>
        /// <param name="tableName">Table name.</param>
        public string[] GetTableColumns(string tableName)
        {
            //Get list of field information
            DynamicList fieldInfoList = GetTableInfo(tableName);
            // One entry per column in table order. A table with no columns reported gives an empty
            // array.
            string[] columns = new string[fieldInfoList.Count];
            for (int i = 0; i < fieldInfoList.Count; i++)
            {
                //Gets the details of the field
                DynamicDictionary fieldInfo = fieldInfoList.Get(i) as DynamicDictionary;
                //Deposit field name in array
                columns[i] = fieldInfo.get("name").ToString();
            }
            return columns;
        }

        /// <summary>
        /// Get the information of all the fields in the data table
        /// </summary>
        /// <returns>Gets the specified column of information, including the cid, name, type</returns>
        /// <param name="tableName">Table name.</param>
        public DynamicList GetTableInfo(string tableName)
        {
            // The name is wrapped in square brackets, SQLite's alternate identifier quoting, and
            // is not escaped.
            string sql = string.Format("PRAGMA table_info([{0}])", tableName);
            //Gets the specified column of information, including the cid, name, type
            string[] columns = new string[] { "cid", "name", "type" };
            string error = null;
            DynamicList dataList = Query(sql, columns, out error);
            if (!string.IsNullOrEmpty(error))
            {
                Debug.Log("[GetTableInfo] GetTableInfo: " + error);
            }
            return dataList;
        }

        /// <summary>
        /// Execute SELECT statement, specify return type
        /// </summary>
        /// <param name="sql">SQL statement to query</param>
        /// <param name="columns">Query for the specified column name</param>
        /// <param name="types">Specifies the column type, as in ：{ "String", "String", "String", "String", "Int32" }</param>
        /// <param name="error">Error</param>
        /// <returns>Query the data returned by the</returns>
        public DynamicList Query(string sql, string[] columns, string[] types, out string error)
        {
            // SQL errors never escape. The message goes to error and an empty list is returned, so
            // callers must check error to tell a failure from zero rows.
            try
            {
                error = null;
                return QueryInternal(sql, columns, types);
            }
            catch (Exception e)
            {
                error = e.Message;
                return new DynamicList(null);
            }
        }

        /// <summary>
        /// Must be call  when Execute Query , to handle the error .
        /// </summary>
        /// <param name="sql">SQL statement to query</param>
        /// <param name="columns">Query for the specified column name</param>
        /// <param name="error">Error</param>
        public DynamicList Query(string sql, string[] columns, out string error)
        {
            try
            {
                error = null;
                return QueryInternal(sql, columns);
            }
            catch (Exception e)
            {
                error = e.Message;
                return new DynamicList(null);
            }
        }
        /// <summary>
        /// Must be call  when Execute ,Create，Update, Delete ,to handle the error .
        /// </summary>
        /// <returns>The execute.</returns>
        /// <param name="sql">SQLite query.</param>
        /// <param name="error">Error.</param>
        public int Execute(string sql, out string error)
        {
            // Returns the affected row count, or -1 with the message in error.
            try
            {
                error = null;
                return Execute(sql);
            }
            catch (Exception e)
            {
                error = e.Message;
                return -1;
            }
        }

        public int ExecuteInsert(string sql, out int lastInsertRowId, out string error)
        {
            lastInsertRowId = 0;
            error = null;
            using (var l_SqliteConnection = new SqliteConnection(m_ConnectionString))
            {
                // Only SqliteException becomes -1; any other exception propagates.
                try
                {
                    l_SqliteConnection.Open();
                    SqliteCommand dbcmd = new SqliteCommand(sql, l_SqliteConnection);
                    int l_Result = dbcmd.ExecuteNonQuery();
                    dbcmd.Dispose();
                    if (l_Result > 0)
                    {
                        // last_insert_rowid is per connection, so it must run on the same open
                        // connection. lastInsertRowId stays 0 when no row was written.
                        SqliteCommand rowIdCmd = new SqliteCommand("SELECT last_insert_rowid();", l_SqliteConnection);
                        Int64 id = (Int64)rowIdCmd.ExecuteScalar();
                        rowIdCmd.Dispose();
                        // Convert.ToInt32 throws OverflowException for row ids above int.MaxValue.
                        lastInsertRowId = Convert.ToInt32(id);
                    }

                    return l_Result;
                }
                catch (SqliteException e)
                {
                    l_SqliteConnection.Close();
                    error = e.Message;
                    return -1;
                }
            }
        }

        /// <summary>
        /// Execute Select SQL sentence
        /// </summary>
        /// <returns>Query the data returned by the</returns>
        DynamicList QueryInternal(string sql, string[] columns, string[] types = null)
        {
            var l_DynamicList = new DynamicList(null);
            using (var l_sqlConnection = new SqliteConnection(m_ConnectionString))
            {
                using (var l_SqliteCommand = new SqliteCommand(sql, l_sqlConnection))
                {
                    try
                    {
                        l_sqlConnection.Open();
                        using (var l_SqliteDataReader = l_SqliteCommand.ExecuteReader())
                        {
                            while (l_SqliteDataReader.Read())
                            {
                                var l_DynamicDictionary = new DynamicDictionary();
                                for (var i = 0; i < columns.Length; i++)
                                {
                                    // Each requested column must be present in the result set.
                                    var l_Ordinal = l_SqliteDataReader.GetOrdinal(columns[i]);
                                    //Empty object
                                    if (l_SqliteDataReader.IsDBNull(l_Ordinal))
                                    {
                                        l_DynamicDictionary.set(columns[i], null);
                                        continue;
                                    }
                                    // types is indexed by the reader ordinal, not by i, so it must
                                    // follow the result set's column order.
                                    string columnType = types == null ? l_SqliteDataReader.GetDataTypeName(l_Ordinal) : types[l_Ordinal];
                                    if (string.Equals(columnType, "INTEGER", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // INTEGER values are read as 32-bit ints.
                                        l_DynamicDictionary.set(columns[i], l_SqliteDataReader.GetInt32(l_Ordinal));
                                    }
                                    else if (string.Equals(columnType, "Int64", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // Int64 values are narrowed, and Convert.ToInt32 throws
                                        // OverflowException outside the int range.
                                        l_DynamicDictionary.set(columns[i], Convert.ToInt32(l_SqliteDataReader.GetInt64(l_Ordinal)));
                                    }
                                    else if (string.Equals(columnType, "TEXT", StringComparison.OrdinalIgnoreCase) ||
                                        string.Equals(columnType, "String", StringComparison.OrdinalIgnoreCase))
                                    {
                                        l_DynamicDictionary.set(columns[i], l_SqliteDataReader.GetString(l_Ordinal));
                                    }
                                    else if (string.Equals(columnType, "NULL", StringComparison.OrdinalIgnoreCase))
                                    {
                                        l_DynamicDictionary.set(columns[i], null);
                                    }
                                    else if (string.Equals(columnType, "REAL", StringComparison.OrdinalIgnoreCase))
                                    {
                                        // REAL is read as float, so doubles lose precision. A type
                                        // name matching no branch, such as BLOB, leaves the key
                                        // unset, unlike NULL, which sets a null value.
                                        l_DynamicDictionary.set(columns[i], l_SqliteDataReader.GetFloat(l_Ordinal));
                                    }
                                }
                                l_DynamicList.Add(l_DynamicDictionary);
                            }
                            l_SqliteDataReader.Close();
                        }
                    }
                    catch (SqliteException e)
                    {
                        // Rethrowing as a plain Exception keeps only the message. The Query
                        // overloads catch it and hand it back through error.
                        l_sqlConnection.Close();
                        throw new Exception(e.Message);
                    }
                }
            }

            return l_DynamicList;
        }

        /// <summary>
        /// Execute Create，Insert，Update，Delete SQL statements
        /// </summary>
        public int Execute(string sql)
        {
            using (var l_sqlConnection = new SqliteConnection(m_ConnectionString))
            {
                using (var l_SqliteCommand = new SqliteCommand(sql, l_sqlConnection))
                {
                    try
                    {
                        l_sqlConnection.Open(); //open database
                        return l_SqliteCommand.ExecuteNonQuery();//execute sql statement
                    }
                    catch (SqliteException e)
                    {
                        l_sqlConnection.Close();
                        throw new Exception(e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Generate the insert statement according to the dictionary
        /// </summary>
        /// <returns>Insert statement.</returns>
        /// <param name="item">Data item SQL type：key-value.</param>
        /// <param name="tableName">Table name.</param>
        string compileInsertSql(DynamicDictionary item, string tableName)
        {
            string columnStr = null, valueStr = null;
            item.ForEach((k, v) =>
            {
                // Columns and values are built in the same ForEach pass, so their orders always
                // match. Callers must pass at least one entry. Every non-null value becomes a
                // quoted string, e.g. {id:3, name:"Tom's"} gives (`id`,`name`) VALUES
                // ('3','Tom''s').
                columnStr = columnStr == null ? string.Format("`{0}`", k) : string.Format("{0},`{1}`", columnStr, k);
                string l_Value = v != null ? string.Format("'{0}'", v.ToString().Replace("'", "''")) : "NULL";
                valueStr = valueStr == null ? l_Value : string.Format("{0},{1}", valueStr, l_Value);
            });

            return string.Format("INSERT INTO `{0}` ({1}) VALUES ({2})", tableName, columnStr, valueStr);
        }

        /// <summary>
        ///  Generate updated sql sentence .
        /// </summary>
        /// <returns>The update by identifier sql.</returns>
        /// <param name="item">Item.</param>
        /// <param name="tableName">Table name.</param>
        string compileUpdateByIdSql(DynamicDictionary item, string tableName, string primaryKey = "id")
        {
            string columnStr = null;
            item.ForEach((k, v) =>
            {
                string l_Value = v != null ? string.Format("'{0}'", v.ToString().Replace("'", "''")) : "NULL";
                columnStr = columnStr == null ? string.Format("`{0}` = {1}", k, l_Value) : string.Format("{0},`{1}` = {2}", columnStr, k, l_Value);
            });
            // item must hold the primary key, which is also emitted in SET.
            string l_WhereSql = string.Format("WHERE `{0}` = '{1}'", primaryKey, item.get(primaryKey).ToString().Replace("'", "''"));
            return string.Format("UPDATE `{0}` SET {1} {2}", tableName, columnStr, l_WhereSql);
        }

        /// <summary>
        ///  Generate delete sql sentence.
        /// </summary>
        /// <returns>The delete by identifier sql.</returns>
        /// <param name="itemIdsToDelete">Item identifiers to delete.</param>
        /// <param name="tableName">Table name.</param>
        string compileDeleteWithIdsSql(List<string> itemIdsToDelete, string tableName, string primaryKey = "id")
        {
            string valueString = null;
            for (int i = 0, l_Len = itemIdsToDelete.Count; i < l_Len; i++)
            {
                string id = itemIdsToDelete[i];
                // Ids are quoted like other values. A null id becomes NULL, which IN never
                // matches.
                var l_Value = id != null ? string.Format("'{0}'", id.Replace("'", "''")) : "NULL";
                valueString = valueString == null ? l_Value : valueString + "," + l_Value;
            }
            return string.Format("DELETE FROM `{0}` WHERE `{1}` in ({2})", tableName, primaryKey, valueString);
        }
    }
}

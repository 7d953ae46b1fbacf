/*
 * Caches one access object per database name and builds its connection string from the setting
 * module's database folder. QueryAsync runs the query on a worker task and calls the Lua function
 * with error and results back on the main thread. Upgrade starts an operation, and Unity's
 * per-frame Update polls each one until its Update returns false.
 */
using System;
using System.Collections.Generic;
using Zenlarel;
using Zenlarel.Utilities;
using UnityEngine;
using U3D.Threading.Tasks;

namespace Zenlarel.Modules
{
    /// <summary>
    /// Keeps one SQLiteAccess per database name. The Query, Execute and QueryAsync shortcuts all
    /// use the "zenlarel" database.
    /// </summary>
    public class SQLiteManager : Module
    {
        /// <summary>
        /// Looked up by type through the facade on every access; null until the module has been
        /// added.
        /// </summary>
        public static SQLiteManager Instance
        {
            get
            {
                return AppFacade.Instance.GetModule<SQLiteManager>();
            }
        }

        private Dictionary<string, SQLiteAccess> m_dbAccesses = new Dictionary<string, SQLiteAccess>();

        public SQLiteAccess GetDbAccess(string databaseName)
        {
            SQLiteAccess dbAccess = null;
            // The name is the cache key exactly as given, so "zenlarel" and "zenlarel.db" get
            // separate access objects for one file.
            if (m_dbAccesses.TryGetValue(databaseName, out dbAccess))
            {
                return dbAccess;
            }
            string connectionString = GetConnectionString(databaseName);
            dbAccess = new SQLiteAccess(connectionString);
            m_dbAccesses.Add(databaseName, dbAccess);
            return dbAccess;
        }

        private string GetConnectionString(string databaseName)
        {
            string databasePath = SettingManager.Instance.databasePath;
            // E.g. "zenlarel" becomes "zenlarel.db"; names already ending in .db are kept.
            if (!databaseName.EndsWith(".db"))
            {
                databaseName += ".db";
            }

            // Folder and file name are joined directly, which works because databasePath ends in a
            // slash.
            if (Application.platform == RuntimePlatform.Android)
            {
                return "URI=file:" + databasePath + databaseName;
            }
            else
            {
                return "data source=" + databasePath + databaseName;
            }
        }

        public DatabaseUpgradeOperation Upgrade()
        {
            DatabaseUpgradeOperation op = new DatabaseUpgradeOperation();
            op.Start();
            m_InProgressOperations.Add(op);
            return op;
        }

        private List<DatabaseUpgradeOperation> m_InProgressOperations = new List<DatabaseUpgradeOperation>();

        void Update()
        {
            // The index moves on only when the operation is kept, so removing one does not skip
            // the next.
            for (int i = 0; i < m_InProgressOperations.Count;)
            {
                if (!m_InProgressOperations[i].Update())
                {
                    m_InProgressOperations.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }

        public DynamicList Query(string sql, string[] columns, string[] types, out string error)
        {
            SQLiteAccess dbAccess = GetDbAccess("zenlarel");
            return dbAccess.Query(sql, columns, types, out error);
        }

        public DynamicList Query(string sql, string[] columns, out string error)
        {
            SQLiteAccess dbAccess = GetDbAccess("zenlarel");
            return dbAccess.Query(sql, columns, out error);
        }

        public int Execute(string sql, out string error)
        {
            SQLiteAccess dbAccess = GetDbAccess("zenlarel");
            return dbAccess.Execute(sql, out error);
        }

        public int ExecuteInsert(string sql, out int lastInsertRowId, out string error)
        {
            SQLiteAccess dbAccess = GetDbAccess("zenlarel");
            return dbAccess.ExecuteInsert(sql, out lastInsertRowId, out error);
        }

        public void QueryAsync(string sql, string[] items, LuaInterface.LuaFunction luaFunc)
        {
            DynamicList results = null;
            string error = null;
            SQLiteAccess dbAccess = GetDbAccess("zenlarel");
            // results and error are captured locals set by the worker and read by the continuation
            // once the task has run.
            Task.Run(() =>
            {
                results = dbAccess.Query(sql, items, out error);
            }).ContinueInMainThreadWith((t) =>
            {
                luaFunc.Call(error, results);
            });
        }
    }
}

/*
 * Tests SQLiteManager's config-driven database upgrades, its SQLiteAccess helpers, and async
 * queries that report into Lua. The constructor copies the shipped Configs/database.json into a
 * temp Assets folder so each test may rewrite it. Upgrade starts the operation and waits until it
 * is done. The versions already run are remembered in PlayerPrefs per database, and that record
 * decides what a later upgrade runs.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;
using U3D.Threading;
using UnityEngine;
using Xunit;
using Zenlarel;
using Zenlarel.Modules;
using Zenlarel.Utilities;

namespace Game.Tests
{
    public class SqliteTest : AppTest
    {
        readonly string m_DatabaseConfig;
        readonly SQLiteManager m_Sqlite;

        public SqliteTest()
        {
            // With dataPath cleared, streamingAssetsPath resolves to the shipped config; the line
            // after it points the app at the temp folder.
            Application.dataPath = null;
            string shipped = Path.Combine(Application.streamingAssetsPath, "Configs", "database.json");
            Application.dataPath = TempDir + "/Assets";
            m_DatabaseConfig = Application.streamingAssetsPath + "/Configs/database.json";
            // SQLiteManager reads this copy, so tests can change it without touching the shipped
            // file.
            File.Copy(shipped, m_DatabaseConfig);
            InitSettings();
            m_Sqlite = Add<SQLiteManager>();
        }

        DatabaseUpgradeOperation Upgrade()
        {
            DatabaseUpgradeOperation op = m_Sqlite.Upgrade();
            // The upgrade runs asynchronously, so Settle polls op.IsDone.
            Settle(op.IsDone);
            return op;
        }

        [Fact]
        public void UpgradeCreatesEachDatabaseAtItsNewestVersionAndLaterRunsOnlyNewVersions()
        {
            // An empty Error means success.
            Assert.Equal(string.Empty, Upgrade().Error);
            Assert.Equal(1, PlayerPrefs.GetInt("DatabaseVersion"));
            // Databases other than zenlarel record their version under a key with the database
            // name appended.
            Assert.Equal(1, PlayerPrefs.GetInt("DatabaseVersion_zenlarel-download"));
            string databases = Zenlarel.SettingManager.Instance.databasePath;
            Assert.True(File.Exists(databases + "zenlarel.db"));
            Assert.Equal(new[] { "name", "hash", "size", "group_" }, m_Sqlite.GetDbAccess("zenlarel-download").GetTableColumns("asset_download_files"));

            // Version 1 again would fail: its table exists and CREATE TABLE t has no IF NOT EXISTS.
            var config = JObject.Parse(File.ReadAllText(m_DatabaseConfig));
            config["zenlarel"]["1"] = new JArray("CREATE TABLE t (v INTEGER)");
            File.WriteAllText(m_DatabaseConfig, config.ToString());
            // Without its version key, zenlarel is upgraded from nothing, so the new version 1
            // runs and creates t.
            PlayerPrefs.DeleteKey("DatabaseVersion");
            Assert.Equal(string.Empty, Upgrade().Error);
            config["zenlarel"]["2"] = new JArray("INSERT INTO t VALUES (7)");
            File.WriteAllText(m_DatabaseConfig, config.ToString());
            // This passes only because version 1 is skipped this time, since its CREATE TABLE t
            // would now fail; only version 2 runs.
            Assert.Equal(string.Empty, Upgrade().Error);

            Assert.Equal(2, PlayerPrefs.GetInt("DatabaseVersion"));
            string error;
            DynamicList rows = m_Sqlite.Query("SELECT v FROM t", new[] { "v" }, out error);
            Assert.Equal(1, rows.Count);
            // The single row holds the 7 inserted by version 2, so version 2 ran exactly once.
            Assert.Equal(7, ((DynamicDictionary)rows.Get(0)).get("v"));
        }

        [Fact]
        public void AMissingOrMalformedConfigGivesTheError()
        {
            File.WriteAllText(m_DatabaseConfig, "{ not json");
            // Malformed JSON and a missing file give different messages, each naming the config
            // path.
            Assert.Equal("invalid json format of Configs/database.json", Upgrade().Error);
            File.Delete(m_DatabaseConfig);
            Assert.Equal("fail to find Configs/database.json", Upgrade().Error);
        }

        [Fact]
        public void AccessUpsertsOnlyChangedColumnsAndMapsRowsOntoFields()
        {
            Upgrade();
            SQLiteAccess db = m_Sqlite.GetDbAccess("zenlarel-download");
            // The apostrophe in the name checks that values are quoted when written into SQL.
            var item = new AssetFileItem { name = "it's.png", hash = "h1", size = 3, group_ = "ui" };
            db.UpsertItem("asset_download_files", item, "name");

            var change = new DynamicDictionary();
            change.set("name", "it's.png");
            change.set("hash", "h2");
            // Returns the number of rows changed: 1 while the hash differs, then 0 once the row
            // already holds h2.
            Assert.Equal(1, db.UpsertItem("asset_download_files", change, "name"));
            Assert.Equal(0, db.UpsertItem("asset_download_files", change, "name"));

            AssetFileItem read = db.GetItem<AssetFileItem>("asset_download_files", "it's.png", "name");
            // Columns left out of the change keep the values from the first insert.
            Assert.Equal(("it's.png", "h2", 3, "ui"), (read.name, read.hash, read.size, read.group_));
            Assert.Null(db.GetItem<AssetFileItem>("asset_download_files", "other", "name"));

            int id;
            string error;
            Assert.Equal(1, db.ExecuteInsert("INSERT INTO asset_download_files (name) VALUES ('b')", out id, out error));
            // The inserted row gets id 2, after the row added by the upsert.
            Assert.Equal(2, id);
        }

        [Fact]
        public void BadSqlIsReportedInErrorWithoutThrowing()
        {
            Upgrade();
            SQLiteAccess db = m_Sqlite.GetDbAccess("zenlarel-download");
            string error;
            // Failures return an empty list or -1 and put SQLite's message in error instead of
            // throwing.
            Assert.Equal(0, db.Query("SELECT * FROM missing", new[] { "name" }, out error).Count);
            Assert.Contains("no such table: missing", error);
            Assert.Equal(-1, db.Execute("INSERT INTO nowhere VALUES (1)", out error));
            Assert.Contains("no such table: nowhere", error);
            int id;
            Assert.Equal(-1, db.ExecuteInsert("INSERT INTO nowhere VALUES (1)", out id, out error));
            Assert.Contains("no such table: nowhere", error);
        }

        [Fact]
        public void QueryAsyncHandsTheRowsOrTheErrorToLuaOnTheMainThread()
        {
            Upgrade();
            // The dispatcher carries each worker result back to the main thread, where the Lua
            // callback runs.
            Dispatcher.Initialize();
            StartLua();
            State.DoString(@"
                results = {}
                function got(error, rows)
                    if error then results[#results + 1] = error return end
                    results[#results + 1] = rows.Count .. ':' .. tostring(rows:Get(0):get('user_version'))
                end");

            m_Sqlite.QueryAsync("PRAGMA user_version", new[] { "user_version" }, State.GetFunction("got"));
            Settle(() => Count() == 1);
            m_Sqlite.QueryAsync("SELECT * FROM missing", new[] { "v" }, State.GetFunction("got"));
            Settle(() => Count() == 2);

            State.DoString("result = table.concat(results, ' | ')");
            // Results arrive in order: one row holding 1, then the missing-table error.
            Assert.Matches("^1:1 \\| .*no such table: missing", (string)Global("result"));
        }

        [Fact]
        public void QueryAsyncOnAWorkerLeavesTheAccessesTheMainThreadOpensMeanwhileIntact()
        {
            Upgrade();
            Dispatcher.Initialize();
            StartLua();
            State.DoString("results = {} function got(error, rows) results[#results + 1] = error or rows.Count end");

            // Each round starts a query on a worker while the main thread opens 1000 accesses on
            // the same manager. Each name must still return the same access afterwards.
            for (int round = 0; round < 200; round++)
            {
                var sqlite = new GameObject("sqlite").AddComponent<SQLiteManager>();
                sqlite.QueryAsync("PRAGMA user_version", new[] { "user_version" }, State.GetFunction("got"));
                var opened = new List<SQLiteAccess>();
                for (int i = 0; i < 1000; i++) opened.Add(sqlite.GetDbAccess("db" + i));
                for (int i = 0; i < 1000; i++) Assert.Same(opened[i], sqlite.GetDbAccess("db" + i));
            }
            Settle(() => Count() == 200);

            State.DoString("result = table.concat(results)");
            // Each callback appends the row count 1, so 200 ones mean every query succeeded.
            Assert.Equal(new string('1', 200), Global("result"));
        }

        static int Count()
        {
            // Lua numbers are doubles, so the length is unboxed as a double before the int cast.
            State.DoString("n = #results");
            return (int)(double)Global("n");
        }
    }
}

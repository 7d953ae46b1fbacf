/*
 * Brings each SQLite database listed in the streamed database.json config up to the newest version
 * it lists. It does this by executing the files listed for every version newer than the one
 * remembered in PlayerPrefs. Start begins loading the config, and Update polls that load. Once the
 * config is parsed, StartUpgrade reads the local versions and opens database accesses on the
 * calling thread, then runs Upgrade on a background task. Upgrade sets AfterUpgrade when it ends,
 * and the next Update saves the new versions to PlayerPrefs, collects the errors and finishes.
 * Loading fills the first half of progress and upgrading the second.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Zenlarel.Utilities;
using CAT = U3D.Threading.Tasks;
using System.Text;

namespace Zenlarel.Modules
{
	public class DatabaseUpgradeOperation : Operation 
	{
        /// <summary>
        /// Disposed and cleared as soon as the config has been read, whether or not it parsed.
        /// </summary>
        WWW m_LoadConfigOp = null;
        string m_ConfigFileName;
        string m_DatabasePath;

        /// <summary>
        /// Maps each database name to an object whose integer-named properties are versions, each
        /// holding an array of file names passed to Execute.
        /// </summary>
        JObject m_JsonRoot = null;
        /// <summary>
        /// Starting version per database, -1 when unknown or when its file is missing.
        /// </summary>
        Dictionary<string, int> m_OldDatabaseVersions = new Dictionary<string, int>();
        /// <summary>
        /// Filled only for databases that advanced; these are the values written back to
        /// PlayerPrefs.
        /// </summary>
        Dictionary<string, int> m_NewDatabaseVersions = new Dictionary<string, int>();
        /// <summary>
        /// At most one error per database, the first one raised.
        /// </summary>
        Dictionary<string, string> m_UpgradingErrors = new Dictionary<string, string>();
        Dictionary<string, SQLiteAccess> m_DbAccesses = new Dictionary<string, SQLiteAccess>();

        private enum State
        {
            Init,
            LoadConfig,
            Upgrade,
            AfterUpgrade,
            Done
        }

        private float m_ProgressRatioForUpgrade = 0.5f;


        private State m_State = State.Init;

		public DatabaseUpgradeOperation()
		{
			m_ConfigFileName = "Configs/database.json";
            m_State = State.Init;

            // Joined directly with name + ".db", so it must end with a separator.
            m_DatabasePath = SettingManager.Instance.databasePath;

            m_Progress = 0;
		}

		string m_Error;
		public override string Error
		{
			get 
			{
				return m_Error;
			}
		}

		float m_Progress;
		public override float Progress
		{
			get
			{
				return m_Progress;
			}
		}

        public void Start()
        {
            string path = PathUtil.WrapWWWPath(Application.streamingAssetsPath + "/" + m_ConfigFileName);

            m_LoadConfigOp = new WWW(path);
            m_State = State.LoadConfig;
        }

		public override bool Update ()
		{
            if (m_State == State.LoadConfig)
            {
                // During loading, progress covers only the first half, e.g. a load progress of 0.6
                // gives 0.3.
                m_Progress = m_LoadConfigOp.progress * (1f - m_ProgressRatioForUpgrade);

                if(!string.IsNullOrEmpty(m_LoadConfigOp.error))
                {
                    m_Error = "fail to find " + m_ConfigFileName;
                    m_LoadConfigOp.Dispose();
                    m_State = State.Done;
                    return false;
                }

                if (m_LoadConfigOp.isDone)
                {
                    try
                    {
                        // A parse failure ends the run with an error; the finally block disposes
                        // the request on both paths.
                        m_JsonRoot = JsonConvert.DeserializeObject<JObject>(m_LoadConfigOp.text);
                    }
                    catch
                    {
                        m_Error = "invalid json format of " + m_ConfigFileName;
                        m_State = State.Done;
                        return false;
                    }
                    finally
                    {
                        if (m_LoadConfigOp != null)
                        {
                            m_LoadConfigOp.Dispose();
                            m_LoadConfigOp = null;
                        }
                    }

                    StartUpgrade();
                }
            }
            else if(m_State == State.AfterUpgrade)
            {
                // The zenlarel database keeps the plain DatabaseVersion key and every other
                // database gets a suffixed key, matching how StartUpgrade reads them.
                foreach (var db in m_NewDatabaseVersions)
                {
                    if(db.Key.CompareTo("zenlarel") == 0)
                        PlayerPrefs.SetInt("DatabaseVersion", db.Value);
                    else
                        PlayerPrefs.SetInt("DatabaseVersion_"+db.Key, db.Value);

                    Debug.Log(string.Format("[DatabaseUpgradeOperation] Update: new version of {0}.db is {1}", db.Key, db.Value));
                }
                
                m_Progress = 1f;
                // Empty when no database failed; IsDone depends only on the state, so the caller
                // must read Error to tell success from failure.
                m_Error = FindError();
                m_State = State.Done;
                return false;
            }

            // Keeps returning true through the Upgrade state while the background task runs.
            return true;
		}

        private void StartUpgrade()
        {
            m_State = State.Upgrade;


            // get the local  version information
            foreach (JProperty property in m_JsonRoot.Properties())
            {
                int version = -1;

                if (property.Name.CompareTo("zenlarel") == 0)
                    version = PlayerPrefs.GetInt("DatabaseVersion", -1);
                else
                    version = PlayerPrefs.GetInt("DatabaseVersion_" + property.Name, -1);

                // to avoid incomplete db file between builds,
                // the local version is reset to -1 if the database file does not exist.
                string path = m_DatabasePath + property.Name + ".db";
                // A missing database file forces -1, so every version in the config runs against a
                // fresh file.
                if (!File.Exists(path))
                {
                    version = -1;
                }

                if (!m_OldDatabaseVersions.ContainsKey(property.Name))
                    m_OldDatabaseVersions.Add(property.Name, version);
            }

            SQLiteManager manager = SQLiteManager.Instance;

            SQLiteAccess db = null;
            foreach (JProperty property in m_JsonRoot.Properties())
            {
                if (m_DbAccesses.ContainsKey(property.Name)) continue;

                db = manager.GetDbAccess(property.Name);
                m_DbAccesses.Add(property.Name, db);
            }



            // Runs on a background task; Update only learns it ended when the state becomes
            // AfterUpgrade.
            CAT.Task.Run(Upgrade);
        }

        private void Upgrade()
        {
            string dbName = null;
            int localVersion = -1;
            int newVersion = -1;
            List<int> versionList = new List<int>();
            SQLiteAccess db = null;

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            // Make sure the path of db exits.
            var checkDir = System.IO.Path.GetDirectoryName(m_DatabasePath);
            if (!Directory.Exists(checkDir))
                Directory.CreateDirectory(checkDir);


            int dbIndex = 0;
            int fileCount = 0;
            foreach (JProperty property in m_JsonRoot.Properties())
            {
                dbName = property.Name;
                newVersion = -1;
                if (!m_OldDatabaseVersions.TryGetValue(dbName, out localVersion))
                {
                    localVersion = -1;
                }
                // db file is incomplete, it will lead failure of opening db.
                // we should remove it before using cstring's Database interface.
                if (localVersion < 0)
                {
                    string path = m_DatabasePath + dbName + ".db";
                    if(File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }

                var versions = property.Value.Value<JObject>();

                versionList.Clear();
                // Non-integer keys are skipped and the rest sorted ascending, e.g. keys 3, 1, 2
                // and x give [1, 2, 3].
                foreach (JProperty p in versions.Properties())
                {
                    var v = 0;
                    if (int.TryParse(p.Name, out v))
                    {
                        versionList.Add(v);
                    }
                }

                versionList.Sort(delegate (int left, int right) {
                    if (left > right) return 1;
                    else if (left == right) return 0;
                    else return -1;
                });

                try
                {
                    m_DbAccesses.TryGetValue(dbName, out db);

                    fileCount = 0;
                    foreach (int v in versionList)
                    {
                        // Only versions above the local one run, in ascending order; e.g. local 1
                        // runs 2 then 3 and leaves newVersion at 3.
                        if (localVersion < v)
                        {
                            var prop = versions.GetValue(v.ToString());
                            
                            var datafiles = prop.Value<JArray>();

                            for (int i = 0; i < datafiles.Count; ++i)
                            {
                                var filename = datafiles[i].Value<string>();

                                db.Execute(filename);
                            }
                            newVersion = v;
                        }

                        // increase progress
                        fileCount++;
                        // Worked progress for the second of three versions of the first of two
                        // databases: 0.5 + 0.5 * ((0 + 2/3) / 2) ≈ 0.667.
                        m_Progress = (1f - m_ProgressRatioForUpgrade) + m_ProgressRatioForUpgrade
                                        * ((dbIndex + fileCount / (versionList.Count * 1f)) / m_JsonRoot.Count);
                    }
                }
                catch (Exception ex)
                {
                    // A failure skips the remaining versions of this database only; the loop
                    // continues with the next one.
                    if (!m_UpgradingErrors.ContainsKey(dbName))
                        m_UpgradingErrors.Add(dbName, ex.ToString());
                }
                finally
                {
                    // Records the highest version fully applied even after a failure, so the next
                    // run resumes after it instead of repeating it.
                    if (newVersion >= 0 && newVersion != localVersion && !m_NewDatabaseVersions.ContainsKey(dbName))
                    {
                        m_NewDatabaseVersions.Add(dbName, newVersion);
                    }
                }

                dbIndex++;

                // update upgrade progress
                m_Progress = (1f - m_ProgressRatioForUpgrade) + m_ProgressRatioForUpgrade 
                                * (1f * dbIndex / m_JsonRoot.Count);
            }
            sw.Stop();
            Debug.Log(string.Format("[DatabaseUpgradeOperation] Upgrade: update database cost time {0}", sw.ElapsedMilliseconds/1000f));

            // Set last, after all progress writes, so Update finishes the run on the main thread.
            m_State = State.AfterUpgrade;
        }

        public override bool IsDone()
        {
            return m_State == State.Done;
        }

        /// <summary>
        /// Builds one line per failed database from the error dictionary.
        /// </summary>
        private string FindError()
        {
            StringBuilder builder = StringBuilderCache.Acquire();
            foreach (var err in m_UpgradingErrors)
            {
                builder.AppendFormat("Fail to update {0} - ", err.Key);
                builder.Append(err.Value);
                builder.Append("\n");
            }
            return StringBuilderCache.GetStringAndRelease(builder);
        }
    }
}

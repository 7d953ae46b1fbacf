using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenlarel;
using Zenlarel.Modules;
using Zenlarel.Utilities;
using U3D.Threading.Tasks;

#region Unity Plugin
#if UNITY_IOS
#endif
#endregion

public class GameState_Upgrading : GameStateBase {
  private enum State {
    None,                     // 无状态
    UpdatingDatabase,         // 更新数据库
    UpdatingAssets,           // 更新资源
    FinishedUpdatingAssets,   // 更新资源完成
    LoadingLuaBundles,        // 加载Lua脚本资源
    LoadingNextScene          // 加载跳转场景，暂不使用
  }

  private DatabaseUpgradeOperation m_DatabaseUpgradeOp;
  private State m_State;
  private AssetUpdateOperation m_AssetUpdateOp;
  private Dictionary<State, float> m_StageProgresses;

  private bool showNetPopup = false;
  private GameObject BadNetPopup;

  public GameState_Upgrading() {
    this.m_StageProgresses = new Dictionary<State, float> {
        { State.None, 0f},
        { State.UpdatingDatabase, 0.1f},
        { State.UpdatingAssets, 0.45f},
        { State.LoadingLuaBundles, 0.45f},
      };
  }

  private Zenlarel.LuaManager m_LuaManager;
  private bool m_WasUpgradeOrUnzip = false;
  private LowSpeedDetector m_LowSpeedDetector;

  private int m_FrameCountPerLoop;
  private int m_Frames;
  private float m_DeltaTimerPerLoop;

  private void Awake()
  {
    m_FrameCountPerLoop = 5;
    m_Frames = 0;
    m_DeltaTimerPerLoop = 0;
  }

  private void Update()
  {
    m_Frames++;
    m_DeltaTimerPerLoop += Time.deltaTime;

    if(m_Frames % m_FrameCountPerLoop == 0)
    {
      OnUpdate(m_DeltaTimerPerLoop);
      m_Frames = 0;
      m_DeltaTimerPerLoop = 0;
    }
  }

  private void OnUpdate(float deltaTimePerLoop)
  {
    if(m_State == State.UpdatingDatabase)
    {
      float baseProgress = CalcFinishedStageProgress(m_State);
      float stageProgress = m_StageProgresses[m_State];
      Progress = baseProgress + stageProgress * m_DatabaseUpgradeOp.Progress;
    }
    else if(m_State == State.UpdatingAssets)
    {
      if(m_AssetUpdateOp.IsUpgrade() || m_AssetUpdateOp.IsUnzip())
      {
        m_WasUpgradeOrUnzip = true;
        float baseProgress = CalcFinishedStageProgress(m_State);
        float stageProgress = m_StageProgresses[m_State];
        Progress = baseProgress + stageProgress * m_AssetUpdateOp.Progress;
      }
      else if(m_AssetUpdateOp.IsDone() && m_WasUpgradeOrUnzip)
      {
        float baseProgress = CalcFinishedStageProgress(m_State);
        float stageProgress = m_StageProgresses[m_State];
        Progress = baseProgress + stageProgress * 1;
      }

      if(m_AssetUpdateOp.IsDownloading())
      {
        m_LowSpeedDetector.Update(m_AssetUpdateOp.DownloadSpeed, deltaTimePerLoop);
      }
      Debug.Log("progress = " + m_AssetUpdateOp.Progress + ", speed = " + m_AssetUpdateOp.DownloadSpeed);
    }
    else if(m_State == State.LoadingLuaBundles)
    {
      float baseProgress = CalcFinishedStageProgress(m_State);
      float stageProgress = m_StageProgresses[m_State];
      Progress = baseProgress + stageProgress * m_LuaManager.InitializeProgress;
    }
  }

  private void OnLowSpeedDetected()
  {
    Debug.Log("low speed detected");
    m_AssetUpdateOp.RequestStop();
    GameMain.Instance.ShowBadNetPopup(string.Empty);
  }

  public override void Enter()
  {
    m_State = State.None;

    IDFAPlugin idfaPlugin = GameObject.Find("GameMain").GetComponent<IDFAPlugin>();
    if(idfaPlugin)
    {
      idfaPlugin.SaveIDFA();
    }

    // 协理下载限速
    m_LowSpeedDetector = new LowSpeedDetector(2000.0f, 5.0f);
    m_LowSpeedDetector.onDetected += OnLowSpeedDetected;

		StartCoroutine(LoadProcess());


  }

  public override void Exit()
  {
  }

  private IEnumerator LoadProcess()
  {
    var settingManager = Zenlarel.SettingManager.Instance;

    // 如果本地发包版本号与当前运行包版本号不一致，清理本地缓存资源
    string localVersion = PlayerPrefs.GetString("AppVersion", string.Empty);
    if(MiscUtil.CompareVersion(Zenlarel.SettingManager.Instance.appVersion, localVersion) > 0)
    {
      // 清理更新资源目录
      if (Directory.Exists(GameSettings.MainResourcePath))
      {
        Directory.Delete(GameSettings.MainResourcePath, true);
      }

      // 更新运行包版本号
      PlayerPrefs.SetString("AppVersion", Zenlarel.SettingManager.Instance.appVersion);
    }

    m_State = State.UpdatingDatabase;
    m_DatabaseUpgradeOp = SQLiteManager.Instance.Upgrade();
    yield return m_DatabaseUpgradeOp;
    if(!string.IsNullOrEmpty(m_DatabaseUpgradeOp.Error))
    {
      Debug.Log("[GameState_Upgrading] LoadProcess: " + m_DatabaseUpgradeOp.Error);
    }

    // 更新资源
    bool updateMode = Zenlarel.SettingManager.Instance.updateMode;
    if(updateMode)
    {
      Debug.Log("Update Mode Start!!!!");
      // 更新main.json
      m_State = State.UpdatingAssets;
      m_AssetUpdateOp = Zenlarel.Modules.ResourceDownloader.Instance.UpdateAssets("main.json", settingManager.resourceUrl, false, false, true);
      yield return m_AssetUpdateOp;
      if(!string.IsNullOrEmpty(m_AssetUpdateOp.Error))
      {
        Debug.Log("[GameState_Upgrading] LoadProcess: " + m_AssetUpdateOp.Error);
        GameMain.Instance.ShowBadNetPopup(string.Empty);
      }
      else if(m_AssetUpdateOp.IsDone())
      {
        Debug.Log("[GameState_Upgrading] LoadProcess: finish update asset - " + m_AssetUpdateOp.Message);
      }

      // 更新其他资源
      m_State = State.UpdatingAssets;
      m_AssetUpdateOp = Zenlarel.Modules.ResourceDownloader.Instance.UpdateAssets("update.json", settingManager.resourceUrl, false, false, true);
      yield return m_AssetUpdateOp;
      if(!string.IsNullOrEmpty(m_AssetUpdateOp.Error))
      {
        Debug.Log("[GameState_Upgrading] LoadProcess: " + m_AssetUpdateOp.Error);
      }
      else if(m_AssetUpdateOp.IsDone())
      {
        Debug.LogFormat("[GameState_Upgrading] LoadProcess: finish update asset - {0}", m_AssetUpdateOp.Message);
      }
    }

    // 读取本地资源
    AssetBundleManager assetBundleManager = AppFacade.Instance.AddModule<AssetBundleManager>();
    yield return assetBundleManager.Initialize();
    AppFacade.Instance.AddModule<ResourceManager>();
    AppFacade.Instance.AddModule<ResourceLoader>();
    AppFacade.Instance.AddModule<ResourceCache>();

    // 加载Lua Framework
    m_State = State.LoadingLuaBundles;
    m_LuaManager = AppFacade.Instance.GetModule<Zenlarel.LuaManager>();
    yield return m_LuaManager.Initialize();

    // 运行Lua Framework
    m_LuaManager.StartMain();

    Progress = 1f;

    GameStateMachine.Instance.StateTransition<GameState_Ready>();
    
#region Unity Plugin
#if UNITY_IOS
    IOSToUnity.iOSSpeakerMode();
#endif
#endregion
  }

  private float CalcFinishedStageProgress(State state)
  {
    float baseProgress = 0;
    foreach(KeyValuePair<State, float> kv in this.m_StageProgresses)
    {
      if(kv.Key < state)
      {
        baseProgress += kv.Value;
      }
    }
    return baseProgress;
  }

  private float Progress
  {
    set
    {
      ReceptorManager.Instance.Notify("game.load", new object[] { value });
    }
  }
}

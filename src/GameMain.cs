/*
 * Keeps one startup object alive across scene loads and boots the app over several frames in a
 * fixed order: facade, tags, the first modules, then settings, which are awaited because the
 * channel check that sets tvVersion reads them. TV builds then get a splash, BLE setup, a lower
 * frame rate and a short pause, after which the dispatcher, thread pool, Lua module, the Bluetooth
 * probe and the state machine start. Update polls battery every 180 seconds and, on TV builds
 * only, counts Escape presses toward quitting. Other code reaches the flags and settingManager
 * through the static Instance.
 */
using UnityEngine;
using System.Collections;
using Zenlarel;
using U3D.Threading;
using U3D.Threading.Tasks;
using System;
public class GameMain : MonoBehaviour
{
    #region  public
    /// <summary>
    /// Set by the first GameMain to wake; any later copy destroys itself, so Instance stays on the
    /// first.
    /// </summary>
    private static GameMain instance;
  
    /// <summary>
    /// Seconds since the last battery poll, reset once it passes 180.
    /// </summary>
    private float totalTime;

    [Tooltip("电视专用需要开启")]
    [HideInInspector]
    public bool tvVersion = false;
    [HideInInspector]
    public bool showBlueTooth = false;

    [HideInInspector]
    public SettingManager settingManager;

    public static GameMain Instance
    {
        get { return GameMain.instance; }
    }
    [HideInInspector]
    public int maxFrameRate = 50;

    private int escapePressCount=0;
    private float escapeWindow=1.5f;
    #endregion

    #region Life-cycle

    void Awake()
    {
        GL.Clear(false, true, Color.white);

        if (instance == null)
        {
            instance = this;
            GameObject.DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            // A second copy removes itself so only one instance keeps running.
            GameObject.Destroy(gameObject);
        }

        // Seeding from the tick count makes random sequences differ between runs.
        UnityEngine.Random.InitState(Environment.TickCount);
    }

    /// <summary>
    /// launch dispatcher.
    /// </summary>
    IEnumerator Start()
    {
        // Setup starts one frame after Start is entered.
        yield return null;
        Application.targetFrameRate = maxFrameRate;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        AppFacade app = AppFacade.Instance;
        app.Initialize(gameObject);

        SollaTraTags.Init();
        yield return null;

        app.AddModule<GameObjectUtil>();

        settingManager = app.AddModule<SettingManager>();
        // Must finish before the next line, which reads CHANNEL_VERSION from the loaded settings.
        yield return settingManager.Initialize();

        // A channel such as "tv_box" marks a TV build; any other value leaves tvVersion false.
        tvVersion = settingManager.CHANNEL_VERSION.StartsWith("tv_");
        if (tvVersion)
        {
            GameObject uiRoot = GameObject.Find("UI");
            if (uiRoot)
            {
                uiRoot.AddComponent<LoadSplash>();
            }
            IOSToUnity.InitBLE();
            maxFrameRate = 24;
            Application.targetFrameRate = maxFrameRate;
            yield return new WaitForSeconds(1);
        }

        Dispatcher.Initialize();
        Task.defaultThreadPool.maxThreads = 5;
        app.AddModule<LuaManager>();
        // Runs alongside the rest; showBlueTooth stays false until the request completes.
        StartCoroutine(BlueToothParent());
        
        GameStateMachine stateMachine = AppFacade.Instance.AddModule<GameStateMachine>();
        // The state machine is added and started only after every other module is in place.
        stateMachine.StateTransition<GameState_Initializing>();

    }

    IEnumerator BlueToothParent()
    {
        string url = settingManager.GetValue<string>("bluetooth_parent", "http://www.app-host.example/bluetooth_parent_english.php");
        WWW www = new WWW(url);
        yield return www;

        // Bluetooth is shown only when the request returns no error and the player is on iPhone.
        if (string.IsNullOrEmpty(www.error) && Application.platform == RuntimePlatform.IPhonePlayer)
        {
            showBlueTooth = true;
        }
        else
        {
            showBlueTooth = false;
        }
    }
    

    void Update()
    {
        totalTime += Time.deltaTime;
        // At 50 frames per second this fires about every 9000 frames.
        if (totalTime > 180)
        {
            totalTime = 0;
            IOSToUnity.bleBattery();
        }


       // Everything below is Escape handling for TV builds.
       if (!tvVersion)
       {
            return;
       }
        // Escape presses only count while escapeWindow is above zero, and the first window is 1.5 seconds.
        // The second press shows a hint and the third quits. When the window runs out, the count
        // resets and a new 3-second window opens.
        escapeWindow -= Time.deltaTime;
       if (escapeWindow > 0)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                escapePressCount += 1;
                if (escapePressCount == 2)
                {
                    Debug.Log("再按1次");

                    IOSToUnity.showInfo("再点击一次，退出优学猫数学");
                }
                else if (escapePressCount == 3)
                {
                    Debug.Log("退出");
                    Application.Quit();
                }
            }
        }
      else
        {
            escapePressCount = 0;
            escapeWindow = 3;

        }
    }

    public void ShowBadNetPopup(string message = "")
    {
        // Reads the static instance rather than this object.
        if (!Instance.tvVersion) return;
        GameObject.Instantiate(Resources.Load<GameObject>("Prefab/Popup_net"));
    }
    #endregion
}

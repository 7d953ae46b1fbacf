/*
 * Turns key presses into named remote-control events for Lua listeners. Each frame, Update polls
 * Unity's Input and passes an event key such as "tv_up" to Notify, which hands it to one
 * LuaEventEmitter shared with the AddListener, RemoveListener and Clear methods. Arrows, menu and
 * confirm keys are polled only while GameMain reports the TV version, but Escape is polled in
 * every build. All listeners are dropped when the component is destroyed.
 */
using UnityEngine;
using Zenlarel;
using LuaInterface;

public class TvUtil : Zenlarel.Module
{
    public const string EVENT_TV_MENU = "tv_menu";
    public const string EVENT_TV_UP = "tv_up";
    public const string EVENT_TV_LEFT = "tv_left";
    public const string EVENT_TV_DOWN = "tv_down";
    public const string EVENT_TV_RIGHT = "tv_right";
    public const string EVENT_TV_BACK = "tv_back";
    public const string EVENT_TV_OK = "tv_ok";

    private LuaEventEmitter<LuaEventListener> emitter = new LuaEventEmitter<LuaEventListener>();

    /// <summary>
    /// Only looks the module up in AppFacade and never adds it, so the module must be registered
    /// before this is used.
    /// </summary>
    public static TvUtil Instance
    {
        get
        {
            return AppFacade.Instance.GetModule<TvUtil>();
        }
    }

    void Awake()
    {
    }
    
    /// <summary>
    /// Keys are checked one after another, so two keys pressed in the same frame send two events,
    /// in this order.
    /// </summary>
    void Update()
    {
        // PC模拟
        if (GameMain.Instance.tvVersion)
        {
            if (Input.GetKeyDown(KeyCode.Menu))
            {
                Notify(TvUtil.EVENT_TV_MENU, null);
            }
            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                Notify(TvUtil.EVENT_TV_UP, null);
            }
            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                Notify(TvUtil.EVENT_TV_DOWN, null);
            }
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                Notify(TvUtil.EVENT_TV_LEFT, null);
            }
            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                Notify(TvUtil.EVENT_TV_RIGHT, null);
            }
            if (Input.GetKeyDown(KeyCode.JoystickButton0) || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown((KeyCode)10) || Input.GetKeyDown(KeyCode.Return))
            {
                Notify(TvUtil.EVENT_TV_OK, null);
            }
        }

        // Sits outside the TV check, so Escape raises tv_back in every build.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Notify(TvUtil.EVENT_TV_BACK, null);
        }
    }

    public void AddListener(string key, LuaFunction luaFunc, LuaTable luaTable)
    {
        emitter.AddListener(key, luaFunc, luaTable);
    }

    public void RemoveListener(string key, LuaFunction luaFunc, LuaTable luaTable)
    {
        emitter.RemoveListener(key, luaFunc, luaTable);
    }

    public void RemoveAllListeners(LuaTable luaTable)
    {
        emitter.RemoveAllListeners(luaTable);
    }

    public void Clear()
    {
        emitter.Clear();
    }

    /// <summary>
    /// Update always passes null args, so listeners for these events must not read their argument.
    /// </summary>
    public void Notify(string key, DynamicDictionary args)
    {
        emitter.Notify(key, args);
    }

    private void OnDestroy()
    {
        Clear();
    }
}

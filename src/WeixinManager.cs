/*
 * Lets Lua code drive Weixin actions on Android and receive their results as events. Each static
 * method fetches the current Unity activity through JNI and calls a Java method on it by name.
 * String callbacks come back into the instance methods (WX_SetMode, WX_OnAuthorized,
 * WX_OnSendMessageToWX). Those wrap the value in a DynamicDictionary and pass it through Notify to
 * the Lua listeners stored in the shared emitter. OnDestroy clears those listeners.
 */
using UnityEngine;
using UnityEngine.UI;

using LuaInterface;
using Zenlarel;

public class WeixinManager : Module 
{
	/// <summary>
	/// Holds the Lua listeners, keyed by event name, that AddListener registers and Notify
	/// dispatches to.
	/// </summary>
	private LuaEventEmitter<LuaEventListener> emitter = new LuaEventEmitter<LuaEventListener>();

	/// <summary>
	/// Resolved through AppFacade on every access rather than cached, so it returns whatever
	/// WeixinManager module the facade currently holds.
	/// </summary>
	public static WeixinManager Instance 
	{
		get
		{
			return AppFacade.Instance.GetModule<WeixinManager>();
		}
	}

	/// <summary>
	/// Event keys that Notify dispatches under; Lua listeners must register with these exact
	/// strings.
	/// </summary>
	public const string ON_WX_AUTHORIZED = "On_Wx_Authorized";
	public const string ON_WX_SEND_MESSAGE_TO_WX = "On_Wx_SendMessagToWX";

	/// <summary>
	/// Values WX_SetMode stores in mode; any unrecognized mode string maps to MODE_WX_NORMAL.
	/// </summary>
	public const int MODE_WX_NORMAL = 0;
	public const int MODE_WX_QRCODE = 1;
	public const int MODE_MOBILE = 2;

	[System.Runtime.InteropServices.DllImport("__Internal")]
	static extern bool WX_IsAppInstalled();

	[System.Runtime.InteropServices.DllImport("__Internal")]
	static extern void WX_SendAuthRequest();

	[System.Runtime.InteropServices.DllImport("__Internal")]
	static extern void WX_JumpToQRcodePage();

	[System.Runtime.InteropServices.DllImport("__Internal")]
	static extern void WX_SendMessageToWX(string title, string description, string thumbImageName, string webPageUrl);

	[System.Runtime.InteropServices.DllImport("__Internal")]
	static extern void WX_SharePhoto(string photoPath, string thumbImageName);

	[System.Runtime.InteropServices.DllImport("__Internal")]
	static extern void WX_OpenURL(string url);

	[System.Runtime.InteropServices.DllImport("__Internal")]
	static extern void WX_LaunchMiniProgram(string userName, string path);

	[System.Runtime.InteropServices.DllImport("__Internal")]
	static extern void WX_OpenApp();

	private int mode;

	/// <summary>
	/// Calls the Java method WX_IsAppInstalled on the current activity; the activity class must
	/// define it, or the JNI call throws an AndroidJavaException. The using blocks release both JNI
	/// references after the call.
	/// </summary>
	public static bool IsAppInstalled()
	{
		bool isInstalled = false;

		using(AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using(AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				isInstalled = jo.Call<bool>("WX_IsAppInstalled");
			}
		}	

		return isInstalled;
	}

	public static void SendAuthRequest()
	{
		using(AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using(AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				jo.Call("sendAuthRequest");
			}
		}
	}

	public static void JumpToQRcodePage()
	{
		Debug.Log("[JSMITH] JumpToQRcodePage First");
		using(AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using(AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				Debug.Log("[JSMITH] JumpToQRcodePage");
				jo.Call("sendQRCodeRequest");
			}
		}
	}

	public static void SendMessageToWX(string title, string description, string thumbImageName, string webPageUrl)
	{
		using(AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using(AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				jo.Call("sendReq", title, description, thumbImageName, webPageUrl);
			}
		}
	}

	/// <summary>
	/// The thumbnail name is fixed here, so callers supply only the photo path.
	/// </summary>
	public static void SharePhotoToWX(string photoPath)
	{
		string thumbImageName = "math_share.jpg";
		Debug.Log("[WeixinManager] SharePhotoToWX: start!");
		using(AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using(AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				jo.Call("sharePhoto", photoPath, thumbImageName);
			}
		}
	}

	public static void OpenURL(string url)
	{
		Debug.Log("[WeixinManager] OpenURL: url = " + url);
	}

	public static void LaunchMiniProgram(string userName, string path)
	{		
		Debug.Log("[WeixinManager] LaunchMiniProgram: start!");
		using(AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using(AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				// The arguments go as an explicit object array, which is the same call as passing
				// them through params.
				jo.Call("WX_LaunchMiniProgram", new object[]{userName, path});
			}
		}
	}

	public static void OpenWXApp()
	{		
		using(AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using(AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				jo.Call("jumpWx");
			}
		}
	}

	/// <summary>
	/// Comparison is exact and case-sensitive: "MODE_MOBILE" sets 2, while "mode_mobile", an empty
	/// string or null all fall through to 0.
	/// </summary>
	public void WX_SetMode(string modeStr)
	{
		if(modeStr == "MODE_WX_QRCODE")
		{
			mode = MODE_WX_QRCODE;
		}
		else if(modeStr == "MODE_MOBILE")
		{
			mode = MODE_MOBILE;
		}
		else
		{
			mode = MODE_WX_NORMAL;
		}

		Debug.Log("[WeixinManager] WX_SetMode: mode = " + mode);
	}
	
	/// <summary>
	/// The authorization code is stored under the "code" key and dispatched under ON_WX_AUTHORIZED,
	/// so Lua listeners read args "code".
	/// </summary>
	public void WX_OnAuthorized(string code)
	{
		Debug.Log("[WeixinManager] WX_OnAuthorized");

		DynamicDictionary dictionary = new DynamicDictionary();
		dictionary.set("code", code);
		Notify(ON_WX_AUTHORIZED, dictionary);
	}

	/// <summary>
	/// The status string is stored under the "status" key and sent under ON_WX_SEND_MESSAGE_TO_WX.
	/// </summary>
	public void WX_OnSendMessageToWX(string status)
	{
		DynamicDictionary dictionary = new DynamicDictionary();
		dictionary.set("status", status);
		Notify(ON_WX_SEND_MESSAGE_TO_WX, dictionary);
	}

	/// <summary>
	/// The same LuaTable passed here is the argument RemoveAllListeners takes, so a caller can drop
	/// all of its registrations at once.
	/// </summary>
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

    public void Notify(string key, DynamicDictionary args)
    {
        emitter.Notify(key, args);
    }

	/// <summary>
	/// Unity destroy callback; clearing the emitter releases the Lua function references held by
	/// this module.
	/// </summary>
	void OnDestroy()
	{
		Clear();
	}
}

/*
 * Bridges the game to native Android code through Unity's Java interop. It covers bluetooth pad
 * connection and scanning, recognition modes, battery and version queries, firmware update,
 * channel-specific login and payment, toasts, logs and app exit. Most device calls go through
 * NowUseObj, which picks a target on first use and keeps it. Public static flags (connected,
 * connecting, start, scaning, running) gate which calls are sent, and these methods update them as
 * calls are made. Every native call is made only when the runtime platform is Android; on other
 * platforms these methods do no native work.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
public class IOSToUnity
{

	public static bool connected = false;
	public static bool start = false;
	public static bool connecting = false;
	public static bool scaning = false;
	public static bool running = false;

    static AndroidJavaClass androidclass;

    /// <summary>
    /// Creates the Java UnityPlayer class wrapper on first access and reuses it afterwards.
    /// </summary>
    public static AndroidJavaClass Androidclass
    {
        get
        {
            if (androidclass == null)
            {
                androidclass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            }
            return androidclass;
        }
    }


    static AndroidJavaObject androidObject;
    /// <summary>
    /// Reads the static currentActivity field once and caches it, so later calls reach the same
    /// activity object.
    /// </summary>
    public static AndroidJavaObject AndroidObject
    {
        get
        {
            if (androidObject == null)
            {
                androidObject = Androidclass.GetStatic<AndroidJavaObject>("currentActivity");
            }
            return androidObject;
        }
    }
    static AndroidJavaObject mhardwareobj;
    /// <summary>
    /// Constructs a new Java object of the named class on first access rather than fetching a
    /// running instance, then keeps it for later calls.
    /// </summary>
    public static AndroidJavaObject Mhardwareobj
    {
        get
        {
            if (mhardwareobj == null)
            {
               
                mhardwareobj = new AndroidJavaObject("com.zenlarel.hardwareai.MainActivity");
            }
            return mhardwareobj;
        }
    }
    static AndroidJavaObject nowUseObj;
    /// <summary>
    /// Chooses the target on first access only: the hardware object when
    /// GameMain.Instance.tvVersion is true, otherwise the current activity. The result is cached,
    /// so changing tvVersion afterwards has no effect, and GameMain.Instance must exist before the
    /// first access.
    /// </summary>
    public static AndroidJavaObject NowUseObj
    {
        get
        {
			if (nowUseObj == null) {
				if (GameMain.Instance.tvVersion) {
					nowUseObj = Mhardwareobj;
				} else {
					nowUseObj = AndroidObject;
				}
			}
            return nowUseObj;
        }
    }

    /// <summary>
    /// Unlike openIdentify, this sends the query on Android whether or not connected is set, and
    /// leaves start unchanged.
    /// </summary>
    public static void openSingleIdentify()
    {
        if (connected && Application.platform == RuntimePlatform.IPhonePlayer)
        {//ios版本
        }
        if (Application.platform == RuntimePlatform.Android)
        {
            NowUseObj.Call("singleQuery");
        }
    }
	public static void DFU()
	{

		{
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
			}
			if (Application.platform == RuntimePlatform.Android) {
				NowUseObj.Call ("DFU");
			}
		}
	}
	/// <summary>
	/// Sends startBle only while running is false; this class never sets running itself.
	/// </summary>
	public static void RunBLE()
	{
		if (!running) {
			{
				if (Application.platform == RuntimePlatform.IPhonePlayer) {
				}
				if (Application.platform == RuntimePlatform.Android) {
					NowUseObj.Call ("startBle");
				}
			}
		}
	}
	public static void InitBLE()
	{
		{
			if (Application.platform == RuntimePlatform.Android) {
			    // Hands the current activity to the target's onInit; in the non-tv case the target
			    // is that same activity.
			    NowUseObj.Call ("onInit", AndroidObject);
			}
		}
	}
	public static void bleBattery()
	{
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
			}
			if (Application.platform == RuntimePlatform.Android) {
				NowUseObj.Call ("getBattery");
			}
		}
	}
	public static void bleVersion()
	{
		{
			if (Application.platform == RuntimePlatform.IPhonePlayer) {
			}
			if (Application.platform == RuntimePlatform.Android) {
				NowUseObj.Call ("getVersion");
			}
		}
	}
    /// <summary>
    /// The four openIdentify variants differ only in the Java method named; each does nothing
    /// unless connected, and once connected sets start to true on any platform.
    /// </summary>
    public static void openIdentify()
    {
        if (connected)
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {//ios版本
            }
            if (Application.platform == RuntimePlatform.Android)
            {
                NowUseObj.Call("openIdentification");
            }
            start = true;
        }
    }
    public static void openIdentify100()
    {
        if (connected)
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {//ios版本
            }
            if (Application.platform == RuntimePlatform.Android)
            {
                NowUseObj.Call("openIdentification100");
            }
            start = true;
        }
    }
    public static void openIdentify300()
    {
        if (connected)
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {//ios版本
            }
            if (Application.platform == RuntimePlatform.Android)
            {
                NowUseObj.Call("openIdentification300");
            }
            start = true;
        }
    }
    public static void openIdentify400()
    {
        if (connected)
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {//ios版本
            }
            if (Application.platform == RuntimePlatform.Android)
            {
                NowUseObj.Call("openIdentification400");
            }
            start = true;
        }
    }
    public static void closeIdentify()
    {
        if (connected)
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {//ios版本
            }
            if (Application.platform == RuntimePlatform.Android)
            {
                NowUseObj.Call("closeIdentification");
            }
            // start is cleared only when connected; otherwise it keeps its old value.
            start = false;
        }
    }
    public static void connectPad(string name)
    {
        // Ignores the request while connected or while a connection is pending. connecting is set
        // before the Java call, and within this class only disconnectPad clears it, so repeated
        // connectPad and StartScan calls do nothing until then.
        if (!connected&&!connecting)
        {
            connecting = true;
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {//ios版本
            }
            if (Application.platform == RuntimePlatform.Android)
            {
                NowUseObj.Call("connectPad",name);
            }
        }
    }
    public static void StartScan()
    {
        // Any exception thrown by the Java call is caught and discarded, so a failed scan start
        // returns without notice.
        try
        {
            if (!connected && !connecting)
            {
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {//ios版本
                }
                if (Application.platform == RuntimePlatform.Android)
                {
                    NowUseObj.Call("StartScanBLE");
                }
            }
        }
        catch (Exception)
        {
        }
    }
    public static void disconnectPad()
    {
        if (connected)
        {

            // A missing key reads as 1. Any other stored value skips the whole disconnect: no Java
            // call is made, and connected and connecting stay set.
            int ifAutoDisconnect = PlayerPrefs.GetInt("Setting_Auto_Disconnect_BLE", 1);
            if (ifAutoDisconnect == 1)
            {
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {//ios版本
                }
                if (Application.platform == RuntimePlatform.Android)
                {
                    NowUseObj.Call("Disconnect");
                }
                connected = false;
                connecting = false;
                StopScan();
            }
        }
    }
    public static void StopScan()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {//ios版本
        }
        if (Application.platform == RuntimePlatform.Android)
        {
            NowUseObj.Call("stopScan");
        }
        // scaning is cleared on every platform, even when no Java call was made.
        scaning = false;
    }

    public static void stopAutoDisconnect()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {//ios版本
        }
        if (Application.platform == RuntimePlatform.Android)
        {
            NowUseObj.Call("BidAutoDisconnect");
        }
    }

    public static void startAutoDisconnect()
    {
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {//ios版本
        }
        if (Application.platform == RuntimePlatform.Android)
        {
          NowUseObj.Call("startAutoDisconnect");
        }
    }


    public static void closeApp()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            // Uses its own UnityPlayer and activity wrappers, disposed by the using blocks, so the
            // cached Androidclass and AndroidObject stay usable.
            using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    jo.Call("CloseAll");
                }
            }
        }
    }
    
    //1 代表中文，0 代表英文
    public static bool IsChinese(){
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{//ios版本
		}
		// For the overseas channel the stored setting is overwritten with 0 on every call, so that
		// channel always gets false.
		if(Zenlarel.SettingManager.Instance.CHANNEL_VERSION == "overseas"){//非大陆海外用户，默认保存语言设置为英文
			PlayerPrefs.SetInt ("IsMainLand", 0);
		}
		// A missing key reads as 1, so only an explicit 0 returns false; any other stored number
		// counts as Chinese.
		int isCN = PlayerPrefs.GetInt ("IsMainLand",1);
		if (isCN == 0) {
			return false;
		}
		return true;
    }
	/// <summary>
	/// Android系统输出日志
	/// </summary>
	/// <param name="info"></param>
	public static void OutputInfo(string info){
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{//ios版本
		}
		if (Application.platform == RuntimePlatform.Android)
		{
           // Sends to the current activity directly rather than NowUseObj, so the tv version also
           // logs through the activity.
           AndroidObject.Call ("UnityInfo",info);
		}
	}

	public static void showInfo(string info){
		if (Application.platform == RuntimePlatform.Android)
		{
			AndroidObject.Call ("showToast",info);
		}
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{//ios版本
		}
	}

	public static void HWLogin()
	{
		// The login, sign-in, sign-out, pay and order-detail calls below all run only for this one
		// channel string and only on Android.
		if (Zenlarel.SettingManager.Instance.CHANNEL_VERSION == "huawei") {
			if (Application.platform == RuntimePlatform.Android)
			{
				AndroidObject.Call ("HWLogin");
			}
		}
	}

	public static void HWSignIn(){
		if (Zenlarel.SettingManager.Instance.CHANNEL_VERSION == "huawei") {
			if (Application.platform == RuntimePlatform.Android)
			{
				AndroidObject.Call ("signIn",true);
			}
		}
	}

	public static void HWSignOut(){
		if (Zenlarel.SettingManager.Instance.CHANNEL_VERSION == "huawei") {
			if (Application.platform == RuntimePlatform.Android)
			{
				AndroidObject.Call ("signOut");
			}
		}
	}

	public static void HWPay(string productNo){
		if (Zenlarel.SettingManager.Instance.CHANNEL_VERSION == "huawei") {
			if (Application.platform == RuntimePlatform.Android)
			{
				AndroidObject.Call ("pmsPay",productNo);
			}
		}
	}

	public static void HWOrderDetail(string req_id){
		if (Zenlarel.SettingManager.Instance.CHANNEL_VERSION == "huawei") {
			if (Application.platform == RuntimePlatform.Android)
			{
				AndroidObject.Call ("getPayDetail",req_id);
			}
		}
	}


	/*
	 * 微信支付
	 * */
	public static void WXPay(string productNo){
			// Unlike the channel-gated calls above, this one is sent on any channel as long as the
			// platform is Android.
			if (Application.platform == RuntimePlatform.Android)
			{
				AndroidObject.Call ("WXPayDetail",productNo);
			}
	}

	public static void iOSSpeakerMode(){
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			
		}
	}
}

/*
 * Keeps one object alive across scene loads. It passes application pause and resume to
 * Analytics.onPause and onResume, and quitting to onKillProcess, so time spent away is reported
 * correctly.
 */
using UnityEngine;
using Umeng;

public class UmengManager : MonoBehaviour {

	public UmengManager(){
		
	}

	void Awake(){
		DontDestroyOnLoad (transform.gameObject);
	}
    /// <summary>
    /// 解决离开界面时间统计问题
    /// </summary>
    /// <param name="isPause"></param>
    void OnApplicationPause(bool isPause) {
        if (isPause)
        {
            //离开页面调用，iOS和android均须调用
            Analytics.onPause();
        }
        else
        {
            //进入页面调用，iOS和android均须调用
            Analytics.onResume();
        }
    }

    void OnApplicationQuit() {
        //安卓平台需要添加
		Analytics.onKillProcess ();
	}

}

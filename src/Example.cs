/*
 * Starts an Umeng analytics session with an app key and a channel name when the object starts,
 * then draws two buttons that report the start and the finish of one named level.
 */
using UnityEngine;

using Umeng;

/// <summary>
/// 游戏事件统计.
/// </summary>
public class Example : MonoBehaviour {

	void Start () {

		//当你使用Umeng真机测试时,你可能需要导入Common/Plugin/UmengAnalytics子目录中得组件.
		//请先阅读Common/Plugin/UmengAnalytics/readme.txt.

		//测试实时统计,参数1为友盟应用的AppKey,参数2为渠道名称.
		Analytics.StartWithAppKeyAndChannelId("app key", "App Store");
		// Turns on the SDK's own logging, which is useful while testing.
		Analytics.SetLogEnabled(true);
	}

	/// <summary>
	/// 显示GUI.
	/// </summary>
	void OnGUI() {
		if (GUI.Button(new Rect(150, 100, 500, 100), "StartLevel")){
		  GA.StartLevel ("your level name");
		}

		if (GUI.Button(new Rect(150, 300, 500, 100), "FinishLevel")){
		  GA.FinishLevel ("your level name");
		}
		
	}
}

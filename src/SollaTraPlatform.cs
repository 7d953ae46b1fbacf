/*
 * Maps the running platform to a short name. Any platform not listed, including desktop standalone
 * players, returns "Editor", so the "Unknown" default is never returned.
 */
using UnityEngine;

public class SollaTraPlatform
{
	public SollaTraPlatform ()
	{
	}

	//平台类型
	public static string CurrentPlatform(){
		string platform = "Unknown";

		switch (Application.platform) {
		case RuntimePlatform.Android:
			platform = "Android";
			break;
		case RuntimePlatform.FlashPlayer:
			platform = "FlashPlayer";
			break;
		case RuntimePlatform.IPhonePlayer:
			platform = "IPhone";
			break;
		case RuntimePlatform.WebGLPlayer:
			platform = "Web";
			break;
		default:
			platform = "Editor";
			break;
		}
		return platform;
	}
}

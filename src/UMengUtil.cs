/*
 * Starts Umeng analytics on Awake with the configured channel and turns off its debug logging.
 */
using UnityEngine;
using Umeng;
using Zenlarel;

public class UMengUtil : Zenlarel.Module
{
    public void Awake()
    {
        Analytics.StartWithAppKeyAndChannelId("YOUR_UMENG_APP_KEY", SettingManager.Instance.umengChannel);//接入UMeng SDK  
        Analytics.SetLogEnabled(false);//开启或关闭调试模式
    }
}

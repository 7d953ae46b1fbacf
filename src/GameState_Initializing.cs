/*
 * Startup game state that shows an optional logo, loads "StartScene" in the background and
 * registers the app's modules on AppFacade while it loads. The scene activates only once loading
 * reaches 0.9 and the logo's intro has finished, or at once if there is no logo. After that the
 * region and language preferences are adjusted, the logo plays its exit and is destroyed, and
 * control passes to GameState_Upgrading. Module registration is split by single-frame yields so
 * startup work is spread over several frames.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Zenlarel;
using UnityEngine.SceneManagement;

public class GameState_Initializing : GameStateBase
{
    private LogoView m_LogoView;

    public override void Enter()
    {
        // Records the scene active at launch before StartScene replaces it.
        Zenlarel.SettingManager.Instance.firstSceneName = SceneManager.GetActiveScene().name;
        var logoLoadGo = GameObject.Find("/LogoView");
        if (logoLoadGo != null)
        {
            m_LogoView = logoLoadGo.GetComponent<LogoView>();
        }
        StartCoroutine(LoadProcess());
    }

    IEnumerator LoadProcess()
    {
        AppFacade app = AppFacade.Instance;

        if (m_LogoView != null)
        {
            m_LogoView.Enter();
        }

        yield return null;

        AsyncOperation async = SceneManager.LoadSceneAsync("StartScene");
        // Holding activation keeps the loaded scene from switching in; Unity then stops reported
        // progress at 0.9 until activation is allowed.
        async.allowSceneActivation = false;

        yield return null;
        yield return null;
                
        app.AddModule<Zenlarel.OldEnglish.FileHelper>();
        app.AddModule<Zenlarel.FileHelper>();
        app.AddModule<Zenlarel.Modules.FileManager>();    
        yield return null;        
        app.AddModule<BlueTooth>();
        yield return null;
        app.AddModule<UMengUtil>();
        AppFacade.Instance.AddModule<ZipUtil>();
        yield return null;
        AppFacade.Instance.AddModule<WeixinManager>();
        AppFacade.Instance.AddModule<HuaweiManager>();        
        AppFacade.Instance.AddModule<Zenlarel.Old.NetworkManager>();
        AppFacade.Instance.AddModule<Zenlarel.Modules.SQLiteManager>();
        AppFacade.Instance.AddModule<Zenlarel.ResourceDownloader>();
        AppFacade.Instance.AddModule<Zenlarel.Modules.ResourceDownloader>();
        AppFacade.Instance.AddModule<TvUtil>();
        AppFacade.Instance.AddModule<ReceptorManager>();
        AppFacade.Instance.AddModule<Zenlarel.Modules.CPCommonApi>();
        AppFacade.Instance.AddModule<ConsoleUtil>();
        AppFacade.Instance.AddModule<StoreKitUtil>();
        while (!async.isDone)
        {
            if (async.progress >= 0.9f)
            {
                // With no logo found, activation is allowed as soon as loading reaches 0.9.
                if (m_LogoView == null || m_LogoView.isEnterDone)
                {
                    async.allowSceneActivation = true;
                }
            }
            yield return null;
        }

        int isMainLand = PlayerPrefs.GetInt("IsMainLand", 1);
        string currentLanguage = PlayerPrefs.GetString("Setting_Language", "CN");
        // Outside a Chinese locale, the language is forced to English whatever the saved setting
        // says.
        if(!IOSToUnity.IsChinese())
        {
            currentLanguage = "EN";
        }

        // Worked cases: non-Chinese with IsMainLand 1 (the default) stores 0 and "EN"; Chinese
        // with 1 stores 2; a stored 0 is left as is; non-Chinese with 2 takes the second branch
        // and stays 2.
        if(!IOSToUnity.IsChinese() && isMainLand == 1)
        {
            PlayerPrefs.SetInt("IsMainLand", 0);
            PlayerPrefs.SetString("Setting_Language", "EN");
        }
        else if(isMainLand != 0)
        {
            PlayerPrefs.SetInt("IsMainLand", 2);
        }

        if (m_LogoView != null)
        {
            m_LogoView.Exit();
            // Waits for the exit animation to report done before destroying the logo object.
            while (!m_LogoView.isExitDone)
            {
                yield return null;
            }
            UnityEngine.Object.Destroy(m_LogoView.gameObject);
            m_LogoView = null;
        }

        // Leaving for the upgrade state is the last step, after the scene is active and the logo
        // is gone.
        GameStateMachine.Instance.StateTransition<GameState_Upgrading>();
    }
}

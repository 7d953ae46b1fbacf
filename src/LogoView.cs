/*
 * Plays a logo intro and outro for an object that survives scene loads. Enter starts the Spine
 * "show" animation, and OnComplete then switches to a looping "idle" and raises isEnterDone. Exit
 * fades the logo and background alpha to zero over 0.4 seconds and raises isExitDone, so callers
 * poll these flags to sequence what follows.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

public class LogoView : MonoBehaviour
{
    public Image m_BackgroundImage;
    public SkeletonGraphic m_LogoGraphic;

    private bool m_IsEnterDone = false;
    private bool m_IsExitDone = false;

    public bool isEnterDone
    {
        get { return m_IsEnterDone; }
    }

    public bool isExitDone
    {
        get { return m_IsExitDone; }
    }

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public void Enter()
    {
        m_IsEnterDone = false;
        m_LogoGraphic.AnimationState.Complete += OnComplete;
        // Clearing track 0 first makes "show" restart from its first frame even if another
        // animation is playing.
        m_LogoGraphic.AnimationState.ClearTrack(0);
        m_LogoGraphic.AnimationState.SetAnimation(0, "show", false);
    }

    public void Exit()
    {
        m_IsExitDone = false;
        RectTransform bg = transform.Find("Background") as RectTransform;
        LTDescr tween = LeanTween.value(gameObject, 1.0f, 0.0f, 0.4f);
        tween.setOnUpdate((float value) => {
            Color color = m_LogoGraphic.color;
            color.a = value;
            m_LogoGraphic.color = color;

            Color bgColor = m_BackgroundImage.color;
            bgColor.a = value;
            m_BackgroundImage.color = bgColor;
        });
        tween.setOnComplete(() => {
            m_IsExitDone = true;
        });
    }


    public void OnComplete(Spine.TrackEntry trackEntry)
    {
        // Completions of the looping "idle" also arrive here and are ignored by this name check.
        if (trackEntry.Animation.Name == "show") {
            m_LogoGraphic.AnimationState.SetAnimation(0, "idle", true);
            m_IsEnterDone = true;
        }
    }
}

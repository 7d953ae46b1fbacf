/*
 * Drives a loading bar's fill width from "game.load" notifications and plays a Spine title
 * animation. Awake finds the Mask and FillArea children and fixes the width range, then OnEnable
 * and OnDisable add and remove this receptor while the object is active. Start plays "show" once,
 * and the Complete handler switches the title to a looping "idle".
 */
using Spine.Unity;
using UnityEngine;

public class ProgressBarView : Zenlarel.Receptor
{
    public SkeletonAnimation m_GameTitle;
    float m_MinValue;
    float m_MaxValue;
    RectTransform m_FillAreaRectTr;
    public float value
    {
        get
        {
            // Inverse of the setter, mapping the fill width back to a 0..1 fraction.
            return Mathf.Clamp01((m_FillAreaRectTr.sizeDelta.x - m_MinValue) / (m_MaxValue - m_MinValue));
        }
        set
        {
            var clamped = Mathf.Clamp01(value);
            var sizeDelta = m_FillAreaRectTr.sizeDelta;
            // Linear mapping: with a 200-wide mask, max is 215, so 0.5 gives width 107.5.
            sizeDelta.x = m_MinValue + ((m_MaxValue - m_MinValue) * clamped);
            m_FillAreaRectTr.sizeDelta = sizeDelta;
        }
    }

    private void Awake()
    {
        var maskTransform = transform.Find("Mask") as RectTransform;
        m_FillAreaRectTr = maskTransform.Find("FillArea") as RectTransform;
        m_MinValue = 0;
        m_MaxValue = maskTransform.sizeDelta.x + 15;//距离进度条尽头距离
        // Runs after the range is set, so the bar starts empty.
        value = 0f;
    }
    private void Start()
    {
        m_GameTitle.AnimationState.Complete += OnComplete;
        m_GameTitle.AnimationState.SetAnimation(0, "show", false);
    }
    private void OnEnable()
    {
        Zenlarel.ReceptorManager.Instance.AddReceptor("game.load", this);
    }
    private void OnDisable()
    {
        Zenlarel.ReceptorManager.Instance.RemoveReceptor("game.load", this);
    }
    public override void OnNotification(string p_event, params object[] p_data)
    {
        if (p_event == "game.load")
        {
            // The first payload item must be a boxed float; unboxing any other numeric type throws
            // InvalidCastException.
            this.value = Mathf.Clamp01((float)p_data[0]);
        }
    }
    public void OnComplete(Spine.TrackEntry trackEntry)
    {
        if (trackEntry.Animation.Name == "show")
        {
            m_GameTitle.AnimationState.SetAnimation(0, "idle", true);
        }
    }
}

// Stand-in for the LeanTween tweening library: delayed calls run on the frame loop.
using System;
using UnityEngine;

public class LTDescr
{
    internal float m_Delay, m_Passed;
    internal Action m_OnComplete;
}

public class LeanTween : MonoBehaviour
{
    static LeanTween s_Runner;
    readonly System.Collections.Generic.List<LTDescr> m_Tweens = new System.Collections.Generic.List<LTDescr>();

    /// <summary>Calls callback once delayTime seconds of frames have passed.</summary>
    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        if (s_Runner == null) s_Runner = new GameObject("~LeanTween").AddComponent<LeanTween>();
        var d = new LTDescr { m_Delay = delayTime, m_OnComplete = callback };
        s_Runner.m_Tweens.Add(d);
        return d;
    }

    void Update()
    {
        foreach (LTDescr d in m_Tweens.ToArray())
        {
            d.m_Passed += Time.deltaTime;
            if (d.m_Passed < d.m_Delay) continue;
            m_Tweens.Remove(d);
            d.m_OnComplete();
        }
    }
}

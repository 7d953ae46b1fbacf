// Stand-in for the LeanTween tweening library: delayed calls and linear value tweens run on the
// frame loop; LeanTweenPath holds a path's points.
using System;
using UnityEngine;

public class LTDescr
{
    internal float m_Delay, m_Passed, m_From, m_To;
    internal Action m_OnComplete;
    internal Action<float> m_OnUpdate;

    public LTDescr setOnUpdate(Action<float> onUpdate)
    {
        m_OnUpdate = onUpdate;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        m_OnComplete = onComplete;
        return this;
    }
}

public class LeanTween : MonoBehaviour
{
    static LeanTween s_Runner;
    readonly System.Collections.Generic.List<LTDescr> m_Tweens = new System.Collections.Generic.List<LTDescr>();

    /// <summary>Calls callback once delayTime seconds of frames have passed.</summary>
    public static LTDescr delayedCall(float delayTime, Action callback)
    {
        return Add(new LTDescr { m_Delay = delayTime, m_OnComplete = callback });
    }

    /// <summary>Goes from from to to over time seconds, passing each frame's value to the update callback.</summary>
    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        return Add(new LTDescr { m_Delay = time, m_From = from, m_To = to });
    }

    static LTDescr Add(LTDescr d)
    {
        if (s_Runner == null) s_Runner = new GameObject("~LeanTween").AddComponent<LeanTween>();
        s_Runner.m_Tweens.Add(d);
        return d;
    }

    void Update()
    {
        foreach (LTDescr d in m_Tweens.ToArray())
        {
            d.m_Passed += Time.deltaTime;
            d.m_OnUpdate?.Invoke(d.m_From + (d.m_To - d.m_From) * Mathf.Clamp01(d.m_Passed / d.m_Delay));
            if (d.m_Passed < d.m_Delay) continue;
            m_Tweens.Remove(d);
            d.m_OnComplete?.Invoke();
        }
    }
}

/// <summary>A path through points (set in the editor), as a spline's control points.</summary>
public class LeanTweenPath : MonoBehaviour
{
    public Vector3[] pts = new Vector3[0];

    /// <summary>The points with the first and last repeated: a spline through all of them needs an extra control point at each end.</summary>
    public Vector3[] splineVector()
    {
        if (pts.Length == 0) return pts;
        var v = new Vector3[pts.Length + 2];
        v[0] = pts[0];
        Array.Copy(pts, 0, v, 1, pts.Length);
        v[v.Length - 1] = pts[pts.Length - 1];
        return v;
    }
}

// Replacement for the LeanTween tweening library: a small working version with only the members the
// game's files call, written from those callers. Tweens run on the engine's frames: the delay
// first, then onStart once, the curve mapping normalised time, onComplete at the end, loops as set.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LTDescr
{
    enum LoopType { Once, Clamp, PingPong }

    internal Func<bool> m_alive;
    internal Action m_begin;
    internal Action<float> m_apply;
    float m_time;
    float m_delay;
    float m_passed;
    bool m_started;
    bool m_reversed;
    int m_loopCount;
    LoopType m_loopType = LoopType.Once;
    AnimationCurve m_ease;
    Action m_onStart;
    Action m_onComplete;

    internal LTDescr(float time) { m_time = time; }

    public LTDescr setDelay(float delay) { m_delay = delay; return this; }
    public LTDescr setEase(AnimationCurve easeCurve) { m_ease = easeCurve; return this; }
    public LTDescr setOnStart(Action onStart) { m_onStart = onStart; return this; }
    public LTDescr setOnComplete(Action onComplete) { m_onComplete = onComplete; return this; }
    public LTDescr setLoopCount(int loopCount) { m_loopCount = loopCount; return this; }

    /// <summary>Plays forth and back; with no loop count set it goes on until stopped.</summary>
    public LTDescr setLoopPingPong() { return SetLoopType(LoopType.PingPong); }

    /// <summary>Plays from the start again each loop; with no loop count set it goes on until stopped.</summary>
    public LTDescr setLoopClamp() { return SetLoopType(LoopType.Clamp); }

    LTDescr SetLoopType(LoopType type)
    {
        m_loopType = type;
        if (m_loopCount == 0) m_loopCount = -1;
        return this;
    }

    /// <summary>Advances the tween; false once it is over.</summary>
    internal bool Update(float dt)
    {
        if (!m_alive()) return false;
        m_passed += dt;
        if (!m_started)
        {
            if (m_passed < m_delay) return true;
            m_passed -= m_delay;
            m_started = true;
            m_begin();
            if (m_onStart != null) m_onStart();
        }
        while (true)
        {
            float ratio = m_time <= 0f ? 1f : Mathf.Clamp01(m_passed / m_time);
            float eased = m_ease == null || m_ease.length == 0 ? ratio : m_ease.Evaluate(ratio);
            m_apply(m_reversed ? 1f - eased : eased);
            if (ratio < 1f) return true;
            if (m_loopType == LoopType.Once || m_loopCount == 1 || m_loopCount == 0)
            {
                if (m_onComplete != null) m_onComplete();
                return false;
            }
            if (m_loopCount > 1) m_loopCount--;
            m_passed = m_time <= 0f ? 0f : m_passed - m_time;
            if (m_loopType == LoopType.PingPong) m_reversed = !m_reversed;
            if (m_time <= 0f) return true;
        }
    }
}

public static class LeanTween
{
    class Runner : MonoBehaviour
    {
        internal readonly List<LTDescr> m_tweens = new List<LTDescr>();

        void Update()
        {
            foreach (LTDescr d in m_tweens.ToArray())
            {
                if (!d.Update(Time.deltaTime)) m_tweens.Remove(d);
            }
        }
    }

    static Runner s_runner;

    static LTDescr Add(UnityEngine.Object target, float time, Action begin, Action<float> apply)
    {
        if (s_runner == null)
        {
            var go = new GameObject("~LeanTween");
            UnityEngine.Object.DontDestroyOnLoad(go);
            s_runner = go.AddComponent<Runner>();
        }
        var d = new LTDescr(time) { m_alive = () => target != null, m_begin = begin, m_apply = apply };
        s_runner.m_tweens.Add(d);
        return d;
    }

    /// <summary>Fades the colour of the object's renderer material.</summary>
    public static LTDescr alpha(GameObject gameObject, float to, float time)
    {
        Renderer renderer = gameObject.GetComponent<Renderer>();
        float from = 0f;
        return Add(gameObject, time,
            () => from = renderer != null ? renderer.material.color.a : 1f,
            t =>
            {
                if (renderer == null) return;
                Color c = renderer.material.color;
                c.a = Mathf.Lerp(from, to, t);
                renderer.material.color = c;
            });
    }

    /// <summary>Fades the graphic on the element.</summary>
    public static LTDescr alpha(RectTransform rectTransform, float to, float time)
    {
        Graphic graphic = rectTransform.GetComponent<Graphic>();
        float from = 0f;
        return Add(rectTransform, time,
            () => from = graphic != null ? graphic.color.a : 1f,
            t =>
            {
                if (graphic == null) return;
                Color c = graphic.color;
                c.a = Mathf.Lerp(from, to, t);
                graphic.color = c;
            });
    }

    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
    {
        float from = 0f;
        return Add(canvasGroup, time, () => from = canvasGroup.alpha, t => canvasGroup.alpha = Mathf.Lerp(from, to, t));
    }

    public static LTDescr move(GameObject gameObject, Vector3 to, float time)
    {
        Transform tr = gameObject.transform;
        Vector3 from = Vector3.zero;
        return Add(gameObject, time, () => from = tr.position, t => tr.position = from + (to - from) * t);
    }

    /// <summary>Moves the element's anchored position.</summary>
    public static LTDescr move(RectTransform rectTransform, Vector3 to, float time)
    {
        Vector2 from = Vector2.zero;
        // Only the x and y of the target are used here, so its z is dropped; LeanTween's move of a
        // RectTransform tweens anchoredPosition3D, z included.
        Vector2 target = to;
        return Add(rectTransform, time, () => from = rectTransform.anchoredPosition,
            t => rectTransform.anchoredPosition = from + (target - from) * t);
    }

    /// <summary>Turns the object by the degrees about its local axis.</summary>
    public static LTDescr rotateAround(GameObject gameObject, Vector3 axis, float add, float time)
    {
        Transform tr = gameObject.transform;
        Quaternion from = Quaternion.identity;
        return Add(gameObject, time, () => from = tr.localRotation, t => tr.localRotation = from * Quaternion.AngleAxis(add * t, axis));
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        Transform tr = gameObject.transform;
        Vector3 from = Vector3.zero;
        return Add(gameObject, time, () => from = tr.localScale, t => tr.localScale = from + (to - from) * t);
    }
}

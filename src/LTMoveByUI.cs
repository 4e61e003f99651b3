/*
 * Slides a UI element by a fixed offset in anchored coordinates. PlayTween moves it forward and
 * PlayTweenReversed moves it back, each starting from where the element sits when called. Both
 * directions share the time, delay, loop, ping-pong and easing settings and both raise onStart.
 * They differ only in the sign of the offset and in which completion event fires.
 */
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(RectTransform))]
public class LTMoveByUI : MonoBehaviour
{
    [Header("Parameters")]
    [SerializeField]
    Vector2 amount;
    [SerializeField]
    float time;
    [SerializeField]
    float delay;
    [SerializeField]
    int loopCount;
    [SerializeField]
    bool pingPongLoop;
    [SerializeField]
    AnimationCurve easing;
    [SerializeField]
    bool playOnStart;
    [SerializeField]
    [Header("Events")]
    UnityEvent onStart;
    [SerializeField]
    UnityEvent onComplete;
    [SerializeField]
    UnityEvent onCompleteReversed;

    /// <summary>
    /// Filled on the first read of Transform. RequireComponent guarantees that GetComponent finds a
    /// RectTransform.
    /// </summary>
    RectTransform m_transform;
    RectTransform Transform
    {
        get{
            if(m_transform == null)
            {
                m_transform = GetComponent<RectTransform>();
            }
            return m_transform;
        }
    }

    public void PlayTween()
    {
        // An anchoredPosition of (10,20) plus an amount of (0,50) gives (10,70). The Vector2 sum
        // widens to a Vector3 with z 0.
        LTDescr td = LeanTween.move(Transform, Transform.anchoredPosition + amount, time);
        td.setLoopCount(loopCount);
        td.setDelay(delay);
        td.setEase(easing);
        td.setOnStart(new System.Action(() => {
            onStart.Invoke();
        }));
        td.setOnComplete(new System.Action(() => {
            onComplete.Invoke();
        }));
        if(pingPongLoop)
        {
            td.setLoopPingPong();
        }
    }

    public void PlayTweenReversed()
    {
        // Subtracting undoes a finished forward move: from (10,70) it returns to (10,20).
        // Completion raises onCompleteReversed rather than onComplete, so listeners can tell the
        // directions apart.
        LTDescr td = LeanTween.move(Transform, Transform.anchoredPosition - amount, time);
        td.setLoopCount(loopCount);
        td.setDelay(delay);
        td.setEase(easing);
        td.setOnStart(new System.Action(() => {
            onStart.Invoke();
        }));
        td.setOnComplete(new System.Action(() => {
            onCompleteReversed.Invoke();
        }));
        if(pingPongLoop)
        {
            td.setLoopPingPong();
        }
    }

    void Start()
    {
        if(playOnStart == true)
        {
            PlayTween();
        }
    }

    void Reset()
    {
        amount = Vector2.zero;
        time = 0f;
        delay = 0f;
        loopCount = 0;
        pingPongLoop = false;
        easing = new AnimationCurve(new Keyframe(0f,0f), new Keyframe(1f,1f));
        playOnStart = false;
    }
}

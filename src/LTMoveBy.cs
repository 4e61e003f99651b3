/*
 * Moves the GameObject by a fixed world-space offset from wherever it is when PlayTween runs.
 * Delay, loop count, ping-pong and easing are applied to the same tween descriptor, and inspector
 * events mark the start and the end.
 */
using UnityEngine;
using UnityEngine.Events;

public class LTMoveBy : MonoBehaviour
{
    [Header("Parameters")]
    [SerializeField]
    Vector3 amount;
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
    [Header("Events")]
    [SerializeField]
    UnityEvent onStart;
    [SerializeField]
    UnityEvent onComplete;

    public void PlayTween()
    {
        // The target is computed at call time: from (1,2,0) with amount (0,3,0) it heads to
        // (1,5,0), and a second call after finishing goes on to (1,8,0).
        LTDescr td = LeanTween.move(gameObject, transform.position + amount, time);
        td.setLoopCount(loopCount);
        td.setDelay(delay);
        td.setEase(easing);
        td.setOnStart(new System.Action(() => {
            onStart.Invoke();
        }));
        td.setOnComplete(new System.Action(() => {
            onComplete.Invoke();
        }));
        // Ping-pong is only added when ticked, and it is set on the same descriptor as the loop
        // count.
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
        // With a zero offset and zero time, a fresh component moves nothing until it is set in the
        // inspector.
        amount = Vector3.zero;
        time = 0f;
        delay = 0f;
        loopCount = 0;
        pingPongLoop = false;
        easing = new AnimationCurve(new Keyframe(0f,0f), new Keyframe(1f,1f));
        playOnStart = false;
    }
}

/*
 * Turns the GameObject by a set number of degrees around a chosen axis. It can add a delay, a loop
 * count and either a ping-pong or a clamp loop style, and it starts from PlayTween or
 * automatically at Start. Inspector events mark the beginning and the end.
 */
using UnityEngine;
using UnityEngine.Events;

public class LTRotateBy : MonoBehaviour
{
    [Header("Parameters")]
    [SerializeField]
    Vector3 axis;
    [SerializeField]
    float amount;
    [SerializeField]
    float time;
    [SerializeField]
    float delay;
    [SerializeField]
    int loopCount;
    [SerializeField]
    bool pingPongLoop;
    [SerializeField]
    bool loopClamp;
    [SerializeField]
    AnimationCurve easing;
    [SerializeField]
    bool playOnStart;
    [SerializeField]
    [Header("Events")]
    UnityEvent onStart;
    [SerializeField]
    UnityEvent onComplete;

    public void PlayTween()
    {
        // The rotation is applied relative to the current orientation, so a second call after
        // completion turns the object a further amount degrees.
        LTDescr td = LeanTween.rotateAround(gameObject, axis, amount, time);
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
        // When both loop flags are ticked, the clamp call is applied after the ping-pong call on
        // the same descriptor.
        if(loopClamp)
        {
            td.setLoopClamp();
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
        // The axis starts as zero and must be set in the inspector to a direction to rotate
        // around.
        axis = Vector3.zero;
        amount = 0f;
        time = 0f;
        delay = 0f;
        easing = new AnimationCurve(new Keyframe(0f,0f), new Keyframe(1f,1f));
        playOnStart = false;
        loopCount = 0;
        pingPongLoop = false;
        loopClamp = false;

    }
}

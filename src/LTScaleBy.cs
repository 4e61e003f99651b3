/*
 * Grows or shrinks the GameObject's local scale by adding a fixed offset when PlayTween runs,
 * optionally at Start. Inspector events fire at the start and at the finish.
 */
using UnityEngine;
using UnityEngine.Events;

public class LTScaleBy : MonoBehaviour
{
    [Header("Parameters")]
    [SerializeField]
    Vector3 amount;
    [SerializeField]
    float time;
    [SerializeField]
    float delay;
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
        // The offset is added, not multiplied: a localScale of (1,1,1) with amount (0.5,0.5,0)
        // tweens to (1.5,1.5,1). A negative amount shrinks the object.
        LTDescr td = LeanTween.scale(gameObject, transform.localScale + amount, time);
        td.setDelay(delay);
        td.setEase(easing);
        td.setOnStart(new System.Action(() => {
            onStart.Invoke();
        }));
        td.setOnComplete(new System.Action(() => {
            onComplete.Invoke();
        }));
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
        amount = Vector3.zero;
        time = 0f;
        delay = 0f;
        easing = new AnimationCurve(new Keyframe(0f,0f), new Keyframe(1f,1f));
        playOnStart = false;
    }
}

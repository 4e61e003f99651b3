/*
 * Fades the attached object up to full opacity over a set time, started either by calling
 * PlayTween or automatically at Start. The inspector events fire when the tween begins and when it
 * ends.
 */
using UnityEngine;
using UnityEngine.Events;

public class LTFadeIn : MonoBehaviour
{
    [Header("Parameters")]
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
        CanvasGroup cg = gameObject.GetComponent<CanvasGroup>();
        RectTransform rt = gameObject.GetComponent<RectTransform>();
        LTDescr td = null;
        // The first target found wins: a CanvasGroup fades the whole group, then a RectTransform,
        // then the GameObject itself. The fade runs from the current alpha, so an object already
        // at 1 shows no change.
        if(cg != null)
        {
            td = LeanTween.alphaCanvas(cg, 1f, time);
        }
        else if(rt != null)
        {
            td = LeanTween.alpha(rt, 1f, time);
        }
        else
        {
            td = LeanTween.alpha(gameObject, 1f, time);    
        }
        
        td.setDelay(delay);
        td.setEase(easing);
        // The lambdas call the UnityEvents only when the tween reaches them, so inspector
        // listeners run at the real start and end.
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
        time = 0f;
        delay = 0f;
        // Reset, run when the component is added or reset, gives a linear curve from (0,0) to
        // (1,1).
        easing = new AnimationCurve(new Keyframe(0f,0f), new Keyframe(1f,1f));
        playOnStart = false;
    }
}

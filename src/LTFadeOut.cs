/*
 * Fades the attached object out to zero opacity over a set time. It runs when PlayTween is called
 * or, if enabled, at Start, and raises inspector events as the tween begins and finishes.
 */
using UnityEngine;
using UnityEngine.Events;

public class LTFadeOut : MonoBehaviour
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
        // A CanvasGroup is preferred, then a RectTransform, then the GameObject. The fade starts
        // from whatever alpha is current, so the delay holds the object visible before it fades.
        if(cg != null)
        {
            td = LeanTween.alphaCanvas(cg, 0f, time);
        }
        else if(rt != null)
        {
            td = LeanTween.alpha(rt, 0f, time);
        }
        else
        {
            td = LeanTween.alpha(gameObject, 0f, time);    
        }
        
        td.setDelay(delay);
        td.setEase(easing);
        td.setOnStart(new System.Action(() => {
            onStart.Invoke();
        }));
        // This fires after the alpha reaches 0, so listeners can disable or destroy the object
        // here.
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
        // Linear easing from (0,0) to (1,1) by default.
        easing = new AnimationCurve(new Keyframe(0f,0f), new Keyframe(1f,1f));
        playOnStart = false;
    }
}

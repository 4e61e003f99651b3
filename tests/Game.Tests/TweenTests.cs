/*
 * Checks the LT tween components by adding each one to a scene object, setting its fields by name,
 * and then advancing time in 0.1 second steps with Host.Run. Each test asserts the tweened value
 * and how often the events fired. Tweens either start themselves through playOnStart or are
 * started with PlayTween or PlayTweenReversed. Count wraps a named event in a counter that is read
 * after the runs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TweenTests : SceneTest
{
    static T Tween<T>(GameObject go, params object[] fields) where T : MonoBehaviour
    {
        var c = go.AddComponent<T>();
        // fields holds name/value pairs, each set on the new component right after it is added;
        // the array must have an even length.
        for (int i = 0; i < fields.Length; i += 2) Host.Set(c, (string)fields[i], fields[i + 1]);
        return c;
    }

    [Fact]
    public void FadeInTakesTheCanvasGroupToOneAfterTheDelayAlongTheCurve()
    {
        CanvasGroup group = null;
        LTFadeIn fade = null;
        Host.Load(() =>
        {
            var panel = new GameObject("panel", typeof(RectTransform));
            group = panel.AddComponent<CanvasGroup>();
            group.alpha = 0f;
            panel.AddComponent<Image>();
            fade = Tween<LTFadeIn>(panel, "time", 1f, "delay", 0.5f, "easing", Linear(), "playOnStart", true);
        });
        // The counters are attached after Load, so they see the start and the completion that come
        // after the delay.
        Func<int> started = Count(fade, "onStart"), completed = Count(fade, "onComplete");

        // At 0.4 s the tween is still inside its 0.5 s delay, so alpha is untouched and no start
        // has been raised.
        Host.Run(0.4f, 0.1f);
        Assert.Equal(0f, group.alpha);
        Assert.Equal(0, started());
        // At 1.0 s the linear fade is 0.5 s into its 1 s time, so alpha is about 0.5; the range
        // allows a step of slack.
        Host.Run(0.6f, 0.1f);
        Assert.Equal(1, started());
        Assert.InRange(group.alpha, 0.4f, 0.6f);
        // By 2.0 s the fade has finished, and start and complete have each fired exactly once.
        Host.Run(1f, 0.1f);
        Assert.Equal(1f, group.alpha);
        Assert.Equal(1, started());
        Assert.Equal(1, completed());
    }

    [Fact]
    public void FadeOutFadesTheGraphicOfAnElementElseThePlainObjectsMaterial()
    {
        Image image = null;
        Renderer renderer = null;
        Host.Load(() =>
        {
            var element = new GameObject("element", typeof(RectTransform));
            image = element.AddComponent<Image>();
            // The RectTransform element carries an Image, and that Image's colour alpha is what
            // gets faded.
            Tween<LTFadeOut>(element, "time", 0.5f, "playOnStart", true);
            var plain = new GameObject("plain");
            renderer = plain.AddComponent<MeshRenderer>();
            // The plain object has no UI graphic, so its renderer's material colour alpha is faded
            // instead.
            Tween<LTFadeOut>(plain, "time", 0.5f, "playOnStart", true);
        });
        Host.Run(1f, 0.1f);
        Assert.Equal(0f, image.color.a);
        Assert.Equal(0f, renderer.material.color.a);
    }

    [Fact]
    public void MoveByMovesFromWhereItIsAndPingPongsBack()
    {
        GameObject go = null;
        LTMoveBy move = null;
        Host.Load(() =>
        {
            go = new GameObject("mover");
            go.transform.position = new Vector3(1f, 0f, 0f);
            // Two ping-pong loops of 1 s each: up by 2 in the first loop, back down in the second.
            move = Tween<LTMoveBy>(go, "amount", new Vector3(0f, 2f, 0f), "time", 1f, "loopCount", 2, "pingPongLoop", true, "easing", Linear());
        });
        Func<int> completed = Count(move, "onComplete");
        // playOnStart is not set, so the tween is started by hand.
        move.PlayTween();
        Host.Run(1f, 0.1f);
        Near(new Vector3(1f, 2f, 0f), go.transform.position);
        Host.Run(1f, 0.1f);
        Near(new Vector3(1f, 0f, 0f), go.transform.position);
        // onComplete fires once, after both loops.
        Assert.Equal(1, completed());
    }

    [Fact]
    public void MoveByUIMovesTheAnchoredPositionAndBackWhenReversed()
    {
        RectTransform rt = null;
        LTMoveByUI move = null;
        Host.Load(() =>
        {
            var go = new GameObject("button", typeof(RectTransform));
            rt = (RectTransform)go.transform;
            rt.anchoredPosition = new Vector2(10f, 0f);
            // Moving by 5 from an anchored x of 10 must end at 15.
            move = Tween<LTMoveByUI>(go, "amount", new Vector2(5f, 0f), "time", 0.5f);
        });
        Func<int> forth = Count(move, "onComplete"), back = Count(move, "onCompleteReversed");
        move.PlayTween();
        Host.Run(1f, 0.1f);
        Near(new Vector2(15f, 0f), rt.anchoredPosition);
        // Reversing runs from 15 back to 10 and raises onCompleteReversed, leaving the forward
        // counter at one.
        move.PlayTweenReversed();
        Host.Run(1f, 0.1f);
        Near(new Vector2(10f, 0f), rt.anchoredPosition);
        Assert.Equal(1, forth());
        Assert.Equal(1, back());
    }

    [Fact]
    public void RotateByTurnsAboutTheAxisAndClampLoopsStartAgain()
    {
        GameObject go = null;
        Host.Load(() =>
        {
            go = new GameObject("spinner");
            Tween<LTRotateBy>(go, "axis", Vector3.up, "amount", 90f, "time", 1f, "easing", Linear(), "playOnStart", true);
        });
        Host.Run(1.1f, 0.1f);
        // Turning 90 degrees about y takes forward (0,0,1) to right (1,0,0); running to 1.1 s
        // gives the 1 s tween a step to finish.
        Assert.InRange(Vector3.Angle(go.transform.forward, Vector3.right), 0f, 0.5f);

        GameObject looped = null;
        Host.Load(() =>
        {
            looped = new GameObject("looped");
            Tween<LTRotateBy>(looped, "axis", Vector3.up, "amount", 90f, "time", 1f, "easing", Linear(), "playOnStart", true,
                "loopCount", 2, "pingPongLoop", true, "loopClamp", true);
        });
        // At 1.5 s the second 1 s loop is half done, and forward lies 45 degrees from where it
        // started.
        Host.Run(1.5f, 0.1f);
        Assert.InRange(Vector3.Angle(looped.transform.forward, Vector3.forward), 44f, 46f);
    }

    [Fact]
    public void ScaleByGrowsTheLocalScale()
    {
        GameObject go = null;
        Host.Load(() =>
        {
            go = new GameObject("grower");
            Tween<LTScaleBy>(go, "amount", new Vector3(1f, 1f, 1f), "time", 0.5f, "playOnStart", true);
        });
        Host.Run(1f, 0.1f);
        // The amount is added to the starting unit scale: 1 + 1 = 2 on each axis.
        Near(new Vector3(2f, 2f, 2f), go.transform.localScale);
    }
}

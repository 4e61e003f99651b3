// The start, part 002: a UI panel and an object tweened by the game's LT* components.
using System;
using UnityEngine;
using UnityEngine.UI;
using static Program;

public static class TweenScene
{
    public static void Run()
    {
        var ease = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        Console.WriteLine("== Tweens (part 002) ==");
        CanvasGroup panelGroup = null;
        RectTransform panel = null;
        Transform cube = null;
        Host.Load(() =>
        {
            var ui = new GameObject("Panel", typeof(RectTransform));
            panel = (RectTransform)ui.transform;
            panelGroup = ui.AddComponent<CanvasGroup>();
            panelGroup.alpha = 0f;
            ui.AddComponent<Image>();
            Report(Add<LTFadeIn>(ui, "time", 1f, "delay", 0.5f, "easing", ease, "playOnStart", true), "onComplete", "Panel faded in");
            Report(Add<LTMoveByUI>(ui, "amount", new Vector2(0f, 120f), "time", 1f, "easing", ease, "playOnStart", true), "onComplete", "Panel moved up");

            var obj = new GameObject("Cube");
            cube = obj.transform;
            Report(Add<LTMoveBy>(obj, "amount", new Vector3(0f, 0f, 3f), "time", 1f, "easing", ease, "loopCount", 2, "pingPongLoop", true, "playOnStart", true), "onComplete", "Cube moved forth and back");
            Report(Add<LTRotateBy>(obj, "axis", Vector3.up, "amount", 180f, "time", 2f, "easing", ease, "playOnStart", true), "onComplete", "Cube turned half round");
            Report(Add<LTScaleBy>(obj, "amount", Vector3.one, "time", 2f, "easing", ease, "playOnStart", true), "onComplete", "Cube doubled in size");
        });
        for (int i = 0; i <= 10; i++)
        {
            Console.WriteLine($"[{Time.time:0.00}s] panel alpha {panelGroup.alpha:0.00} at {panel.anchoredPosition}; cube at {cube.position}, turned {cube.eulerAngles.y:0}°, scale {cube.localScale}");
            Host.Run(0.25f, 0.05f);
        }
    }
}

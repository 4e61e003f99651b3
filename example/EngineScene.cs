// The start, engine scripts: an animator whose states run the game's state scripts, a trigger zone
// relaying who walks in and out (RedirectTriggerEvent), and the main camera shaken by its profile.
using System;
using UnityEngine;

public static class EngineScene
{
    /// <summary>Prints the attack message that the attack state sends to the fighter's object.</summary>
    class AttackLog : MonoBehaviour
    {
        void OnAttackStart(string clip) { Console.WriteLine($"[{Time.time:0.00}s] fighter starts attack clip '{clip}'"); }
    }

    static T Behaviour<T>(params object[] fields) where T : StateMachineBehaviour
    {
        var b = ScriptableObject.CreateInstance<T>();
        for (int i = 0; i < fields.Length; i += 2) Host.Set(b, (string)fields[i], fields[i + 1]);
        return b;
    }

    public static void Run()
    {
        Console.WriteLine("== Engine scripts: animator states, trigger relay, camera shake ==");
        Animator animator = null;
        Transform fighter = null, camera = null;
        RedirectTriggerEvent zone = null;
        Host.Load(() =>
        {
            var go = new GameObject("Fighter");
            fighter = go.transform;
            fighter.position = new Vector3(-4f, 0f, 0f);
            go.AddComponent<CapsuleCollider>();
            go.AddComponent<Rigidbody>();
            go.AddComponent<AttackLog>();
            animator = go.AddComponent<Animator>();
            Host.AddState(animator, "Idle", 1f, true);
            Host.AddState(animator, "Slash", 0.5f, false, null,
                Behaviour<ToggleParameterOnState>("m_parameterName", "attacking"),
                Behaviour<SetIntegerOnStateEnter>("m_parameterName", "combo", "m_value", 1),
                Behaviour<SynchroniseAttackOnStateEnter>("m_attackClipID", "slash_01"));
            Host.AddTransition(animator, "Idle", "Slash", trigger: "attack");
            Host.AddTransition(animator, "Slash", "Idle", onExit: true);

            var trigger = new GameObject("Gate");
            trigger.AddComponent<BoxCollider>().isTrigger = true;
            zone = trigger.AddComponent<RedirectTriggerEvent>();

            var cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            camera = cam.transform;
            var shake = new CameraShake.Profile { name = "SwordShake", shakeIntensity = 4f * Mathf.PI, shakeDuration = 0.5f, shakeDistance = 0.02f, shakeDecay = 0.5f };
            Host.Set(cam.AddComponent<CameraShake>(), "_profiles", new[] { shake });
        });
        zone.Enter += c => Console.WriteLine($"[{Time.time:0.00}s] {c.name} enters {zone.name}");
        zone.Exit += c => Console.WriteLine($"[{Time.time:0.00}s] {c.name} leaves {zone.name}");

        for (int i = 0; i < 8; i++)
        {
            fighter.position += new Vector3(1f, 0f, 0f);
            if (i == 3) animator.SetTrigger("attack");
            Host.Run(0.2f, 0.05f);
            Console.WriteLine($"[{Time.time:0.00}s] fighter at x {fighter.position.x:0}: state {Host.CurrentState(animator)}, attacking {animator.GetBool("attacking")}, combo {animator.GetInteger("combo")}");
        }

        // A blow lands: the main camera is told to shake, as the game's skills tell it.
        Camera.main.SendMessage("OnCameraShake", "SwordShake");
        for (int i = 0; i < 6; i++)
        {
            Host.Run(0.1f, 0.02f);
            Console.WriteLine($"[{Time.time:0.00}s] camera shaken to x {camera.position.x:0.000}");
        }
    }
}

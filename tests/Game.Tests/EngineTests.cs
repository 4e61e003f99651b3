/*
 * Drives game scripts that sit on engine features through scenes built inside Host.Load, then
 * advances simulated time with Host.Step and Host.Run and checks animator parameters, transforms,
 * screen and render settings, logs, or the messages and events the scripts raise. Each test builds
 * its own objects in the Load callback and keeps references in locals that the lambda captures, so
 * those locals are null until Load has run. Asset<T> makes ScriptableObjects whose fields are set
 * by name, and the listener records what an animator's state scripts send so that the order can be
 * asserted.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Beldavik.Tests;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EngineTests : SceneTest
{
    /// <summary>Hears the messages the animator's state scripts send to its object.</summary>
    class Listener : MonoBehaviour
    {
        /// <summary>
        /// Keeps messages in arrival order, so an assert on the whole sequence catches a missing
        /// message as well as a misordered one.
        /// </summary>
        public readonly List<string> heard = new List<string>();
        /// <summary>
        /// Unity's SendMessage finds a receiver by method name whatever its access, so these
        /// private methods are reached without a caller in this file; the clip name is kept to
        /// check which attack clip was announced.
        /// </summary>
        void OnAttackStart(string clip) { heard.Add("attack " + clip); }
        void OnEnterCombat() { heard.Add("enter combat"); }
        void OnExitCombat() { heard.Add("exit combat"); }
    }

    /// <summary>
    /// Takes alternating field names and values, so fields must hold an even count:
    /// ("m_parameterName", "hit") sets m_parameterName to "hit" through Host.Set.
    /// </summary>
    static T Asset<T>(params object[] fields) where T : ScriptableObject
    {
        var asset = ScriptableObject.CreateInstance<T>();
        for (int i = 0; i < fields.Length; i += 2) Host.Set(asset, (string)fields[i], fields[i + 1]);
        return asset;
    }

    [Fact]
    public void StateScriptsSetResetFireToggleAndSendAsStatesAreEnteredUpdatedAndLeft()
    {
        Animator animator = null;
        Listener listener = null;
        Host.Load(() =>
        {
            var go = new GameObject("fighter");
            animator = go.AddComponent<Animator>();
            listener = go.AddComponent<Listener>();
            // Idle carries three scripts: a trigger fired on entry, a parameter set on exit, and a
            // bool set once normalized time passes 0.45.
            Host.AddState(animator, "Idle", 1f, true, null,
                Asset<FireTriggerOnStateEnter>("m_triggerName", "ready"), Asset<FireTriggerOnStateExit>("m_parameterName", "left"),
                Asset<SetBooleanOnStateUpdate>("m_parameterName", "settled", "m_normalizedTime", 0.45f, "m_value", true));
            // Combat is a sub-state machine whose two scripts have m_onStateMachine true, so they
            // are expected to act when the machine is entered and left; Slash is placed inside it.
            Host.AddStateMachine(animator, "Combat", null,
                Asset<ToggleParameterOnState>("m_parameterName", "inCombat", "m_onStateMachine", true),
                Asset<SendMessageOnState>("m_onEnterMessage", "OnEnterCombat", "m_onExitMessage", "OnExitCombat", "m_onStateMachine", true));
            // Slash is non-looping; its exit scripts with no m_value given are expected to clear
            // attacking, and the float one to set power to 0.5.
            Host.AddState(animator, "Slash", 1f, false, "Combat",
                Asset<SetBooleanOnStateEnter>("m_parameterName", "attacking", "m_value", true), Asset<SetBooleanOnStateExit>("m_parameterName", "attacking"),
                Asset<SetFloatOnStateEnter>("m_parameterName", "power", "m_value", 2.5f), Asset<SetFloatOnStateExit>("m_parameterName", "power", "m_value", 0.5f),
                Asset<SetIntegerOnStateEnter>("m_parameterName", "combo", "m_value", 3), Asset<SetTriggerOnStateEnter>("m_parameterName", "hit"),
                Asset<ResetTriggerOnStateEnter>("m_parameterName", "stale"), Asset<ToggleParameterOnState>("m_parameterName", "slashing"),
                Asset<SynchroniseAttackOnStateEnter>("m_attackClipID", "slash_01"));
            // The attack trigger leads from Idle into the Combat machine, and the onExit
            // transition brings Idle back once that machine is left.
            Host.AddTransition(animator, "Idle", "Combat", trigger: "attack");
            Host.AddTransition(animator, "Combat", "Idle", onExit: true);
        });

        // Three 0.1 s steps leave Idle at 0.3 of its 1 s loop, short of the 0.45 mark, so settled
        // stays false while ready was already set on entry; three more reach 0.6 and pass it.
        Host.Run(0.3f, 0.1f);
        Assert.True(animator.GetBool("ready"));
        Assert.False(animator.GetBool("settled"));
        Host.Run(0.3f, 0.1f);
        Assert.True(animator.GetBool("settled"));

        // stale is set before the attack so that the assert after the step can see Slash's
        // reset-on-enter script clear it.
        animator.SetTrigger("stale");
        animator.SetTrigger("attack");
        // One step is expected to carry the animator out of Idle, into the Combat machine and on
        // into Slash, running each script on the way, which is why the listener hears the
        // machine's enter message before the attack clip message.
        Host.Step(0.1f);
        Assert.Equal("Slash", Host.CurrentState(animator));
        Assert.True(animator.GetBool("left") && animator.GetBool("inCombat") && animator.GetBool("slashing") && animator.GetBool("attacking") && animator.GetBool("hit"));
        Assert.False(animator.GetBool("stale"));
        Assert.Equal(2.5f, animator.GetFloat("power"));
        Assert.Equal(3, animator.GetInteger("combo"));
        Assert.Equal(new[] { "enter combat", "attack slash_01" }, listener.heard);

        // Slash does not loop, so within this second it ends, the machine is left and Idle
        // returns; the toggles flip back off, the exit scripts run and the machine's exit message
        // is appended last.
        Host.Run(1f, 0.1f);
        Assert.Equal("Idle", Host.CurrentState(animator));
        Assert.False(animator.GetBool("inCombat") || animator.GetBool("slashing") || animator.GetBool("attacking"));
        Assert.Equal(0.5f, animator.GetFloat("power"));
        Assert.Equal(new[] { "enter combat", "attack slash_01", "exit combat" }, listener.heard);
    }

    [Fact]
    public void TriggerAndParticleRelaysReRaiseWhatTheEngineReports()
    {
        RedirectTriggerEvent relay = null;
        RedirectParticleCollisionMessage fx = null;
        GameObject mover = null, wall = null;
        Collider moverCollider = null;
        Host.Load(() =>
        {
            var zone = new GameObject("zone");
            // The trigger box is 2 m on a side around the origin, so it spans -1 to 1 on each
            // axis: x = 5 is outside, x = 0.5 inside.
            Add<BoxCollider>(zone, "m_isTrigger", true, "m_size", new Vector3(2f, 2f, 2f));
            relay = zone.AddComponent<RedirectTriggerEvent>();
            mover = new GameObject("mover");
            mover.transform.position = new Vector3(5f, 0f, 0f);
            moverCollider = mover.AddComponent<SphereCollider>();
            // In Unity, trigger events need a Rigidbody on one of the two colliders; the mover
            // carries it.
            mover.AddComponent<Rigidbody>();
            fx = new GameObject("sparks").AddComponent<RedirectParticleCollisionMessage>();
            wall = new GameObject("wall");
        });
        var entered = new List<Collider>();
        var exited = new List<Collider>();
        // Enter and Exit hand over the other collider, which the lists collect in order.
        relay.Enter += entered.Add;
        relay.Exit += exited.Add;
        var hits = new List<GameObject>();
        // The particle relay's event sits in a non-public field read by name; its listener
        // receives the GameObject that was hit.
        Host.Get<RedirectParticleCollisionMessage.ParticleCollisionEvent>(fx, "m_onParticleCollision").AddListener(hits.Add);

        // The first step has the mover outside the zone before it is moved in, so only the second
        // step reports an enter.
        Host.Step();
        mover.transform.position = new Vector3(0.5f, 0f, 0f);
        Host.Step();
        Assert.Equal(new[] { moverCollider }, entered);
        Assert.Empty(exited);
        mover.transform.position = new Vector3(5f, 0f, 0f);
        Host.Step();
        Assert.Equal(new[] { moverCollider }, exited);

        // The host reports the sparks' particles hitting the wall, and the relay is expected to
        // pass the wall on unchanged.
        Host.ParticleCollision(fx.gameObject, wall);
        Assert.Equal(new[] { wall }, hits);
    }

    [Fact]
    public void CameraShakesByItsNamedProfileAndSettlesWhileAFollowerKeepsOnItsTarget()
    {
        Transform camera = null, target = null, follower = null;
        Host.Load(() =>
        {
            var go = new GameObject("Main Camera");
            go.tag = "MainCamera";
            camera = go.transform;
            var profile = new CameraShake.Profile { name = "GroundShake", shakeIntensity = 2f * Mathf.PI, shakeDuration = 1f, shakeDistance = 0.01f, shakeDecay = 0.5f };
            // Only GroundShake is defined, so asking for StormShake must log the missing-profile
            // warning instead of shaking.
            Add<CameraShake>(go, "_profiles", new[] { profile });
            target = new GameObject("target").transform;
            follower = Add<CopyTransformPosition>(new GameObject("effect"), "m_target", target).transform;
        });

        // Camera.main finds the object through its MainCamera tag; the profile name goes along as
        // the message's argument.
        Camera.main.SendMessage("OnCameraShake", "StormShake");
        Assert.Contains("Warning: There is no camera shake profile named StormShake", Host.Logs);
        Camera.main.SendMessage("OnCameraShake", "GroundShake");
        // Half of the 1 s shake in 0.01 s steps: the test expects a sideways offset between 0.2
        // and 0.5 and none vertically.
        Host.Run(0.5f, 0.01f);
        Assert.InRange(camera.position.x, 0.2f, 0.5f);
        Assert.Equal(0f, camera.position.y);
        // A further 0.7 s ends 0.2 s past the 1 s duration, by when the camera is expected back
        // within 0.01 of the origin.
        Host.Run(0.7f, 0.01f);
        Assert.InRange(camera.position.magnitude, 0f, 0.01f);

        target.position = new Vector3(3f, 1f, 2f);
        target.rotation = Quaternion.Euler(0f, 90f, 0f);
        // One step lets the follower copy the target's new pose; Unity's Quaternion == compares
        // with a small tolerance, so the rotations need not be bitwise equal.
        Host.Step();
        Near(target.position, follower.position);
        Assert.True(target.rotation == follower.rotation);
    }

    [Fact]
    public void HalfScreenAndHalfResolutionHalveTheDisplayAndFogTurnsOnOffAndOver()
    {
        halfscreen screen = null;
        ChangeFogVisibility fog = null;
        // The display size is set before the scene loads, so halfresolution sees 1920×1080 on its
        // first frame and the step leaves 960×540.
        Host.SetDisplayResolution(1920, 1080);
        Host.Load(() =>
        {
            var go = new GameObject("display");
            go.AddComponent<halfresolution>();
            screen = go.AddComponent<halfscreen>();
            fog = go.AddComponent<ChangeFogVisibility>();
        });
        Host.Step();
        Assert.Equal((960, 540), (Screen.width, Screen.height));

        // Changing the display alone leaves the screen as it was; Init reads it again, giving the
        // full 1280 while HalfResolution is off and 640×360 once it is on.
        Host.SetDisplayResolution(1280, 720);
        screen.Init();
        Assert.Equal(1280, Screen.width);
        screen.HalfResolution = true;
        screen.Init();
        Assert.Equal((640, 360), (Screen.width, Screen.height));

        // EnableFog and DisableFog set RenderSettings.fog outright while ToggleFog flips it, so
        // two toggles from on come back to on.
        fog.EnableFog();
        Assert.True(RenderSettings.fog);
        fog.ToggleFog();
        Assert.False(RenderSettings.fog);
        fog.ToggleFog();
        Assert.True(RenderSettings.fog);
        fog.DisableFog();
        Assert.False(RenderSettings.fog);
    }

    [Fact]
    public void ProjectPrefsKeepEachTypeAcrossTheAssetsWriteAndReadAndGiveDefaults()
    {
        // ProjectPrefs reaches its asset as the resource named ProjectPrefs, so one is registered
        // before any Set.
        Host.RegisterResource("ProjectPrefs", ScriptableObject.CreateInstance<ProjectPrefs>());
        ProjectPrefs.SetBool("cloud", true);
        ProjectPrefs.SetInt("build", 7);
        ProjectPrefs.SetFloat("scale", 0.75f);
        ProjectPrefs.SetString("store", "play");
        // A second SetInt on the same key replaces 7 with 8.
        ProjectPrefs.SetInt("build", 8);

        // The asset written to its file and read back, as the engine does.
        Host.RegisterResource("ProjectPrefs", Resources.Load<ProjectPrefs>("ProjectPrefs"));
        Assert.True(ProjectPrefs.GetBool("cloud"));
        Assert.Equal(8, ProjectPrefs.GetInt("build"));
        Assert.Equal(0.75f, ProjectPrefs.GetFloat("scale"));
        Assert.Equal("play", ProjectPrefs.GetString("store"));
        // A key never set gives the default passed in; scale was stored as a float, so reading it
        // as an int also falls back, to -1, which shows each type is kept apart.
        Assert.Equal(4, ProjectPrefs.GetInt("missing", 4));
        Assert.Equal(-1, ProjectPrefs.GetInt("scale", -1));
    }

    [Fact]
    public void ResourceCollectionFindsByIdAndFormationGivesEachMembersPosition()
    {
        var sword = ScriptableObject.CreateInstance<ProjectPrefs>();
        var collection = ScriptableObject.CreateInstance<ResourceCollection>();
        // The entry type cannot be named here, so it is taken from the list's generic argument,
        // and each entry is made with Activator and filled by field name.
        IList resources = Host.Get<IList>(collection, "m_resources");
        Type entry = resources.GetType().GetGenericArguments()[0];
        // The cast gives the tuples one element type, so a ProjectPrefs asset and a GameObject can
        // sit in the same array.
        foreach (var pair in new[] { ("sword", (UnityEngine.Object)sword), ("shield", new GameObject("shield")) })
        {
            object resource = Activator.CreateInstance(entry);
            Host.Set(resource, "id", pair.Item1);
            Host.Set(resource, "asset", pair.Item2);
            resources.Add(resource);
        }
        Assert.Same(sword, collection.GetResource("sword"));
        Assert.Equal("shield", collection.GetResource<GameObject>("shield").name);
        // The typed lookup checks the type as well as the id: sword is a ProjectPrefs, so asking
        // for a GameObject gives null, as an unknown id does.
        Assert.Null(collection.GetResource<GameObject>("sword"));
        Assert.Null(collection.GetResource("bow"));

        var formation = Asset<CharacterFormation>("m_positions", new[] { new Vector3(-1f, 0f, 0f), new Vector3(1f, 0f, 0f) });
        Assert.Equal(2, formation.Size);
        // Index 1 is the second position; index 2 lies past the two given and is expected to yield
        // Vector3.zero.
        Assert.Equal(new Vector3(1f, 0f, 0f), formation.GetPosition(1));
        Assert.Equal(Vector3.zero, formation.GetPosition(2));
    }

    [Fact]
    public void TestSceneHelpersDoWhatTheirCommentsSay()
    {
        GameObject button = null, climber = null, rig = null;
        Animator climb = null, child = null;
        Host.Load(() =>
        {
            // A scene holding ResetTestOnEscape is expected to log that the component is no longer
            // supported.
            new GameObject("old").AddComponent<ResetTestOnEscape>();
            // The button is made with a RectTransform, as UI objects carry; its onClick holds a
            // persistent listener that calls Print with "pressed".
            button = new GameObject("repeat", typeof(RectTransform));
            var print = button.AddComponent<RepeatButtonTest>();
            Host.AddPersistentListener(button.AddComponent<Button>().onClick, print, "Print", "pressed");

            var zone = new GameObject("zone");
            Add<BoxCollider>(zone, "m_isTrigger", true);
            zone.AddComponent<TriggerCollisionTest>();
            // The visitor sits at the origin inside the zone's trigger and has a Rigidbody, so the
            // first frame logs the zone colliding with it.
            new GameObject("visitor").AddComponent<SphereCollider>().gameObject.AddComponent<Rigidbody>();

            rig = new GameObject("rig");
            // DisableRootMotionTest on the rig is expected to switch off applyRootMotion on the
            // child model's animator.
            rig.AddComponent<DisableRootMotionTest>();
            var model = new GameObject("model");
            model.transform.SetParent(rig.transform);
            child = model.AddComponent<Animator>();
            child.applyRootMotion = true;

            climber = new GameObject("climber");
            climber.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            climb = climber.AddComponent<Animator>();
            Add<WaterPlatformClimbTest>(climber, "animator", climb);
            Host.AddState(climb, "Climb", 1f, true);
            // Climb's root motion is up 1, forward 2 and a 90° turn about y; with the climber
            // yawed 90°, its forward is world +x.
            Host.SetRootMotion(climb, "Climb", new Vector3(0f, 1f, 2f), new Vector3(0f, 90f, 0f));
        });
        Host.Run(0.1f, 0.1f);
        Assert.Contains("Error: The component ResetTestOnEscape is no longer supported.", Host.Logs);
        Assert.Contains("zone collided with visitor", Host.Logs);
        Assert.False(child.applyRootMotion);

        Host.Click(button);
        Assert.Contains("pressed", Host.Logs);

        // By the asserts, the climb has raised the climber 0.5 m, carried it about 1 m along world
        // x and turned it from 90° to within 0.1° of 135°.
        Host.Run(0.5f, 0.1f);
        Assert.Equal(0.5f, climber.transform.position.y, 3);
        Assert.InRange(climber.transform.position.x, 0.9f, 1f);
        Assert.InRange(Quaternion.Angle(Quaternion.Euler(0f, 135f, 0f), climber.transform.rotation), 0f, 0.1f);
    }

    [Fact]
    public void CombineChildrenMergesTheMeshesUnderAnObjectByMaterial()
    {
        Material stone = Host.NewMaterial("stone"), wood = Host.NewMaterial("wood");
        GameObject parent = null;
        var parts = new List<GameObject>();
        Host.Load(() =>
        {
            parent = new GameObject("wall");
            parent.transform.position = new Vector3(10f, 0f, 0f);
            parent.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            foreach (Material material in new[] { stone, wood, stone })
            {
                var part = new GameObject("part");
                part.transform.SetParent(parent.transform, false);
                // The parts stand 0, 2 and 4 m along the parent's local x.
                part.transform.localPosition = new Vector3(parts.Count * 2f, 0f, 0f);
                var mesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.up, Vector3.right }, triangles = new[] { 0, 1, 2 } };
                if (parts.Count == 2)
                {
                    // the last part: two submeshes and one material slot
                    var twice = new Mesh();
                    // mergeSubMeshes false keeps the two copies as two submeshes, and useMatrices
                    // false leaves out the instances' transforms, which are unset here.
                    twice.CombineMeshes(new[] { new CombineInstance { mesh = mesh }, new CombineInstance { mesh = mesh } }, false, false);
                    mesh = twice;
                }
                part.AddComponent<MeshFilter>().sharedMesh = mesh;
                part.AddComponent<MeshRenderer>().sharedMaterial = material;
                parts.Add(part);
            }
        });

        MeshTK.CombineTools.CombineChildren(parent);
        Mesh combined = parent.GetComponent<MeshFilter>().sharedMesh;
        // Submeshes are grouped by material: both stone parts share slot 0, wood takes slot 1, and
        // the third part's second submesh, with no material, gets a slot holding null.
        Assert.Equal(new[] { stone, wood, null }, parent.GetComponent<MeshRenderer>().sharedMaterials);
        Assert.Equal(3, combined.subMeshCount);
        // Slot 0 holds the first part's triangle and the third part's first submesh, 2 triangles
        // or 6 indices; slot 2 holds the single leftover triangle.
        Assert.Equal(6, combined.GetTriangles(0).Length);
        Assert.Equal(3, combined.GetTriangles(2).Length);
        Assert.All(parts, p => Assert.False(p.activeSelf));
        Assert.True(parent.activeSelf);
        // The third part's tip, where it stood in the world before the merge.
        Vector3 tip = combined.vertices[combined.GetTriangles(0)[5]];
        // Index 5 of slot 0 is the third part's Vector3.right vertex; the assert expects combined
        // vertices in the parent's space, where it lies at (5, 0, 0), and the parent's 90° yaw
        // turns +x into -z, so TransformPoint gives (10, 0, -5).
        Near(new Vector3(10f, 0f, -5f), parent.transform.TransformPoint(tip));
    }
}

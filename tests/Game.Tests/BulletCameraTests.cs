/*
 * Tests the action-camera presets against a bullet flying along z toward a fixed impact point.
 * Each test loads a scene holding one preset, then calls the preset's hooks in flight order:
 * Shoot, FirstDetected, TargetDetected, TargetHit. Between calls, Fly moves the bullet and steps
 * the scene. The tests check where the camera stands, where it looks and what Time.timeScale is.
 * The fields are shared state, filled by Scene before any hook is called.
 */
using UnityEngine;
using Xunit;

public class BulletCameraTests : SceneTest
{
    // The bullet as the kit's interface shows it to the presets; the hit character carries the kit's target component.
    class Bullet : MonoBehaviour, AS_IBullet { }

    AS_ActionCamera m_camera;
    Bullet m_bullet;
    AS_BulletHiter m_target;
    GameObject m_head;
    /// <summary>
    /// The impact point. The target's follow object, the head, is placed one unit above it.
    /// </summary>
    readonly Vector3 m_point = new Vector3(0f, 0f, 20f);

    /// <summary>A scene with the action camera holding one preset, a bullet at the origin flying along z, and a target.</summary>
    AS_ActionPreset Scene<T>() where T : AS_ActionPreset
    {
        Host.Load(() =>
        {
            m_camera = new GameObject("ActionCamera").AddComponent<AS_ActionCamera>();
            // With a single preset in the list, the random pick in Scene has only one choice.
            Host.Set(m_camera, "m_actionPresets", new AS_ActionPreset[] { ScriptableObject.CreateInstance<T>() });
            m_bullet = new GameObject("bullet").AddComponent<Bullet>();
            m_target = new GameObject("target").AddComponent<AS_BulletHiter>();
            m_head = new GameObject("head");
            m_head.transform.position = m_point + Vector3.up;
            Host.Set(m_target, "m_followTarget", m_head);
        });
        return AS_ActionCamera.GetInstance().GetRandomActionPreset();
    }

    void Fly(float z)
    {
        m_bullet.transform.position = new Vector3(0f, 0f, z);
        // The camera updates only when the scene steps, so checks after Fly see the new position.
        Host.Step();
    }

    void LooksAt(Vector3 point)
    {
        // Compares directions, not points, so it works at any distance between camera and target.
        Near((point - m_camera.transform.position).normalized, m_camera.transform.forward);
    }

    [Fact]
    public void FastHitFollowsTheBulletInSlowMotionThenFramesTheImpactPoint()
    {
        AS_ActionPreset preset = Scene<AP_FastHit>();
        preset.Shoot(m_bullet.gameObject);
        preset.FirstDetected(m_bullet, m_target, m_point);
        Assert.Equal(0.5f, Time.timeScale);
        Fly(5f);
        // Following the bullet at z = 5, the camera sits 2 units behind it and 1 unit to its
        // right.
        Near(new Vector3(1f, 0f, 3f), m_camera.transform.position);
        LooksAt(m_bullet.transform.position);

        preset.TargetDetected(m_bullet, m_target, m_point);
        Fly(10f);
        // After detection, the camera moves to 2 units short of the impact point, 1 to the right,
        // and looks at the point.
        Near(new Vector3(1f, 0f, 18f), m_camera.transform.position);
        LooksAt(m_point);

        preset.TargetHit(m_bullet, m_target, m_point);
        preset.OnBulletDestroy();
        Object.Destroy(m_bullet.gameObject);
        Assert.Equal(0.2f, Time.timeScale);
        // The camera stays in action and in place for the first 2.5 s. Within one more second,
        // time returns to normal and the action ends.
        Host.Run(2.5f);
        Assert.True(m_camera.InAction);
        Near(new Vector3(1f, 0f, 18f), m_camera.transform.position);
        Host.Run(1f);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(m_camera.InAction);
    }

    [Fact]
    public void HitSlowKeepsOnTheBulletAndSlowsMoreAtDetectionThanAtTheHit()
    {
        AS_ActionPreset preset = Scene<AP_HitSlowPreset>();
        preset.Shoot(m_bullet.gameObject);
        preset.FirstDetected(m_bullet, m_target, m_point);
        Fly(4f);
        preset.TargetDetected(m_bullet, m_target, m_point);
        Assert.Equal(0.08f, Time.timeScale);
        Fly(12f);
        // At z = 12, the camera keeps the same offset as FastHit: 2 units behind and 1 to the
        // right of the bullet.
        Near(new Vector3(1f, 0f, 10f), m_camera.transform.position);
        LooksAt(m_bullet.transform.position);
        preset.TargetHit(m_bullet, m_target, m_point);
        Assert.Equal(0.1f, Time.timeScale);
    }

    [Fact]
    public void SlowHitFollowsTheTargetWhileLookingAtTheBulletAndIgnoresDetectionsAfterTheHit()
    {
        AS_ActionPreset preset = Scene<AP_SlowHitPreset>();
        preset.Shoot(m_bullet.gameObject);
        preset.FirstDetected(m_bullet, m_target, m_point);
        Assert.Equal(0.1f, Time.timeScale);
        Fly(2f);

        preset.TargetDetected(m_bullet, m_target, m_point);
        Assert.Equal(0.08f, Time.timeScale);
        // The head now sits at (1,1,20). A camera at (3,0,22) is at offset (2,-1,2) from it, which
        // shows the camera follows the target.
        m_head.transform.position += Vector3.right;
        Fly(8f);
        Near(m_point + new Vector3(3f, 0f, 2f), m_camera.transform.position);
        LooksAt(m_bullet.transform.position);
        // A first detection while the camera is in action does not take it back to the bullet.
        preset.FirstDetected(m_bullet, m_target, m_point);
        Near(m_point + new Vector3(3f, 0f, 2f), m_camera.transform.position);
        Assert.Equal(0.08f, Time.timeScale);

        preset.TargetHit(m_bullet, m_target, m_point);
        Vector3 framed = m_camera.transform.position;
        // A detection at a different point after the hit must not move the framed camera.
        preset.TargetDetected(m_bullet, m_target, new Vector3(0f, 0f, 50f));
        Fly(20f);
        Near(framed, m_camera.transform.position);
        Assert.Equal(0.1f, Time.timeScale);
    }
}

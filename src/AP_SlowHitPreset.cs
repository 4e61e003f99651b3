/*
 * Action preset for a slow bullet cam. Shoot resets the camera's InAction and Follow flags, and
 * FirstDetected follows the bullet with a low slow-motion factor. TargetDetected moves the camera
 * beyond the impact point so it looks back at the incoming bullet. TargetHit clears the tracked
 * objects for a short final shot. Each step touches the camera only when one is assigned, and the
 * last two run only while HitTarget is false.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "New Slow Hit Preset", menuName = "Sniper Starter Kit/Slow Hit Preset")]
public class AP_SlowHitPreset : AS_ActionPreset
{
    [SerializeField] private float followSlowMotion = 0.1f;
    [SerializeField] private float detectedSlowMotion = 0.08f;
    [SerializeField] private float hitSlowMotion = 0.1f;

    public override void Shoot(GameObject bullet)
    {
        if (ActionCamera != null)
        {
            ActionCamera.InAction = false;
            ActionCamera.Follow = false;
        }

        base.Shoot(bullet);
    }

    public override void FirstDetected(AS_IBullet bullet, AS_IBulletHiter target, Vector3 point)
    {
        if (ActionCamera != null && !ActionCamera.InAction)
        {
            ActionCamera.Follow = true;
            ActionCamera.SetPosition(bullet.transform.position + bullet.transform.right - (bullet.transform.forward * 2));
            ActionCamera.StartSlowMotionAction(followSlowMotion, 10);
        }

        base.FirstDetected(bullet, target, point);
    }

    public override void TargetDetected(AS_IBullet bullet, AS_IBulletHiter target, Vector3 point)
    {
        if (ActionCamera != null && !ActionCamera.HitTarget)
        {
            // The camera moves with the target's FollowTarget object while it keeps looking at the
            // bullet.
            ActionCamera.ObjectFollowing = target.FollowTarget;
            ActionCamera.ObjectLookAt = bullet.gameObject;
            ActionCamera.StartSlowMotionAction(detectedSlowMotion, 3);
            // The camera goes two units right of the impact point and two units further along the
            // bullet's forward direction, which is the far side of the point from where the bullet
            // comes.
            ActionCamera.SetPosition(point + (bullet.transform.right * 2) + (bullet.transform.forward*2));
            ActionCamera.StartCameraAction(10);
        }

        base.TargetDetected(bullet, target, point);
    }

    public override void TargetHit(AS_IBullet bullet, AS_IBulletHiter target, Vector3 point)
    {
        if (ActionCamera != null && !ActionCamera.HitTarget)
        {
            ActionCamera.ObjectFollowing = null;
            ActionCamera.ObjectLookAt = null;
            ActionCamera.StartCameraAction(3);
            ActionCamera.StartSlowMotionAction(hitSlowMotion, 3);
        }

        base.TargetHit(bullet, target, point);
    }
}

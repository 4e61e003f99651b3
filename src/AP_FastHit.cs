/*
 * Scriptable action preset that steers the action camera through a bullet's flight. Shoot clears
 * the camera's InAction and Follow flags. FirstDetected starts following the bullet with mild slow
 * motion. TargetDetected fixes the camera on the impact point, and TargetHit switches to a short
 * camera action with stronger slow motion. Each override touches the camera only when one is
 * assigned, then passes the call on to the base preset.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "New Fast Hit Preset", menuName = "Sniper Starter Kit/Fast Hit Preset")]
public class AP_FastHit : AS_ActionPreset
{
    [SerializeField] private float followSlowMotion = 0.5f;
    [SerializeField] private float hitSlowMotion = 0.2f;

    public override void Shoot(GameObject bullet)
    {
        if (ActionCamera != null)
        {
            // Clearing InAction here lets the guard in FirstDetected pass again for the new shot.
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
            // This puts the camera one unit to the bullet's right and two units behind it along
            // its direction of travel.
            ActionCamera.SetPosition(bullet.transform.position + bullet.transform.right - (bullet.transform.forward * 2));
            ActionCamera.StartSlowMotionAction(followSlowMotion, 10);
        }

        base.FirstDetected(bullet, target, point);
    }

    public override void TargetDetected(AS_IBullet bullet, AS_IBulletHiter target, Vector3 point)
    {
        if (ActionCamera != null && !ActionCamera.HitTarget)
        {
            ActionCamera.ObjectFollowing = null;
            ActionCamera.ObjectLookAt = null;
            ActionCamera.SetLookAtPosition(point);
            ActionCamera.SetPosition(point + bullet.transform.right - (bullet.transform.forward * 2));
        }

        base.TargetDetected(bullet, target, point);
    }

    public override void TargetHit(AS_IBullet bullet, AS_IBulletHiter target, Vector3 point)
    {
        if (ActionCamera != null && !ActionCamera.HitTarget)
        {
            ActionCamera.Follow = true;
            ActionCamera.ObjectFollowing = null;
            ActionCamera.ObjectLookAt = null;
            ActionCamera.StartCameraAction(3);
            ActionCamera.StartSlowMotionAction(hitSlowMotion, 3);
        }

        base.TargetHit(bullet, target, point);
    }
}

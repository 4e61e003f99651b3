/*
 * Action preset that keeps the action camera on the bullet itself. Shoot resets the camera's
 * InAction and Follow flags, and FirstDetected starts following with slow motion. TargetDetected
 * then locks follow and look-at onto the bullet with the strongest slow-motion factor. TargetHit
 * clears both tracked objects for a short closing shot. The detected and hit steps run only while
 * the camera's HitTarget flag is false.
 */
using UnityEngine;


[CreateAssetMenu(fileName = "New Hit Slow Preset", menuName = "Sniper Starter Kit/Hit Slow Preset")]
public class AP_HitSlowPreset : AS_ActionPreset
{
    [SerializeField] private float followSlowMotion = 0.5f;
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
            ActionCamera.SetPosition(bullet.transform.position + bullet.transform.right - (bullet.transform.forward*2));
            ActionCamera.StartSlowMotionAction(followSlowMotion, 10);
        }

        base.FirstDetected(bullet, target, point);
    }

    public override void TargetDetected(AS_IBullet bullet, AS_IBulletHiter target, Vector3 point)
    {
        if (ActionCamera != null && !ActionCamera.HitTarget)
        {
            // With the bullet as both the follow and the look-at object, the camera stays on the
            // projectile until TargetHit clears both.
            ActionCamera.ObjectFollowing = bullet.gameObject;
            ActionCamera.ObjectLookAt = bullet.gameObject;
            ActionCamera.StartSlowMotionAction(detectedSlowMotion, 3);
            // This is the same offset as in FirstDetected: one unit to the bullet's right and two
            // units behind it.
            ActionCamera.SetPosition(bullet.transform.position + bullet.transform.right - (bullet.transform.forward*2));
            ActionCamera.StartCameraAction(10);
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

// Stand-in for the cinematic bullet-camera kit's action preset: the base of the game's AP_* presets,
// with only the members they and the projectile call. A shot hands the camera the bullet to follow
// and look at; the hit marks the camera's HitTarget; a bullet gone before any hit ends the action.
using UnityEngine;

public class AS_ActionPreset : ScriptableObject
{
    /// <summary>The scene's action camera.</summary>
    protected AS_ActionCamera ActionCamera
    {
        get { return AS_ActionCamera.GetInstance(); }
    }

    public virtual void Shoot(GameObject bullet)
    {
        if (ActionCamera != null)
        {
            ActionCamera.HitTarget = false;
            ActionCamera.ObjectFollowing = bullet;
            ActionCamera.ObjectLookAt = bullet;
        }
    }

    /// <summary>A target lies on the bullet's path as it is fired.</summary>
    public virtual void FirstDetected(AS_IBullet bullet, AS_IBulletHiter target, Vector3 point)
    {
    }

    /// <summary>A target lies on the bullet's path during its flight.</summary>
    public virtual void TargetDetected(AS_IBullet bullet, AS_IBulletHiter target, Vector3 point)
    {
    }

    public virtual void TargetHit(AS_IBullet bullet, AS_IBulletHiter target, Vector3 point)
    {
        if (ActionCamera != null)
        {
            ActionCamera.HitTarget = true;
        }
    }

    public void OnBulletDestroy()
    {
        if (ActionCamera != null && !ActionCamera.HitTarget)
        {
            ActionCamera.StopAction();
        }
    }
}

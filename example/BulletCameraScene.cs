// The start: the bullet-camera presets. A bullet flies at a target; each preset takes the action
// camera through the shot, the detection and the hit, and the camera's place and time scale are printed.
using System;
using UnityEngine;

public static class BulletCameraScene
{
    class Bullet : MonoBehaviour, AS_IBullet { }

    class Target : MonoBehaviour, AS_IBulletHiter
    {
        public GameObject FollowTarget { get { return gameObject; } }
    }

    public static void Run()
    {
        Console.WriteLine("== Bullet camera presets ==");
        foreach (Type type in new[] { typeof(AP_FastHit), typeof(AP_HitSlowPreset), typeof(AP_SlowHitPreset) })
        {
            AS_ActionCamera camera = null;
            Bullet bullet = null;
            Target target = null;
            Host.Load(() =>
            {
                camera = new GameObject("ActionCamera").AddComponent<AS_ActionCamera>();
                Host.Set(camera, "m_actionPresets", new[] { (AS_ActionPreset)ScriptableObject.CreateInstance(type) });
                bullet = new GameObject("Bullet").AddComponent<Bullet>();
                target = new GameObject("Target").AddComponent<Target>();
                target.transform.position = new Vector3(0f, 0f, 20f);
            });
            Vector3 point = target.transform.position;
            AS_ActionPreset preset = AS_ActionCamera.GetInstance().GetRandomActionPreset();
            Action<string> print = what => Console.WriteLine($"{type.Name,-17} {what,-9} bullet z {bullet.transform.position.z,4:0}  camera at {camera.transform.position}  time x{Time.timeScale:0.00}");

            preset.Shoot(bullet.gameObject);
            preset.FirstDetected(bullet, target, point);
            print("fired");
            for (int z = 4; z <= 20; z += 4)
            {
                bullet.transform.position = new Vector3(0f, 0f, z);
                if (z == 12) preset.TargetDetected(bullet, target, point);
                if (z == 20) preset.TargetHit(bullet, target, point);
                Host.Step();
                print(z == 12 ? "detected" : z == 20 ? "hit" : "flying");
            }
            preset.OnBulletDestroy();
            UnityEngine.Object.Destroy(bullet.gameObject);
            Host.Run(3.5f);
            Console.WriteLine($"{type.Name,-17} after the hit shot: in action {camera.InAction}, time x{Time.timeScale:0.00}");
            Host.Reset();
        }
    }
}

// Stand-in for the cinematic bullet-camera kit's interface of a thing a bullet can hit (the kit's
// spelling), as the presets read it: the object the camera may follow at the hit.
using UnityEngine;

public interface AS_IBulletHiter
{
    GameObject FollowTarget { get; }
}

// Stand-in for the cinematic bullet-camera kit's bullet interface, as the game's projectile
// implements it and the presets read it.
using UnityEngine;

public interface AS_IBullet
{
    GameObject gameObject { get; }
    Transform transform { get; }
}

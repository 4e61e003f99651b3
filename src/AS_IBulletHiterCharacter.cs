using UnityEngine;

/// <summary>
/// Part of the bullet-camera kit's stand-in: the kit's AS_IBulletHiter, as DeadlyShotProjectile
/// reads it, also gives the Character it stands for, the one on its own object. The rest of the
/// stand-in (stubs/BulletCamera) is built below the game and can't name Character, so this member
/// is added here.
/// </summary>
public static class AS_IBulletHiterCharacter
{
    extension(AS_IBulletHiter hiter)
    {
        public Character Character
        {
            get
            {
                Component component = hiter as Component;
                return component != null ? component.GetComponent<Character>() : null;
            }
        }
    }
}

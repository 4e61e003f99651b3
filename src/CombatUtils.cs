/*
 * Creates and destroys projectile and visual-effect instances from prefabs. Each Instantiate
 * method clones the prefab only when it carries the expected component, and returns that component
 * on the clone, or null otherwise. Each Destroy method removes the owning GameObject and ignores
 * null.
 */
using UnityEngine;

public static class CombatUtils
{
    // Projectile Methods...
    public static CombatProjectile InstantiateProjectile(GameObject prefab)
    {
        if (prefab != null && prefab.GetComponent<CombatProjectile>() != null)
        {
            GameObject instance = GameObject.Instantiate(prefab);
            return instance.GetComponent<CombatProjectile>();
        }

        return null;
    }

    public static void DestroyProjectile(CombatProjectile projectile)
    {
        if (projectile != null)
        {
            // Unity's Destroy takes effect at the end of the frame.
            GameObject.Destroy(projectile.gameObject);
        }
    }

    // Visual Effect Methods...
    public static CombatVisualEffect InstantiateVisualEffect(GameObject prefab)
    {
        if (prefab != null && prefab.GetComponent<CombatVisualEffect>() != null)
        {
            GameObject instance = GameObject.Instantiate(prefab);
            return instance.GetComponent<CombatVisualEffect>();
        }

        return null;
    }

    public static void DestroyVisualEffect(CombatVisualEffect visualEffect)
    {
        if (visualEffect != null)
        {
            GameObject.Destroy(visualEffect.gameObject);
        }
    }
}

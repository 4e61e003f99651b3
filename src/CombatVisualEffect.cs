using UnityEngine;

/// <summary>
/// Plays pooled copies of one particle effect, either at a fixed point or following a transform.
/// </summary>
public class CombatVisualEffect : MonoBehaviour {

    [SerializeField]
    GameObject  m_particleEffectTemplate;

    Pool<PooledParticleEffect>  m_pool;

    void Awake() {
        m_pool = new Pool<PooledParticleEffect>(m_particleEffectTemplate);
    }

    void OnDestroy() {
        m_pool.Dispose();
    }

    /// <summary>
    /// With no position given, the effect plays at the world origin.
    /// </summary>
    public PooledParticleEffect Play(float? duration = null) {
        return Play(Vector3.zero, Quaternion.identity, duration);
    }
    
    public PooledParticleEffect Play(Vector3 position, float? duration = null) {
        return Play(position, Quaternion.identity, duration);
    }

    /**
     * Plays this effect, spawning a copy of its prefab at the given position and facing in the given direction.
     */
    public PooledParticleEffect Play(Vector3 position, Quaternion rotation, float? duration = null) {
        PooledParticleEffect effect = m_pool.GetObject();
        CopyTransformPosition copyTransformPosition = effect.GetOrAddComponent<CopyTransformPosition>();
        effect.name = string.Format("[POOLED_EFFECT]_{0}_{1}", this.gameObject.name, this.gameObject.GetInstanceID());

        effect.transform.parent = null; // Detach it from its parent if it has one, so the effect is the primary actor.
        effect.transform.localPosition = position;
        effect.transform.localRotation = rotation;

        // A reused effect may still follow the transform from its last play, so the target is
        // always cleared here.
        copyTransformPosition.Target = null; // This effect is not attached to anything.

        // Without a duration, the effect keeps whatever duration it already has, which may be left
        // over from an earlier play.
        if (duration.HasValue) {
            effect.Duration = duration.Value;
        }
        effect.Play();
        return effect;
    }

    /**
     * Plays this effect, spawning a copy of its prefab at the position and rotation of the given transform.
     * @param sourceTransform
     *  The prefab will spawn at the position and rotation of this source transform.
     * @param attachToTransform
     *  If True, the already-spawned prefab will be attached to this transform.
     */
    public PooledParticleEffect Play(Transform sourceTransform, bool attachToTransform = false, float? duration = null) {
        // A missing source falls back to the world origin instead of failing.
        if (sourceTransform == null) {
            return Play(Vector3.zero, Quaternion.identity, duration);
        }
        
        PooledParticleEffect effect = m_pool.GetObject();
        CopyTransformPosition copyTransformPosition = effect.GetOrAddComponent<CopyTransformPosition>();
        effect.name = string.Format("[POOLED_EFFECT]_{0}_{1}", this.gameObject.name, this.gameObject.GetInstanceID());

        effect.transform.parent = null; // Detach it from its parent if it has one, so the effect is the primary actor.
        effect.transform.localPosition = sourceTransform.position;
        effect.transform.localRotation = sourceTransform.rotation;

        // Only the position is followed; the rotation is set once from the source at spawn.
        copyTransformPosition.Target = attachToTransform ? sourceTransform : null;

        if (duration.HasValue) {
            effect.Duration = duration.Value;
        }
        effect.Play();
        return effect;
    }
}

/*
 * Drives water visual effects around the player. Each frame, Update works out whether the player
 * is in a water volume, below the surface and swimming. From that it starts or stops the wading
 * and swimming ripple effects, so at most one is active, and moves the active one to the point
 * given by the water volume plus a vertical offset. Splash and underwater bubble effects come from
 * private handlers that nothing in this class calls. All effect sources are created in Start, so
 * these handlers rely on it having run.
 */
using UnityEngine;

public class PlayerParticleController : MonoBehaviour 
{
    [SerializeField]
    private GameObject m_waterSplashPrefab;

    [SerializeField]
    private GameObject m_waterRipplePrefab;

    [SerializeField]
    private GameObject m_swimRipplePrefab;

    [SerializeField]
    private GameObject m_waterBubblesPrefab;

    [SerializeField]
    [UnityEngine.Serialization.FormerlySerializedAs("m_waterRippleOffset")]
    private float m_rippleOffset;

    private PlayerController m_playerController;
    /// <summary>
    /// Non-null only while the matching effect plays; Update uses these references as its state
    /// flags.
    /// </summary>
    private PooledParticleEffect m_waterRippleInstance;
    private PooledParticleEffect m_swimRippleInstance;
    private PooledParticleEffect m_waterBubbleInstance;

    /// <summary>
    /// Effect sources built once from the prefabs; calling Play on them returns the pooled
    /// instances tracked above.
    /// </summary>
    private CombatVisualEffect m_waterRipple;
    private CombatVisualEffect m_swimRipple;
    private CombatVisualEffect m_waterSplash;
    private CombatVisualEffect m_waterBubbles;

    private Vector3 m_lastPosition;
    
    private void Start()
    {
        m_waterSplash = CombatUtils.InstantiateVisualEffect(m_waterSplashPrefab);
        m_waterRipple = CombatUtils.InstantiateVisualEffect(m_waterRipplePrefab);
        m_swimRipple = CombatUtils.InstantiateVisualEffect(m_swimRipplePrefab);
        m_waterBubbles = CombatUtils.InstantiateVisualEffect(m_waterBubblesPrefab);
        // Update dereferences m_playerController every frame without a null check, so this must
        // return the player.
        m_playerController = PlayerController.GetInstance();

        m_lastPosition = m_playerController.transform.position;
        m_lastPosition.y = 0.0f;
    }

    private void Update()
    {
        bool isInWater = (m_playerController.WaterVolume != null);
        bool isNotUnderwater = !m_playerController.CurrentClass.controller.IsUnderWater;
        bool isSwimming = m_playerController.IsSwimming;

        // Use ripple effects when the player is in water.
        if (isInWater && isNotUnderwater)
        {
            // Switching between wading and swimming stops the old ripple before starting the new
            // one, so the two never play together.
            if (isSwimming)
            {
                if (m_waterRippleInstance != null)
                {
                    OnMovingInWaterEnd();
                }
                // The null checks make a Begin method run only on the frame the state changes, not
                // on every frame.
                if (m_swimRippleInstance == null)
                {
                    OnSwimmingInWaterBegin();
                }
            }
            else
            {
                if (m_swimRippleInstance != null)
                {
                    OnSwimmingInWaterEnd();
                }
                if (m_waterRippleInstance == null)
                {
                    OnMovingInWaterBegin();
                }
            }
        }
        else
        {
            // Player is moving in air or underwater, stop water ripple effect.
            if (m_waterRippleInstance != null)
            {
                OnMovingInWaterEnd();
            }
            if (m_swimRippleInstance != null)
            {
                OnSwimmingInWaterEnd();
            }
        }

        if (m_waterRippleInstance != null || m_swimRippleInstance != null)
        {
            // After the branches above at most one instance is non-null, so ?? picks whichever
            // ripple is playing.
            var ripple = m_waterRippleInstance ?? m_swimRippleInstance;

            Vector3 position = transform.position;
            // WaterVolume is non-null here because ripples are kept only while isInWater holds;
            // m_rippleOffset then lifts the effect along world up.
            position = m_playerController.WaterVolume.GetPosition(position);
            position = position + Vector3.up * m_rippleOffset;

            ripple.transform.position = position;
        }

        m_lastPosition = m_playerController.transform.position;
        m_lastPosition.y = 0.0f;
    }

    private void OnPlayerDiveSplash()
    {
        Vector3 position = transform.position;
        // Reads WaterVolume without a check, so this expects the player to be inside a water
        // volume.
        position = m_playerController.WaterVolume.GetPosition(position);
        m_waterSplash.Play(position);
    }

    private void OnMovingInWaterBegin()
    {
        Vector3 position = transform.position;
        position = m_playerController.WaterVolume.GetPosition(position);
        position = position + Vector3.up * m_rippleOffset;
        m_waterRippleInstance = m_waterRipple.Play(position);
    }

    private void OnMovingInWaterEnd()
    {
        // Called only when the instance is non-null; clearing the reference lets Update start a
        // fresh ripple later.
        m_waterRippleInstance.Stop();
        m_waterRippleInstance = null;
    }

    private void OnSwimmingInWaterBegin()
    {
        Vector3 position = transform.position;
        position = m_playerController.WaterVolume.GetPosition(position);
        position = position + Vector3.up * m_rippleOffset;
        m_swimRippleInstance = m_swimRipple.Play(position);
    }

    private void OnSwimmingInWaterEnd()
    {
        m_swimRippleInstance.Stop();
        m_swimRippleInstance = null;
    }

    private void OnPlayerUnderwaterEnter()
    {
        Transform bubbleMouthSocket = m_playerController.CurrentClass.avatarProperties.mouthSocket;
        // Unlike the ripple and splash effects, the bubbles are played at the current class's
        // mouth socket transform rather than at a computed world position.
        m_waterBubbleInstance = m_waterBubbles.Play(bubbleMouthSocket, true);
    }

    private void OnPlayerUnderwaterExit()
    {
        // Expects OnPlayerUnderwaterEnter to have run first, since m_waterBubbleInstance is set
        // only there; the reference is kept after stopping.
        m_waterBubbleInstance.Stop();
    }
}

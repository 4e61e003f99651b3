/*
 * Tracks the single water volume the horse is in and switches between wading and swimming by
 * comparing its height to the water level. OnWaterVolumeEnter and OnWaterVolumeExit set and clear
 * that volume, toggle gallop and broadcast messages. Update, while unpaused and in Exploration or
 * Swimming state, fires deep-water enter and exit on the HorseController.
 */
using UnityEngine;

public class HorseSwimmingStarter : MonoBehaviour
{
    private HorseController m_horseController;

    private WaterVolume m_waterVolume;
    private bool m_isInDeepWater;

    private void Awake()
    {
        m_horseController = GetComponent<HorseController>();

        m_waterVolume = null;
        m_isInDeepWater = false;
    }

    private void Update()
    {
        if(!TimeManager.IsPaused)
        {
            if (m_horseController.State == HorseState.Exploration || m_horseController.State == HorseState.Swimming)
            {
                CheckWaterLevel();
            }
        }
    }

    private void CheckGallopAvailability()
    {
        if (m_waterVolume == null)
            return;

        if (transform.position.y <= m_waterVolume.WaterLevel - m_horseController.StopGallopDepth && m_horseController.CanGallop)
        {
            m_horseController.SetGallopEnabled(false);
        }
    }

    private void CheckWaterLevel()
    {
        if (m_waterVolume == null)
            return;

        // Separate start and stop depths stop small bobbing from toggling the state. With water
        // level 10, start depth 1.5 and stop depth 1, swimming starts at y ≤ 8.5 and ends only at
        // y ≥ 9.
        if(m_isInDeepWater)
        {
            if (transform.position.y >= m_waterVolume.WaterLevel - m_horseController.StopSwimDepth)
            {
                m_isInDeepWater = false;
                m_horseController.OnDeepWaterExit(m_waterVolume);
            }
        }
        else
        {
            if (transform.position.y <= m_waterVolume.WaterLevel - m_horseController.StartSwimDepth)
            {
                m_isInDeepWater = true;
                m_horseController.OnDeepWaterEnter(m_waterVolume);
            }
        }
    }

    public void OnWaterVolumeEnter(WaterVolume volume)
    {
        // While one volume is tracked, entering a second overlapping volume is ignored.
        if (m_waterVolume == null)
        {
            m_horseController.SetGallopEnabled(false);
            m_waterVolume = volume;
            // SendMessage reaches every component on the HorseController's GameObject, and no
            // receiver is required.
            m_horseController.gameObject.SendMessage("OnHorseEnterWater", SendMessageOptions.DontRequireReceiver);
        }
    }

    public void OnWaterVolumeExit(WaterVolume volume)
    {
        // Only leaving the tracked volume clears it. The deep-water flag is reset here too.
        if(m_waterVolume == volume)
        {
            if (m_isInDeepWater)
            {
                m_isInDeepWater = false;
                m_horseController.OnDeepWaterExit(volume);
            }
            m_waterVolume = null;
            m_horseController.SetGallopEnabled(true);
            m_horseController.gameObject.SendMessage("OnHorseExitWater", SendMessageOptions.DontRequireReceiver);
        }
    }
}

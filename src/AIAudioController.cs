/*
 * Plays this character's 3D sound groups at its transform for sheathing, unsheathing, hits, death
 * and taunts. Each handler is private with no caller in this class, so it is invoked by name, for
 * example through Unity's message system.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class AIAudioController : MonoBehaviour
{
	[SerializeField]
    private SalsaLipSyncBridge m_salsaLipSyncBridge;
    [SerializeField]
    private string m_sheatheGroup;
    [SerializeField]
    private string m_unsheatheGroup;
    [SerializeField]
    private string m_tauntGroup;
    [SerializeField]
    private string m_hitGroup;
    [SerializeField]
    private string m_dieGroup;

    private void OnPutWeaponInMountSlot()
    {
        MasterAudio.PlaySound3DAndForget(m_sheatheGroup, this.transform);
    }

    private void OnTakeWeaponFromMountSlot()
    {
        MasterAudio.PlaySound3DAndForget(m_unsheatheGroup, this.transform);
    }

    private void OnPlayHitSound()
    {
        MasterAudio.PlaySound3DAndForget(m_hitGroup, this.transform);
    }

    private void OnPlayDieSound()
    {
        MasterAudio.PlaySound3DAndForget(m_dieGroup, this.transform);
    }

    /// <summary>
    /// The taunt plays at the current position instead of following the transform; when a result
    /// comes back, its playing variation is handed to the lip-sync bridge so the face moves with
    /// the voice.
    /// </summary>
    private void OnTauntOpponent()
    {
        var results = MasterAudio.PlaySound3DAtVector3(m_tauntGroup, this.transform.position, 1f, null, 0.2f);
        if (results != null && m_salsaLipSyncBridge != null)
        {
            m_salsaLipSyncBridge.Play(results.ActingVariation);
        }
    }
}

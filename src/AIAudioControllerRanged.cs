/*
 * Holds the same fields as AIAudioController but plays nothing; on Awake it only logs an error on
 * this object pointing to AIAudioController.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class AIAudioControllerRanged : MonoBehaviour
{
    [SerializeField]
    private SalsaLipSyncBridge m_salsaLipSyncBridge;
    [SerializeField]
    private string m_sheatheGroup;
    [SerializeField]
    private string m_unsheatheGroup;
    [SerializeField]
    private string m_tauntGroup;

    private void Awake()
    {
        Debug.LogError("Please use AIAudioController instead of AIAudioControllerRanged!", this.gameObject);
    }
}

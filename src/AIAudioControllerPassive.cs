/*
 * Plays this passive character's death sound group at its transform when OnPlayDieSound is
 * invoked.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class AIAudioControllerPassive : MonoBehaviour
{
    [SerializeField]
    private string m_dieGroup;

    private void OnPlayDieSound()
    {
        MasterAudio.PlaySound3DAndForget(m_dieGroup, this.transform);
    }
}

/*
 * Plays a sound through MasterAudio whenever the Button on the same GameObject is clicked: Awake
 * registers the handler, which passes the serialized group name m_soundGroup.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

namespace Beldavik.UI
{
    [RequireComponent(typeof(Button))]
    public class PlaySoundOnClick : MonoBehaviour
    {
        [SerializeField]
        private string m_soundGroup;

        private void Awake()
        {
            var button = GetComponent<Button>();
            button.onClick.AddListener(HandleButtonClick);
        }

        private void HandleButtonClick()
        {
            MasterAudio.PlaySound(m_soundGroup);
        }
    }
}

/*
 * Lets the player edit view, control, audio, difficulty and post-effect settings through sliders
 * and toggles, with every value kept under a string key in SaveSystem.GlobalState. On entering the
 * menu, LoadSavedValues copies each stored value into its widget, or stores a default when the key
 * is absent. ApplyChanges copies all widgets back into the store, and leaving the menu writes the
 * store out with SaveGlobalState. Music and SFX bypass ApplyChanges: their slider listeners apply
 * the volume to the audio system and update the store as the slider moves.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using Beldavik.Saving;

using DarkTonic.MasterAudio;

namespace Beldavik.UI {

    public class UIOptionsMenu : MenuState {

        [Header("Parameters")]
        [SerializeField] private Slider m_viewDistance = null;
        [SerializeField] private Slider m_lookSensitivity = null;
        [SerializeField] private Slider m_music = null;
        [SerializeField] private Slider m_sfx = null;
        [SerializeField] private Slider m_difficulty = null;
        [SerializeField] private Toggle m_autoAim = null;
        [SerializeField] private Toggle m_invertY = null;
        [SerializeField] private Toggle m_antialiasing = null;
        [SerializeField] private Toggle m_ssao = null;
        [SerializeField] private Toggle m_vignetting = null;
        [SerializeField] private Toggle m_bloom = null;
        [SerializeField] private Toggle m_fxPro = null;
        [SerializeField] private Toggle m_halfResolution = null;
        [SerializeField] private Toggle m_dynamicFog = null;
        /// <summary>
        /// Names of the audio buses the SFX slider drives; every listed bus gets the same slider
        /// value.
        /// </summary>
        [SerializeField] private string[] m_sfxBusNames = null;

        [Header("Transitions")]
        [SerializeField] private UnityEvent m_onGoBack = null;

        /// <summary>
        /// Looked up by name in Start and may stay null when no such controller exists, which
        /// HandleMusicVolumeChanged checks before fading.
        /// </summary>
        private PlaylistController m_playlistController = null;

        [SerializeField] private string m_playlistControllerName = "playlist_controller";

        public void GoBack() {
            m_onGoBack.Invoke();
        }

        /// <summary>
        /// Only updates the in-memory global state; nothing reaches storage until OnExit calls
        /// SaveGlobalState. Difficulty is cast to int, so a slider value of 1.7 is stored as 1,
        /// matching the Get&lt;int&gt; read in LoadSavedValues.
        /// </summary>
        public void ApplyChanges() {
            SaveSystem.GlobalState.Set("ViewDistance", m_viewDistance.value);
            SaveSystem.GlobalState.Set("LookSensitivity", m_lookSensitivity.value);
            SaveSystem.GlobalState.Set("MusicVolume", m_music.value);
            SaveSystem.GlobalState.Set("SFXVolume", m_sfx.value);
            SaveSystem.GlobalState.Set("Difficulty", (int)m_difficulty.value);
            SaveSystem.GlobalState.Set("AutoAim", m_autoAim.isOn);
            SaveSystem.GlobalState.Set("InvertY", m_invertY.isOn);
            SaveSystem.GlobalState.Set("SSAO", m_ssao.isOn);
            SaveSystem.GlobalState.Set("Antialiasing", m_antialiasing.isOn);
            SaveSystem.GlobalState.Set("Vignetting", m_vignetting.isOn);
            SaveSystem.GlobalState.Set("Bloom", m_bloom.isOn);
            SaveSystem.GlobalState.Set("FXPro", m_fxPro.isOn);
            SaveSystem.GlobalState.Set("FXProHalfResolution", m_halfResolution.isOn);
            SaveSystem.GlobalState.Set("DynamicFog", m_dynamicFog.isOn);
        }

        /// <summary>
        /// Resets the widgets only; stored values change when ApplyChanges runs, except music and
        /// SFX, whose listeners write the store as soon as their value changes. normalizedValue
        /// maps 0..1 onto the slider's own range, so 0.5 on a 0..100 slider gives 50.
        /// </summary>
        public void RevertToDefaults() {
            m_viewDistance.normalizedValue = 0.1f;
            m_lookSensitivity.normalizedValue = 0.5f;
            m_music.normalizedValue = 0.5f;
            m_sfx.normalizedValue = 0.5f;
            m_difficulty.normalizedValue = 0.5f;
            m_autoAim.isOn = true;
            m_invertY.isOn = false;
            m_ssao.isOn = false;
            m_antialiasing.isOn = false;
            m_vignetting.isOn = false;
            m_bloom.isOn = false;
            m_fxPro.isOn = false;
            m_halfResolution.isOn = true;
            m_dynamicFog.isOn = false;
        }

        public override void OnEnter() {
            base.OnEnter();
            LoadSavedValues();
        }

        public override void OnExit() {
            base.OnExit();
            // Persists whatever the global state holds at exit, including the live music and SFX
            // writes, whether or not ApplyChanges was called.
            SaveSystem.SaveGlobalState();
        }

        /// <summary>
        /// Listeners are added here, so slider changes made before Start has run do not reach the
        /// audio handlers.
        /// </summary>
        private void Start() {
            m_playlistController = PlaylistController.InstanceByName(m_playlistControllerName);

            m_music.onValueChanged.AddListener(HandleMusicVolumeChanged);
            m_sfx.onValueChanged.AddListener(HandleSFXVolumeChanged);
        }

        /// <summary>
        /// Each setting follows one pattern: use the stored value if the key exists, otherwise put
        /// the widget at its default and store the widget's resulting value, so later reads find
        /// every key. Setting a slider to a different value raises onValueChanged, so loading music
        /// or SFX also applies that volume once the listeners are registered.
        /// </summary>
        private void LoadSavedValues() {
            if (SaveSystem.GlobalState.Has("ViewDistance"))
                m_viewDistance.value = SaveSystem.GlobalState.Get<float>("ViewDistance");
            else {
                // With no stored value the slider goes to the middle of its range, and the
                // resulting absolute value, not 0.5, is what gets stored.
                m_viewDistance.normalizedValue = 0.5f;
                SaveSystem.GlobalState.Set("ViewDistance", m_viewDistance.value);
            }

            if (SaveSystem.GlobalState.Has("LookSensitivity"))
                m_lookSensitivity.value = SaveSystem.GlobalState.Get<float>("LookSensitivity");
            else {
                m_lookSensitivity.normalizedValue = 0.5f;
                SaveSystem.GlobalState.Set("LookSensitivity", m_lookSensitivity.value);
            }

            if (SaveSystem.GlobalState.Has("MusicVolume"))
                m_music.value = SaveSystem.GlobalState.Get<float>("MusicVolume");
            else {
                m_music.normalizedValue = 0.5f;
                SaveSystem.GlobalState.Set("MusicVolume", m_music.value);
            }

            if (SaveSystem.GlobalState.Has("SFXVolume"))
                m_sfx.value = SaveSystem.GlobalState.Get<float>("SFXVolume");
            else {
                m_sfx.normalizedValue = 0.5f;
                SaveSystem.GlobalState.Set("SFXVolume", m_sfx.value);
            }

            // Difficulty is stored as an int, so it is read back with Get<int> and widened to the
            // slider's float.
            if (SaveSystem.GlobalState.Has("Difficulty"))
                m_difficulty.value = SaveSystem.GlobalState.Get<int>("Difficulty");
            else {
                m_difficulty.normalizedValue = 0.5f;
                // Stores the truncated int so the key keeps the type the Get<int> read expects; a
                // 0..2 slider at its midpoint stores 1.
                SaveSystem.GlobalState.Set("Difficulty", (int)m_difficulty.value);
            }

            if (SaveSystem.GlobalState.Has("AutoAim"))
                m_autoAim.isOn = SaveSystem.GlobalState.Get<bool>("AutoAim");
            else {
                m_autoAim.isOn = true;
                SaveSystem.GlobalState.Set("AutoAim", m_autoAim.isOn);
            }

            if (SaveSystem.GlobalState.Has("InvertY"))
                m_invertY.isOn = SaveSystem.GlobalState.Get<bool>("InvertY");
            else {
                m_invertY.isOn = false;
                SaveSystem.GlobalState.Set("InvertY", m_invertY.isOn);
            }

            if (SaveSystem.GlobalState.Has("SSAO"))
                m_ssao.isOn = SaveSystem.GlobalState.Get<bool>("SSAO");
            else {
                m_ssao.isOn = false;
                SaveSystem.GlobalState.Set("SSAO", m_ssao.isOn);
            }

            if (SaveSystem.GlobalState.Has("Antialiasing"))
                m_antialiasing.isOn = SaveSystem.GlobalState.Get<bool>("Antialiasing");
            else {
                m_antialiasing.isOn = false;
                SaveSystem.GlobalState.Set("Antialiasing", m_antialiasing.isOn);
            }

            if (SaveSystem.GlobalState.Has("Vignetting"))
                m_vignetting.isOn = SaveSystem.GlobalState.Get<bool>("Vignetting");
            else {
                m_vignetting.isOn = false;
                SaveSystem.GlobalState.Set("Vignetting", m_vignetting.isOn);
            }

            if (SaveSystem.GlobalState.Has("Bloom"))
                m_bloom.isOn = SaveSystem.GlobalState.Get<bool>("Bloom");
            else {
                m_bloom.isOn = false;
                SaveSystem.GlobalState.Set("Bloom", m_bloom.isOn);
            }

            if (SaveSystem.GlobalState.Has("FXPro"))
                m_fxPro.isOn = SaveSystem.GlobalState.Get<bool>("FXPro");
            else {
                m_fxPro.isOn = true;
                SaveSystem.GlobalState.Set("FXPro", m_fxPro.isOn);
            }

            if (SaveSystem.GlobalState.Has("FXProHalfResolution"))
                m_halfResolution.isOn = SaveSystem.GlobalState.Get<bool>("FXProHalfResolution");
            else {
                m_halfResolution.isOn = false;
                SaveSystem.GlobalState.Set("FXProHalfResolution", m_halfResolution.isOn);
            }

            if (SaveSystem.GlobalState.Has("DynamicFog"))
                m_dynamicFog.isOn = SaveSystem.GlobalState.Get<bool>("DynamicFog");
            else {
                m_dynamicFog.isOn = false;
                SaveSystem.GlobalState.Set("DynamicFog", m_dynamicFog.isOn);
            }
        }

        /// <summary>
        /// Fades the music to the new volume over 0.2 seconds instead of jumping, and records the
        /// volume right away so it persists even without ApplyChanges.
        /// </summary>
        private void HandleMusicVolumeChanged(float volume) {
            if (m_playlistController != null)
                m_playlistController.FadeToVolume(volume, 0.2f);
            SaveSystem.GlobalState.Set("MusicVolume", volume);
        }

        /// <summary>
        /// Applies the same volume to each named SFX bus, then records it in the store like the
        /// music handler.
        /// </summary>
        private void HandleSFXVolumeChanged(float volume) {
            foreach (var busName in m_sfxBusNames)
                MasterAudio.SetBusVolumeByName(busName, volume);
            SaveSystem.GlobalState.Set("SFXVolume", volume);
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor; it gives this menu
        /// state its default ID.
        /// </summary>
        private void Reset() {
            ID = "UIOptionsMenu";
        }

    }

}

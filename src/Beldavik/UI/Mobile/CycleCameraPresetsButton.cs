/*
 * Places the aim reticle at the reticle offset of the main camera's current SimpleRpgCamera
 * preset, and cycles presets on press.
 */
using UnityEngine;

namespace Beldavik.UI.Mobile
{
    public class CycleCameraPresetsButton : MonoBehaviour
    {
        [SerializeField]
        private RectTransform m_aimReticle;

        private SimpleRpgCamera m_camera;

        void Start()
        {
            m_camera = Camera.main.GetComponent<SimpleRpgCamera>();
            // If the main camera has no SimpleRpgCamera, both Start and Cycle do nothing and the
            // reticle keeps its layout position.
            if (m_camera != null)
            {
                m_aimReticle.anchoredPosition = m_camera.presets[m_camera.CurrentPreset].reticleOffset;
            }
        }

        public void Cycle()
        {
            if (m_camera != null)
            {
                m_camera.CyclePresets();
                // Read after CyclePresets so the offset comes from the newly selected preset.
                m_aimReticle.anchoredPosition = m_camera.presets[m_camera.CurrentPreset].reticleOffset;
            }
        }
    }
}

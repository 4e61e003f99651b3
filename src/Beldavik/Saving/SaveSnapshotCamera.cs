using System.Collections;
using UnityEngine;

namespace Beldavik.Saving
{
    /// <summary>
    /// Camera used to take snapshots (aka screenshots) for save games.
    /// </summary>
    public class SaveSnapshotCamera : MonoBehaviour
    {
        [SerializeField]
        private Camera              m_camera;               // Camera used for snapshot
        [SerializeField]
        private int                 m_screenshotWidth;      // Width of screenshot
        [SerializeField]
        private int                 m_screenshotHeight;     // Height of screenshot

        private RenderTexture       m_renderTexture;        // Screenshot stored in RenderTexture

        private AsyncTask<RenderTexture> m_task;

        /// <summary>
        /// Singleton instance of snapshot camera.
        /// </summary>
        private static SaveSnapshotCamera m_instance;

        /// <summary>
        /// Creates the render texture the camera renders screenshots into.
        /// </summary>
        void Start()
        {
            // The 24-bit depth buffer lets the snapshot render with depth testing. Width and
            // height come from the inspector and must be positive.
            m_renderTexture = new RenderTexture(m_screenshotWidth, m_screenshotHeight, 24, RenderTextureFormat.ARGB32);
            m_renderTexture.Create();
            m_camera.targetTexture = m_renderTexture;

            // The last instance to start becomes the singleton; an earlier one stays alive but can
            // no longer be reached through GetInstance.
            m_instance = this;

            // No longer need to render every frame
            gameObject.SetActive( false );
        }

        void OnDestroy()
        {
            // Release frees the GPU memory, but this assumes Start has already run, since the
            // texture is created there.
            m_renderTexture.Release();
            if (m_instance == this)
            {
                m_instance = null;
            }
        }

        /// <summary>
        /// Take snapshot (aka screenshot) for save game.
        /// </summary>
        public AsyncTask<RenderTexture> TakeScreenshot()
        {
            // Only one capture may run at a time; a caller asking during a capture gets null and
            // must handle that.
            if (m_task != null)
            {
                return null;
            }

            m_task = new AsyncTask<RenderTexture>();

            gameObject.SetActive( true );
            StartCoroutine(TakeScreenshotInternal());

            return m_task;
        }

        private IEnumerator TakeScreenshotInternal()
        {
            // Screenshots will still take effect on the same frame, so wait a frame to
            // ensure the screenshot doesn't include save save menu.
            yield return null;

            // Hands over the shared render texture itself rather than a copy, so its contents
            // change on the next capture and should be copied before then.
            m_task.Finish(m_renderTexture);
            // Cleared before deactivating so a new request can start as soon as this one has
            // finished.
            m_task = null;

            gameObject.SetActive( false );
        }

        /// <summary>
        /// The singleton instance of the camera.
        /// </summary>
        /// <returns>Camera instance.</returns>
        public static SaveSnapshotCamera GetInstance()
        {
            return m_instance;
        }
    }
}

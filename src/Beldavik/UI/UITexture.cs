using UnityEngine;
using Beldavik.Saving;

namespace Beldavik.UI
{
    /// <summary>
    /// An image file's bytes loaded into a texture and shown as a sprite. Each load replaces the last
    /// image; Destroy frees the texture and its sprite.
    /// </summary>
    public class UITexture
    {
        private Texture2D m_texture;

        /// <summary>
        /// Null while nothing is loaded.
        /// </summary>
        public Sprite Sprite { get; private set; }

        /// <summary>
        /// Null or empty bytes leave no sprite.
        /// </summary>
        public void Load(byte[] data)
        {
            Destroy();
            m_texture = SaveSystemUtils.ConvertByteArrayToTexture2D(data);
            if (m_texture != null)
            {
                Sprite = Sprite.Create(m_texture, new Rect(0, 0, m_texture.width, m_texture.height), new Vector2(0.5f, 0.5f));
            }
        }

        public void Destroy()
        {
            if (Sprite != null)
            {
                Object.Destroy(Sprite);
                Sprite = null;
            }
            if (m_texture != null)
            {
                Object.Destroy(m_texture);
                m_texture = null;
            }
        }
    }
}

/*
 * Abstract per-scene source of map data: a subclass supplies the fast-travel group, local map
 * sprite, player positions and icon rotation, and the first instance to wake registers itself so
 * map UI can fetch it through FindMarker.
 */
using UnityEngine;

namespace Beldavik.UI
{
    public abstract class MapSceneMarker : MonoBehaviour
    {
        protected static MapSceneMarker m_instance;

        public abstract int FastTravelGroup { get; }
        public abstract Sprite LocalMapTexture { get; }
        public abstract Vector2 WorldPlayerPosition { get; }
        public abstract Vector2 LocalPlayerPosition { get; }
        public abstract Quaternion PlayerRotation { get; }

        public bool HasLocalMap
        {
            // False when no local map sprite is assigned, which is the state both subclasses'
            // Reset leaves them in.
            get { return LocalMapTexture != null; }
        }

        protected virtual void Awake()
        {
            // Only the first marker to wake is kept; any later one just logs a warning and is
            // never returned.
            if (m_instance == null)
            {
                m_instance = this;
            }
            else
            {
                Debug.LogWarning("You shouldn't have more than one world map markers in the scene");
            }
        }

        public static MapSceneMarker FindMarker()
        {
            return m_instance;
        }
    }
}

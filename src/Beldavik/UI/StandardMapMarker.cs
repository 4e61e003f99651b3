/*
 * Marker for a fixed scene: it turns serialized map coordinates and the player's offset from this
 * object into map positions and a rotation for the map icon.
 */
using UnityEngine;

namespace Beldavik.UI
{
    public class StandardMapMarker : MapSceneMarker
    {
        [SerializeField]
        private int m_fastTravelGroup;

        [SerializeField]
        private Sprite m_localMapTexture;

        [SerializeField]
        private Vector2 m_positionOnLocalMap;

        [SerializeField]
        private Vector2 m_positionOnWorldMap;

        [SerializeField]
        private float m_pixelsPerMeter;

        public override int FastTravelGroup { get { return m_fastTravelGroup; } }

        public override Sprite LocalMapTexture { get { return m_localMapTexture; } }

        public override Vector2 WorldPlayerPosition
        {
            // Flips the y sign, so a stored (120, 80) reads as (120, -80).
            get { return new Vector2(m_positionOnWorldMap.x, -m_positionOnWorldMap.y); }
        }

        public override Vector2 LocalPlayerPosition
        {
            get
            {
                PlayerController player = PlayerController.GetInstance();

                // The offset is measured from this marker's position; world x feeds map x and
                // world z feeds map y. Example: local (200, 150) at 2 pixels per meter, with the
                // player 10 m along x and 5 m along z, gives (220, -140).
                Vector3 deltaPlayerPosition = player.transform.position - transform.position;
                return new Vector2
                    (
                        m_positionOnLocalMap.x + deltaPlayerPosition.x * m_pixelsPerMeter,
                        -m_positionOnLocalMap.y + deltaPlayerPosition.z * m_pixelsPerMeter
                    );
            }
        }

        public override Quaternion PlayerRotation
        {
            get
            {
                PlayerController player = PlayerController.GetInstance();
                // Yaw about the up axis becomes a rotation about screen z with the sign reversed,
                // so a yaw of 90 degrees gives -90.
                return Quaternion.Euler(-Vector3.forward * player.transform.eulerAngles.y);
            }
        }

        private void Reset()
        {
            // Editor defaults: group -1 and no sprite, so HasLocalMap starts false.
            m_fastTravelGroup = -1;
            m_localMapTexture = null;
        }
    }
}

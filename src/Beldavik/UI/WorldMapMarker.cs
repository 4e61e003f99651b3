/*
 * Marker for a world-map scene that turns the player's world position and heading into world-map
 * coordinates. It gives no local map texture and a zero local position, so only the world-map
 * values carry data. The position is the marker's pixel anchor plus the player's horizontal offset
 * from this transform, scaled by pixels per meter.
 */
using UnityEngine;

namespace Beldavik.UI
{
    public class WorldMapMarker : MapSceneMarker
    {
        [SerializeField]
        private int m_fastTravelGroup;
        [SerializeField]
        private Vector2 m_positionOnWorldMap;
        [SerializeField]
        private float m_pixelsPerMeter;

        public override int FastTravelGroup
        {
            get { return m_fastTravelGroup; }
        }

        public override Sprite LocalMapTexture
        {
            get { return null; }
        }

        public override Vector2 WorldPlayerPosition
        {
            get
            {
                // A WorldMover, when present, has mover.currentMove subtracted from the player
                // position before the offset from this marker is taken.
                PlayerController player = PlayerController.GetInstance();
                WorldMover mover = WorldMover.GetInstance();
                Vector3 offset = Vector3.zero;

                if (mover != null)
                {
                    offset = player.transform.position - mover.currentMove - transform.position;
                }
                else
                {
                    offset = player.transform.position - transform.position;
                }

                // World x maps to map x and world z to map y, with the stored y negated; for
                // example anchor (100, 50), offset x 10 and z -4, and 2 pixels per meter give
                // (120, -58).
                return new Vector2(m_positionOnWorldMap.x + (offset.x * m_pixelsPerMeter),
                    -m_positionOnWorldMap.y + (offset.z * m_pixelsPerMeter));
            }
        }
        public override Vector2 LocalPlayerPosition
        {
            // Vector3.zero converts implicitly to a Vector2 of zeros.
            get { return Vector3.zero; }
        }
        public override Quaternion PlayerRotation
        {
            get
            {
                PlayerController player = PlayerController.GetInstance();
                // Turns the player's yaw into a rotation about the z axis in the opposite
                // direction, so a yaw of 90 becomes -90 degrees.
                return Quaternion.Euler(-Vector3.forward * player.transform.eulerAngles.y);
            }
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor, so new markers
        /// start with fast-travel group -1.
        /// </summary>
        void Reset()
        {
            m_fastTravelGroup = -1;
        }
    }
}

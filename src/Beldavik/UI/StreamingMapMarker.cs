/*
 * Marker for streamed scenes: it carries the same serialized map data as StandardMapMarker, but it
 * corrects the player's offset by the WorldMover's currentMove when a WorldMover exists.
 */
using UnityEngine;

namespace Beldavik.UI
{
    public class StreamingMapMarker : MapSceneMarker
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
            get { return new Vector2(m_positionOnWorldMap.x, -m_positionOnWorldMap.y); }
        }

        public override Vector2 LocalPlayerPosition
        {
            get
            {
                PlayerController player = PlayerController.GetInstance();
                // May be null; the branch below handles both cases.
                WorldMover world = WorldMover.GetInstance();

                Vector3 deltaPlayerPosition = Vector3.zero;

                if (world != null)
                {
                    // The offset is player position minus currentMove minus this marker's
                    // position. For example, player x 110, currentMove x 100 and marker x 0 give a
                    // 10 m offset.
                    deltaPlayerPosition = player.transform.position - world.currentMove - transform.position;
                }
                else
                {
                    // Without a WorldMover this is the same plain offset that StandardMapMarker
                    // uses.
                    deltaPlayerPosition = player.transform.position - transform.position;
                }

                // World x maps to map x and world z to map y, each scaled by pixels per meter,
                // with the stored local y negated.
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
                // Yaw about the up axis becomes a reversed rotation about screen z.
                return Quaternion.Euler(-Vector3.forward * player.transform.eulerAngles.y);
            }
        }

        private void Reset()
        {
            m_fastTravelGroup = -1;
            m_localMapTexture = null;
        }
    }
}

// Replacement for the RAIN AI library: RAIN.Entities, the rig that makes an object an entity other AIs can
// perceive, and whether it is active.
using System;
using UnityEngine;

namespace RAIN.Entities
{
    public class EntityRig : MonoBehaviour
    {
        [SerializeField] private RAINEntity m_entity = new RAINEntity();

        public RAINEntity Entity
        {
            get { return m_entity; }
        }
    }

    [Serializable]
    public class RAINEntity
    {
        [SerializeField] private bool m_isActive = true;

        public bool IsActive
        {
            get { return m_isActive; }
            set { m_isActive = value; }
        }
    }
}

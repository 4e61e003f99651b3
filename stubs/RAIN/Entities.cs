// Replacement for the RAIN AI library: RAIN.Entities, the rig that makes an object an entity other AIs can
// perceive, whether it is active, and the object it stands for.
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

        /// <summary>The object the entity stands for: the rig's parent, else the rig's own object.</summary>
        public GameObject Form
        {
            get { return transform.parent != null ? transform.parent.gameObject : gameObject; }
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

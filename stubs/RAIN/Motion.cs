// Replacement for the RAIN AI library: RAIN.Motion, the motor that moves and turns the AI's body, and the
// targets it moves to or looks at.
using System;
using UnityEngine;
using AI = RAIN.Core.AI;
using RAIN.Memory;

namespace RAIN.Motion
{
    /// <summary>
    /// Moves the body straight toward its MoveTarget at Speed (units per second), turning it to face the way it
    /// goes, until it is within CloseEnoughDistance, and turns it toward its FaceTarget on the horizontal plane.
    /// </summary>
    [Serializable]
    public class RAINMotor
    {
        [SerializeField] private float m_speed = 1f;
        [SerializeField] private float m_maxHeightOffset = 0.5f;
        [SerializeField] private float m_closeEnoughDistance;
        [NonSerialized] internal AI m_ai;
        [NonSerialized] private MoveLookTarget m_faceTarget;
        [NonSerialized] private MoveLookTarget m_moveTarget;

        public float Speed
        {
            get { return m_speed; }
            set { m_speed = value; }
        }

        /// <summary>How far above or below a navigation graph a point may lie and still be on it.</summary>
        public float MaxHeightOffset
        {
            get { return m_maxHeightOffset; }
            set { m_maxHeightOffset = value; }
        }

        /// <summary>How near the MoveTarget the body counts as arrived, where it stops.</summary>
        public float CloseEnoughDistance
        {
            get { return m_closeEnoughDistance; }
            set { m_closeEnoughDistance = value; }
        }

        public MoveLookTarget FaceTarget
        {
            get { return m_faceTarget; }
            set { m_faceTarget = value; }
        }

        public MoveLookTarget MoveTarget
        {
            get { return m_moveTarget; }
            set { m_moveTarget = value; }
        }

        /// <summary>Turns the body toward FaceTarget; tells whether there was one to face.</summary>
        public virtual bool Face()
        {
            if (m_faceTarget == null || !m_faceTarget.IsValid) return false;
            Turn(m_faceTarget.Position - m_ai.Body.transform.position);
            return true;
        }

        /// <summary>Moves the body one tick toward MoveTarget; tells whether it has arrived.</summary>
        public virtual bool Move()
        {
            if (m_moveTarget == null || !m_moveTarget.IsValid) return false;
            Transform body = m_ai.Body.transform;
            Vector3 toTarget = m_moveTarget.Position - body.position;
            float step = m_speed * m_ai.DeltaTime;
            if (toTarget.magnitude <= m_closeEnoughDistance) return true;
            if (toTarget.magnitude <= step)
            {
                body.position = m_moveTarget.Position;
                return true;
            }
            Turn(toTarget);
            body.position += toTarget.normalized * step;
            return false;
        }

        private void Turn(Vector3 direction)
        {
            direction.y = 0f;
            if (direction.sqrMagnitude > 0f) m_ai.Body.transform.rotation = Quaternion.LookRotation(direction);
        }
    }

    /// <summary>A point, or an object followed as it moves, for the motor to move to or look at.</summary>
    public class MoveLookTarget
    {
        private Transform m_transform;
        private Vector3 m_position;
        private bool m_hasPosition;

        /// <summary>The target a memory variable holds: a Vector3, a GameObject or a component (Transform,
        /// NavigationTarget); any other value, or none, gives a target that is not valid.</summary>
        public static MoveLookTarget GetTargetFromVariable(RAINMemory memory, string varName)
        {
            var target = new MoveLookTarget();
            object value = memory.GetItem<object>(varName);
            if (value is Vector3)
            {
                target.m_position = (Vector3)value;
                target.m_hasPosition = true;
            }
            else if (value is GameObject && (GameObject)value != null)
            {
                target.m_transform = ((GameObject)value).transform;
            }
            else if (value is Component && (Component)value != null)
            {
                target.m_transform = ((Component)value).transform;
            }
            return target;
        }

        public bool IsValid
        {
            get { return m_hasPosition || m_transform != null; }
        }

        public Vector3 Position
        {
            get { return m_transform != null ? m_transform.position : m_position; }
        }
    }
}

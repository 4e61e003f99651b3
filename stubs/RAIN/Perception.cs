// Replacement for the RAIN AI library: RAIN.Perception, the AI's senses, and RAIN.Perception.Sensors. The
// sensors keep their settings; the game reads the visual sensor's line-of-sight mask, and the visual sensor
// tells which entities it sees.
using System;
using System.Collections.Generic;
using UnityEngine;
using RAIN.Entities;
using RAIN.Perception.Sensors;

namespace RAIN.Perception
{
    /// <summary>The AI's sensors, found by name.</summary>
    [Serializable]
    public class RAINSenses
    {
        [SerializeField] private List<RAINSensor> m_sensors = new List<RAINSensor>();

        /// <summary>The sensor of that name, or null.</summary>
        public RAINSensor GetSensor(string sensorName)
        {
            return m_sensors.Find(sensor => sensor.SensorName == sensorName);
        }

        /// <summary>Host side: gives the AI a sensor, as the inspector would.</summary>
        public void AddSensor(RAINSensor sensor)
        {
            m_sensors.Add(sensor);
        }
    }
}

namespace RAIN.Perception.Sensors
{
    [Serializable]
    public class RAINSensor
    {
        public string SensorName = "";
    }

    /// <summary>A sensor that sees as far as Range; what blocks its sight is in LineOfSightMask.</summary>
    [Serializable]
    public class VisualSensor : RAINSensor
    {
        public LayerMask LineOfSightMask;
        public float Range = 10f;

        /// <summary>The objects of the active entities within Range of the eye and not hidden behind a collider of
        /// LineOfSightMask.</summary>
        public List<GameObject> Sense(Vector3 eye)
        {
            var seen = new List<GameObject>();
            foreach (EntityRig rig in UnityEngine.Object.FindObjectsOfType<EntityRig>())
            {
                Vector3 toEntity = rig.Form.transform.position - eye;
                if (!rig.Entity.IsActive || toEntity.magnitude > Range) continue;
                if (LineOfSightMask != 0 && Physics.Raycast(eye, toEntity, toEntity.magnitude, LineOfSightMask)) continue;
                seen.Add(rig.Form);
            }
            return seen;
        }
    }
}

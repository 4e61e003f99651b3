// The host's part of the engine's stand-in (physics): not the engine's API. The host raises what a
// particle system's collision module would report, and chooses the flat ground that a character
// controller stands on in a world without a Terrain.
using System;

namespace UnityEngine
{
    public static partial class Host
    {
        /// <summary>The height of the flat ground a CharacterController stands on where neither a collider nor a Terrain is below it; null for none (queries never hit it).</summary>
        public static float? FloorHeight = 0f;

        /// <summary>Reports that particles of the system on particleSystemObject hit other: the system's scripts get OnParticleCollision(other), and the object hit gets OnParticleCollision(particleSystemObject), as the engine sends them.</summary>
        public static void ParticleCollision(GameObject particleSystemObject, GameObject other)
        {
            if (particleSystemObject == null || other == null) throw new ArgumentNullException(particleSystemObject == null ? "particleSystemObject" : "other");
            if (particleSystemObject.activeInHierarchy) Engine.Send(particleSystemObject, "OnParticleCollision", other);
            if (other != particleSystemObject && other.activeInHierarchy) Engine.Send(other, "OnParticleCollision", particleSystemObject);
        }
    }
}

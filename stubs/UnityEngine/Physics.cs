// Stand-in for the Unity engine: physics, written from the game's calls. Colliders (box, sphere,
// capsule, and the character controller as an upright capsule) in world space; trigger messages
// (OnTriggerEnter/OnTriggerExit) raised once a frame for pairs that start or stop overlapping;
// CharacterController.Move, blocked by solid colliders and standing on the ground below; the queries
// Raycast, RaycastAll, SphereCast, SphereCastAll, OverlapSphere and CheckBox with layer masks and
// QueryTriggerInteraction; layers by name; Rigidbody inert but value-keeping (an impulse changes
// the velocity of a body that is not kinematic, nothing moves it).
// Boxes are oriented boxes (rotation and scale of the transform); a shear from a non-uniform scale
// under a rotated parent is not followed.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1 }

    public enum ForceMode { Impulse = 1 }

    /// <summary>A set of layers, one bit per layer index.</summary>
    [Serializable]
    public struct LayerMask
    {
        int m_Mask;

        // The engine's own layers and the project's: the game names "Default" and "Enemy", and uses
        // 13 for ragdoll limbs (RAGDOLL_LAYER) and 20 for its run-time triggers (TRIGGER_LAYER).
        static readonly Dictionary<string, int> s_layers = new Dictionary<string, int>
        {
            { "Default", 0 },
            { "TransparentFX", 1 },
            { "Ignore Raycast", 2 },
            { "Water", 4 },
            { "UI", 5 },
            { "Enemy", 9 },
            { "Ragdoll", 13 },
            { "Trigger", 20 },
        };

        public int value { get { return m_Mask; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask;
            mask.m_Mask = intVal;
            return mask;
        }

        /// <summary>The index of the named layer, or -1 when no layer has that name.</summary>
        public static int NameToLayer(string layerName)
        {
            int layer;
            return layerName != null && s_layers.TryGetValue(layerName, out layer) ? layer : -1;
        }
    }

    /// <summary>What a ray or a sweep met.</summary>
    public struct RaycastHit
    {
        internal Vector3 m_Point;
        internal Vector3 m_Normal;
        internal float m_Distance;
        internal Collider m_Collider;

        public Vector3 point { get { return m_Point; } }
        public Vector3 normal { get { return m_Normal; } }
        public Collider collider { get { return m_Collider; } }
    }

    // Colliders ----------------------------------------------------------------------------------

    /// <summary>A shape that takes part in physics while it is enabled and its object is active.</summary>
    public class Collider : Component
    {
        internal bool m_enabled = true;
        internal bool m_isTrigger;
        // Counts the times the collider was switched off, so a trigger pair notices an off and on
        // between two frames.
        [NonSerialized] internal int m_disabledCount;

        internal Collider() { PhysicsWorld.Hook(); }

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (!value) m_disabledCount++;
            }
        }

        public bool isTrigger
        {
            get { return m_isTrigger; }
            set { m_isTrigger = value; }
        }

        /// <summary>The world-space box around the shape; empty while the collider takes no part.</summary>
        public Bounds bounds
        {
            get
            {
                Shape shape;
                if (!PhysicsWorld.TakesPart(this) || !GetShape(out shape)) return new Bounds(Vector3.zero, Vector3.zero);
                return shape.Bounds();
            }
        }

        /// <summary>The shape in world space; false for a collider without a shape.</summary>
        internal virtual bool GetShape(out Shape shape)
        {
            shape = default(Shape);
            return false;
        }

        internal static Vector3 Abs(Vector3 v) { return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z)); }
    }

    public class BoxCollider : Collider
    {
        internal Vector3 m_center = Vector3.zero;
        internal Vector3 m_size = Vector3.one;

        internal BoxCollider() { }

        public Vector3 center
        {
            get { return m_center; }
            set { m_center = value; }
        }

        public Vector3 size
        {
            get { return m_size; }
            set { m_size = value; }
        }

        internal override bool GetShape(out Shape shape)
        {
            Transform t = transform;
            Quaternion r = t.rotation;
            Vector3 extents = Vector3.Scale(Abs(m_size), Abs(t.lossyScale)) * 0.5f;
            shape = Shape.Box(t.TransformPoint(m_center), r * Vector3.right, r * Vector3.up, r * Vector3.forward, extents);
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        internal Vector3 m_center = Vector3.zero;
        internal float m_radius = 0.5f;

        internal SphereCollider() { }

        public Vector3 center
        {
            get { return m_center; }
            set { m_center = value; }
        }

        public float radius
        {
            get { return m_radius; }
            set { m_radius = value; }
        }

        internal override bool GetShape(out Shape shape)
        {
            Transform t = transform;
            Vector3 s = Abs(t.lossyScale);
            Vector3 c = t.TransformPoint(m_center);
            shape = Shape.Capsule(c, c, Math.Abs(m_radius) * Math.Max(s.x, Math.Max(s.y, s.z)));
            return true;
        }
    }

    /// <summary>A capsule along one local axis (direction 0 = x, 1 = y, 2 = z); radius and height are
    /// set as a scene would (fields m_radius, m_height, m_direction).</summary>
    public class CapsuleCollider : Collider
    {
        internal Vector3 m_center = Vector3.zero;
        internal float m_radius = 0.5f;
        internal float m_height = 2f;
        internal int m_direction = 1;

        internal CapsuleCollider() { }

        public Vector3 center
        {
            get { return m_center; }
            set { m_center = value; }
        }

        internal override bool GetShape(out Shape shape)
        {
            Transform t = transform;
            Vector3 s = Abs(t.lossyScale);
            Vector3 axis;
            float along, across;
            if (m_direction == 0) { axis = Vector3.right; along = s.x; across = Math.Max(s.y, s.z); }
            else if (m_direction == 2) { axis = Vector3.forward; along = s.z; across = Math.Max(s.x, s.y); }
            else { axis = Vector3.up; along = s.y; across = Math.Max(s.x, s.z); }
            float radius = Math.Abs(m_radius) * across;
            float half = Math.Max(0f, Math.Abs(m_height) * along * 0.5f - radius);
            Vector3 c = t.TransformPoint(m_center);
            Vector3 dir = t.rotation * axis;
            shape = Shape.Capsule(c - dir * half, c + dir * half, radius);
            return true;
        }
    }

    /// <summary>An upright capsule moved by the game's code. Move slides it along the ground, is
    /// stopped by solid colliders and stands on the highest ground below: a solid collider's surface,
    /// else the active Terrain, else the host's floor (Host.FloorHeight). Gravity is the game's own.
    /// Radius, height and center are set as a scene would (fields m_radius, m_height, m_center).</summary>
    public class CharacterController : Collider
    {
        internal Vector3 m_center = Vector3.zero;
        internal float m_radius = 0.5f;
        internal float m_height = 2f;
        internal float m_stepOffset = 0.3f;
        [NonSerialized] internal bool m_isGrounded;

        const float Touch = 1e-4f;

        internal CharacterController() { }

        public float stepOffset
        {
            get { return m_stepOffset; }
            set { m_stepOffset = value; }
        }

        /// <summary>Whether the last Move ended resting on the ground.</summary>
        public bool isGrounded { get { return m_isGrounded; } }

        internal override bool GetShape(out Shape shape)
        {
            shape = BodyAt(Vector3.zero, 0f);
            return true;
        }

        // The world radius and half height of the capsule.
        void WorldSize(out float radius, out float halfHeight)
        {
            Vector3 s = Abs(transform.lossyScale);
            radius = Math.Abs(m_radius) * Math.Max(s.x, s.z);
            halfHeight = Math.Max(Math.Abs(m_height) * s.y * 0.5f, radius);
        }

        // The capsule moved by offset, with its bottom raised by lift (so that the ground and low
        // steps don't stop a move along the ground).
        Shape BodyAt(Vector3 offset, float lift)
        {
            float radius, halfHeight;
            WorldSize(out radius, out halfHeight);
            Vector3 c = transform.TransformPoint(m_center) + offset;
            float top = c.y + halfHeight - radius;
            float bottom = Math.Min(top, c.y - halfHeight + radius + lift);
            return Shape.Capsule(new Vector3(c.x, bottom, c.z), new Vector3(c.x, top, c.z), radius);
        }

        public void Move(Vector3 motion)
        {
            if (!PhysicsWorld.TakesPart(this))
            {
                Debug.LogWarning("CharacterController.Move called on inactive controller");
                return;
            }
            List<Shape> solids = new List<Shape>();
            List<Collider> solidColliders = PhysicsWorld.Solids(this, solids);
            float step = Math.Max(m_stepOffset, 0.01f);

            // Along the ground, in small steps; a blocked step tries its x and z parts alone.
            Vector3 offset = Vector3.zero;
            Vector3 flat = new Vector3(motion.x, 0f, motion.z);
            float radius, halfHeight;
            WorldSize(out radius, out halfHeight);
            if (flat.sqrMagnitude > 0f)
            {
                int count = (int)Math.Ceiling(flat.magnitude / Math.Max(radius * 0.5f, 0.01f));
                count = Math.Max(1, Math.Min(count, 200));
                Vector3 part = flat / count;
                for (int i = 0; i < count; i++)
                {
                    Vector3 next;
                    if (!Blocked(offset, offset + part, step, solids)) next = offset + part;
                    else if (part.x != 0f && !Blocked(offset, offset + new Vector3(part.x, 0f, 0f), step, solids)) next = offset + new Vector3(part.x, 0f, 0f);
                    else if (part.z != 0f && !Blocked(offset, offset + new Vector3(0f, 0f, part.z), step, solids)) next = offset + new Vector3(0f, 0f, part.z);
                    else break;
                    offset = next;
                }
            }

            // Up and down: a ceiling stops a rise, the ground below stops a fall and lifts the
            // controller onto a step it walked onto.
            Vector3 center = transform.TransformPoint(m_center) + offset;
            float bottom = center.y - halfHeight;
            float newBottom = bottom + motion.y;
            if (motion.y > 0f)
            {
                RaycastHit ceiling;
                Vector3 topPoint = new Vector3(center.x, center.y + halfHeight, center.z);
                if (PhysicsWorld.Cast(solidColliders, solids, topPoint, 0f, Vector3.up, motion.y, out ceiling)) newBottom = bottom + ceiling.m_Distance;
            }
            bool grounded = false;
            float ground;
            if (Ground(new Vector3(center.x, bottom + Math.Max(m_stepOffset, 0f), center.z), solidColliders, solids, out ground)
                && newBottom <= ground + Touch)
            {
                newBottom = ground;
                grounded = motion.y <= 0f;
            }
            offset.y = newBottom - bottom;
            m_isGrounded = grounded;
            if (offset.sqrMagnitude > 0f) transform.position = transform.position + offset;
        }

        // A step is blocked when it brings the body into a solid it was not already in.
        bool Blocked(Vector3 from, Vector3 to, float lift, List<Shape> solids)
        {
            Shape before = BodyAt(from, lift);
            Shape after = BodyAt(to, lift);
            foreach (Shape solid in solids)
            {
                if (Shape.Overlap(after, solid, Touch) && !Shape.Overlap(before, solid, Touch)) return true;
            }
            return false;
        }

        // The height of the highest ground below the point: a solid collider, else the active
        // Terrain, else the host's floor.
        static bool Ground(Vector3 from, List<Collider> colliders, List<Shape> solids, out float height)
        {
            bool found = false;
            height = float.NegativeInfinity;
            RaycastHit hit;
            if (PhysicsWorld.Cast(colliders, solids, from, 0f, Vector3.down, float.PositiveInfinity, out hit))
            {
                height = hit.m_Point.y;
                found = true;
            }
            Terrain terrain = Terrain.activeTerrain;
            if (terrain != null)
            {
                height = Math.Max(height, terrain.SampleHeight(from) + terrain.transform.position.y);
                found = true;
            }
            if (!found && Host.FloorHeight.HasValue && Host.FloorHeight.Value <= from.y)
            {
                height = Host.FloorHeight.Value;
                found = true;
            }
            return found;
        }
    }

    /// <summary>A body for ragdolls: kept values only; an impulse changes the velocity of a body that
    /// is not kinematic (field m_velocity, mass in m_mass), and nothing moves it.</summary>
    public class Rigidbody : Component
    {
        internal bool m_isKinematic;
        internal float m_mass = 1f;
        internal Vector3 m_velocity = Vector3.zero;

        internal Rigidbody() { }

        public bool isKinematic
        {
            get { return m_isKinematic; }
            set { m_isKinematic = value; }
        }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (m_isKinematic) return;
            if (mode == ForceMode.Impulse && m_mass > 0f) m_velocity += force / m_mass;
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
            AddForce(force, mode);
        }
    }

    // Queries ------------------------------------------------------------------------------------

    public static class Physics
    {
        // Every layer but "Ignore Raycast", as the engine's default for casts.
        const int DefaultRaycastLayers = ~(1 << 2);
        const int AllLayers = ~0;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.CastNearest(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return PhysicsWorld.CastNearest(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction, out hit);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.CastNearest(ray.origin, 0f, ray.direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
        }

        /// <summary>Every collider along the ray, nearest first; colliders the ray starts inside are not hit.</summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.CastAll(origin, 0f, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        }

        /// <summary>The first collider a sphere swept along the ray meets; colliders it starts in are not hit.</summary>
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.CastNearest(origin, Math.Max(radius, 0f), direction, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
        }

        /// <summary>Every collider a swept sphere meets, nearest first. One the sphere starts in comes with
        /// distance 0, point zero and the normal against the sweep, as the engine gives it.</summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.CastAll(origin, Math.Max(radius, 0f), direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        }

        /// <summary>The colliders whose shape touches the sphere.</summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return PhysicsWorld.Overlapping(Shape.Capsule(position, position, Math.Max(radius, 0f)), layerMask, queryTriggerInteraction, false).ToArray();
        }

        /// <summary>Whether any collider touches the oriented box.</summary>
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Shape box = Shape.Box(center, orientation * Vector3.right, orientation * Vector3.up, orientation * Vector3.forward, Collider.Abs(halfExtents));
            return PhysicsWorld.Overlapping(box, layerMask, queryTriggerInteraction, true).Count > 0;
        }
    }

    // The world: trigger pairs and queries over the colliders that take part -----------------------

    internal static class PhysicsWorld
    {
        sealed class Pair
        {
            public Collider a;
            public Collider b;
            public int offA;
            public int offB;
        }

        static bool s_hooked;
        static readonly Dictionary<long, Pair> s_pairs = new Dictionary<long, Pair>();

        internal static void Hook()
        {
            if (s_hooked) return;
            s_hooked = true;
            Engine.BeforeUpdate += UpdateTriggers;
        }

        /// <summary>A collider takes part while it lives, is enabled and its object is active.</summary>
        internal static bool TakesPart(Collider c)
        {
            return c != null && c.m_enabled && c.gameObject != null && c.gameObject.activeInHierarchy;
        }

        static List<Collider> Colliders()
        {
            var list = new List<Collider>();
            foreach (Collider c in Engine.Active<Collider>())
            {
                if (c.m_enabled) list.Add(c);
            }
            return list;
        }

        static bool InMask(Collider c, int mask) { return (mask & (1 << (c.gameObject.layer & 31))) != 0; }

        static bool HitsTriggers(QueryTriggerInteraction q) { return q != QueryTriggerInteraction.Ignore; }

        /// <summary>The solid colliders a character controller meets: not triggers, not its own or its children's.</summary>
        internal static List<Collider> Solids(CharacterController self, List<Shape> shapes)
        {
            var list = new List<Collider>();
            foreach (Collider c in Colliders())
            {
                if (c.m_isTrigger || c.transform.IsChildOf(self.transform)) continue;
                Shape shape;
                if (!c.GetShape(out shape)) continue;
                list.Add(c);
                shapes.Add(shape);
            }
            return list;
        }

        // Triggers --------------------------------------------------------------------------------

        static long Key(Collider a, Collider b)
        {
            return ((long)a.GetInstanceID() << 32) | (uint)b.GetInstanceID();
        }

        /// <summary>Once a frame: pairs with a trigger that start or stop overlapping get their messages.
        /// A pair that ends because a collider was disabled, deactivated or destroyed gets none.</summary>
        static void UpdateTriggers()
        {
            List<Collider> colliders = Colliders();
            var shapes = new List<Shape>();
            var boxes = new List<Bounds>();
            var taking = new List<Collider>();
            foreach (Collider c in colliders)
            {
                Shape shape;
                if (!c.GetShape(out shape)) continue;
                taking.Add(c);
                shapes.Add(shape);
                boxes.Add(shape.Bounds());
            }

            var now = new Dictionary<long, Pair>();
            for (int i = 0; i < taking.Count; i++)
            {
                for (int j = i + 1; j < taking.Count; j++)
                {
                    Collider a = taking[i], b = taking[j];
                    if (!a.m_isTrigger && !b.m_isTrigger) continue;
                    if (a.gameObject == b.gameObject) continue;
                    if (!Touching(boxes[i], boxes[j]) || !Shape.Overlap(shapes[i], shapes[j], 0f)) continue;
                    if (a.GetInstanceID() > b.GetInstanceID()) { Collider t = a; a = b; b = t; }
                    now[Key(a, b)] = new Pair { a = a, b = b, offA = a.m_disabledCount, offB = b.m_disabledCount };
                }
            }

            // Pairs that ended.
            foreach (var entry in new List<KeyValuePair<long, Pair>>(s_pairs))
            {
                Pair old = entry.Value;
                Pair current;
                bool same = old.offA == old.a.m_disabledCount && old.offB == old.b.m_disabledCount;
                if (same && now.TryGetValue(entry.Key, out current)) continue;
                s_pairs.Remove(entry.Key);
                if (!same || !TakesPart(old.a) || !TakesPart(old.b)) continue;
                Send(old.a, "OnTriggerExit", old.b);
                Send(old.b, "OnTriggerExit", old.a);
            }

            // Pairs that began.
            foreach (var entry in now)
            {
                if (s_pairs.ContainsKey(entry.Key)) continue;
                Pair pair = entry.Value;
                if (!TakesPart(pair.a) || !TakesPart(pair.b)) continue;
                s_pairs[entry.Key] = pair;
                Send(pair.a, "OnTriggerEnter", pair.b);
                Send(pair.b, "OnTriggerEnter", pair.a);
            }
        }

        static bool Touching(Bounds a, Bounds b)
        {
            Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
            const float e = 1e-4f;
            return amin.x <= bmax.x + e && bmin.x <= amax.x + e && amin.y <= bmax.y + e && bmin.y <= amax.y + e
                && amin.z <= bmax.z + e && bmin.z <= amax.z + e;
        }

        // The message goes to every script on the collider's object, disabled ones too, as the
        // engine's trigger messages do.
        static void Send(Collider receiver, string message, Collider other)
        {
            if (receiver == null || other == null || !receiver.gameObject.activeInHierarchy) return;
            Engine.Send(receiver.gameObject, message, other);
        }

        // Queries ---------------------------------------------------------------------------------

        internal static bool CastNearest(Vector3 origin, float radius, Vector3 direction, float maxDistance, int mask,
            QueryTriggerInteraction query, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            var colliders = new List<Collider>();
            var shapes = new List<Shape>();
            Gather(mask, query, colliders, shapes);
            return Cast(colliders, shapes, origin, radius, direction, maxDistance, out hit);
        }

        internal static List<RaycastHit> CastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int mask,
            QueryTriggerInteraction query)
        {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f || !(maxDistance >= 0f)) return hits;
            Vector3 d = direction.normalized;
            var colliders = new List<Collider>();
            var shapes = new List<Shape>();
            Gather(mask, query, colliders, shapes);
            for (int i = 0; i < colliders.Count; i++)
            {
                RaycastHit hit;
                bool startsIn;
                if (CastOne(colliders[i], shapes[i], origin, radius, d, maxDistance, out hit, out startsIn))
                {
                    hits.Add(hit);
                }
                else if (startsIn && radius > 0f)
                {
                    hits.Add(new RaycastHit { m_Point = Vector3.zero, m_Normal = -d, m_Distance = 0f, m_Collider = colliders[i] });
                }
            }
            hits.Sort((x, y) => x.m_Distance.CompareTo(y.m_Distance));
            return hits;
        }

        /// <summary>The nearest hit of a ray (radius 0) or swept sphere among the given colliders.</summary>
        internal static bool Cast(List<Collider> colliders, List<Shape> shapes, Vector3 origin, float radius, Vector3 direction,
            float maxDistance, out RaycastHit nearest)
        {
            nearest = default(RaycastHit);
            if (direction.sqrMagnitude < 1e-12f || !(maxDistance >= 0f)) return false;
            Vector3 d = direction.normalized;
            bool found = false;
            for (int i = 0; i < colliders.Count; i++)
            {
                RaycastHit hit;
                bool startsIn;
                if (!CastOne(colliders[i], shapes[i], origin, radius, d, maxDistance, out hit, out startsIn)) continue;
                if (!found || hit.m_Distance < nearest.m_Distance)
                {
                    nearest = hit;
                    found = true;
                }
            }
            return found;
        }

        static bool CastOne(Collider collider, Shape shape, Vector3 origin, float radius, Vector3 d, float maxDistance,
            out RaycastHit hit, out bool startsIn)
        {
            hit = default(RaycastHit);
            startsIn = shape.SignedDistance(origin) < radius - 1e-5f;
            if (startsIn) return false;
            float t;
            Vector3 normal;
            if (!shape.Sweep(origin, d, radius, out t, out normal) || t > maxDistance) return false;
            Vector3 center = origin + d * t;
            hit.m_Distance = t;
            hit.m_Normal = normal;
            hit.m_Point = center - normal * radius;
            hit.m_Collider = collider;
            return true;
        }

        internal static List<Collider> Overlapping(Shape query, int mask, QueryTriggerInteraction q, bool firstOnly)
        {
            var found = new List<Collider>();
            var colliders = new List<Collider>();
            var shapes = new List<Shape>();
            Gather(mask, q, colliders, shapes);
            for (int i = 0; i < colliders.Count; i++)
            {
                if (!Shape.Overlap(query, shapes[i], 0f)) continue;
                found.Add(colliders[i]);
                if (firstOnly) break;
            }
            return found;
        }

        static void Gather(int mask, QueryTriggerInteraction q, List<Collider> colliders, List<Shape> shapes)
        {
            foreach (Collider c in Colliders())
            {
                if (!InMask(c, mask) || (c.m_isTrigger && !HitsTriggers(q))) continue;
                Shape shape;
                if (!c.GetShape(out shape)) continue;
                colliders.Add(c);
                shapes.Add(shape);
            }
        }
    }

    // Geometry -----------------------------------------------------------------------------------

    /// <summary>A world-space shape: a capsule (segment a-b with a radius; a sphere when a = b) or an
    /// oriented box (center, unit axes u0 u1 u2, half extents).</summary>
    internal struct Shape
    {
        public bool isBox;
        public Vector3 a, b;
        public float radius;
        public Vector3 center, u0, u1, u2, extents;

        const float Eps = 1e-12f;

        public static Shape Capsule(Vector3 a, Vector3 b, float radius)
        {
            return new Shape { isBox = false, a = a, b = b, radius = radius };
        }

        public static Shape Box(Vector3 center, Vector3 u0, Vector3 u1, Vector3 u2, Vector3 extents)
        {
            return new Shape { isBox = true, center = center, u0 = u0.normalized, u1 = u1.normalized, u2 = u2.normalized, extents = extents };
        }

        Vector3 Axis(int i) { return i == 0 ? u0 : i == 1 ? u1 : u2; }

        static float Get(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }

        public Bounds Bounds()
        {
            if (!isBox)
            {
                Vector3 lo = new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)) - Vector3.one * radius;
                Vector3 hi = new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)) + Vector3.one * radius;
                return new Bounds((lo + hi) * 0.5f, hi - lo);
            }
            Vector3 e = Collider.Abs(u0) * extents.x + Collider.Abs(u1) * extents.y + Collider.Abs(u2) * extents.z;
            return new Bounds(center, e * 2f);
        }

        // Distances ---------------------------------------------------------------------------------

        /// <summary>Distance from the point to the surface; negative inside.</summary>
        public float SignedDistance(Vector3 p)
        {
            if (!isBox) return (p - ClosestOnSegment(a, b, p)).magnitude - radius;
            float inside = float.PositiveInfinity;
            bool isInside = true;
            for (int i = 0; i < 3; i++)
            {
                float l = Math.Abs(Vector3.Dot(p - center, Axis(i)));
                float e = Get(extents, i);
                if (l > e) isInside = false;
                inside = Math.Min(inside, e - l);
            }
            return isInside ? -inside : BoxDistance(p);
        }

        // Distance from the point to the box, 0 inside.
        float BoxDistance(Vector3 p)
        {
            Vector3 d = p - center;
            float sum = 0f;
            for (int i = 0; i < 3; i++)
            {
                float l = Math.Abs(Vector3.Dot(d, Axis(i)));
                float e = Get(extents, i);
                if (l > e) sum += (l - e) * (l - e);
            }
            return (float)Math.Sqrt(sum);
        }

        static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float len2 = Vector3.Dot(ab, ab);
            if (len2 < Eps) return a;
            float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
            return a + ab * t;
        }

        // The distance between two segments (Ericson's closest points of two segments).
        static float SegmentDistance(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2)
        {
            Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
            float s, t;
            if (a < Eps && e < Eps) return r.magnitude;
            if (a < Eps)
            {
                s = 0f;
                t = Mathf.Clamp01(f / e);
            }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e < Eps)
                {
                    t = 0f;
                    s = Mathf.Clamp01(-c / a);
                }
                else
                {
                    float bb = Vector3.Dot(d1, d2);
                    float denom = a * e - bb * bb;
                    s = denom > Eps ? Mathf.Clamp01((bb * f - c * e) / denom) : 0f;
                    t = (bb * s + f) / e;
                    if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
                    else if (t > 1f) { t = 1f; s = Mathf.Clamp01((bb - c) / a); }
                }
            }
            return ((p1 + d1 * s) - (p2 + d2 * t)).magnitude;
        }

        // The distance from a segment to the box: the box distance is convex along the segment, so a
        // ternary search finds its least value.
        float SegmentBoxDistance(Vector3 p, Vector3 q)
        {
            if ((q - p).sqrMagnitude < Eps) return BoxDistance(p);
            float lo = 0f, hi = 1f;
            for (int i = 0; i < 60; i++)
            {
                float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                if (BoxDistance(Vector3.Lerp(p, q, m1)) <= BoxDistance(Vector3.Lerp(p, q, m2))) hi = m2;
                else lo = m1;
            }
            return Math.Min(BoxDistance(Vector3.Lerp(p, q, (lo + hi) * 0.5f)), Math.Min(BoxDistance(p), BoxDistance(q)));
        }

        /// <summary>Whether the shapes overlap by more than margin (margin 0: touching counts).</summary>
        public static bool Overlap(Shape s, Shape t, float margin)
        {
            if (!s.isBox && !t.isBox) return SegmentDistance(s.a, s.b, t.a, t.b) - s.radius - t.radius <= -margin;
            if (!s.isBox) return t.SegmentBoxDistance(s.a, s.b) - s.radius <= -margin;
            if (!t.isBox) return s.SegmentBoxDistance(t.a, t.b) - t.radius <= -margin;
            return BoxGap(s, t) <= -margin;
        }

        // The largest gap between the boxes over the separating axes (positive when apart).
        static float BoxGap(Shape s, Shape t)
        {
            Vector3 d = t.center - s.center;
            float gap = float.NegativeInfinity;
            for (int i = 0; i < 3; i++)
            {
                gap = Math.Max(gap, AxisGap(s, t, d, s.Axis(i)));
                gap = Math.Max(gap, AxisGap(s, t, d, t.Axis(i)));
                for (int j = 0; j < 3; j++)
                {
                    Vector3 axis = Vector3.Cross(s.Axis(i), t.Axis(j));
                    if (axis.sqrMagnitude < 1e-8f) continue;
                    gap = Math.Max(gap, AxisGap(s, t, d, axis.normalized));
                }
            }
            return gap;
        }

        static float AxisGap(Shape s, Shape t, Vector3 d, Vector3 axis)
        {
            float rs = s.extents.x * Math.Abs(Vector3.Dot(s.u0, axis)) + s.extents.y * Math.Abs(Vector3.Dot(s.u1, axis)) + s.extents.z * Math.Abs(Vector3.Dot(s.u2, axis));
            float rt = t.extents.x * Math.Abs(Vector3.Dot(t.u0, axis)) + t.extents.y * Math.Abs(Vector3.Dot(t.u1, axis)) + t.extents.z * Math.Abs(Vector3.Dot(t.u2, axis));
            return Math.Abs(Vector3.Dot(d, axis)) - rs - rt;
        }

        // Rays and sweeps -----------------------------------------------------------------------------

        /// <summary>Where a sphere of the given radius (0 for a ray) moving from o along the unit
        /// direction d first touches the shape, from outside: its distance and the surface normal.</summary>
        public bool Sweep(Vector3 o, Vector3 d, float castRadius, out float t, out Vector3 normal)
        {
            if (!isBox) return RayCapsule(o, d, a, b, radius + castRadius, out t, out normal);
            if (castRadius <= 0f) return RayBox(o, d, extents, out t, out normal);

            // The box grown by the sphere: three boxes each grown along one axis, and a capsule
            // along each of the twelve edges.
            bool found = false;
            t = float.PositiveInfinity;
            normal = -d;
            float ti;
            Vector3 ni;
            for (int i = 0; i < 3; i++)
            {
                Vector3 grown = extents;
                if (i == 0) grown.x += castRadius;
                else if (i == 1) grown.y += castRadius;
                else grown.z += castRadius;
                if (RayBox(o, d, grown, out ti, out ni) && ti < t) { t = ti; normal = ni; found = true; }
            }
            for (int k = 0; k < 3; k++)
            {
                int i = (k + 1) % 3, j = (k + 2) % 3;
                Vector3 along = Axis(k) * Get(extents, k);
                for (int si = -1; si <= 1; si += 2)
                {
                    for (int sj = -1; sj <= 1; sj += 2)
                    {
                        Vector3 mid = center + Axis(i) * (si * Get(extents, i)) + Axis(j) * (sj * Get(extents, j));
                        if (RayCapsule(o, d, mid - along, mid + along, castRadius, out ti, out ni) && ti < t) { t = ti; normal = ni; found = true; }
                    }
                }
            }
            return found;
        }

        // The ray against the box with the given half extents (slabs).
        bool RayBox(Vector3 o, Vector3 d, Vector3 ext, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = -d;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int hitAxis = -1;
            float hitSign = -1f;
            Vector3 rel = o - center;
            for (int i = 0; i < 3; i++)
            {
                Vector3 axis = Axis(i);
                float lo = Vector3.Dot(rel, axis), ld = Vector3.Dot(d, axis), e = Get(ext, i);
                if (Math.Abs(ld) < 1e-9f)
                {
                    if (lo < -e - 1e-6f || lo > e + 1e-6f) return false;
                    continue;
                }
                float t1 = (-e - lo) / ld, t2 = (e - lo) / ld;
                float sign = -1f;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; sign = 1f; }
                if (t1 > tmin) { tmin = t1; hitAxis = i; hitSign = sign; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax + 1e-6f) return false;
            }
            if (hitAxis < 0 || tmax < 0f || tmin < -1e-4f) return false;
            t = Math.Max(tmin, 0f);
            normal = Axis(hitAxis) * hitSign;
            return true;
        }

        // The ray against a capsule (a cylinder between two spheres).
        static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t, out Vector3 normal)
        {
            bool found = false;
            t = float.PositiveInfinity;
            normal = -d;
            Vector3 ba = b - a;
            float baba = Vector3.Dot(ba, ba);
            if (baba > Eps)
            {
                Vector3 oa = o - a;
                float bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa);
                float k2 = baba - bard * bard;
                float k1 = baba * Vector3.Dot(oa, d) - baoa * bard;
                float k0 = baba * Vector3.Dot(oa, oa) - baoa * baoa - r * r * baba;
                if (k2 > Eps)
                {
                    float h = k1 * k1 - k2 * k0;
                    if (h >= 0f)
                    {
                        float tc = (-k1 - (float)Math.Sqrt(h)) / k2;
                        float y = baoa + tc * bard;
                        if (tc >= -1e-4f && y >= 0f && y <= baba)
                        {
                            t = Math.Max(tc, 0f);
                            Vector3 p = o + d * t;
                            normal = r > 0f ? (p - (a + ba * (y / baba))) / r : -d;
                            found = true;
                        }
                    }
                }
            }
            float ts;
            if (RaySphere(o, d, a, r, out ts) && ts < t) { t = ts; normal = SphereNormal(o + d * ts, a, r, d); found = true; }
            if (baba > Eps && RaySphere(o, d, b, r, out ts) && ts < t) { t = ts; normal = SphereNormal(o + d * ts, b, r, d); found = true; }
            return found;
        }

        static Vector3 SphereNormal(Vector3 p, Vector3 c, float r, Vector3 d)
        {
            return r > 0f ? (p - c) / r : -d;
        }

        static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            t = 0f;
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d);
            float cc = Vector3.Dot(m, m) - r * r;
            if (cc > 0f && b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            float root = -b - (float)Math.Sqrt(disc);
            if (root < -1e-4f) return false;
            t = Math.Max(root, 0f);
            return true;
        }
    }
}

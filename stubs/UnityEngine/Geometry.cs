// Stand-in for the Unity engine: small value types and helpers the game's scripts call (Rect, Bounds, Ray,
// Keyframe, AnimationCurve, Random), written from those calls. Not the engine itself.
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>An axis-aligned 2D rectangle: position (x, y) of its minimum corner, and its size.</summary>
    [Serializable]
    public struct Rect : IEquatable<Rect>
    {
        private float m_x;
        private float m_y;
        private float m_width;
        private float m_height;

        public Rect(float x, float y, float width, float height)
        {
            m_x = x;
            m_y = y;
            m_width = width;
            m_height = height;
        }

        public float x { get { return m_x; } set { m_x = value; } }
        public float y { get { return m_y; } set { m_y = value; } }
        public float width { get { return m_width; } set { m_width = value; } }
        public float height { get { return m_height; } set { m_height = value; } }

        public float xMax { get { return Math.Max(m_x, m_x + m_width); } }
        public float yMax { get { return Math.Max(m_y, m_y + m_height); } }

        public bool Equals(Rect other)
        {
            return m_x.Equals(other.m_x) && m_y.Equals(other.m_y) && m_width.Equals(other.m_width)
                && m_height.Equals(other.m_height);
        }
        public override bool Equals(object obj) { return obj is Rect && Equals((Rect)obj); }
        public override int GetHashCode() { return HashCode.Combine(m_x, m_y, m_width, m_height); }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})",
                m_x, m_y, m_width, m_height);
        }
    }

    /// <summary>An axis-aligned box: center and size (extents are half the size).</summary>
    [Serializable]
    public struct Bounds : IEquatable<Bounds>
    {
        private Vector3 m_center;
        private Vector3 m_extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            m_center = center;
            m_extents = size * 0.5f;
        }

        public Vector3 min { get { return m_center - m_extents; } }
        public Vector3 max { get { return m_center + m_extents; } }

        public bool Equals(Bounds other) { return m_center.Equals(other.m_center) && m_extents.Equals(other.m_extents); }
        public override bool Equals(object obj) { return obj is Bounds && Equals((Bounds)obj); }
        public override int GetHashCode() { return HashCode.Combine(m_center, m_extents); }

        public override string ToString()
        {
            return "Center: " + m_center + ", Extents: " + m_extents;
        }
    }

    /// <summary>A half-line from origin along direction (direction is kept normalized).</summary>
    [Serializable]
    public struct Ray
    {
        private Vector3 m_origin;
        private Vector3 m_direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            m_origin = origin;
            m_direction = direction.normalized;
        }

        public Vector3 origin { get { return m_origin; } set { m_origin = value; } }
        public Vector3 direction { get { return m_direction; } set { m_direction = value.normalized; } }

        public Vector3 GetPoint(float distance) { return m_origin + m_direction * distance; }

        public override string ToString() { return "Origin: " + m_origin + ", Dir: " + m_direction; }
    }

    /// <summary>One key of an AnimationCurve: a value at a time.</summary>
    [Serializable]
    public struct Keyframe
    {
        private float m_time;
        private float m_value;

        public Keyframe(float time, float value)
        {
            m_time = time;
            m_value = value;
        }

        public float time { get { return m_time; } set { m_time = value; } }
        public float value { get { return m_value; } set { m_value = value; } }
    }

    /// <summary>
    /// A curve through keys. This stand-in evaluates it piecewise linearly between keys (in time order) and holds
    /// the first and last values beyond the ends; a curve without keys evaluates to 0.
    /// </summary>
    [Serializable]
    public class AnimationCurve
    {
        private Keyframe[] m_keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            m_keys = Sorted(keys);
        }

        public AnimationCurve() : this(new Keyframe[0]) { }

        public int length { get { return m_keys.Length; } }

        public float Evaluate(float time)
        {
            Keyframe[] k = m_keys;
            int n = k.Length;
            if (n == 0) return 0f;
            if (time >= k[n - 1].time) return k[n - 1].value;
            if (time <= k[0].time) return k[0].value;
            for (int i = 0; i < n - 1; i++)
            {
                float t0 = k[i].time, t1 = k[i + 1].time;
                if (time >= t0 && time < t1)
                {
                    float u = (time - t0) / (t1 - t0);
                    return k[i].value + (k[i + 1].value - k[i].value) * u;
                }
            }
            return k[n - 1].value;
        }

        // A copy in time order; keys at equal times keep their given order.
        private static Keyframe[] Sorted(Keyframe[] keys)
        {
            if (keys == null) return new Keyframe[0];
            Keyframe[] copy = (Keyframe[])keys.Clone();
            int[] order = new int[copy.Length];
            for (int i = 0; i < order.Length; i++) order[i] = i;
            Array.Sort(order, (p, q) =>
            {
                int c = keys[p].time.CompareTo(keys[q].time);
                return c != 0 ? c : p.CompareTo(q);
            });
            for (int i = 0; i < order.Length; i++) copy[i] = keys[order[i]];
            return copy;
        }
    }

    /// <summary>The engine's shared random numbers, on one System.Random; setting seed restarts the sequence.</summary>
    public static class Random
    {
        private static readonly object s_lock = new object();
        private static int s_seed = Environment.TickCount;
        private static System.Random s_random = new System.Random(s_seed);

        public static int seed
        {
            get { lock (s_lock) { return s_seed; } }
            set
            {
                lock (s_lock)
                {
                    s_seed = value;
                    s_random = new System.Random(value);
                }
            }
        }

        /// <summary>An int in [min, max): max is excluded; min when max &lt;= min.</summary>
        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            lock (s_lock) { return s_random.Next(min, max); }
        }

        /// <summary>A float in [min, max], both ends included.</summary>
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        /// <summary>A float in [0, 1], both ends included.</summary>
        public static float value
        {
            get
            {
                int r;
                lock (s_lock) { r = s_random.Next(); }
                // Next() is in [0, int.MaxValue - 1], so this reaches 1 exactly.
                return (float)(r / (double)(int.MaxValue - 1));
            }
        }

        /// <summary>A point inside the sphere of radius 1.</summary>
        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    Vector3 p = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f) return p;
                }
            }
        }

        /// <summary>A point inside the circle of radius 1.</summary>
        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    Vector2 p = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                    if (p.sqrMagnitude <= 1f) return p;
                }
            }
        }
    }
}

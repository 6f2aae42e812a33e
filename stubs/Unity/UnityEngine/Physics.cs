// Stand-in for Unity's physics queries (UnityEngine.PhysicsModule: Physics.Raycast, Ray, RaycastHit, Collider,
// BoxCollider) and the geometry they use (Plane).
// There is no simulation: a ray is tested against each enabled collider's shape in world space.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public struct Ray
    {
        private Vector3 m_Origin;
        private Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            m_Origin = origin;
            m_Direction = direction.normalized;
        }

        public Vector3 origin
        {
            get { return m_Origin; }
            set { m_Origin = value; }
        }

        /// <summary>Always of length 1 (or zero).</summary>
        public Vector3 direction
        {
            get { return m_Direction; }
            set { m_Direction = value.normalized; }
        }

        public Vector3 GetPoint(float distance)
        {
            return m_Origin + m_Direction * distance;
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Origin: {0}, Dir: {1}", m_Origin, m_Direction);
        }
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        internal float m_Distance;

        public Collider collider { get { return m_Collider; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
    }

    public struct Plane
    {
        private Vector3 m_Normal;
        private float m_Distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            m_Normal = inNormal.normalized;
            m_Distance = -Vector3.Dot(m_Normal, inPoint);
        }

        public Vector3 normal
        {
            get { return m_Normal; }
            set { m_Normal = value; }
        }

        public float distance
        {
            get { return m_Distance; }
            set { m_Distance = value; }
        }
    }

    internal static class Geometry
    {
        /// <summary>
        /// Slab test of a ray against an axis-aligned box. distance is 0 and inside true when the origin is in
        /// the box. The direction need not be normalised: distance is in units of it.
        /// </summary>
        internal static bool RayBox(Vector3 origin, Vector3 dir, Vector3 min, Vector3 max, out float distance, out bool inside)
        {
            float tMin = float.NegativeInfinity;
            float tMax = float.PositiveInfinity;
            distance = 0f;
            inside = false;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis];
                float d = dir[axis];
                if (Math.Abs(d) < 1e-12f)
                {
                    if (o < min[axis] || o > max[axis])
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (min[axis] - o) / d;
                float t2 = (max[axis] - o) / d;
                if (t1 > t2)
                {
                    float tmp = t1;
                    t1 = t2;
                    t2 = tmp;
                }
                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax)
                {
                    return false;
                }
            }
            if (tMax < 0f)
            {
                return false;
            }
            if (tMin < 0f)
            {
                inside = true;
                distance = 0f;
                return true;
            }
            distance = tMin;
            return true;
        }
    }

    /// <summary>A shape that rays hit. Collider is a Component with its own enabled flag, as in Unity.</summary>
    public abstract class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set { m_Enabled = value; }
        }

        /// <summary>Casts a ray against this collider only, ignoring its enabled state as Unity does.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            if (!TestRay(ray, out float distance) || distance > maxDistance)
            {
                return false;
            }
            hitInfo.m_Collider = this;
            hitInfo.m_Distance = distance;
            return true;
        }

        /// <summary>Distance along the ray to the surface; rays starting inside the shape do not hit it (as in Unity).</summary>
        internal abstract bool TestRay(Ray ray, out float distance);

        /// <summary>Ray against a box given in the transform's local space (position, rotation and scale applied).</summary>
        internal bool TestLocalBox(Ray ray, Vector3 center, Vector3 size, out float distance)
        {
            distance = 0f;
            Transform t = transform;
            Vector3 localOrigin = t.InverseTransformPoint(ray.origin);
            // The direction goes through rotation and scale so that the ray parameter stays the world distance.
            Vector3 localDir = t.InverseTransformPoint(ray.origin + ray.direction) - localOrigin;
            Vector3 half = new Vector3(Math.Abs(size.x), Math.Abs(size.y), Math.Abs(size.z)) * 0.5f;
            if (!Geometry.RayBox(localOrigin, localDir, center - half, center + half, out distance, out bool inside) || inside)
            {
                return false;
            }
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        /// <summary>Size of the box in the object's local space (default 1x1x1).</summary>
        public Vector3 size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        internal override bool TestRay(Ray ray, out float distance)
        {
            return TestLocalBox(ray, m_Center, m_Size, out distance);
        }
    }

    public static class Physics
    {
        /// <summary>The nearest hit among the enabled colliders of active objects.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            RaycastHit[] hits = RaycastAll(ray, maxDistance);
            if (hits.Length == 0)
            {
                hitInfo = default(RaycastHit);
                return false;
            }
            hitInfo = hits[0];
            return true;
        }

        /// <summary>All hits, nearest first (Unity does not order them; nearest first is one valid order).</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            if (ray.direction == Vector3.zero)
            {
                return hits.ToArray();
            }
            foreach (Collider c in Engine.AllComponents().OfType<Collider>())
            {
                if (!c.enabled || !c.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (c.Raycast(ray, out RaycastHit hit, maxDistance))
                {
                    hits.Add(hit);
                }
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
    }
}

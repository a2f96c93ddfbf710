// Stand-in for UnityEngine.Collider, BoxCollider, SphereCollider and CapsuleCollider (the engine is
// not available here): the shapes and their settings, world bounds and Collider.Raycast, a real ray
// test against the shape placed by the transform. There is no physics engine: nothing moves them and
// no trigger or collision messages are sent.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        /// <summary>
        /// Here this getter and every override below work out the bounds from the transform even
        /// when the collider is disabled or its object is inactive, unlike Unity, which gives an
        /// empty box in those cases.
        /// </summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        /// <summary>As Unity: a hit only where the ray enters the shape within maxDistance; a ray that starts inside misses.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            if (!m_Enabled || m_gameObject == null || !m_gameObject.activeInHierarchy) { return false; }
            float distance;
            Vector3 normal;
            if (!Intersect(ray, out distance, out normal) || distance < 0f || distance > maxDistance) { return false; }
            // Only the point, normal and distance of the hit are filled in here, while Unity's hit
            // also records which collider was hit.
            hitInfo.point = ray.GetPoint(distance);
            hitInfo.normal = normal;
            hitInfo.distance = distance;
            return true;
        }

        internal virtual bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            return false;
        }

        internal static float MaxAbs(float a, float b) { return Mathf.Max(Mathf.Abs(a), Mathf.Abs(b)); }

        /// <summary>Ray against a sphere: the entry distance, false if it misses or starts inside.</summary>
        internal static bool RaySphere(Ray ray, Vector3 center, float radius, out float distance)
        {
            distance = 0f;
            Vector3 oc = ray.origin - center;
            float b = Vector3.Dot(oc, ray.direction);
            float c = oc.sqrMagnitude - radius * radius;
            if (c <= 0f) { return false; }
            float disc = b * b - c;
            if (disc < 0f || b > 0f) { return false; }
            distance = -b - Mathf.Sqrt(disc);
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        public override Bounds bounds
        {
            get
            {
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 e = m_Size * 0.5f;
                Bounds b = new Bounds(m.MultiplyPoint3x4(m_Center), Vector3.zero);
                for (int i = 0; i < 8; ++i)
                {
                    Vector3 corner = m_Center + new Vector3((i & 1) != 0 ? e.x : -e.x, (i & 2) != 0 ? e.y : -e.y, (i & 4) != 0 ? e.z : -e.z);
                    b.Encapsulate(m.MultiplyPoint3x4(corner));
                }
                return b;
            }
        }

        internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            Matrix4x4 toLocal = transform.worldToLocalMatrix;
            Vector3 o = toLocal.MultiplyPoint3x4(ray.origin) - m_Center;
            Vector3 d = toLocal.MultiplyVector(ray.direction);
            Vector3 e = m_Size * 0.5f;
            float tEnter = float.NegativeInfinity, tExit = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; ++i)
            {
                if (Mathf.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < -e[i] || o[i] > e[i]) { return false; }
                    continue;
                }
                float t1 = (-e[i] - o[i]) / d[i], t2 = (e[i] - o[i]) / d[i];
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                if (t1 > tEnter) { tEnter = t1; axis = i; }
                if (t2 < tExit) { tExit = t2; }
                if (tEnter > tExit) { return false; }
            }
            if (axis < 0 || tEnter <= 0f) { return false; }   // inside the box, or the box is behind
            Vector3 localHit = o + d * tEnter;
            Vector3 n = Vector3.zero;
            n[axis] = d[axis] > 0f ? -1f : 1f;
            Matrix4x4 toWorld = transform.localToWorldMatrix;
            Vector3 worldHit = toWorld.MultiplyPoint3x4(localHit + m_Center);
            distance = Vector3.Distance(ray.origin, worldHit);
            normal = toLocal.transpose.MultiplyVector(n).normalized;
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private float m_Radius = 0.5f;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        private float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return Mathf.Abs(m_Radius) * Mathf.Max(MaxAbs(s.x, s.y), Mathf.Abs(s.z));
            }
        }

        public override Bounds bounds
        {
            get { return new Bounds(transform.TransformPoint(m_Center), Vector3.one * (2f * WorldRadius)); }
        }

        internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            Vector3 c = transform.TransformPoint(m_Center);
            normal = Vector3.zero;
            if (!RaySphere(ray, c, WorldRadius, out distance)) { return false; }
            normal = (ray.GetPoint(distance) - c).normalized;
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private float m_Radius = 0.5f;
        [SerializeField] private float m_Height = 2f;
        [SerializeField] private int m_Direction = 1;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        public float height { get { return m_Height; } set { m_Height = value; } }

        /// <summary>The segment between the centres of the end spheres, and the radius, in world space.</summary>
        private void WorldShape(out Vector3 p0, out Vector3 p1, out float r)
        {
            Vector3 s = transform.lossyScale;
            int axis = Mathf.Clamp(m_Direction, 0, 2);
            float axisScale = Mathf.Abs(s[axis]);
            float otherScale = axis == 0 ? MaxAbs(s.y, s.z) : axis == 1 ? MaxAbs(s.x, s.z) : MaxAbs(s.x, s.y);
            r = Mathf.Abs(m_Radius) * otherScale;
            float half = Mathf.Max(Mathf.Abs(m_Height) * axisScale * 0.5f - r, 0f);
            Vector3 localAxis = Vector3.zero;
            localAxis[axis] = 1f;
            Vector3 c = transform.TransformPoint(m_Center);
            Vector3 worldAxis = (transform.rotation * localAxis).normalized;
            p0 = c - worldAxis * half;
            p1 = c + worldAxis * half;
        }

        public override Bounds bounds
        {
            get
            {
                Vector3 p0, p1;
                float r;
                WorldShape(out p0, out p1, out r);
                Bounds b = new Bounds(p0, Vector3.one * (2f * r));
                b.Encapsulate(new Bounds(p1, Vector3.one * (2f * r)));
                return b;
            }
        }

        internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            Vector3 p0, p1;
            float r;
            WorldShape(out p0, out p1, out r);
            distance = 0f;
            normal = Vector3.zero;
            Vector3 axis = p1 - p0;
            float len = axis.magnitude;
            Vector3 u = len > 1e-6f ? axis / len : Vector3.up;
            // Starting inside: no hit.
            float along = Mathf.Clamp(Vector3.Dot(ray.origin - p0, u), 0f, len);
            if ((ray.origin - (p0 + u * along)).sqrMagnitude <= r * r) { return false; }

            float best = float.PositiveInfinity;
            // The side: the infinite cylinder, kept where the hit lies between the end caps.
            if (len > 1e-6f)
            {
                Vector3 oc = ray.origin - p0;
                Vector3 dPerp = ray.direction - u * Vector3.Dot(ray.direction, u);
                Vector3 oPerp = oc - u * Vector3.Dot(oc, u);
                float a = dPerp.sqrMagnitude, b = 2f * Vector3.Dot(dPerp, oPerp), c = oPerp.sqrMagnitude - r * r;
                float disc = b * b - 4f * a * c;
                if (a > 1e-8f && disc >= 0f)
                {
                    float t = (-b - Mathf.Sqrt(disc)) / (2f * a);
                    float h = Vector3.Dot(oc + ray.direction * t, u);
                    if (t >= 0f && h >= 0f && h <= len) { best = t; }
                }
            }
            // The two end spheres.
            float ts;
            if (RaySphere(ray, p0, r, out ts) && ts < best) { best = ts; }
            if (RaySphere(ray, p1, r, out ts) && ts < best) { best = ts; }
            if (float.IsPositiveInfinity(best)) { return false; }
            distance = best;
            Vector3 hit = ray.GetPoint(best);
            float k = Mathf.Clamp(Vector3.Dot(hit - p0, u), 0f, len);
            normal = (hit - (p0 + u * k)).normalized;
            return true;
        }
    }
}

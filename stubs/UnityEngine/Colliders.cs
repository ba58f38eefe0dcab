// Stand-in for the Unity engine (UnityEngine.Collider family): shapes as world bounds for the plain distance-based physics.
namespace UnityEngine
{
    public class Collider : Component
    {
        bool isEnabled = true;
        public bool isTrigger;

        public bool enabled { get { return isEnabled; } set { isEnabled = value; } }

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        // half sizes of the shape in its own space (before the transform)
        internal virtual Vector3 LocalCenter { get { return Vector3.zero; } }
        internal virtual Vector3 LocalExtents { get { return new Vector3(0.5f, 0.5f, 0.5f); } }

        /// <summary>World axis-aligned box around the shape (the 8 corners through the transform).</summary>
        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                Vector3 c = LocalCenter, e = LocalExtents;
                Vector3 min = Vector3.positiveInfinity, max = Vector3.negativeInfinity;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 p = t.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z));
                    min = Vector3.Min(min, p);
                    max = Vector3.Max(max, p);
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            Bounds b = bounds;
            Vector3 min = b.min, max = b.max;
            return new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
        }

        /// <summary>
        /// Gives the nearest point of the world axis-aligned box around the shape. For a rotated
        /// box or a capsule it can lie outside the shape, where Unity gives the nearest point on
        /// the shape itself.
        /// </summary>
        public virtual Vector3 ClosestPoint(Vector3 position) { return ClosestPointOnBounds(position); }

        /// <summary>Ray against the world bounds (slab test); false when missed or farther than maxDistance.</summary>
        internal virtual bool RayHit(Vector3 origin, Vector3 dir, float maxDistance, out float distance, out Vector3 normal)
        {
            Bounds b = bounds;
            Vector3 min = b.min, max = b.max;
            float tmin = 0f, tmax = maxDistance;
            normal = Vector3.zero;
            distance = 0f;
            for (int a = 0; a < 3; a++)
            {
                float o = origin[a], d = dir[a];
                if (Mathf.Abs(d) < 1e-8f) { if (o < min[a] || o > max[a]) return false; continue; }
                float t1 = (min[a] - o) / d, t2 = (max[a] - o) / d;
                float sign = -1f;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; sign = 1f; }
                if (t1 > tmin) { tmin = t1; normal = Vector3.zero; normal[a] = sign; }
                tmax = Mathf.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (normal == Vector3.zero) normal = -dir;
            distance = tmin;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        internal override Vector3 LocalCenter { get { return center; } }
        internal override Vector3 LocalExtents { get { return size * 0.5f; } }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        internal override Vector3 LocalCenter { get { return center; } }
        /// <summary>
        /// These extents go through the transform's 8 corners in bounds, so a rotated sphere gets a
        /// box wider than itself. Unity's sphere bounds stay the world centre plus or minus the
        /// world radius.
        /// </summary>
        internal override Vector3 LocalExtents { get { return new Vector3(radius, radius, radius); } }

        internal Vector3 WorldCenter { get { return transform.TransformPoint(center); } }

        internal float WorldRadius
        {
            get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); }
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 c = WorldCenter, d = position - c;
            float r = WorldRadius;
            return d.sqrMagnitude <= r * r ? position : c + d.normalized * r;
        }

        internal override bool RayHit(Vector3 origin, Vector3 dir, float maxDistance, out float distance, out Vector3 normal)
        {
            Vector3 c = WorldCenter, oc = origin - c;
            float r = WorldRadius, b = Vector3.Dot(oc, dir), q = oc.sqrMagnitude - r * r;
            distance = 0f; normal = Vector3.zero;
            if (q > 0f && b > 0f) return false;
            float disc = b * b - q;
            if (disc < 0f) return false;
            distance = Mathf.Max(0f, -b - Mathf.Sqrt(disc));
            if (distance > maxDistance) return false;
            normal = (origin + dir * distance - c).normalized;
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;   // 0 = X, 1 = Y, 2 = Z axis
        internal override Vector3 LocalCenter { get { return center; } }

        internal override Vector3 LocalExtents
        {
            get
            {
                Vector3 e = new Vector3(radius, radius, radius);
                e[direction] = Mathf.Max(radius, height * 0.5f);
                return e;
            }
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;

        internal override Vector3 LocalCenter { get { return sharedMesh != null ? sharedMesh.bounds.center : Vector3.zero; } }
        /// <summary>
        /// A mesh collider counts only as the box around its mesh's bounds, for bounds and the box
        /// ray test alike, where Unity tests the mesh's triangles.
        /// </summary>
        internal override Vector3 LocalExtents { get { return sharedMesh != null ? sharedMesh.bounds.extents : new Vector3(0.5f, 0.5f, 0.5f); } }
    }
}

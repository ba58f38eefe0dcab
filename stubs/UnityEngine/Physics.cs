// Stand-in for the Unity engine (UnityEngine.Physics, RaycastHit, Collision, LayerMask...): plain distance tests on
// collider bounds; each fixed step integrates rigidbodies and sends trigger/collision messages for overlapping pairs;
// each frame the mouse messages go to the object under the pointer.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
        public Rigidbody rigidbody { get { return collider == null ? null : collider.attachedRigidbody; } }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Collider thisCollider { get; internal set; }
        public Collider otherCollider { get; internal set; }
        public float separation { get; internal set; }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody { get; internal set; }
        public Vector3 relativeVelocity { get; internal set; }
        public Vector3 impulse { get; internal set; }
        public ContactPoint[] contacts { get; internal set; }
        public int contactCount { get { return contacts.Length; } }
        public ContactPoint GetContact(int index) { return contacts[index]; }
        public Transform transform { get { return rigidbody != null ? rigidbody.transform : collider.transform; } }
        public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : collider.gameObject; } }
    }

    public struct LayerMask
    {
        /// <summary>Layer names by number; the built-in ones, the rest set by the host if it needs names.</summary>
        public static readonly string[] layerNames = new string[32];
        static LayerMask()
        {
            layerNames[0] = "Default"; layerNames[1] = "TransparentFX"; layerNames[2] = "Ignore Raycast"; layerNames[4] = "Water"; layerNames[5] = "UI";
        }

        int mask;
        public int value { get { return mask; } set { mask = value; } }
        public static implicit operator int(LayerMask m) { return m.mask; }
        public static implicit operator LayerMask(int v) { return new LayerMask { mask = v }; }
        public static string LayerToName(int layer) { return layer < 0 || layer > 31 ? "" : layerNames[layer] ?? ""; }
        public static int NameToLayer(string layerName) { return Array.IndexOf(layerNames, layerName); }

        public static int GetMask(params string[] names)
        {
            int m = 0;
            foreach (string n in names) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        public const int AllLayers = -1;
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers = true;

        static readonly HashSet<long> ignored = new HashSet<long>();
        static Dictionary<long, Pair> touching = new Dictionary<long, Pair>();
        static GameObject hovered;

        class Pair { public Collider a, b; public bool trigger; }

        static long Key(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            if (x > y) { int t = x; x = y; y = t; }
            return ((long)x << 32) ^ (uint)y;
        }

        internal static void Reset() { ignored.Clear(); touching.Clear(); hovered = null; gravity = new Vector3(0f, -9.81f, 0f); queriesHitTriggers = true; }

        public static void IgnoreCollision(Collider collider1, Collider collider2) { IgnoreCollision(collider1, collider2, true); }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (collider1 == null || collider2 == null) return;
            long k = Key(collider1, collider2);
            if (ignore) { ignored.Add(k); touching.Remove(k); } else ignored.Remove(k);
        }

        public static bool GetIgnoreCollision(Collider collider1, Collider collider2) { return ignored.Contains(Key(collider1, collider2)); }

        static List<Collider> LiveColliders()
        {
            List<Collider> l = new List<Collider>();
            foreach (Object o in EngineLoop.FindSceneObjects(typeof(Collider), false))
            {
                Collider c = (Collider)o;
                if (c.enabled) l.Add(c);
            }
            return l;
        }

        static bool Passes(Collider c, int layerMask, QueryTriggerInteraction q)
        {
            if ((layerMask & (1 << c.gameObject.layer)) == 0) return false;
            if (c.isTrigger && (q == QueryTriggerInteraction.Ignore || (q == QueryTriggerInteraction.UseGlobal && !queriesHitTriggers))) return false;
            return true;
        }

        // ---------------- queries ----------------
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<Collider> result = new List<Collider>();
            foreach (Collider c in LiveColliders())
                if (Passes(c, layerMask, queryTriggerInteraction) && (c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius) result.Add(c);
            return result.ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction) { RaycastHit h; return Raycast(origin, direction, out h, Mathf.Infinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal); }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        { RaycastHit h; return Raycast(origin, direction, out h, maxDistance, layerMask, queryTriggerInteraction); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) { return Raycast(origin, direction, out hitInfo, Mathf.Infinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal); }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit[] hits = RaycastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Length > 0 ? hits[0] : default(RaycastHit);
            return hits.Length > 0;
        }

        /// <summary>All hits, nearest first.</summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f) return hits.ToArray();
            Vector3 dir = direction.normalized;
            foreach (Collider c in LiveColliders())
            {
                float d; Vector3 n;
                if (Passes(c, layerMask, queryTriggerInteraction) && c.RayHit(origin, dir, maxDistance, out d, out n))
                    hits.Add(new RaycastHit { collider = c, distance = d, point = origin + dir * d, normal = n });
            }
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits.ToArray();
        }

        // ---------------- the mouse messages, each frame before Update ----------------
        // OnMouseEnter/OnMouseOver/OnMouseExit to the object under the pointer: a ray from the main camera through
        // Input.mousePosition; the hit collider's rigidbody object gets them, else the collider's own object.
        internal static void SendMouseEvents()
        {
            Camera cam = Camera.main;
            GameObject now = null;
            RaycastHit hit;
            if (cam != null)
            {
                Vector3 m = Input.mousePosition, near = cam.ScreenToWorldPoint(new Vector3(m.x, m.y, cam.nearClipPlane));
                Vector3 ray = cam.ScreenToWorldPoint(new Vector3(m.x, m.y, cam.farClipPlane)) - near;
                if (Raycast(near, ray, out hit, ray.magnitude)) now = hit.rigidbody != null ? hit.rigidbody.gameObject : hit.collider.gameObject;
            }
            if (hovered != now && hovered) DeliverTo(hovered, "OnMouseExit", null);
            if (hovered != now && now != null) DeliverTo(now, "OnMouseEnter", null);
            hovered = now;
            if (now != null) DeliverTo(now, "OnMouseOver", null);
        }

        // ---------------- the fixed step ----------------
        internal static void Simulate(float dt)
        {
            foreach (Object o in EngineLoop.FindSceneObjects(typeof(Rigidbody), false)) ((Rigidbody)o).Integrate(dt);

            List<Collider> cols = LiveColliders();
            int n = cols.Count;
            Rigidbody[] rbs = new Rigidbody[n];
            Bounds[] bs = new Bounds[n];
            for (int i = 0; i < n; i++) { rbs[i] = cols[i].attachedRigidbody; bs[i] = cols[i].bounds; }
            Dictionary<long, Pair> now = new Dictionary<long, Pair>();
            for (int i = 0; i < n; i++)
                for (int j = i + 1; j < n; j++)
                {
                    Collider a = cols[i], b = cols[j];
                    Rigidbody ra = rbs[i], rb = rbs[j];
                    if (ra == null && rb == null) continue;
                    if (ra != null && ra == rb) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && !((ra != null && !ra.isKinematic) || (rb != null && !rb.isKinematic))) continue;
                    if ((ra != null && !ra.detectCollisions) || (rb != null && !rb.detectCollisions)) continue;
                    if (!bs[i].Intersects(bs[j])) continue;
                    long k = Key(a, b);
                    if (ignored.Contains(k) || !Overlap(a, b)) continue;
                    now[k] = new Pair { a = a, b = b, trigger = trigger };
                }

            Dictionary<long, Pair> before = touching;
            touching = now;
            // a copy: a callback may call IgnoreCollision, which drops the pair from the touching set
            foreach (KeyValuePair<long, Pair> kv in new List<KeyValuePair<long, Pair>>(now))
                if (!ignored.Contains(kv.Key)) Send(kv.Value, before.ContainsKey(kv.Key) ? "Stay" : "Enter");
            foreach (KeyValuePair<long, Pair> kv in before)
                if (!now.ContainsKey(kv.Key) && kv.Value.a && kv.Value.b && !ignored.Contains(kv.Key)) Send(kv.Value, "Exit");
        }

        static bool Overlap(Collider a, Collider b)
        {
            SphereCollider sa = a as SphereCollider, sb = b as SphereCollider;
            if (sa != null && sb != null)
            {
                float r = sa.WorldRadius + sb.WorldRadius;
                return (sa.WorldCenter - sb.WorldCenter).sqrMagnitude <= r * r;
            }
            if (sa != null || sb != null)
            {
                SphereCollider s = sa ?? sb;
                Collider other = sa != null ? b : a;
                Vector3 c = s.WorldCenter;
                return (other.ClosestPointOnBounds(c) - c).sqrMagnitude <= s.WorldRadius * s.WorldRadius;
            }
            // In this stub two colliders that are not spheres touch as soon as their world
            // bounding boxes meet. A rotated box or a capsule therefore reports contact earlier
            // than in Unity, which tests the real shapes.
            return a.bounds.Intersects(b.bounds);
        }

        static void Send(Pair p, string phase)
        {
            if (p.trigger)
            {
                Deliver(p.a, "OnTrigger" + phase, p.b);
                Deliver(p.b, "OnTrigger" + phase, p.a);
            }
            else
            {
                Deliver(p.a, "OnCollision" + phase, MakeCollision(p.a, p.b));
                Deliver(p.b, "OnCollision" + phase, MakeCollision(p.b, p.a));
            }
        }

        // what 'self' is told about touching 'other'
        static Collision MakeCollision(Collider self, Collider other)
        {
            Rigidbody rs = self.attachedRigidbody, ro = other.attachedRigidbody;
            Vector3 vs = rs != null ? rs.velocity : Vector3.zero, vo = ro != null ? ro.velocity : Vector3.zero;
            Vector3 onOther = other.ClosestPoint(self.bounds.center), onSelf = self.ClosestPoint(onOther);
            Vector3 normal = self.bounds.center - other.bounds.center;
            normal = normal.sqrMagnitude > 1e-12f ? normal.normalized : Vector3.up;
            // In this stub a collision always gets one contact point. It lies halfway between the
            // two closest surface points, and its normal runs along the line between the bounds
            // centres. Unity reports the contact points its solver actually found.
            ContactPoint cp = new ContactPoint { point = (onOther + onSelf) * 0.5f, normal = normal, thisCollider = self, otherCollider = other, separation = -(onOther - onSelf).magnitude };
            // In this stub impulse is always zero. Unity reports the total impulse applied to
            // resolve the contact.
            return new Collision { collider = other, rigidbody = ro, relativeVelocity = vo - vs, contacts = new[] { cp }, impulse = Vector3.zero };
        }

        // to the behaviours of the collider's object and of its rigidbody's object (disabled ones too, as the engine does)
        static void Deliver(Collider self, string message, object arg)
        {
            if (!self) return;
            GameObject g = self.gameObject;
            Rigidbody rb = self.attachedRigidbody;
            DeliverTo(g, message, arg);
            if (rb != null && rb.gameObject != g) DeliverTo(rb.gameObject, message, arg);
        }

        static void DeliverTo(GameObject g, string message, object arg)
        {
            foreach (Component c in g.components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.destroyed && mb.lifeAwake && g.activeInHierarchy) EngineLoop.CallMessage(mb, message, arg);
            }
        }
    }
}

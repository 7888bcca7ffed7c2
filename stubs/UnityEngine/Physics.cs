// Stand-in for Unity's 3D physics (colliders, rigidbodies, physic materials, collisions, layers, Physics
// queries): no simulation. Rigidbodies keep their values and move only when code moves them; contacts are
// delivered by the host with SendMessage. Queries (Raycast, BoxCast, ComputePenetration) are real: they test
// the world bounds of enabled colliders as boxes, with layer masks and trigger rules, and a ray or box that
// starts inside a collider's box does not hit it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Ray
    {
        Vector3 dir;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
        public Vector3 origin { get; set; }
        public Vector3 direction { get => dir; set => dir = value.normalized; }
        public Vector3 GetPoint(float distance) => origin + dir * distance;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    /// <summary>
    /// Only Discrete exists here and the mode is just stored; Unity also offers Continuous,
    /// ContinuousDynamic and ContinuousSpeculative.
    /// </summary>
    public enum CollisionDetectionMode { Discrete }
    /// <summary>
    /// Only the two combined freezes exist here, at Unity's values; Unity also has per-axis members
    /// such as FreezePositionX, and FreezeAll.
    /// </summary>
    [Flags]
    public enum RigidbodyConstraints { None = 0, FreezePosition = 14, FreezeRotation = 112 }

    /// <summary>
    /// Empty here, whereas Unity's PhysicMaterial carries friction, bounciness and their combine
    /// modes.
    /// </summary>
    public class PhysicMaterial : Object { }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicMaterial material { get; set; }
        /// <summary>World box of the collider (empty when disabled or on an inactive object, as in Unity).</summary>
        public Bounds bounds => Live ? WorldBounds() : new Bounds();
        internal bool Live => enabled && gameObject != null && gameObject.activeInHierarchy;
        internal virtual Bounds LocalBounds() => new Bounds();
        internal Bounds WorldBounds() => Renderer.WorldBox(transform, LocalBounds());
        internal Bounds WorldBoundsAt(Vector3 position, Quaternion rotation) =>
            Renderer.WorldBox(Matrix4x4.TRS(position, rotation, transform.lossyScale), LocalBounds());
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBounds() => new Bounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Bounds LocalBounds() => new Bounds(center, Vector3.one * (2f * radius));
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        internal override Bounds LocalBounds() => sharedMesh != null ? sharedMesh.bounds : new Bounds();
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1f;
        /// <summary>
        /// Stored only: nothing here reads it, while in Unity frozen axes neither move nor turn.
        /// </summary>
        public RigidbodyConstraints constraints { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        /// <summary>Changes the velocity at once: an impulse by force / mass, a force by force / mass over a fixed step.</summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: velocity += force / mass * Time.fixedDeltaTime; break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                case ForceMode.VelocityChange: velocity += force; break;
            }
        }
        public void Sleep() { velocity = Vector3.zero; angularVelocity = Vector3.zero; }
    }

    /// <summary>A contact the host delivers with SendMessage("OnCollisionEnter", ...); make one with Host.Contact.</summary>
    public class Collision
    {
        internal Collision(Collider other) { collider = other; }
        /// <summary>
        /// Only the other collider is carried; Unity's Collision also reports contacts, impulse,
        /// relative velocity and the rigidbody.
        /// </summary>
        public Collider collider { get; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
    }

    public struct LayerMask
    {
        // The layers the game names: Unity's built-in ones, then the project's, at the numbers the
        // scripts also use directly (walls on 6, the hub player on 7, objects on 10, edge boxes on 11,
        // frozen off-plane objects on 22).
        static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "Floor", "Player", "Ice", "ObjectBoundary",
            "Objects", "EdgeBlockExtension", "Switch", "", "", "", "", "", "OtherPlanesObjects", "OtherPlanesBG", "", "", "OffPlaneObjects",
        };
        // No caller reads a mask back, so the value is not kept.
        public static implicit operator LayerMask(int i) => new LayerMask();
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName) is var i && i >= 0 && layerName != "" ? i : -1;
        public static string LayerToName(int layer) => layer >= 0 && layer < names.Length ? names[layer] : "";
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (var n in layerNames) { var l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
            return m;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();
        static readonly HashSet<(Collider, Collider)> ignoredPairs = new HashSet<(Collider, Collider)>();
        static Physics() { Host.ResetHooks += Reset; }
        static void Reset() { gravity = new Vector3(0f, -9.81f, 0f); queriesHitTriggers = true; ignoredLayers.Clear(); ignoredPairs.Clear(); }

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;

        // ---------- collision rules (kept for whoever delivers contacts) ----------
        static (int, int) LayerPair(int a, int b) => a < b ? (a, b) : (b, a);
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) ignoredLayers.Add(LayerPair(layer1, layer2)); else ignoredLayers.Remove(LayerPair(layer1, layer2));
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => ignoredLayers.Contains(LayerPair(layer1, layer2));
        static (Collider, Collider) ColliderPair(Collider a, Collider b) => a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) ignoredPairs.Add(ColliderPair(collider1, collider2)); else ignoredPairs.Remove(ColliderPair(collider1, collider2));
        }
        public static bool GetIgnoreCollision(Collider collider1, Collider collider2) => ignoredPairs.Contains(ColliderPair(collider1, collider2));

        // ---------- queries ----------
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, direction, Vector3.zero, maxDistance, layerMask, queryTriggerInteraction).Count > 0;
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(Cast(origin, direction, Vector3.zero, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>Sweeps a box (its rotation taken as the box around it) along a direction.</summary>
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation = default, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(center, direction, BoxAround(halfExtents, orientation), maxDistance, layerMask, queryTriggerInteraction).Count > 0;
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation = default, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            First(Cast(center, direction, BoxAround(halfExtents, orientation), maxDistance, layerMask, queryTriggerInteraction), out hitInfo);

        /// <summary>Overlap of the two colliders' boxes, placed at the given poses: the shortest way to move A out of B.</summary>
        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA, Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            direction = Vector3.zero; distance = 0f;
            var a = colliderA.WorldBoundsAt(positionA, rotationA);
            var b = colliderB.WorldBoundsAt(positionB, rotationB);
            float best = float.PositiveInfinity; int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float overlap = Mathf.Min(a.max[i], b.max[i]) - Mathf.Max(a.min[i], b.min[i]);
                if (overlap <= 0f) return false;
                if (overlap < best) { best = overlap; axis = i; }
            }
            var d = Vector3.zero;
            d[axis] = a.center[axis] >= b.center[axis] ? 1f : -1f;
            direction = d; distance = best;
            return true;
        }

        static Vector3 BoxAround(Vector3 half, Quaternion q)
        {
            if (q.x == 0f && q.y == 0f && q.z == 0f && q.w == 0f) q = Quaternion.identity;
            Vector3 ax = q * new Vector3(half.x, 0, 0), ay = q * new Vector3(0, half.y, 0), az = q * new Vector3(0, 0, half.z);
            return new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x), Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y), Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
        }

        static bool First(List<RaycastHit> hits, out RaycastHit hit)
        {
            hit = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        /// <summary>Hits of a point (half = 0) or a box swept from origin, nearest first.</summary>
        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, Vector3 half, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            float len = direction.magnitude;
            if (len < 1e-12f) return hits;
            var dir = direction / len;
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            foreach (Collider c in Host.FindAll(typeof(Collider), false))
            {
                if (!c.Live || (c.isTrigger && !triggers) || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                var box = c.WorldBounds();
                var grown = new Bounds(box.center, box.size + half * 2f);
                if (!Slab(origin, dir, grown, out float t, out Vector3 normal) || t > maxDistance) continue;
                var at = origin + dir * t;
                hits.Add(new RaycastHit { collider = c, distance = t, normal = normal, point = half == Vector3.zero ? at : box.ClosestPoint(at) });
            }
            return hits.OrderBy(h => h.distance).ToList();
        }

        /// <summary>Slab test: the entry distance of a ray into a box; false when it misses or starts inside.</summary>
        static bool Slab(Vector3 o, Vector3 d, Bounds b, out float tEnter, out Vector3 normal)
        {
            tEnter = float.NegativeInfinity; normal = Vector3.zero;
            float tExit = float.PositiveInfinity;
            Vector3 mn = b.min, mx = b.max;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < mn[i] || o[i] > mx[i]) return false;
                    continue;
                }
                float t1 = (mn[i] - o[i]) / d[i], t2 = (mx[i] - o[i]) / d[i];
                float near = Mathf.Min(t1, t2), far = Mathf.Max(t1, t2);
                if (near > tEnter) { tEnter = near; normal = Vector3.zero; normal[i] = d[i] > 0 ? -1f : 1f; }
                if (far < tExit) tExit = far;
                if (tEnter > tExit) return false;
            }
            return tEnter >= 0f && tExit >= tEnter;
        }
    }
}

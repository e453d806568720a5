// Stand-in for the Unity engine: physics. There is no physics world: colliders give bounds from
// their size/center; raycasts hit those bounds (as boxes), the sphere check tests them; capsule
// casts hit nothing; rigidbodies keep the values the code sets.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get; set; }

        internal virtual Vector3 LocalCenter => Vector3.zero;
        internal virtual Vector3 LocalSize => Vector3.zero;

        public Bounds bounds
        {
            get
            {
                if (!m_Enabled || m_GameObject == null || !m_GameObject.activeInHierarchy) return new Bounds(Vector3.zero, Vector3.zero);
                return Physics.WorldBounds(transform, LocalCenter, LocalSize);
            }
        }

        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => size;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => new Vector3(radius * 2f, radius * 2f, radius * 2f);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize
        {
            get
            {
                float d = radius * 2f, h = Math.Max(height, d);
                switch (direction)
                {
                    case 0: return new Vector3(h, d, d);
                    case 2: return new Vector3(d, d, h);
                    default: return new Vector3(d, h, d);
                }
            }
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        internal override Vector3 LocalCenter => sharedMesh != null ? sharedMesh.bounds.center : Vector3.zero;
        internal override Vector3 LocalSize => sharedMesh != null ? sharedMesh.bounds.size : Vector3.zero;
    }

    public class CharacterController : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public Vector3 center { get; set; }
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => new Vector3(radius * 2f, Math.Max(height, radius * 2f), radius * 2f);
    }

    public sealed class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool isKinematic { get; set; }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            float m = mass > 0f ? mass : 1f;
            switch (mode)
            {
                case ForceMode.Force: velocity += force * Time.fixedDeltaTime / m; break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += force / m; break;
                case ForceMode.VelocityChange: velocity += force; break;
            }
        }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public class Physics
    {
        public const int DefaultRaycastLayers = -5;

        public static bool queriesHitTriggers { get; set; } = true;

        internal static Bounds WorldBounds(Transform t, Vector3 localCenter, Vector3 localSize)
        {
            if (t == null) return new Bounds(localCenter, localSize);
            Vector3 c = t.TransformPoint(localCenter);
            Vector3 e = localSize * 0.5f;
            Vector3 ax = t.TransformVector(new Vector3(e.x, 0f, 0f));
            Vector3 ay = t.TransformVector(new Vector3(0f, e.y, 0f));
            Vector3 az = t.TransformVector(new Vector3(0f, 0f, e.z));
            Vector3 ext = new Vector3(
                Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            return new Bounds(c, ext * 2f);
        }

        // ---- raycasts: against collider bounds (as boxes) -----------------------------------

        /// <summary>The colliders the ray enters within maxDistance, nearest first (one that holds the origin is not hit, as in Unity).</summary>
        internal static List<RaycastHit> Hits(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q, Collider only = null)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (GameObject go in Engine.GameObjectsInOrder())
            {
                if (go.m_Destroyed || ((1 << go.m_Layer) & layerMask) == 0 || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components)
                {
                    if (!(c is Collider col) || col.m_Destroyed || !col.enabled || (only != null && col != only)) continue;
                    if (col.isTrigger && (q == QueryTriggerInteraction.Ignore || (q == QueryTriggerInteraction.UseGlobal && !queriesHitTriggers))) continue;
                    Bounds b = col.bounds;
                    if (b.Contains(ray.origin) || !b.IntersectRay(ray, out float d) || d > maxDistance) continue;
                    Vector3 p = ray.GetPoint(d);
                    Vector3 local = p - b.center, e = b.extents;
                    Vector3 normal = Vector3.zero;
                    float best = -1f;
                    for (int i = 0; i < 3; i++)
                    {
                        float f = e[i] > 0f ? Math.Abs(local[i]) / e[i] : 0f;
                        if (f > best) { best = f; normal = Vector3.zero; normal[i] = local[i] < 0f ? -1f : 1f; }
                    }
                    hits.Add(new RaycastHit { m_Point = p, m_Normal = normal, m_Distance = d, m_Collider = col });
                }
            }
            hits.Sort((a, b) => a.m_Distance.CompareTo(b.m_Distance));
            return hits;
        }

        static bool First(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            List<RaycastHit> hits = Hits(ray, maxDistance, layerMask, q);
            hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
            return hits.Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, Mathf.Infinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(ray, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q) => First(ray, out hitInfo, maxDistance, layerMask, q);

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) => RaycastAll(ray, maxDistance, DefaultRaycastLayers);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) => Hits(ray, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal).ToArray();

        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance, int layermask) => new RaycastHit[0];

        // ---- overlaps: tested against collider bounds ---------------------------------------

        static List<Collider> Overlapping(Func<Bounds, bool> test, int layerMask, QueryTriggerInteraction q)
        {
            List<Collider> result = new List<Collider>();
            foreach (GameObject go in Engine.GameObjectsInOrder())
            {
                if (go.m_Destroyed || ((1 << go.m_Layer) & layerMask) == 0 || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components)
                {
                    if (!(c is Collider col) || col.m_Destroyed || !col.enabled) continue;
                    if (col.isTrigger && (q == QueryTriggerInteraction.Ignore || (q == QueryTriggerInteraction.UseGlobal && !queriesHitTriggers))) continue;
                    if (test(col.bounds)) result.Add(col);
                }
            }
            return result;
        }

        public static bool CheckSphere(Vector3 position, float radius) => CheckSphere(position, radius, DefaultRaycastLayers);
        public static bool CheckSphere(Vector3 position, float radius, int layerMask) => CheckSphere(position, radius, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool CheckSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction q)
            => Overlapping(b => b.SqrDistance(position) <= radius * radius, layerMask, q).Count > 0;
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore }
}

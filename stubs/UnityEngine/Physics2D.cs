// Stand-in for the Unity engine: 2D physics. No physics world: casts hit nothing, colliders keep
// their values and give bounds from size/offset.
using System;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public Rigidbody2D attachedRigidbody => m_GameObject != null ? m_GameObject.GetComponentInParent<Rigidbody2D>() : null;
        public PhysicsMaterial2D sharedMaterial { get; set; }
        internal virtual Vector2 LocalSize => Vector2.zero;
        public Bounds bounds => Physics.WorldBounds(transform, offset, LocalSize);
        public bool OverlapPoint(Vector2 point) => m_Enabled && bounds.Contains(new Vector3(point.x, point.y, bounds.center.z));
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal override Vector2 LocalSize => size;
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        internal override Vector2 LocalSize => new Vector2(radius * 2f, radius * 2f);
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        public Vector2[] points { get; set; } = new Vector2[0];
    }

    public sealed class PhysicsMaterial2D : Object
    {
        public float bounciness { get; set; }
        public float friction { get; set; } = 0.4f;
    }

    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public sealed class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float gravityScale { get; set; } = 1f;
        public bool isKinematic { get; set; }
        public RigidbodyType2D bodyType { get; set; }
        public bool simulated { get; set; } = true;
        public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }
        public void MovePosition(Vector2 position) => this.position = position;
        public void AddForce(Vector2 force) { if (!isKinematic) velocity += force * Time.fixedDeltaTime / (mass > 0f ? mass : 1f); }
    }

    public struct RaycastHit2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Collider2D collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public class Physics2D
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
        public static bool queriesHitTriggers { get; set; } = true;

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) => new RaycastHit2D();
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) => new RaycastHit2D();
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) => new RaycastHit2D();
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask, float minDepth, float maxDepth) => new RaycastHit2D();
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) => new RaycastHit2D[0];
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask) => new RaycastHit2D[0];
        public static RaycastHit2D GetRayIntersection(Ray ray) => new RaycastHit2D();
        public static RaycastHit2D GetRayIntersection(Ray ray, float distance) => new RaycastHit2D();
        public static RaycastHit2D GetRayIntersection(Ray ray, float distance, int layerMask) => new RaycastHit2D();
        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray) => new RaycastHit2D[0];
        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance) => new RaycastHit2D[0];
        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance, int layerMask) => new RaycastHit2D[0];
        public static int GetRayIntersectionNonAlloc(Ray ray, RaycastHit2D[] results) => 0;
        public static int GetRayIntersectionNonAlloc(Ray ray, RaycastHit2D[] results, float distance) => 0;
        public static int GetRayIntersectionNonAlloc(Ray ray, RaycastHit2D[] results, float distance, int layerMask) => 0;
        public static RaycastHit2D Linecast(Vector2 start, Vector2 end) => new RaycastHit2D();
        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask) => new RaycastHit2D();

        public static Collider2D OverlapPoint(Vector2 point) => OverlapPoint(point, AllLayers);

        public static Collider2D OverlapPoint(Vector2 point, int layerMask)
        {
            Collider2D[] all = OverlapPointAll(point, layerMask);
            return all.Length > 0 ? all[0] : null;
        }

        public static Collider2D[] OverlapPointAll(Vector2 point) => OverlapPointAll(point, AllLayers);

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask)
        {
            var list = new System.Collections.Generic.List<Collider2D>();
            foreach (GameObject go in Engine.GameObjectsInOrder())
            {
                if (go.m_Destroyed || ((1 << go.m_Layer) & layerMask) == 0 || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components)
                    if (c is Collider2D col && !col.m_Destroyed && col.OverlapPoint(point)) list.Add(col);
            }
            return list.ToArray();
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius) => null;
        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask) => null;
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) => new Collider2D[0];
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask) => new Collider2D[0];
        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2) { }
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore) { }
    }
}

// Stand-in for the Unity engine: navigation (Unity 5.x, namespace UnityEngine). There is no baked
// navmesh: the whole world is walkable and paths are straight lines; a NavMeshAgent moves its
// transform straight toward its destination at its speed each frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int mask { get; set; }
        public bool hit { get; set; }
    }

    public struct OffMeshLinkData
    {
        public bool valid => false;
        public bool activated => false;
        public OffMeshLinkType linkType => OffMeshLinkType.LinkTypeManual;
        public Vector3 startPos { get; internal set; }
        public Vector3 endPos { get; internal set; }
        public OffMeshLink offMeshLink => null;
    }

    public enum OffMeshLinkType { LinkTypeManual, LinkTypeDropDown, LinkTypeJumpAcross }

    public sealed class OffMeshLink : Component
    {
        public bool activated { get; set; } = true;
        public bool occupied => false;
        public float costOverride { get; set; } = -1f;
        public bool biDirectional { get; set; } = true;
        public Transform startTransform { get; set; }
        public Transform endTransform { get; set; }
        public int area { get; set; }
        [Obsolete("Use area instead.")]
        public int navMeshLayer { get => area; set => area = value; }
        public bool autoUpdatePositions { get; set; }
        public void UpdatePositions() { }
    }

    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }
    public enum ObstacleAvoidanceType { NoObstacleAvoidance, LowQualityObstacleAvoidance, MedQualityObstacleAvoidance, GoodQualityObstacleAvoidance, HighQualityObstacleAvoidance }
    public enum NavMeshObstacleShape { Capsule, Box }

    public sealed class NavMeshPath
    {
        internal Vector3[] m_Corners = new Vector3[0];
        internal NavMeshPathStatus m_Status = NavMeshPathStatus.PathInvalid;

        public Vector3[] corners => (Vector3[])m_Corners.Clone();
        public NavMeshPathStatus status => m_Status;
        public int GetCornersNonAlloc(Vector3[] results)
        {
            int n = Math.Min(results.Length, m_Corners.Length);
            Array.Copy(m_Corners, results, n);
            return n;
        }
        public void ClearCorners()
        {
            m_Corners = new Vector3[0];
            m_Status = NavMeshPathStatus.PathInvalid;
        }

        internal static NavMeshPath Straight(Vector3 from, Vector3 to)
            => new NavMeshPath { m_Corners = new[] { from, to }, m_Status = NavMeshPathStatus.PathComplete };
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        static readonly Dictionary<string, int> s_Areas = new Dictionary<string, int> { { "Walkable", 0 }, { "Not Walkable", 1 }, { "Jump", 2 } };
        static readonly float[] s_AreaCosts = { 1f, 1f, 2f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f };

        internal static void ResetAreas()
        {
            s_Areas.Clear();
            s_Areas["Walkable"] = 0;
            s_Areas["Not Walkable"] = 1;
            s_Areas["Jump"] = 2;
            for (int i = 0; i < s_AreaCosts.Length; i++) s_AreaCosts[i] = i == 2 ? 2f : 1f;
        }

        public static float avoidancePredictionTime { get; set; } = 2f;
        public static int pathfindingIterationsPerFrame { get; set; } = 100;

        /// <summary>The area of that name: the built-in ones, then each new name gets the next free index (as the project's own areas would).</summary>
        public static int GetAreaFromName(string areaName)
        {
            if (areaName == null) return -1;
            if (s_Areas.TryGetValue(areaName, out int i)) return i;
            if (s_Areas.Count >= 32) return -1;
            i = s_Areas.Count;
            s_Areas[areaName] = i;
            return i;
        }

        [Obsolete("Use GetAreaFromName instead.")]
        public static int GetNavMeshLayerFromName(string layerName) => GetAreaFromName(layerName);

        public static float GetAreaCost(int areaIndex) => areaIndex >= 0 && areaIndex < 32 ? s_AreaCosts[areaIndex] : 0f;
        public static void SetAreaCost(int areaIndex, float cost) { if (areaIndex >= 0 && areaIndex < 32) s_AreaCosts[areaIndex] = cost; }

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, normal = Vector3.up, distance = 0f, mask = 1, hit = true };
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            if (path == null) return false;
            path.m_Corners = new[] { sourcePosition, targetPosition };
            path.m_Status = NavMeshPathStatus.PathComplete;
            return true;
        }

        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit { position = targetPosition, normal = Vector3.up, distance = Vector3.Distance(sourcePosition, targetPosition), mask = 1, hit = false };
            return false;
        }

        public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition, normal = Vector3.up, distance = 0f, mask = 1, hit = false };
            return false;
        }

        public static NavMeshTriangulation CalculateTriangulation() => new NavMeshTriangulation { vertices = new Vector3[0], indices = new int[0], areas = new int[0] };
    }

    public struct NavMeshTriangulation
    {
        public Vector3[] vertices;
        public int[] indices;
        public int[] areas;
    }

    public sealed class NavMeshAgent : Behaviour
    {
        static readonly List<NavMeshAgent> s_Agents = new List<NavMeshAgent>();
        static bool s_Hooked;

        internal static void ResetAll() { s_Agents.Clear(); }

        Vector3 m_Destination;
        bool m_HasPath;
        bool m_Stopped;
        NavMeshPath m_Path = new NavMeshPath();
        Vector3 m_Velocity;

        public NavMeshAgent()
        {
            if (!s_Hooked)
            {
                s_Hooked = true;
                Engine.s_ComponentUpdaters.Add(UpdateAll);
            }
            s_Agents.Add(this);
        }

        internal override void OnEngineDestroy()
        {
            s_Agents.Remove(this);
            base.OnEngineDestroy();
        }

        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float acceleration { get; set; } = 8f;
        public float stoppingDistance { get; set; }
        public bool autoBraking { get; set; } = true;
        public bool autoRepath { get; set; } = true;
        public bool autoTraverseOffMeshLink { get; set; } = true;
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float baseOffset { get; set; }
        public int avoidancePriority { get; set; } = 50;
        public ObstacleAvoidanceType obstacleAvoidanceType { get; set; } = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
        public int areaMask { get; set; } = -1;
        [Obsolete("Use areaMask instead.")]
        public int walkableMask { get => areaMask; set => areaMask = value; }
        public bool isOnNavMesh => m_GameObject != null && m_GameObject.activeInHierarchy && m_Enabled;
        public bool isOnOffMeshLink => false;
        public OffMeshLinkData currentOffMeshLinkData => new OffMeshLinkData();
        public OffMeshLinkData nextOffMeshLinkData => new OffMeshLinkData();
        public bool pathPending => false;
        public bool hasPath => m_HasPath;
        public bool isPathStale => false;
        public NavMeshPathStatus pathStatus => m_HasPath ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid;
        public Vector3 pathEndPosition => m_HasPath ? m_Destination : (transform != null ? transform.position : Vector3.zero);
        public Vector3 nextPosition { get => transform != null ? transform.position : Vector3.zero; set { if (transform != null) transform.position = value; } }
        public Vector3 steeringTarget => m_HasPath ? m_Destination : nextPosition;
        public Vector3 desiredVelocity => m_HasPath && !m_Stopped ? (m_Destination - nextPosition).normalized * speed : Vector3.zero;
        public Vector3 velocity { get => m_Velocity; set => m_Velocity = value; }
        public bool isStopped { get => m_Stopped; set => m_Stopped = value; }

        public float remainingDistance
        {
            get
            {
                if (!m_HasPath) return 0f;
                Vector3 d = m_Destination - nextPosition;
                return d.magnitude;
            }
        }

        public Vector3 destination
        {
            get => m_HasPath ? m_Destination : nextPosition;
            set => SetDestination(value);
        }

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            m_Destination = target;
            m_HasPath = true;
            m_Path = NavMeshPath.Straight(nextPosition, target);
            return true;
        }

        public NavMeshPath path
        {
            get
            {
                if (m_HasPath) m_Path = NavMeshPath.Straight(nextPosition, m_Destination);
                return m_Path;
            }
            set => SetPath(value);
        }

        public bool SetPath(NavMeshPath path)
        {
            if (path == null || path.m_Corners.Length == 0) { ResetPath(); return false; }
            m_Path = path;
            m_Destination = path.m_Corners[path.m_Corners.Length - 1];
            m_HasPath = true;
            return true;
        }

        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) => NavMesh.CalculatePath(nextPosition, targetPosition, areaMask, path);

        public void ResetPath()
        {
            m_HasPath = false;
            m_Path = new NavMeshPath();
            m_Velocity = Vector3.zero;
        }

        [Obsolete("Set isStopped to true instead")]
        public void Stop() { m_Stopped = true; m_Velocity = Vector3.zero; }
        [Obsolete("Set isStopped to true instead")]
        public void Stop(bool stopUpdates) => Stop();
        [Obsolete("Set isStopped to false instead")]
        public void Resume() => m_Stopped = false;

        public bool Warp(Vector3 newPosition)
        {
            if (transform != null) transform.position = newPosition;
            ResetPath();
            return true;
        }

        public void Move(Vector3 offset) { if (transform != null) transform.position += offset; }
        public bool SamplePathPosition(int areaMask, float maxDistance, out NavMeshHit hit) { hit = new NavMeshHit { position = nextPosition }; return false; }
        public bool FindClosestEdge(out NavMeshHit hit) => NavMesh.FindClosestEdge(nextPosition, out hit, areaMask);
        public bool Raycast(Vector3 targetPosition, out NavMeshHit hit) => NavMesh.Raycast(nextPosition, targetPosition, out hit, areaMask);
        public void CompleteOffMeshLink() { }
        public void ActivateCurrentOffMeshLink(bool activated) { }
        public float GetAreaCost(int areaIndex) => NavMesh.GetAreaCost(areaIndex);
        public void SetAreaCost(int areaIndex, float areaCost) { }

        internal override void OnActivationChanged(bool active)
        {
            if (!active) m_Velocity = Vector3.zero;
        }

        static void UpdateAll()
        {
            if (s_Agents.Count == 0) return;
            float dt = Time.deltaTime;
            foreach (NavMeshAgent a in s_Agents.ToArray()) a.Tick(dt);
        }

        void Tick(float dt)
        {
            if (m_Destroyed || !m_HasPath || m_Stopped || !m_Enabled || m_GameObject == null || !m_GameObject.activeInHierarchy)
            {
                m_Velocity = Vector3.zero;
                return;
            }
            Transform t = transform;
            Vector3 pos = t.position;
            Vector3 to = m_Destination - pos;
            to.y = 0f;
            float dist = to.magnitude;
            if (dist <= Math.Max(stoppingDistance, 0.001f))
            {
                m_Velocity = Vector3.zero;
                return;
            }
            float step = speed * dt;
            Vector3 dir = to / dist;
            Vector3 move = dir * Math.Min(step, dist);
            m_Velocity = dt > 0f ? move / dt : Vector3.zero;
            if (updatePosition)
            {
                Vector3 np = pos + move;
                if (dist <= step) np.y = m_Destination.y;
                t.position = np;
            }
            if (updateRotation && dir.sqrMagnitude > 0f)
                t.rotation = Quaternion.RotateTowards(t.rotation, Quaternion.LookRotation(dir), angularSpeed * dt);
        }
    }

    public sealed class NavMeshObstacle : Behaviour
    {
        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public Vector3 velocity { get; set; }
        public bool carving { get; set; }
        public bool carveOnlyStationary { get; set; } = true;
        public float carvingMoveThreshold { get; set; } = 0.1f;
        public float carvingTimeToStationary { get; set; } = 0.5f;
        public NavMeshObstacleShape shape { get; set; }
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }
}

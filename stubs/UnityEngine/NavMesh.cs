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
    }

    public struct OffMeshLinkData
    {
        public bool valid => false;
        public OffMeshLink offMeshLink => null;
    }

    public sealed class OffMeshLink : Component
    {
        public bool activated { get; set; } = true;
        public Transform startTransform { get; set; }
        public Transform endTransform { get; set; }
        public int area { get; set; }
    }

    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }
    public enum ObstacleAvoidanceType { NoObstacleAvoidance, LowQualityObstacleAvoidance, HighQualityObstacleAvoidance = 4 }
    public enum NavMeshObstacleShape { Capsule, Box }

    public sealed class NavMeshPath
    {
        internal Vector3[] m_Corners = new Vector3[0];
        internal NavMeshPathStatus m_Status = NavMeshPathStatus.PathInvalid;

        public Vector3[] corners => (Vector3[])m_Corners.Clone();
        public NavMeshPathStatus status => m_Status;
    }

    public static class NavMesh
    {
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

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = sourcePosition };
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            if (path == null) return false;
            path.m_Corners = new[] { sourcePosition, targetPosition };
            path.m_Status = NavMeshPathStatus.PathComplete;
            return true;
        }
    }

    public sealed class NavMeshAgent : Behaviour
    {
        static readonly List<NavMeshAgent> s_Agents = new List<NavMeshAgent>();
        static bool s_Hooked;

        internal static void ResetAll() { s_Agents.Clear(); }

        Vector3 m_Destination;
        bool m_HasPath;
        bool m_Stopped;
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
        public float baseOffset { get; set; }
        public ObstacleAvoidanceType obstacleAvoidanceType { get; set; } = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
        public int areaMask { get; set; } = -1;
        public bool isOnNavMesh => m_GameObject != null && m_GameObject.activeInHierarchy && m_Enabled;
        public OffMeshLinkData currentOffMeshLinkData => new OffMeshLinkData();
        public OffMeshLinkData nextOffMeshLinkData => new OffMeshLinkData();
        public bool pathPending => false;
        public bool hasPath => m_HasPath;
        public NavMeshPathStatus pathStatus => m_HasPath ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid;
        public Vector3 nextPosition { get => transform != null ? transform.position : Vector3.zero; set { if (transform != null) transform.position = value; } }
        public Vector3 steeringTarget => m_HasPath ? m_Destination : nextPosition;
        public Vector3 velocity { get => m_Velocity; set => m_Velocity = value; }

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
            return true;
        }

        public void ResetPath()
        {
            m_HasPath = false;
            m_Velocity = Vector3.zero;
        }

        [Obsolete("Set isStopped to true instead")]
        public void Stop() { m_Stopped = true; m_Velocity = Vector3.zero; }
        [Obsolete("Set isStopped to false instead")]
        public void Resume() => m_Stopped = false;

        public bool Warp(Vector3 newPosition)
        {
            if (transform != null) transform.position = newPosition;
            ResetPath();
            return true;
        }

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
        public bool carving { get; set; }
        public NavMeshObstacleShape shape { get; set; }
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }
}

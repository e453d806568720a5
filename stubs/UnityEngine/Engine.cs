// Stand-in for the Unity engine: the runtime core behind GameObject/MonoBehaviour — object
// registry, activation (Awake/OnEnable/OnDisable), Start queue, deferred destruction, the frame
// loop and scene loading. Single-threaded: everything runs on the host's thread; other threads
// hand work to it through MainThread.Post.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class MainThread
    {
        static readonly ConcurrentQueue<Action> s_Queue = new ConcurrentQueue<Action>();

        public static void Post(Action action) => s_Queue.Enqueue(action);

        public static void Pump()
        {
            int n = s_Queue.Count;
            while (n-- > 0 && s_Queue.TryDequeue(out Action a))
            {
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        public static void Clear()
        {
            while (s_Queue.TryDequeue(out _)) { }
        }
    }

    internal static class Engine
    {
        // ---- registries ------------------------------------------------------------------------
        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<Transform> s_Roots = new List<Transform>();
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static MonoBehaviour[] s_BehaviourSnapshot = new MonoBehaviour[0];
        static bool s_BehavioursDirty;
        static GameObject[] s_GameObjectSnapshot = new GameObject[0];
        static bool s_GameObjectsDirty;
        static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();

        struct PendingDestroy
        {
            public Object Target;
            public float Time;
        }
        static readonly List<PendingDestroy> s_DestroyQueue = new List<PendingDestroy>();

        // deferred activation while a scene is being built
        static bool s_Deferring;
        static readonly List<GameObject> s_Deferred = new List<GameObject>();
        static readonly HashSet<GameObject> s_DeferredSet = new HashSet<GameObject>();

        internal static readonly List<Action> s_ComponentUpdaters = new List<Action>();

        internal static void Reset()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
            {
                foreach (Component c in go.m_Components) c.m_Destroyed = true;
                go.m_Destroyed = true;
            }
            s_GameObjects.Clear();
            s_Roots.Clear();
            s_Behaviours.Clear();
            s_BehaviourSnapshot = new MonoBehaviour[0];
            s_GameObjectSnapshot = new GameObject[0];
            s_BehavioursDirty = s_GameObjectsDirty = false;
            s_StartQueue.Clear();
            s_DestroyQueue.Clear();
            s_Deferring = false;
            s_Deferred.Clear();
            s_DeferredSet.Clear();
            Coroutines.Reset();
            Invokes.Reset();
            MainThread.Clear();
        }

        internal static void RegisterGameObject(GameObject go)
        {
            if (Prefabs.s_Building) { go.m_IsAsset = true; return; }
            s_GameObjects.Add(go);
            s_GameObjectsDirty = true;
            s_Roots.Add(go.m_Transform);
            if (s_Deferring && s_DeferredSet.Add(go)) s_Deferred.Add(go);
        }

        internal static GameObject[] GameObjectsInOrder()
        {
            if (s_GameObjectsDirty)
            {
                s_GameObjectSnapshot = s_GameObjects.ToArray();
                s_GameObjectsDirty = false;
            }
            return s_GameObjectSnapshot;
        }

        internal static MonoBehaviour[] Behaviours()
        {
            if (s_BehavioursDirty)
            {
                s_BehaviourSnapshot = s_Behaviours.ToArray();
                s_BehavioursDirty = false;
            }
            return s_BehaviourSnapshot;
        }

        internal static void OnRootChanged(Transform t, bool isRoot)
        {
            if (t.m_GameObject != null && t.m_GameObject.m_IsAsset) return;
            if (isRoot) { if (!t.m_Destroyed) s_Roots.Add(t); }
            else s_Roots.Remove(t);
        }

        internal static void SetRootSiblingIndex(Transform t, int index)
        {
            if (!s_Roots.Remove(t)) return;
            if (index < 0) index = 0;
            if (index > s_Roots.Count) index = s_Roots.Count;
            s_Roots.Insert(index, t);
        }

        internal static void CollectHierarchy(GameObject go, List<GameObject> list, bool activeOnly)
        {
            if (activeOnly && !go.activeInHierarchy) return;
            list.Add(go);
            foreach (Transform c in go.m_Transform.m_Children)
                CollectChildren(c.m_GameObject, list, activeOnly);
        }

        static void CollectChildren(GameObject go, List<GameObject> list, bool activeOnly)
        {
            if (activeOnly && !go.m_ActiveSelf) return;
            list.Add(go);
            foreach (Transform c in go.m_Transform.m_Children)
                CollectChildren(c.m_GameObject, list, activeOnly);
        }

        // ---- components ------------------------------------------------------------------------

        static readonly Dictionary<Type, bool> s_SingleInstance = new Dictionary<Type, bool>();

        internal static bool IsSingleInstanceType(Type t)
        {
            if (s_SingleInstance.TryGetValue(t, out bool single)) return single;
            single = t.IsDefined(typeof(DisallowMultipleComponent), true)
                     || typeof(Transform).IsAssignableFrom(t) || typeof(Rigidbody).IsAssignableFrom(t)
                     || typeof(MeshFilter).IsAssignableFrom(t) || typeof(Renderer).IsAssignableFrom(t)
                     || typeof(Camera).IsAssignableFrom(t) || typeof(Animator).IsAssignableFrom(t)
                     || typeof(Animation).IsAssignableFrom(t) || typeof(AudioListener).IsAssignableFrom(t)
                     || typeof(NavMeshAgent).IsAssignableFrom(t) || typeof(CharacterController).IsAssignableFrom(t)
                     || typeof(LODGroup).IsAssignableFrom(t) || typeof(ParticleSystem).IsAssignableFrom(t);
            s_SingleInstance[t] = single;
            return single;
        }

        internal static Component CreateComponentInstance(Type type)
        {
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                c = (Component)RuntimeHelpers.GetUninitializedObject(type);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                c = (Component)RuntimeHelpers.GetUninitializedObject(type);
            }
            if (c is MonoBehaviour mb)
            {
                mb.m_Messages = MessageTable.Get(type);
                mb.m_Registered = true;
                s_Behaviours.Add(mb);
                s_BehavioursDirty = true;
            }
            return c;
        }

        internal static void OnComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb && c.m_GameObject.activeInHierarchy)
            {
                if (s_Deferring) { Defer(c.m_GameObject); return; }
                AwakeAndEnable(mb);
            }
            c.OnAddedToGameObject();
        }

        static void Defer(GameObject go)
        {
            if (s_DeferredSet.Add(go)) s_Deferred.Add(go);
        }

        // ---- lifecycle -------------------------------------------------------------------------

        static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                if (mb.m_Messages.Awake != null) Messages.CallMessage(mb, mb.m_Messages.Awake, null);
            }
            if (mb.m_Destroyed || mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy) return;
            if (mb.m_Enabled && !mb.m_Live) EnableBehaviour(mb);
        }

        static void EnableBehaviour(MonoBehaviour mb)
        {
            mb.m_Live = true;
            if (mb.m_Messages.OnEnable != null) Messages.CallMessage(mb, mb.m_Messages.OnEnable, null);
            if (!mb.m_Started && !mb.m_StartQueued && !mb.m_Destroyed)
            {
                mb.m_StartQueued = true;
                s_StartQueue.Add(mb);
            }
        }

        static void DisableBehaviour(MonoBehaviour mb)
        {
            if (!mb.m_Live) return;
            mb.m_Live = false;
            if (mb.m_Messages.OnDisable != null) Messages.CallMessage(mb, mb.m_Messages.OnDisable, null);
        }

        internal static void OnBehaviourEnabledChanged(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || mb.m_GameObject == null || !mb.m_Awoken) return;
            if (!mb.m_GameObject.activeInHierarchy) return;
            if (mb.m_Enabled) { if (!mb.m_Live) EnableBehaviour(mb); }
            else DisableBehaviour(mb);
        }

        /// <summary>The GameObject has just become active in the hierarchy.</summary>
        internal static void Activate(GameObject go)
        {
            if (s_Deferring)
            {
                List<GameObject> all = new List<GameObject>();
                CollectHierarchy(go, all, true);
                foreach (GameObject g in all) Defer(g);
                return;
            }
            List<GameObject> list = new List<GameObject>();
            CollectHierarchy(go, list, true);
            foreach (GameObject g in list)
            {
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (c.m_Destroyed) continue;
                    if (!g.activeInHierarchy) break;
                    if (c is MonoBehaviour mb) AwakeAndEnable(mb);
                    else c.OnActivationChanged(true);
                }
            }
        }

        /// <summary>The GameObject has just become inactive in the hierarchy.</summary>
        internal static void Deactivate(GameObject go)
        {
            // go itself is already marked inactive; its active descendants went inactive with it
            List<GameObject> list = new List<GameObject> { go };
            foreach (Transform child in go.m_Transform.m_Children)
                CollectChildren(child.m_GameObject, list, true);
            foreach (GameObject g in list)
            {
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (c.m_Destroyed) continue;
                    if (c is MonoBehaviour mb)
                    {
                        DisableBehaviour(mb);
                        Coroutines.StopAll(mb);
                    }
                    else c.OnActivationChanged(false);
                }
            }
        }

        internal static void NotifyTransformParentChanged(Transform t)
        {
            if (s_Deferring) return;
            List<GameObject> list = new List<GameObject>();
            CollectHierarchy(t.m_GameObject, list, true);
            foreach (GameObject g in list)
                foreach (Component c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_Destroyed && mb.m_Messages.OnTransformParentChanged != null && mb.m_Awoken)
                        Messages.CallMessage(mb, mb.m_Messages.OnTransformParentChanged, null);
        }

        internal static void RunPendingStarts()
        {
            while (s_StartQueue.Count > 0)
            {
                MonoBehaviour[] batch = s_StartQueue.ToArray();
                s_StartQueue.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    mb.m_StartQueued = false;
                    if (mb.m_Destroyed || mb.m_Started || !mb.m_Live) continue;
                    mb.m_Started = true;
                    if (mb.m_Messages.Start != null) Messages.CallMessage(mb, mb.m_Messages.Start, null);
                }
            }
        }

        // ---- destruction -----------------------------------------------------------------------

        internal static void QueueDestroy(Object obj, float delay)
        {
            s_DestroyQueue.Add(new PendingDestroy { Target = obj, Time = delay > 0f ? Time.time + delay : float.NegativeInfinity });
        }

        internal static void ProcessDestroyQueue()
        {
            if (s_DestroyQueue.Count == 0) return;
            float now = Time.time;
            PendingDestroy[] due = s_DestroyQueue.ToArray();
            s_DestroyQueue.Clear();
            List<PendingDestroy> later = new List<PendingDestroy>();
            foreach (PendingDestroy p in due)
            {
                if (p.Time > now) later.Add(p);
                else DestroyNow(p.Target);
            }
            // objects destroyed by OnDestroy callbacks of this pass are queued again; keep both
            s_DestroyQueue.InsertRange(0, later);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            if (obj is GameObject go) DestroyGameObject(go);
            else if (obj is Component c) DestroyComponent(c);
            else obj.OnEngineDestroy();
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed) return;
            List<GameObject> all = new List<GameObject>();
            CollectHierarchy(go, all, false);
            if (go.activeInHierarchy)
            {
                foreach (GameObject g in all)
                    if (g.activeInHierarchy)
                        foreach (Component c in g.m_Components.ToArray())
                            if (c is MonoBehaviour mb && !mb.m_Destroyed) DisableBehaviour(mb);
            }
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.m_Destroyed)
                    {
                        Coroutines.StopAll(mb);
                        Invokes.Cancel(mb, null);
                        if (mb.m_Awoken && mb.m_Messages.OnDestroy != null) Messages.CallMessage(mb, mb.m_Messages.OnDestroy, null);
                    }
                }
            }
            // detach the destroyed subtree from its parent
            Transform t = go.m_Transform;
            if (t.m_Parent != null) { t.m_Parent.m_Children.Remove(t); t.m_Parent = null; }
            else s_Roots.Remove(t);
            foreach (GameObject g in all)
            {
                foreach (Component c in g.m_Components)
                {
                    if (c.m_Destroyed) continue;
                    if (c is MonoBehaviour mb) { Coroutines.StopAll(mb); Invokes.Cancel(mb, null); RemoveBehaviour(mb); }
                    c.OnEngineDestroy();
                }
                g.OnEngineDestroy();
                s_GameObjects.Remove(g);
                s_GameObjectsDirty = true;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            if (c is MonoBehaviour mb)
            {
                DisableBehaviour(mb);
                Coroutines.StopAll(mb);
                Invokes.Cancel(mb, null);
                if (mb.m_Awoken && mb.m_Messages.OnDestroy != null) Messages.CallMessage(mb, mb.m_Messages.OnDestroy, null);
                Coroutines.StopAll(mb);
                Invokes.Cancel(mb, null);
                RemoveBehaviour(mb);
            }
            c.m_GameObject?.m_Components.Remove(c);
            c.OnEngineDestroy();
        }

        static void RemoveBehaviour(MonoBehaviour mb)
        {
            if (!mb.m_Registered) return;
            mb.m_Registered = false;
            mb.m_Live = false;
            s_Behaviours.Remove(mb);
            s_BehavioursDirty = true;
        }

        // ---- find ------------------------------------------------------------------------------

        internal static List<Object> FindObjects(Type type, bool includeInactive)
        {
            List<Object> result = new List<Object>();
            if (type == null) return result;
            if (type == typeof(GameObject) || type == typeof(Object))
            {
                foreach (GameObject go in GameObjectsInOrder())
                    if (!go.m_Destroyed && (includeInactive || go.activeInHierarchy)) result.Add(go);
                if (type == typeof(GameObject)) return result;
            }
            if (typeof(Component).IsAssignableFrom(type) || type.IsInterface || type == typeof(Object))
            {
                foreach (GameObject go in GameObjectsInOrder())
                {
                    if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                    foreach (Component c in go.m_Components)
                        if (!c.m_Destroyed && type.IsInstanceOfType(c)) result.Add(c);
                }
            }
            if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
            {
                foreach (Object asset in Assets.Loaded())
                    if (type.IsInstanceOfType(asset) && !asset.m_Destroyed) result.Add(asset);
            }
            return result;
        }

        // ---- scenes ----------------------------------------------------------------------------

        /// <summary>Runs a scene builder with activation deferred, then wakes what it made.</summary>
        internal static void BuildDeferred(Action build)
        {
            bool outer = s_Deferring;
            s_Deferring = true;
            try
            {
                build();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            finally
            {
                s_Deferring = outer;
            }
            if (outer) return;
            GameObject[] made = s_Deferred.ToArray();
            s_Deferred.Clear();
            s_DeferredSet.Clear();
            foreach (GameObject g in made)
            {
                if (g.m_Destroyed || !g.activeInHierarchy) continue;
                foreach (Component c in g.m_Components.ToArray())
                {
                    if (c.m_Destroyed) continue;
                    if (!g.activeInHierarchy) break;
                    if (c is MonoBehaviour mb) AwakeAndEnable(mb);
                    else c.OnActivationChanged(true);
                }
            }
        }

        internal static void DestroySceneObjects()
        {
            foreach (Transform root in s_Roots.ToArray())
            {
                GameObject go = root.m_GameObject;
                if (go == null || go.m_Destroyed || go.m_DontDestroyOnLoad) continue;
                DestroyGameObject(go);
            }
        }

        internal static void BroadcastLevelWasLoaded(int level)
        {
            object[] args = { level };
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb.m_Destroyed || !mb.m_Awoken || mb.m_Messages.OnLevelWasLoaded == null) continue;
                if (mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy) continue;
                Messages.CallMessage(mb, mb.m_Messages.OnLevelWasLoaded, args);
            }
        }

        internal static void BroadcastSimple(Func<MessageTable, MethodInfo> pick, object[] args)
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb.m_Destroyed || !mb.m_Awoken) continue;
                MethodInfo m = pick(mb.m_Messages);
                if (m == null || mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy) continue;
                Messages.CallMessage(mb, m, args);
            }
        }

        // ---- the frame -------------------------------------------------------------------------

        static void CallAll(Func<MessageTable, MethodInfo> pick)
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (!mb.m_Live || !mb.m_Started || mb.m_Destroyed) continue;
                MethodInfo m = pick(mb.m_Messages);
                if (m == null) continue;
                Messages.Call(mb, m, null);
            }
        }

        static readonly Func<MessageTable, MethodInfo> s_Update = t => t.Update;
        static readonly Func<MessageTable, MethodInfo> s_LateUpdate = t => t.LateUpdate;
        static readonly Func<MessageTable, MethodInfo> s_FixedUpdate = t => t.FixedUpdate;

        internal static void Frame(float delta)
        {
            Time.BeginFrame(delta);
            MainThread.Pump();

            // fixed steps
            int guard = 0;
            while (Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time && guard++ < 50)
            {
                Time.s_FixedTime += Time.fixedDeltaTime;
                Time.s_InFixedStep = true;
                try
                {
                    RunPendingStarts();
                    CallAll(s_FixedUpdate);
                    Coroutines.Run(Coroutines.Phase.Fixed);
                }
                finally
                {
                    Time.s_InFixedStep = false;
                }
            }
            if (guard >= 50) Time.s_FixedTime = Time.s_Time;

            RunPendingStarts();
            CallAll(s_Update);
            Coroutines.Run(Coroutines.Phase.AfterUpdate);
            Invokes.Run();
            RunPendingStarts();
            foreach (Action updater in s_ComponentUpdaters.ToArray())
            {
                try { updater(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            CallAll(s_LateUpdate);
            Coroutines.Run(Coroutines.Phase.EndOfFrame);
            ProcessDestroyQueue();
            Application.ProcessPendingLoads();
            Application.ProcessQuit();
            PlayerPrefs.FlushIfDirty();
            Input.EndFrame();
        }
    }
}

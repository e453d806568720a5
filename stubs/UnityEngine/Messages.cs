// Stand-in for the Unity engine: finds script message methods by reflection (any access level,
// inherited private ones included, most derived first), caches them per type and calls them,
// logging any exception as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal sealed class MessageTable
    {
        static readonly Dictionary<Type, MessageTable> s_Cache = new Dictionary<Type, MessageTable>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        readonly Type m_Type;
        readonly Dictionary<string, MethodInfo[]> m_ByName = new Dictionary<string, MethodInfo[]>();

        public readonly MethodInfo Awake, Start, Update, LateUpdate, FixedUpdate, OnEnable, OnDisable, OnDestroy,
            OnApplicationQuit, OnApplicationPause, OnLevelWasLoaded, OnTransformParentChanged;

        MessageTable(Type type)
        {
            m_Type = type;
            Awake = Find("Awake", 0);
            Start = Find("Start", 0);
            Update = Find("Update", 0);
            LateUpdate = Find("LateUpdate", 0);
            FixedUpdate = Find("FixedUpdate", 0);
            OnEnable = Find("OnEnable", 0);
            OnDisable = Find("OnDisable", 0);
            OnDestroy = Find("OnDestroy", 0);
            OnApplicationQuit = Find("OnApplicationQuit", 0);
            OnApplicationPause = Find("OnApplicationPause", 1);
            OnLevelWasLoaded = Find("OnLevelWasLoaded", 1);
            OnTransformParentChanged = Find("OnTransformParentChanged", 0);
        }

        public static MessageTable Get(Type type)
        {
            if (!s_Cache.TryGetValue(type, out MessageTable t))
            {
                t = new MessageTable(type);
                s_Cache[type] = t;
            }
            return t;
        }

        /// <summary>All instance methods of this name along the class chain, most derived first.</summary>
        public MethodInfo[] All(string name)
        {
            if (m_ByName.TryGetValue(name, out MethodInfo[] found)) return found;
            List<MethodInfo> list = new List<MethodInfo>();
            HashSet<MethodInfo> seenBase = new HashSet<MethodInfo>();
            for (Type t = m_Type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    // an override is found once, at its most derived declaration
                    MethodInfo b = m.GetBaseDefinition();
                    if (b != m && seenBase.Contains(b)) continue;
                    if (seenBase.Contains(b)) continue;
                    seenBase.Add(b);
                    list.Add(m);
                }
            }
            found = list.ToArray();
            m_ByName[name] = found;
            return found;
        }

        public MethodInfo Find(string name, int paramCount)
        {
            foreach (MethodInfo m in All(name))
                if (m.GetParameters().Length == paramCount) return m;
            return null;
        }
    }

    internal static class Messages
    {
        static readonly object[] s_NoArgs = new object[0];

        /// <summary>Calls a method with the engine's exception handling; returns its result.</summary>
        public static object Call(Object target, MethodInfo method, object[] args)
        {
            try
            {
                return method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args ?? s_NoArgs, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target);
                return null;
            }
        }

        /// <summary>Calls a message method; an IEnumerator result is started as a coroutine, as Unity does.</summary>
        public static void CallMessage(MonoBehaviour mb, MethodInfo method, object[] args)
        {
            object result = Call(mb, method, args);
            if (result is IEnumerator e && !mb.m_Destroyed) Coroutines.Start(mb, e, null);
        }

        static bool TryPick(MonoBehaviour mb, string methodName, object value, bool hasValue, out MethodInfo method, out object[] args)
        {
            MethodInfo[] all = mb.m_Messages != null ? mb.m_Messages.All(methodName) : MessageTable.Get(mb.GetType()).All(methodName);
            method = null;
            args = null;
            if (all.Length == 0) return false;
            if (hasValue)
            {
                foreach (MethodInfo m in all)
                {
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length != 1) continue;
                    Type pt = ps[0].ParameterType;
                    if (value == null ? !pt.IsValueType || Nullable.GetUnderlyingType(pt) != null : pt.IsInstanceOfType(value))
                    {
                        method = m;
                        args = new[] { value };
                        return true;
                    }
                }
            }
            foreach (MethodInfo m in all)
            {
                if (m.GetParameters().Length == 0)
                {
                    method = m;
                    args = s_NoArgs;
                    return true;
                }
            }
            foreach (MethodInfo m in all)
            {
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 1)
                {
                    string what = hasValue ? "a parameter of type " + (value == null ? "null" : value.GetType().Name) : "no parameters";
                    Debug.LogError("Failed to call function " + methodName + " of class " + mb.GetType().Name + "\nCalling function " + methodName + " with " + what + " but the function requires " + ps[0].ParameterType.Name + ".");
                    return false;
                }
            }
            return false;
        }

        /// <summary>Delivers a message to the scripts of one GameObject; true if one received it.</summary>
        static bool Deliver(GameObject go, string methodName, object value, bool hasValue)
        {
            bool received = false;
            if (go == null || go.m_Destroyed || !go.activeInHierarchy) return false;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
                if (TryPick(mb, methodName, value, hasValue, out MethodInfo m, out object[] args))
                {
                    received = true;
                    CallMessage(mb, m, args);
                }
            }
            return received;
        }

        static void NoReceiver(GameObject go, string methodName, SendMessageOptions options)
        {
            if (options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static void Send(GameObject go, string methodName, object value, bool hasValue, SendMessageOptions options)
        {
            if (!Deliver(go, methodName, value, hasValue)) NoReceiver(go, methodName, options);
        }

        /// <summary>Calls a method by name (with an optional argument) for StartCoroutine(string).</summary>
        public static IEnumerator InvokeForEnumerator(MonoBehaviour mb, string methodName, object value)
        {
            if (!TryPick(mb, methodName, value, value != null, out MethodInfo m, out object[] args)) return null;
            if (!typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) return null;
            return Call(mb, m, args) as IEnumerator;
        }

        /// <summary>Calls a parameterless method by name for Invoke.</summary>
        public static bool InvokeByName(MonoBehaviour mb, string methodName)
        {
            MethodInfo m = (mb.m_Messages ?? MessageTable.Get(mb.GetType())).Find(methodName, 0);
            if (m == null)
            {
                Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + methodName + " couldn't be called.");
                return false;
            }
            Call(mb, m, null);
            return true;
        }
    }
}

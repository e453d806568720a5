// Stand-in for the Unity engine: Object.Instantiate. A GameObject is copied with its children and
// components; component fields are copied as Unity's serializer would (public or [SerializeField]
// fields of serializable types, arrays and lists copied, references into the copied hierarchy
// pointed at the copies).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> s_FieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> s_SerializableCache = new Dictionary<Type, bool>();
        static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;
        static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        public static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            GameObject srcRoot = original as GameObject ?? (original as Component)?.m_GameObject;
            if (srcRoot == null && original is ScriptableObject so)
            {
                // copied as Unity's serializer copies it: its serialized fields
                ScriptableObject copy = (ScriptableObject)NewInstance(so.GetType());
                var soMap = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance) { { so, copy } };
                CopyFields(so, copy, soMap);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            if (srcRoot == null)
            {
                Object copy = original.CloneAsset();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneStructure(srcRoot, map, true);
            root.name = srcRoot.name + "(Clone)";

            Transform rt = root.m_Transform, st = srcRoot.m_Transform;
            if (parent != null)
            {
                rt.SetParent(parent, false);
                if (position.HasValue)
                {
                    rt.position = position.Value;
                    rt.rotation = rotation.Value;
                }
                else if (worldSpace)
                {
                    rt.position = st.position;
                    rt.rotation = st.rotation;
                }
            }
            else if (position.HasValue)
            {
                rt.m_LocalPosition = position.Value;
                rt.m_LocalRotation = rotation.Value;
            }
            // else: the copy keeps the original's local position, rotation and scale

            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component sc && !(sc is Transform))
                    CopyComponent(sc, (Component)pair.Value, map);

            root.m_ActiveSelf = srcRoot.m_ActiveSelf;
            if (root.activeInHierarchy) Engine.Activate(root);

            return original is Component ? map[original] : root;
        }

        static GameObject CloneStructure(GameObject src, Dictionary<Object, Object> map, bool isRoot)
        {
            GameObject go = new GameObject(src.name, true);
            go.m_ActiveSelf = isRoot ? false : src.m_ActiveSelf;
            go.m_Layer = src.m_Layer;
            go.m_Tag = src.m_Tag;
            go.isStatic = src.isStatic;
            go.hideFlags = src.hideFlags;
            map[src] = go;
            map[src.m_Transform] = go.m_Transform;
            Transform t = go.m_Transform;
            t.m_LocalPosition = src.m_Transform.m_LocalPosition;
            t.m_LocalRotation = src.m_Transform.m_LocalRotation;
            t.m_LocalScale = src.m_Transform.m_LocalScale;
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                Component copy = Engine.CreateComponentInstance(c.GetType());
                copy.m_GameObject = go;
                go.m_Components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in src.m_Transform.m_Children)
            {
                if (child.m_Destroyed) continue;
                GameObject cc = CloneStructure(child.m_GameObject, map, false);
                Transform ct = cc.m_Transform;
                Engine.OnRootChanged(ct, false);
                ct.m_Parent = t;
                t.m_Children.Add(ct);
            }
            return go;
        }

        static void CopyComponent(Component src, Component dst, Dictionary<Object, Object> map)
        {
            if (src is Behaviour sb) ((Behaviour)dst).m_Enabled = sb.m_Enabled;
            dst.hideFlags = src.hideFlags;
            CopyFields(src, dst, map);
            dst.OnCloned(src);
        }

        static void CopyFields(Object src, Object dst, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in FieldsOf(src.GetType()))
            {
                object v = f.GetValue(src);
                object copy = CopyValue(v, f.FieldType, map, 0, IsEngineType(f.DeclaringType));
                if (copy == null && v == null && !IsEngineType(f.DeclaringType))
                {
                    // Unity's serializer has no null for strings, arrays, lists or plain classes
                    copy = EmptyValue(f.FieldType, 0);
                    if (copy == null) continue;
                }
                f.SetValue(dst, copy);
            }
        }

        static bool IsEngineType(Type t) => t.Assembly == s_EngineAssembly;

#pragma warning disable SYSLIB0050 // [NonSerialized] is what Unity's serializer reads too
        static bool IsNonSerialized(FieldInfo f) => (f.Attributes & FieldAttributes.NotSerialized) != 0;
#pragma warning restore SYSLIB0050

        /// <summary>The fields a copy carries: all of the engine's own component fields, and the
        /// serialized fields of scripts.</summary>
        static FieldInfo[] FieldsOf(Type type)
        {
            if (s_FieldCache.TryGetValue(type, out FieldInfo[] cached)) return cached;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour)
                                && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Flags))
                {
                    if (f.IsStatic || f.IsLiteral || IsNonSerialized(f)) continue;
                    if (IsEngineType(t))
                    {
                        if (f.IsInitOnly) continue;
                        list.Add(f);
                    }
                    else if (IsSerializedField(f)) list.Add(f);
                }
            }
            cached = list.ToArray();
            s_FieldCache[type] = cached;
            return cached;
        }

        static bool IsSerializedField(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || IsNonSerialized(f)) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            return IsSerializableType(f.FieldType, 0);
        }

        static bool IsSerializableType(Type t, int depth)
        {
            if (depth > 1) return false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && !IsList(t.GetElementType()) && IsSerializableType(t.GetElementType(), depth + 1);
            if (IsList(t))
            {
                Type e = t.GetGenericArguments()[0];
                return !e.IsArray && !IsList(e) && IsSerializableType(e, depth + 1);
            }
            return IsSerializableClass(t);
        }

        static bool IsSerializableClass(Type t)
        {
            if (s_SerializableCache.TryGetValue(t, out bool ok)) return ok;
            ok = false;
            if (IsEngineType(t) && t.IsValueType) ok = true;
            else if (!t.IsAbstract && !t.IsInterface && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t)
                     && t.IsDefined(typeof(SerializableAttribute), false) && t != typeof(decimal) && t != typeof(DateTime))
                ok = true;
            s_SerializableCache[t] = ok;
            return ok;
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static object EmptyValue(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (IsList(t)) return Activator.CreateInstance(t);
            if (!t.IsValueType && !typeof(Object).IsAssignableFrom(t) && (IsSerializableClass(t) || (IsEngineType(t) && t.IsDefined(typeof(SerializableAttribute), false))) && depth < 7)
                return NewInstance(t);
            return null;
        }

        static object NewInstance(Type t)
        {
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        static object CopyValue(object v, Type declared, Dictionary<Object, Object> map, int depth, bool engine)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (depth > 7) return engine ? v : null;
            if (v is Array arr)
            {
                if (arr.Rank != 1) return engine ? arr.Clone() : null;
                Array copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++)
                    copy.SetValue(CopyValue(arr.GetValue(i), t.GetElementType(), map, depth + 1, engine), i);
                return copy;
            }
            if (IsList(t))
            {
                IList src = (IList)v;
                IList copy = (IList)Activator.CreateInstance(t);
                Type e = t.GetGenericArguments()[0];
                foreach (object item in src) copy.Add(CopyValue(item, e, map, depth + 1, engine));
                return copy;
            }
            if (IsEngineType(t))
            {
                // engine values (Vector3, AnimationCurve ...) are copied whole
                return t.IsValueType ? v : s_MemberwiseClone.Invoke(v, null);
            }
            if (engine && !IsSerializableClass(t)) return v;  // engine-held objects are shared
            if (!IsSerializableClass(t)) return null;
            // a serializable class or struct of the game: copy its serialized fields
            object dst = t.IsValueType ? v : NewInstance(t);
            for (Type bt = t; bt != null && bt != typeof(object) && bt != typeof(ValueType); bt = bt.BaseType)
            {
                foreach (FieldInfo f in bt.GetFields(Flags))
                {
                    if (!IsSerializedField(f)) continue;
                    object fv = f.GetValue(v);
                    object fc = CopyValue(fv, f.FieldType, map, depth + 1, false);
                    if (fc == null && fv == null) fc = EmptyValue(f.FieldType, depth + 1);
                    f.SetValue(dst, fc);
                }
            }
            return dst;
        }
    }
}

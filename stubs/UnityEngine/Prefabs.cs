// Stand-in for the Unity engine: prefab assets in the resources folder. Unity keeps a prefab as
// an asset that lives outside every scene and is only ever cloned; here a prefab is a small JSON
// file (Name.prefab) that names the GameObject, its layer (a number, or a name of the project's
// layer settings), its components, the serialized field values that the game's code relies on,
// and its children:
//   { "name": "Mansion", "layer": 0, "tag": "Untagged",
//     "components": [ { "type": "BoxCollider", "size": [4, 2, 4] }, { "type": "BuildingMansion" } ],
//     "children": [ { "name": "Model" } ] }
// A field that holds an object of the prefab names it by its path from the prefab's root
// ({"ref": "Buttons/Ok"}, "" for the root): the GameObject, or its component of the field's type
// (or the one "component" names). A field that holds another asset names its path in the
// resources folder ({"asset": "GUI/Buttons/Row"}): that prefab, or its root's component.
// A field of a plain serializable class (e.g. an EventDelegate) is a JSON object of its fields; a
// list is a JSON array. A child that is an instance of another prefab names it ({"prefab":
// "GUI/Panels/Log"}): a copy of that prefab (an empty object when there is none) under its name.
// A material is named by its shader ({"shader": "Unlit/Transparent"}).
// A field that is itself named "type" is written "@type", as C# writes a keyword as a name.
// No art: a prefab placeholder holds no meshes or textures.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    internal static class Prefabs
    {
        internal static bool s_Building;

        internal static GameObject Load(string file)
        {
            using JsonDocument doc = JsonDocument.Parse(System.IO.File.ReadAllText(file),
                new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            bool outer = s_Building;
            s_Building = true;
            try
            {
                List<(Component, JsonElement)> fields = new List<(Component, JsonElement)>();
                GameObject root = Build(doc.RootElement, null, System.IO.Path.GetFileNameWithoutExtension(file), fields);
                // Fields are set once the whole hierarchy exists, so they can name any of its objects.
                foreach ((Component comp, JsonElement c) in fields)
                    foreach (JsonProperty f in c.EnumerateObject())
                        if (f.Name != "type") SetMember(comp, f.Name.TrimStart('@'), f.Value, root);
                return root;
            }
            finally
            {
                s_Building = outer;
            }
        }

        static GameObject Build(JsonElement e, Transform parent, string defaultName, List<(Component, JsonElement)> fields)
        {
            GameObject nested = e.TryGetProperty("prefab", out JsonElement path) ? Resources.Load(path.GetString()) as GameObject : null;
            if (nested == null && path.ValueKind == JsonValueKind.String) Debug.LogWarning("Prefab: no prefab at " + path.GetString());
            string name = e.TryGetProperty("name", out JsonElement n) ? n.GetString() : nested != null ? nested.name : defaultName;
            GameObject go = nested != null ? (GameObject)Object.Instantiate(nested) : new GameObject(name);
            go.name = name;
            if (parent != null) go.m_Transform.SetParent(parent, false);
            if (e.TryGetProperty("active", out JsonElement a)) go.m_ActiveSelf = a.GetBoolean();
            if (e.TryGetProperty("layer", out JsonElement l)) go.m_Layer = l.ValueKind == JsonValueKind.String ? LayerMask.NameToLayer(l.GetString()) : l.GetInt32();
            if (e.TryGetProperty("tag", out JsonElement t)) go.tag = t.GetString();
            if (e.TryGetProperty("position", out JsonElement p)) go.m_Transform.localPosition = (Vector3)Convert(p, typeof(Vector3), null);
            if (e.TryGetProperty("scale", out JsonElement s)) go.m_Transform.localScale = (Vector3)Convert(s, typeof(Vector3), null);
            if (e.TryGetProperty("components", out JsonElement comps))
            {
                foreach (JsonElement c in comps.EnumerateArray())
                {
                    string typeName = c.EnumerateObject().First(f => f.Name == "type").Value.GetString();
                    Type type = FindType(typeName);
                    if (type == null)
                    {
                        Debug.LogWarning("The referenced script (" + typeName + ") on this Behaviour is missing!");
                        continue;
                    }
                    Component comp = type == typeof(Transform) ? go.m_Transform : go.GetComponent(type) ?? go.AddComponent(type);
                    fields.Add((comp, c));
                }
            }
            if (e.TryGetProperty("children", out JsonElement children))
                foreach (JsonElement child in children.EnumerateArray())
                    Build(child, go.m_Transform, "GameObject", fields);
            return go;
        }

        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        static Type FindType(string name)
        {
            if (s_Types.TryGetValue(name, out Type cached)) return cached;
            Type found = null;
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                found = asm.GetType(name) ?? asm.GetType("UnityEngine." + name);
                if (found != null && typeof(Component).IsAssignableFrom(found)) break;
                found = null;
            }
            s_Types[name] = found;
            return found;
        }

        static void SetMember(object target, string name, JsonElement value, GameObject root)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                FieldInfo f = t.GetField(name, flags);
                if (f != null) { f.SetValue(target, Convert(value, f.FieldType, root)); return; }
                PropertyInfo p = t.GetProperty(name, flags);
                if (p != null && p.CanWrite) { p.SetValue(target, Convert(value, p.PropertyType, root)); return; }
            }
            Debug.LogWarning("Prefab: " + target.GetType().Name + " has no member " + name);
        }

        static object Convert(JsonElement v, Type type, GameObject root)
        {
            if (v.ValueKind == JsonValueKind.Object && v.TryGetProperty("ref", out JsonElement path))
            {
                Transform at = root.m_Transform.Find(path.GetString());
                if (at == null) { Debug.LogWarning("Prefab " + root.name + ": no object at " + path.GetString()); return null; }
                if (type == typeof(GameObject)) return at.gameObject;
                if (v.TryGetProperty("component", out JsonElement named)) return at.GetComponent(FindType(named.GetString()));
                return type == typeof(Transform) ? at : at.GetComponent(type);
            }
            if (v.ValueKind == JsonValueKind.Object && v.TryGetProperty("asset", out JsonElement asset))
            {
                Object loaded = Resources.Load(asset.GetString());
                if (loaded == null) { Debug.LogWarning("Prefab " + root.name + ": no asset at " + asset.GetString()); return null; }
                GameObject go = loaded as GameObject;
                if (go == null || type == typeof(GameObject) || type == typeof(Object)) return loaded;
                return type == typeof(Transform) ? go.transform : go.GetComponent(type);
            }
            if (v.ValueKind == JsonValueKind.Object && type == typeof(Material) && v.TryGetProperty("shader", out JsonElement shader))
                return new Material(Shader.Find(shader.GetString()));
            if (v.ValueKind == JsonValueKind.Object && !typeof(Object).IsAssignableFrom(type))
            {
                object value = Activator.CreateInstance(type, true);
                foreach (JsonProperty f in v.EnumerateObject()) SetMember(value, f.Name, f.Value, root);
                return value;
            }
            if (v.ValueKind == JsonValueKind.Array && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                System.Collections.IList list = (System.Collections.IList)Activator.CreateInstance(type);
                foreach (JsonElement x in v.EnumerateArray()) list.Add(Convert(x, type.GetGenericArguments()[0], root));
                return list;
            }
            if (type == typeof(string)) return v.ValueKind == JsonValueKind.Null ? null : v.ToString();
            if (type == typeof(bool)) return v.GetBoolean();
            if (type.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString(), true) : Enum.ToObject(type, v.GetInt32());
            if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4) || type == typeof(Color))
            {
                float[] c = new float[4];
                int i = 0;
                foreach (JsonElement x in v.EnumerateArray()) if (i < 4) c[i++] = x.GetSingle();
                if (type == typeof(Vector2)) return new Vector2(c[0], c[1]);
                if (type == typeof(Vector3)) return new Vector3(c[0], c[1], c[2]);
                if (type == typeof(Vector4)) return new Vector4(c[0], c[1], c[2], c[3]);
                return new Color(c[0], c[1], c[2], i > 3 ? c[3] : 1f);
            }
            if (type.IsArray && v.ValueKind == JsonValueKind.Array)
            {
                List<object> items = new List<object>();
                foreach (JsonElement x in v.EnumerateArray()) items.Add(Convert(x, type.GetElementType(), root));
                Array arr = Array.CreateInstance(type.GetElementType(), items.Count);
                for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                return arr;
            }
            return System.Convert.ChangeType(v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText(), type, CultureInfo.InvariantCulture);
        }
    }
}

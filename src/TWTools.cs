using System;
using UnityEngine;

public static class TWTools
{
    /// <summary>
    ///   <para>A custom version of GameObject.SetActive method.</para>
    /// </summary>
    /// <param name="go">Target game object.</param>
    /// <param name="state">Target game object's activate state.</param>
    public static void SetActiveSelf(GameObject go, bool state)
    {
        go.SetActive(state);
    }
    
    /// <summary>
    /// Turns t on, then recurses into the children only if none of them is active. If any child is
    /// already active, all children are left as they are.
    /// </summary>
    private static void ActiveRecursively(Transform t)
    {
        TWTools.SetActiveSelf(t.gameObject, true);
        for (int i = 0, count = t.childCount; i < count; i++)
        {
            Transform child = t.GetChild(i);
            if (child.gameObject.activeSelf)
            {
                return;
            }
        }
        for (int i = 0, count = t.childCount; i < count; i++)
        {
            Transform child = t.GetChild(i);
            TWTools.ActiveRecursively(child);
        }
    }
    
    /// <summary>
    /// Only t itself is switched off. Its children keep their own activeSelf but are inactive in
    /// the hierarchy through t.
    /// </summary>
    private static void DeactiveRecursively(Transform t)
    {
        TWTools.SetActiveSelf(t.gameObject, false);
    }
    
    /// <summary>
    ///   <para>Custom version of gameobject.SetActiveRecursively. Use as TWTools.SetActive().</para>
    /// </summary>
    /// <param name="go">Game object to alter.</param>
    /// <param name="state">State of a game object.</param>
    public static void SetActive(GameObject go, bool state)
    {
        if (state)
        {
            TWTools.ActiveRecursively(go.transform);
        }
        else
        {
            TWTools.DeactiveRecursively(go.transform);
        }
    }

    /// <summary>
    ///   <para>Creates a child game object and return it.</para>
    /// </summary>
    /// <param name="parentGameObject">Game object to parent child to.</param>
    public static GameObject AddChild(GameObject parentGameObject)
    {
        // The local transform is reset so the child sits at the parent's origin and takes the
        // parent's layer. With a null parent the object stays at the scene root.
        GameObject child = new GameObject();
        if (parentGameObject != null)
        {
            Transform t = child.transform;
            t.parent = parentGameObject.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            child.layer = parentGameObject.layer;
        }
        return child;
    }

    /// <summary>
    ///   <para>Adds a child with Instantiate call.</para>
    /// </summary>
    /// <param name="parentGameObject">Parent target.</param>
    /// <param name="prefab">GameObject to copy.</param>
    public static GameObject AddChild(GameObject parentGameObject, GameObject prefab)
    {
        // When a parent is given, the prefab's own local position, rotation and scale are
        // overwritten with zero, identity and one.
        GameObject child = UnityEngine.Object.Instantiate<GameObject>(prefab);
        if (child != null)
        {
            if (parentGameObject != null)
            {
                Transform t = child.transform;
                t.parent = parentGameObject.transform;
                t.localPosition = Vector3.zero;
                t.localRotation = Quaternion.identity;
                t.localScale = Vector3.one;
                child.layer = parentGameObject.layer;
            }
        }
        return child;
    }

    /// <summary>
    ///   <para>Destroys the target object using the appropriate call, depending on whether this is editor time or run-time.</para>
    /// </summary>
    /// <param name="obj">Object to destroy.</param>
    public static void Destroy(UnityEngine.Object obj)
    {
        if (obj != null)
        {
            // Destroy is deferred to the end of the frame and is only allowed in play mode, so
            // edit mode needs DestroyImmediate.
            if (Application.isPlaying)
            {
                UnityEngine.Object.Destroy(obj);
            }
            else
            {
                UnityEngine.Object.DestroyImmediate(obj);
            }
        }
    }

    /// <summary>
    ///   <para>Use this method to destroy an object. The destroy type is determined automatically.</para>
    /// </summary>
    /// <param name="obj">Object to be destroyed.</param>
    public static void DestroyImmediate(UnityEngine.Object obj)
    {
        if (obj != null)
        {
            // This checks isEditor, not isPlaying, so play mode inside the Editor still destroys
            // at once.
            if (Application.isEditor)
            {
                UnityEngine.Object.DestroyImmediate(obj);
            }
            else
            {
                UnityEngine.Object.Destroy(obj);
            }
        }
    }
}

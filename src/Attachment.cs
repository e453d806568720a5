/*
 * Binds this object's mesh to the skeleton of the `target` character. `Attach` runs its work at
 * most once, guarded by `m_Attached`, and picks one of two paths. For a plain mesh, the object is
 * re-parented onto the target bone whose name matches its current parent's name. For a skinned
 * mesh, its bone array is remapped by name onto each target skinned renderer, `parent` is moved
 * under that renderer, and particle systems are moved onto matching bones. Moved particles are
 * tracked so `RemoveAttachedParticles` can destroy them, which also happens before each skinned
 * attach.
 */
using UnityEngine;
using System.Collections.Generic;

public class Attachment : MonoBehaviour {

    /// <summary>
    /// Character whose skinned renderers supply the bones; `Attach` does nothing while this is
    /// null.
    /// </summary>
    public GameObject target;
    /// <summary>
    /// Transform moved under the target renderer; when unset, the skinned path falls back to this
    /// object's own parent.
    /// </summary>
    public Transform parent;
    public bool startOnInitialize;

    /// <summary>
    /// Set after either path returns, even if the skinned path logged failures, so later `Attach`
    /// calls do nothing.
    /// </summary>
    bool m_Attached;
    List<Transform> m_AttachedParticles = new List<Transform>();

    void Start()
    {
        if (startOnInitialize)
            Attach();
    }

    public bool IsAttached()
    {
        return m_Attached;
    }

    public void Attach()
    {
        if (m_Attached)
            return;

        if (target == null)
            return;

        // Whether this object has a `SkinnedMeshRenderer` decides the path.
        if (GetComponent<SkinnedMeshRenderer>() == null)
            AttackStaticMesh();
        else
            AttachSkinnedMesh();

        m_Attached = true;
    }

    void AttackStaticMesh()
    {
        SkinnedMeshRenderer modelRenderer = target.GetComponentInChildren<SkinnedMeshRenderer>();
        MeshRenderer attachedRenderer = gameObject.GetComponent<MeshRenderer>();

        // There is no break, so when several bones share the name, the last match wins; the zeroed
        // local position then puts the mesh on that bone's origin.
        foreach (var bone in modelRenderer.bones)
        {
            if (bone.name == attachedRenderer.transform.parent.name)
                attachedRenderer.transform.parent = bone;
        }
        attachedRenderer.transform.localPosition = Vector3.zero;
    }

    void AttachSkinnedMesh()
    {
        SkinnedMeshRenderer attachedRenderer = GetComponent<SkinnedMeshRenderer>();

        if (attachedRenderer == null)
            return;

        if (parent == null)
            parent = transform.parent;

        if (parent == null)
        {
            Debug.LogError("Attachment doesn't have parent", this);
            return;
        }

        // Destroys particles from an earlier attach before new ones are tracked.
        RemoveAttachedParticles();

        bool success = false;
        Transform model = target.transform;
        var modelRenderers = target.GetComponentsInChildren<SkinnedMeshRenderer>();

        foreach( var modelRenderer in modelRenderers )
        {
            if (modelRenderer.name.Contains("Plane001"))
                continue;

            // Keyed by GameObject name with ordinal comparison; when names are duplicated, the
            // later bone replaces the earlier one.
            var modelBoneDictionary = new Dictionary<string, Transform>(System.StringComparer.Ordinal);
            foreach (var modelBone in modelRenderer.bones)
                modelBoneDictionary[modelBone.gameObject.name] = modelBone;

            // Filled slot for slot with the attached renderer's bones, so skin weights keep their
            // indices: if attached bone 2 is named X, slot 2 gets the target's bone X.
            var bones = new Transform[attachedRenderer.bones.Length];

            success = true;
            for (int i = 0; i < attachedRenderer.bones.Length; ++i)
            {
                var attachedBone = attachedRenderer.bones[i];
                // Bones not used by this renderer are searched for under the target by name, and
                // any hit is cached so later root and particle lookups find it.
                if (!modelBoneDictionary.TryGetValue(attachedBone.name, out bones[i]))
                {
                    //did not find bone , are they rooted elsewhere ?
                    Transform childBone = model.FindChildByName(attachedBone.name);
                    if(childBone)
                    {
                        modelBoneDictionary[attachedBone.name] = childBone;
                        bones[i] = childBone;
                    }
                    else
                        success = false;
                }
            }
            // Any missing bone skips only this target renderer; the loop still tries the others.
            if (!success)
            {
                Debug.LogError("Failure attaching skinned renderer", modelRenderer);
                continue;
            }

            Transform modelRootBone;
            // If no match is found, the original root bone is kept.
            if (modelBoneDictionary.TryGetValue(attachedRenderer.rootBone.name, out modelRootBone))
            {
                attachedRenderer.rootBone = modelRootBone;
            }

            parent.parent = modelRenderer.transform;
            parent.localPosition = Vector3.zero;
            parent.localRotation = Quaternion.identity;

            foreach (var p in parent.GetComponentsInChildren<ParticleSystem>())
            {
                Transform t = p.transform;
                Transform modelParent;
                // A particle whose parent's name matches a bone moves onto that bone. Its local
                // pose is saved and restored because setting `parent` keeps the world pose
                // instead.
                if (modelBoneDictionary.TryGetValue(t.parent.name, out modelParent))
                {
                    Vector3 localPos = t.localPosition;
                    Quaternion localRot = t.localRotation;

                    t.parent = modelParent;

                    t.localPosition = localPos;
                    t.localRotation = localRot;

                    m_AttachedParticles.Add(t);
                }
            }

            // Each successful target renderer overwrites the bone array, so the last one that
            // succeeds is the one that sticks.
            attachedRenderer.bones = bones;
            success = true;
        }
    }

    public void RemoveAttachedParticles()
    {
        if (m_AttachedParticles == null)
            return;
        
        for (int i = 0; i < m_AttachedParticles.Count; ++i)
        {
            Transform t = m_AttachedParticles[i];
            // Entries destroyed elsewhere compare equal to null and are skipped.
            if (t != null)
            {
                Object.Destroy(t.gameObject);
            }
        }
       m_AttachedParticles.Clear();
    }
}

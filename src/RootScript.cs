using UnityEngine;

/// <summary>
/// Marks the root bone of a model. Defensive buildings reset it when they are shown and freeze its
/// animation when hidden; MeshMerger moves the children of merged renderers under it.
/// </summary>
public class RootScript : MonoBehaviour
{
}

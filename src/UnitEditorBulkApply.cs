/*
 * Inspector flags choosing whether position, scale and rotation get reset.
 */
using UnityEngine;

public class UnitEditorBulkApply : MonoBehaviour, ICheckForUnsafeChanges
{
    public bool resetPosition = true;

    public bool resetScale = true;

    public bool resetRotation = true;
}

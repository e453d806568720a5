// Stands in for NGUI's UIDragDropContainer: a place a UIDragDropItem can be dropped on; the item
// becomes a child of reparentTarget (the container itself when none is set).
using UnityEngine;

public class UIDragDropContainer : MonoBehaviour
{
	public Transform reparentTarget;

	protected virtual void Start ()
	{
		if (reparentTarget == null) reparentTarget = transform;
	}
}

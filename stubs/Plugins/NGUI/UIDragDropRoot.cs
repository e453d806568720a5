// Stands in for NGUI's UIDragDropRoot: while enabled, dragged UIDragDropItems sit under it.
using UnityEngine;

public class UIDragDropRoot : MonoBehaviour
{
	static public Transform root;

	void OnEnable () { root = transform; }
	void OnDisable () { if (root == transform) root = null; }
}

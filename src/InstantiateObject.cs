/*
 * On Awake, clones m_Object as a sibling under the same parent with identity local position,
 * rotation and scale; without m_Object it does nothing.
 */
using System;
using UnityEngine;

public class InstantiateObject : MonoBehaviour
{
	public GameObject m_Object;

	public InstantiateObject()
	{
	}

	private void Awake()
	{
		if (!this.m_Object)
		{
			return;
		}
		GameObject gameObject = UnityEngine.Object.Instantiate(this.m_Object);
		gameObject.transform.parent = base.transform.parent;
		gameObject.transform.localPosition = Vector3.zero;
		gameObject.transform.localRotation = Quaternion.identity;
		gameObject.transform.localScale = Vector3.one;
	}
}

using System;
using UnityEngine;

public class ObjectEventBase : MonoBehaviour
{
	public GameObject Parent;

	public bool BoundToParent;

	public ObjectEventBase(GameObject parent, bool isParentBind = true)
	{
		this.Parent = parent;
		this.BoundToParent = isParentBind;
	}

	public virtual void Do(UnityEngine.Object obj)
	{
	}
}

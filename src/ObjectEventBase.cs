/*
 * Base component for effects on an object. Do does nothing here and is meant to be overridden;
 * Parent and BoundToParent are available to subclasses.
 */
using System;
using UnityEngine;

public class ObjectEventBase : MonoBehaviour
{
	public GameObject Parent;

	public bool BoundToParent;

	// Components made by AddComponent come through here; Parent is set afterwards.
	public ObjectEventBase()
	{
	}

	/// <summary>
	/// Only direct construction reaches this overload.
	/// </summary>
	public ObjectEventBase(GameObject parent, bool isParentBind = true)
	{
		this.Parent = parent;
		this.BoundToParent = isParentBind;
	}

	public virtual void Do(UnityEngine.Object obj)
	{
	}
}

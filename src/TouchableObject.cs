using System;
using UnityEngine;

/// <summary>
/// Base of objects in the world that react to touches. TouchManager sends the touched object the
/// OnPress and OnRelease messages; they raise onPress and onRelease with the object.
/// </summary>
public class TouchableObject : MonoBehaviour
{
	public Action<TouchableObject> onPress;
	public Action<TouchableObject> onRelease;

	private Transform mCachedTransform;
	private GameObject mCachedGameObject;
	private Collider mCachedCollider;

	public Transform cachedTransform
	{
		get
		{
			if (mCachedTransform == null)
			{
				mCachedTransform = transform;
			}
			return mCachedTransform;
		}
	}

	public GameObject cachedGameObject
	{
		get
		{
			if (mCachedGameObject == null)
			{
				mCachedGameObject = gameObject;
			}
			return mCachedGameObject;
		}
	}

	public Collider cachedCollider
	{
		get
		{
			if (mCachedCollider == null)
			{
				mCachedCollider = GetComponent<Collider>();
			}
			return mCachedCollider;
		}
	}

	public virtual void Start()
	{
		mCachedTransform = transform;
		mCachedGameObject = gameObject;
		mCachedCollider = GetComponent<Collider>();
	}

	public virtual void OnDestroy()
	{
		onPress = null;
		onRelease = null;
	}

	public virtual void OnPress()
	{
		if (onPress != null)
		{
			onPress(this);
		}
	}

	public virtual void OnRelease()
	{
		if (onRelease != null)
		{
			onRelease(this);
		}
	}
}

using System;
using UnityEngine;

/// <summary>
/// Base of the detectors that live once per game: it holds the detection callback, decides which
/// component may become the instance, and tears the object down on shutdown.
/// </summary>
public abstract class SingletonBehaviour : MonoBehaviour
{
	/// <summary>
	/// Called when the detector finds what it looks for.
	/// </summary>
	protected Action actionForDetection;

	/// <summary>
	/// When set, the detector shuts down after reporting once; otherwise only its callback is
	/// cleared.
	/// </summary>
	public bool dispose = true;

	/// <summary>
	/// Accepts this component as the instance when there is none yet (or it is already this one):
	/// the object gets the given name and survives scene loads. A second component destroys itself
	/// and is refused.
	/// </summary>
	protected bool __nd12db43d5e9c604e526fcef0(SingletonBehaviour current, string objectName)
	{
		if (current != null && current != this)
		{
			Destroy(this);
			return false;
		}
		if (!string.IsNullOrEmpty(objectName))
		{
			gameObject.name = objectName;
		}
		ToolKit.DontDestroyOnLoad(gameObject);
		return true;
	}

	protected virtual void ClearCallback()
	{
		actionForDetection = null;
	}

	/// <summary>
	/// Drops the callback and destroys the detector's object.
	/// </summary>
	protected virtual void Shutdown()
	{
		ClearCallback();
		Destroy(gameObject);
	}
}

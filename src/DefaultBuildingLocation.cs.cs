/*
 * Keeps a static registry of scene markers, each tagged with a building type, so other code can
 * ask for the default placement of a building of that type. Markers add themselves in Awake and
 * remove themselves in OnDestroy. Each lookup scans the list in registration order and returns
 * data from the first live marker whose type matches. When checkTutorials is true and a
 * TutorialsManager exists that reports no main tutorials left, every lookup returns its miss value
 * instead: zero vector, identity or false.
 */
using UnityEngine;
using System.Collections.Generic;

public class DefaultBuildingLocation : MonoBehaviour
{
	/// <summary>
	/// Shared by all markers and created lazily. It stays null until the first Awake or removal,
	/// and the getters treat null as having no markers.
	/// </summary>
	protected static List<DefaultBuildingLocation> allInstances;
	
	public eBuildingType BuildingType;
	
	protected static void AddInstance(DefaultBuildingLocation a)
	{
		if(allInstances == null)
		{
			allInstances = new List<DefaultBuildingLocation>();
		}
		
		// Registering the same marker twice still leaves only one entry.
		if(allInstances.Contains(a))
			return;
		allInstances.Add(a);
	}
	
	protected static void RemoveInstance(DefaultBuildingLocation a)
	{
		if(allInstances == null)
		{
			allInstances = new List<DefaultBuildingLocation>();
		}
		
		if(!allInstances.Contains(a))
			return;
		allInstances.Remove(a);
	}
	
	public static Vector3 GetDefaultPositionFor(eBuildingType a,bool checkTutorials=true)
	{
		if(allInstances == null)
			return Vector3.zero;
		
		if(TutorialsManager.Instance!=null)
		{
			if(checkTutorials && !TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
			{
				return Vector3.zero;
			}
		}
		
		for(int i=0;i<allInstances.Count;i++)
		{
			DefaultBuildingLocation d = allInstances[i];
			if(d != null)
			{
				// Unity's overloaded null check skips destroyed markers that are still in the
				// list.
				if(d.transform!=null && d.BuildingType == a)
					return d.transform.position;
			}
		}
		return Vector3.zero;
	}
	
	public static Quaternion GetDefaultRotationFor(eBuildingType a,bool checkTutorials=true)
	{
		if(allInstances == null)
			return Quaternion.identity;
		
		if(TutorialsManager.Instance!=null)
		{
			if(checkTutorials && !TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
			{
				return Quaternion.identity;
			}
		}
		
		for(int i=0;i<allInstances.Count;i++)
		{
			DefaultBuildingLocation d = allInstances[i];
			if(d != null)
			{
				if(d.transform!=null && d.BuildingType == a)
					return d.transform.rotation;
			}
		}
		return Quaternion.identity;
	}
	
	public static Vector3 GetDefaultScaleFor(eBuildingType a,bool checkTutorials=true)
	{
		// Zero is also the miss value here, so a missing marker looks the same to a caller as a
		// marker scaled to zero.
		if(allInstances == null)
			return Vector3.zero;
		
		if(TutorialsManager.Instance!=null)
		{
			if(checkTutorials && !TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
			{
				return Vector3.zero;
			}
		}
		
		for(int i=0;i<allInstances.Count;i++)
		{
			DefaultBuildingLocation d = allInstances[i];
			if(d != null)
			{
				if(d.transform!=null && d.BuildingType == a)
					return d.transform.localScale;
			}
		}
		return Vector3.zero;
	}
	
	/// <summary>
	/// Unlike the single-value getters, this one reports success through its return value. On any
	/// miss it leaves the ref arguments untouched, so callers keep whatever values they passed in.
	/// </summary>
	public static bool GetDefaultTransformFor(eBuildingType a,ref Vector3 pos,ref Quaternion rot,ref Vector3 scale,bool checkTutorials=true)
	{
		if(allInstances == null)
			return false;
		
		if(TutorialsManager.Instance!=null)
		{
			if(checkTutorials && !TutorialsManager.Instance.AnyMainTutorialsLeftToDo())
			{
				return false;
			}
		}
		
		for(int i=0;i<allInstances.Count;i++)
		{
			DefaultBuildingLocation d = allInstances[i];
			if(d != null)
			{
				if(d.BuildingType == a)
				{
					Transform t = d.transform;
					pos = t.position;
					// Only the position goes through ToolKit.DropToGround before being handed out;
					// rotation and scale are copied from the marker unchanged.
					ToolKit.DropToGround(ref pos, 100f, 0.025f);
					rot = t.rotation;
					scale = t.localScale;
					return true;
				}
			}
		}
		return false;
	}
	
	void Awake()
	{
		DefaultBuildingLocation.AddInstance(this);
	}
	
	void OnDestroy()
	{
		DefaultBuildingLocation.RemoveInstance(this);
	}
}

/*
 * Keeps one persistent instance per manager: subclasses call TryRegisterSingleton with the current
 * instance and required object name, which destroys duplicates or bad hosts and otherwise survives
 * scene loads; OnShutdown runs on disable, quit, or non-persisting level load.
 */
using System;
using UnityEngine;

[AddComponentMenu( "" )]
internal abstract class PersistentManager : MonoBehaviour
{
	protected Action callback;
	
	public bool autoStart = true;
	public bool persistAcrossLevels = true;
	

	protected abstract void OnShutdown();


	protected virtual bool IsValidHost( string expectedName )
	{
		// Two components means only the Transform and this manager, with no children.
		if( name == expectedName && GetComponentsInChildren<Component>().Length == 2 && transform.childCount == 0 )
		{
			return true;
		}

		return false;
	}


	protected virtual bool TryRegisterSingleton( PersistentManager existing, string expectedName )
	{
		if( existing != null )
		{
			Destroy( gameObject );

			return false;
		}

		if( !IsValidHost( expectedName ) )
		{
			Destroy( gameObject );

			return false;
		}

		DontDestroyOnLoad( gameObject );

		return true;
	}
	
	
	void OnDisable()
	{
		OnShutdown();
	}


	void OnApplicationQuit()
	{
		DestroySelf();
	}
	
	
	void OnLevelWasLoaded( int level )
	{
		if( !persistAcrossLevels )
		{
			DestroySelf();
		}
			
	}


	protected virtual void DestroySelf()
	{
		OnShutdown();
			
		Destroy( gameObject );
	}
}

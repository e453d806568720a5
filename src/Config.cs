/*
 * Static build settings. The store is worked out from the bundle identifier, and the development
 * flag and push sender id follow NetworkManager's server switches.
 */
using UnityEngine;

public class Config : MonoBehaviour
{
	/// <summary>
	/// NONE marks "not yet resolved". An unknown bundle id leaves it at NONE, so the comparison
	/// runs again on every call.
	/// </summary>
	private static StoreType storeType = StoreType.NONE;
	
	internal static StoreType GetStoreType()
	{
		if (storeType == StoreType.NONE)
		{
			if (Application.bundleIdentifier == "com.ea.android.raidsofglory.rowsamsung")
			{
				storeType = StoreType.Samsung_Store;
			}
			else if (Application.bundleIdentifier == "com.ri.raidsofglory"
			         || 		Application.bundleIdentifier == "com.ng.android.devsofglory.google"
			         || 		Application.bundleIdentifier == "com.selvatia.gopdev")
			{
				storeType = StoreType.Google_Play_Store;
			}
		}
		
		return storeType;
	}
	
	internal static bool IsDevelopmentBuild()
	{
		if (NetworkManager.UseDevServer || NetworkManager.UseStagingServer)
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Only the dev server flag chooses the dev id, so staging gets the normal id.
	/// </summary>
	internal static string GetPushSenderId()
	{
		if (NetworkManager.UseDevServer)
		{
			return "YOUR_DEV_PUSH_SENDER_ID";
		}
		
		return "YOUR_PUSH_SENDER_ID";
	}
}

/*
 * FetchAvatar hides the avatar, asks Facebook for a profile image and shows the avatar when the
 * image arrives; non-numeric names are Base64-decoded first. True means the request was sent;
 * false means an empty name, an invalid session or a null avatar.
 */
using UnityEngine;
using Prime31;

public class FacebookHandler : MonoBehaviour
{
    internal static bool FetchAvatar(string persistentName, UITexture avatar)
    {
		if ( persistentName == string.Empty )
		{
			return false;
		}
		
		if (!FacebookCombo.isSessionValid())
		{
			return false;
		}

		if ( avatar == null )
		{
			return false;
		}
		
		if(!persistentName.IsNumber())
		{
			persistentName = NetworkManager.DecodeFromBase64(persistentName);
		}
		
		NGUITools.SetActive(avatar.cachedGameObject,false);
		
		Facebook.instance.fetchProfileImageForUserId(persistentName, (t2d) =>
		{
			if (t2d != null && avatar != null)
			{
				avatar.mainTexture = t2d;
				NGUITools.SetActive (avatar.cachedGameObject,true);
			}			
		});
		return true;
	}
}

/*
 * Clickable marker for a donated gang consumable. The handler sets worldObject and handler, then
 * calls SetDescription to build the localized message. OnClick plays a finish effect at the world
 * object, hides the icon and shows the message, and two seconds later asks the handler to hide the
 * marker.
 */
using UnityEngine;

public class GangConsumableIndicator : MonoBehaviour
{
	public UISprite icon;
	internal Transform worldObject;
	
	string description = string.Empty;
	
	Object deactivateParticle;
	string powerupType = string.Empty;
	internal GangConsumableIndicatorHandler handler;
	
	GameObject pendingEffect;
	
	internal void SetDescription( PowerupType _type , string _description )
	{
		if( deactivateParticle == null ) 
			deactivateParticle = ResourceManager.Load("Particles/ConsumableFinishedParticle");
		
		if( icon != null )
			icon.enabled = true;

		// The type name is localized first and then placed into the notification template as {X},
		// with the caller's text as {Y}.
		powerupType = Language.Get(_type.ToString().ToUpper(), "Text");
		description = Language.Get("NOTIFICATION_DONATION", "Notifications")
				.Replace("{X}", powerupType)
				.Replace("{Y}", _description);	
	}
	
	void OnClick()
	{
		// A previous effect is reactivated instead of being instantiated again.
		if( pendingEffect )
		{
			NGUITools.SetActive(pendingEffect,true);
		}
		else if(deactivateParticle && transform)
		{
			pendingEffect = Instantiate(deactivateParticle) as GameObject;
		}
		
		if(pendingEffect != null)
		{
			pendingEffect.transform.position = worldObject.position;
			pendingEffect.transform.localScale = Vector3.one;
			
			AudioManager.sharedInstance.PlaySound("SFX/consumable_finished", false);
			Invoke("RemoveEffect",2);
			
			if(icon != null)
				icon.enabled = false;
		}

		if( GUIManager.Instance )
			GUIManager.Instance.ShowImportantMessage(description);

	}
	
	void RemoveEffect()
	{
		handler.HideIcon();
	}
	
}

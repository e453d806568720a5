/*
 * Base class for analytics backends that plug into EventManager's static delegates. Awake
 * registers the component as the static instance and subscribes its methods, and OnDestroy removes
 * them, so a subclass that overrides either must call the base. Subclasses override Send, SendIAP,
 * SetUser and FBLogin. API and IAP events pass through a whitelist check before reaching them.
 */
using System;
using UnityEngine;

public class EventSender : MonoBehaviour, IEventSender
{
	static EventSender()
	{
	}

	public virtual void Awake()
	{
		// The most recently awakened sender replaces any earlier one as the static instance.
		EventSender.instance = this;
		this.Subscribe();
	}

	public virtual void OnDestroy()
	{
		this.Unsubscribe();
	}

	public void Subscribe()
	{
		// Each call appends another handler, so calling Subscribe twice without Unsubscribe makes
		// each event arrive twice.
		EventManager.onSendEvent = (EventManager.SendEvent)Delegate.Combine(EventManager.onSendEvent, new EventManager.SendEvent(this.Send));
		EventManager.onSendToAPIEvent = (EventManager.SendEvent)Delegate.Combine(EventManager.onSendToAPIEvent, new EventManager.SendEvent(this.SendToAPI));
		EventManager.onSendToIAPEvent = (EventManager.SendEvent)Delegate.Combine(EventManager.onSendToIAPEvent, new EventManager.SendEvent(this.SendToIAP));
		EventManager.onSendIAPEvent = (EventManager.SendEvent)Delegate.Combine(EventManager.onSendIAPEvent, new EventManager.SendEvent(this.SendIAP));
		EventManager.onSetUser = (EventManager.SetUser)Delegate.Combine(EventManager.onSetUser, new EventManager.SetUser(this.SetUser));
		EventManager.onFacebookLogin = (EventManager.FacebookLoginEvent)Delegate.Combine(EventManager.onFacebookLogin, new EventManager.FacebookLoginEvent(this.FBLogin));
	}

	public void Unsubscribe()
	{
		// Removal works with fresh delegate objects because delegates match on target and method.
		EventManager.onSendEvent = (EventManager.SendEvent)Delegate.Remove(EventManager.onSendEvent, new EventManager.SendEvent(this.Send));
		EventManager.onSendToAPIEvent = (EventManager.SendEvent)Delegate.Remove(EventManager.onSendToAPIEvent, new EventManager.SendEvent(this.SendToAPI));
		EventManager.onSendToIAPEvent = (EventManager.SendEvent)Delegate.Remove(EventManager.onSendToIAPEvent, new EventManager.SendEvent(this.SendToIAP));
		EventManager.onSendIAPEvent = (EventManager.SendEvent)Delegate.Remove(EventManager.onSendIAPEvent, new EventManager.SendEvent(this.SendIAP));
		EventManager.onSetUser = (EventManager.SetUser)Delegate.Remove(EventManager.onSetUser, new EventManager.SetUser(this.SetUser));
		EventManager.onFacebookLogin = (EventManager.FacebookLoginEvent)Delegate.Remove(EventManager.onFacebookLogin, new EventManager.FacebookLoginEvent(this.FBLogin));
	}

	public void SendToAPI(EMEvent eventData)
	{
		// GetType returns the runtime subclass, so each backend is checked against its own
		// whitelist entry.
		if (eventData != null && eventData.IsWhiteListedFor(base.GetType()))
		{
			this.Send(eventData);
		}
	}

	public void SendToIAP(EMEvent eventData)
	{
		if (eventData != null && eventData.IsWhiteListedFor(base.GetType()))
		{
			this.SendIAP(eventData);
		}
	}

	public virtual void Send(EMEvent eventData)
	{
	}

	public virtual void SendIAP(EMEvent eventData)
	{
	}

	public virtual void SetUser(string userID, string appName, string appVersion)
	{
	}

	public virtual void FBLogin(string fbID)
	{
	}

	public static EventSender instance;
}

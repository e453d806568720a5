/*
 * Acts as one persistent hub that turns gameplay calls into calls on static delegates, so
 * analytics senders can subscribe without holding a reference to the manager. Callers reach it
 * through Instance, then use AddEvent, AddAPIEvent, AddIAPEvent or the user, level, currency and
 * login methods. Each of these checks dontForwardEvents first and invokes its delegate only when
 * at least one handler is attached. Because the delegates are static, handlers stay attached even
 * if the instance is replaced.
 */
using System;
using System.Collections;
using UnityEngine;

public class EventManager : MonoBehaviour
{
	public delegate void SendEvent(EMEvent e);

	public delegate void SendIAPEvent(EMEvent e);

	public delegate void SetUser(string userID, string appName, string appVersion);

	public delegate void OnEvent();

	public delegate void RegisterAmountEvent(int amount);

	public delegate void RegisterCurrenciesEvent(int HC, int SC, int WC, int XP);

	public delegate void FacebookLoginEvent(string fbId);

	public int SessionCount
	{
		get
		{
			return this.sessionCount;
		}
		set
		{
			this.sessionCount = value;
		}
	}

	/// <summary>
	/// Resolves lazily. An existing component in the scene wins, and if several exist the first one
	/// found is used. Otherwise a prefab named EventManager is loaded from Resources and
	/// instantiated, and only if that fails is a bare GameObject created. A destroyed instance
	/// compares equal to null under Unity's overloaded ==, so the lookup runs again.
	/// </summary>
	public static EventManager Instance
	{
		get
		{
			if (EventManager.mInstance == null)
			{
				EventManager[] array = UnityEngine.Object.FindObjectsOfType<EventManager>();
				if (array != null && array.Length > 0)
				{
					EventManager.mInstance = array[0];
				}
				if (array == null || array.Length == 0)
				{
					GameObject gameObject = Resources.Load("EventManager") as GameObject;
					if (gameObject == null)
					{
						GameObject gameObject2 = new GameObject("EventManager");
						EventManager.mInstance = gameObject2.AddComponent<EventManager>();
					}
					else
					{
						GameObject gameObject3 = (GameObject)UnityEngine.Object.Instantiate(gameObject);
						gameObject3.name = "EventManager";
						EventManager.mInstance = gameObject3.GetComponent<EventManager>();
					}
				}
			}
			return EventManager.mInstance;
		}
	}

	public void SetUserID(string userID, string appName, string appVersion)
	{
		if (!this.dontForwardEvents && EventManager.onSetUser != null)
		{
			EventManager.onSetUser(userID, appName, appVersion);
		}
	}

	/// <summary>
	/// Core path for general events, where the other AddEvent overloads end up after building an
	/// EMEvent. A null event, or an empty onSendEvent list, is dropped silently.
	/// </summary>
	public void AddEvent(EMEvent e)
	{
		if (this.dontForwardEvents)
		{
			return;
		}
		if (e != null && EventManager.onSendEvent != null)
		{
			EventManager.onSendEvent(e);
		}
	}

	public void AddEvent(string eventType, Hashtable data)
	{
		EMEvent e = new EMEvent(eventType, data);
		this.AddEvent(e);
	}

	public void AddEvent(string domain, string eventType, string subEventType, Hashtable customParameters)
	{
		EMEvent e = new EMEvent(domain, eventType, subEventType, customParameters);
		this.AddEvent(e);
	}

	/// <summary>
	/// Goes to onSendToAPIEvent rather than onSendEvent. EventSender handlers on that list pass the
	/// event on only when it is whitelisted for the handler's type.
	/// </summary>
	public void AddAPIEvent(EMEvent e)
	{
		if (this.dontForwardEvents)
		{
			return;
		}
		if (e != null && EventManager.onSendToAPIEvent != null)
		{
			EventManager.onSendToAPIEvent(e);
		}
	}

	public void AddAPIEvent(string eventType, Hashtable data, Type[] ignoreWrappers, bool classAsClassName = false)
	{
		EMEvent e = new EMEvent(eventType, data, ignoreWrappers, classAsClassName);
		this.AddAPIEvent(e);
	}

	private void AddEvent(string domain, string eventType, string subEventType, Hashtable customParameters, Type[] ignoreWrappers, bool classAsClassName = false)
	{
		EMEvent e = new EMEvent(domain, eventType, subEventType, customParameters, ignoreWrappers, classAsClassName);
		this.AddEvent(e);
	}

	public void AddIAPEvent(EMEvent e)
	{
		if (this.dontForwardEvents)
		{
			return;
		}
		if (EventManager.onSendToIAPEvent != null)
		{
			EventManager.onSendToIAPEvent(e);
		}
	}

	public void ReachedLevel(int level)
	{
		if (this.dontForwardEvents)
		{
			return;
		}
		if (EventManager.onReachedLevel != null)
		{
			EventManager.onReachedLevel(level);
		}
	}

	public void RegisterCurrencies(int HC, int SC, int WC, int XP)
	{
		if (this.dontForwardEvents)
		{
			return;
		}
		if (EventManager.onRegisterCurrencies != null)
		{
			EventManager.onRegisterCurrencies(HC, SC, WC, XP);
		}
	}

	public void FacebookLogin(string fbId)
	{
		if (this.dontForwardEvents)
		{
			return;
		}
		if (EventManager.onFacebookLogin != null)
		{
			EventManager.onFacebookLogin(fbId);
		}
	}

	/// <summary>
	/// Keeps the hub alive across scene loads, so Instance keeps returning the same object.
	/// </summary>
	private void Awake()
	{
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
	}

	private int sessionCount;

	/// <summary>
	/// When true, every forwarding method returns before touching its delegate, which mutes all
	/// outgoing events.
	/// </summary>
	public bool dontForwardEvents;

	public static EventManager.SendEvent onSendEvent;

	public static EventManager.SendEvent onSendToAPIEvent;

	public static EventManager.SendEvent onSendToIAPEvent;

	public static EventManager.SendEvent onSendIAPEvent;

	public static EventManager.SetUser onSetUser;

	public static EventManager.OnEvent onSaveEvent;

	public static EventManager.RegisterAmountEvent onReachedLevel;

	public static EventManager.RegisterCurrenciesEvent onRegisterCurrencies;

	public static EventManager.FacebookLoginEvent onFacebookLogin;

	private static EventManager mInstance;
}

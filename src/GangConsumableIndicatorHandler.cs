/*
 * Shows and hides the gang donation marker over its object. The static pending state and lastID
 * outlive each instance, so a donation recorded before the handler exists is shown when Start
 * runs, and Refresh can redraw it. ShowIcon shows the marker only in the player's stronghold
 * outside replays, fetching it from GUIManager and linking it back to this handler. HideIcon
 * clears the pending state and releases the marker.
 */
using UnityEngine;

public class GangConsumableIndicatorHandler : MonoBehaviour
{
	/// <summary>
	/// Id of the last donation shown; a repeated id is ignored.
	/// </summary>
	public static string lastID = string.Empty;
	
	internal static GangConsumableIndicatorHandler instance = null;
	static bool pendingIndicator = false;
	static string pendingDescription = string.Empty;
	static PowerupType pendingType = PowerupType.LAST_ITEM;
	public float GCDonationIndicatorHeight = 5.5f;


	GameObject gc_donation_indicator = null;
	
	private Transform _cachedTransform;
	/// <summary>
	/// Lazily cached transform; the ! check also fetches it again if the cached component was
	/// destroyed.
	/// </summary>
	public Transform cachedTransform
	{
		get
		{
			if (!_cachedTransform)
			{
				_cachedTransform = transform;
			}
			return _cachedTransform;
		}
	}
	
	private GameObject _cachedGameObject;
	public GameObject cachedGameObject
	{
		get
		{
			if (!_cachedGameObject)
			{
				_cachedGameObject = gameObject;
			}
			return _cachedGameObject;
		}
	}

	// Use this for initialization
	void Start ()
	{
		// instance is assigned here, so other code sees null until Start has run.
		instance = this;
		
		if( pendingIndicator )
		{
			ShowIcon(pendingType , pendingDescription );
		}
	}
	
	void OnDestroy()
	{
		instance = null;
	}

	void ShowIcon( PowerupType _type , string _description , string _id )
	{
		if( _id == lastID )
			return;
		
		// Pending state and lastID are stored only when the marker was shown, so a refused show
		// can be retried with the same id.
		if(ShowIcon(_type , _description ))
		{
			lastID = _id;
			
			pendingDescription = _description;
			pendingType = _type;
			
			pendingIndicator = true;
		}
	}

	internal bool ShowIcon( PowerupType _type , string _description)
	{
		if (	GameManager.Instance == null  || GameManager.Instance.CurrentLevel == null || 
			    GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD ||
			    ReplayManager.Instance.IsReplaying() ) return false;
		
		if( gc_donation_indicator == null )
		{
			gc_donation_indicator = GUIManager.Instance.AddGCIndicator();
		}

		// GUIManager may return no marker, and then nothing is shown.
		if( gc_donation_indicator == null )
			return false;

		GangConsumableIndicator consumableIndicator = gc_donation_indicator.GetComponent<GangConsumableIndicator>();

		if( consumableIndicator != null )
		{
			consumableIndicator.worldObject = transform;
			consumableIndicator.handler = this;
			consumableIndicator.SetDescription(_type , _description );
		}

		if( gc_donation_indicator )
		{
			NGUITools.SetActive(gc_donation_indicator,true);
			TweenScale ts = null;
			ts = gc_donation_indicator.GetComponent<TweenScale>();
			if( ts == null )
			{
				ts = gc_donation_indicator.AddComponent<TweenScale>();
			}
			
			
			if( ts != null )
			{
				// The marker pulses between 0.85 and 1.25 scale, ping-ponging each second after a
				// random 0.5 to 1 s delay so markers do not beat in step.
				ts.from = new Vector3(0.85f,0.85f,0.85f);
				ts.to = new Vector3(1.25f,1.25f,1.25f);
				ts.duration = 1f;
				ts.style = UITweener.Style.PingPong;
				ts.method = UITweener.Method.Spring;
				ts.ResetToBeginning();
				ts.enabled = true;
				ts.delay = Random.Range(0.5f,1f);
			}				
		}

		// Returns true even when the marker has no GangConsumableIndicator component.
		return true;
	}
	
	
	/// <summary>
	/// Redraws the donation marker from the pending state: shown while a donation waits, hidden
	/// otherwise.
	/// </summary>
	internal void Refresh()
	{
		if( pendingIndicator )
			ShowIcon(pendingType , pendingDescription );
		else
			HideIcon();
	}
	
	internal void HideIcon()
	{
		// Unity's overloaded == reports a destroyed handler as null, for example when RemoveEffect
		// fires after destruction.
		if( this == null) return;
		
		// Cleared before the level check, so a pending donation is dropped even outside the
		// stronghold.
		pendingIndicator = false;
		
		if( GUIManager.Instance == null || GameManager.Instance == null  || GameManager.Instance.CurrentLevel == null || 
			    GameManager.Instance.CurrentLevel.LevelType != LevelType.PLAYER_STRONGHOLD ) return;
		
		GUIManager.Instance.HideGCIndicator();
		// Dropping the reference makes the next ShowIcon ask GUIManager for a marker again.
		gc_donation_indicator = null;
	}
	
	
	
	
}

/*
 * Shows the player's battle log. When the panel is enabled and a lighthouse exists, it requests
 * the list of attacks on this player and builds one row per attack under the scroll grid. Rows
 * from an earlier enable are destroyed first, and _listenerId stops a second list request from
 * starting while one is pending. Each row that has a replay button and an _id sends its own
 * replay-id request, and _replayListeners maps those request ids to the hidden buttons so each
 * reply can reveal the right one. OnDestroy cancels the pending requests and restores the HUD
 * buttons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BattlelogPanel : MonoBehaviour
{
	public UILabel _noAttacksOccurredLabel;
	public UIScrollView _battlesGrid;
	public GameObject _BattleLogItemObj;
	public GameObject _survivorResource;
	public DisplayRudder _rudderScript;
	
	/// <summary>
	/// Maps the request id of each pending replay-id lookup to the replay button it will reveal. An
	/// entry is removed once its reply arrives, and any that remain are cancelled in OnDestroy.
	/// </summary>
	private Dictionary<int,GameObject> _replayListeners = new Dictionary<int,GameObject>();
	private List<GameObject> _entries = new List<GameObject>();
	/// <summary>
	/// A value of -1 means no battle-list request is in flight; the callback resets it so the next
	/// enable can request again.
	/// </summary>
	private int _listenerId		= -1;
	
	private void OnEnable()
	{
		NGUITools.SetActive(_noAttacksOccurredLabel.gameObject, false);
		if ( _rudderScript )
		{
			_rudderScript.Init( _rudderScript.gameObject );
		}
		
		// Without a lighthouse no request is made and only the empty-log message shows; rows built
		// on an earlier enable are not destroyed on this path.
		if (!BuildingManager.Instance.HasLighthouse())
		{
			_noAttacksOccurredLabel.text = Language.Get("NO_BATTLES","Text");
			NGUITools.SetActive(_noAttacksOccurredLabel.gameObject, true);
			return;
		}
		
		foreach (GameObject entry in _entries)
		{
			Destroy(entry);
		}
		_entries.Clear();
		
		// Skips the request while an earlier one is still pending, so repeated enables don't stack
		// callbacks.
		if (-1 == _listenerId)
		{
			_listenerId = NetworkManager.Instance.BeginNetworkRequest( new NetworkRequest("/attack/" + GameManager.Instance.GetPlayerId() + "/all",null,
					delegate(string a){
						_listenerId = -1;
						var json = new JSONObject(a);
						var attacks = json.GetField("attacks");
						// If the reply has no attacks field, or the field is not a container with
						// a list, the grid stays empty and no message shows, because the label was
						// hidden above.
						if (attacks == null) return;
						if ( !attacks.isContainer ) return;
						if ( attacks.list == null ) return;
						List<JSONObject> attackslist = attacks.list;
						this.OnGetBattleLogSuccess(ref attackslist);
					}) );
		}
	}

	private void OnDestroy()
	{
		if ( NetworkManager.Instance )
		{
			NetworkManager.Instance.CancelNetworkRequest( _listenerId );
			foreach ( KeyValuePair<int,GameObject> entry in _replayListeners )
			{
				NetworkManager.Instance.CancelNetworkRequest( entry.Key );
			}
		}
		HUDElement.ShowAllHudButtons();
	}

	internal void OnGetBattleLogSuccess( ref List<JSONObject> response )
	{
		// Forces the grid's cell width; the rows are also positioned by hand below, 725 units
		// apart.
		_battlesGrid.GetComponent<UIGrid>().cellWidth = 700;
		int count = response.Count;
		// Drops mappings from any earlier fill; replies to those older requests then find no
		// button and do nothing.
		_replayListeners.Clear ();
		
		if ( 0 == count )
		{
			_rudderScript.SetActive( false );
			_noAttacksOccurredLabel.text = Language.Get("NO_BATTLES","Text");
			NGUITools.SetActive(_noAttacksOccurredLabel.gameObject, true);
			return;
		}
		
		NGUITools.SetActive(_noAttacksOccurredLabel.gameObject, false);
		
		for ( int i = 0; i < count; ++i )
		{
			JSONObject battle = response[i];
			var battleGo = (GameObject)Instantiate( _BattleLogItemObj );
			BattleLogItem item = battleGo.GetComponent<BattleLogItem>();
			
			if (battleGo != null)
			{
				if ( item._replayButton != null )
				{
					// should we have a replay button
					if (battle.HasField("_id"))
					{
						// The reply handler finds its button through NetworkManager.lastRequestId,
						// which has to equal the id returned here and stored by the Add below; a
						// reply with no matching key is ignored.
						int listenerId = NetworkManager.Instance.BeginNetworkRequest( new NetworkRequest("/replayid/" + battle["_id"].str,null,
						    delegate(string a){
						    	var json = new JSONObject(a);
								if (!json.HasField("replayId") || string.IsNullOrEmpty(json["replayId"].str)) return;
								int replayId = NetworkManager.Instance.lastRequestId;
								GameObject b = _replayListeners.ContainsKey(replayId) ? _replayListeners[replayId] : null;
								if ( null != b )
								{
									_replayListeners.Remove(replayId);
									var viewReplay = b.GetComponent<LoadReplay>();
									if ( null != viewReplay )
									{
										NGUITools.SetActive(b,true);
										b.transform.parent.GetComponent<Collider>().enabled = false;
										b.transform.parent.GetComponent<Collider>().enabled = true;
										viewReplay.ReplayId = json["replayId"].str;
									}
								}
						    }) );
						
						_replayListeners.Add( listenerId, item._replayButton );
					}
					// Every replay button starts hidden, and only a reply with a non-empty
					// replayId makes it visible.
					NGUITools.SetActive(item._replayButton,false);
				}
				_entries.Add (battleGo);
				battleGo.transform.parent = _battlesGrid.transform;
				// Row i sits at x = 725*i in the grid's local space, so the third row (i = 2)
				// lands at 1450 and the server order reads left to right.
				battleGo.transform.localPosition = new Vector3(725 * i,0,0); // place it in right order in the grid
				battleGo.transform.localScale = Vector3.one;
				
				if (battle.HasField("date"))
				{
					// The elapsed time is shown as whole hours from TotalHours plus the leftover
					// minutes: for example, 26 h 5 min gives {X}=26 and {Y}=5.
					TimeSpan timeSince = NetworkManager.GetCurrentUTCTime() - NetworkManager.UnixTimeStampToDateTime( battle.GetField("date").str );	
					int hours			= (int)timeSince.TotalHours;
					int minutes			= timeSince.Minutes;	
					item._attackTime.text = Language.Get("BATTLE_LOG_TIME","Text").Replace("{X}",hours.ToString()).Replace("{Y}",minutes.ToString());
				}
				else
				{
					item._attackTime.text = string.Empty;
				}
				
				if ( item._attackButton )
				{
					var revengeData = item._attackButton.GetComponent<RevengeDataContainer>();
					if ( null != revengeData )
					{
						string objId = GetObjStr( battle, "attacker" );
						revengeData.SetData( objId, GetObjStr( battle, "attackername" ), false, "Stronghold_Var_01" );
						// If the attacker id fails the check, the GameObject holding the revenge
						// data (the attack button's own object) is destroyed, so the row offers no
						// revenge attack.
						if ( !NetworkManager.IsAValidPlayerId( objId ) )
						{
							Debug.LogError( name + ": playerId '" + objId + "' is not valid object id!" );
							Destroy( revengeData.gameObject );
						}
					}
				}
						
				// The server's notoriety is negated for display: 12 shows as -12 in red, and -8
				// shows as 8 in green.
				int notoriety = GetInt( battle, "notoriety" ) *-1;
				int stars = GetInt( battle, "stars" );
				
				// Any star earned by the attacker marks the defence as lost; zero stars, including
				// a missing field, counts as a win.
				var didWeLose = stars >= 1;
				
				if ( item._notoriety )
				{
					item._notoriety.text = notoriety.ToString();
					item._notoriety.color = notoriety < 0 ? Color.red : Color.green;
				}
				
				int gold = GetInt( battle, "gold" );
				int rum = GetInt( battle, "rum" );
				// Positive amounts are shown with a minus sign in red; zero or less is shown as it
				// is, in white.
				if ( gold > 0 )
				{
					item._goldAmount.text = "-" + gold;
					item._goldAmount.color = Color.red;
				}
				else
				{
					item._goldAmount.text = gold.ToString();
					item._goldAmount.color = Color.white;
				}
				
				if ( rum > 0 )
				{
					item._rumAmount.text = "-" + rum;
					item._rumAmount.color = Color.red;
				}
				else
				{
					item._rumAmount.text = rum.ToString();
					item._rumAmount.color = Color.white;
				}
				
				item._level.text	= Language.Get("UI_LVL","Text").Replace("{X}",GetInt( battle, "attackerlevel" ).ToString());
				item._name.text		= GetObjStr( battle, "attackername" );
				item._percentage.text = Language.Get("UI_DESTROYED","Text").Replace("{X}",GetInt( battle, "percent" ) + "% ");
				item._result.text	= !didWeLose ? Language.Get("UI_YOU_WON","Text") : Language.Get("UI_YOU_LOST","Text");
				item._result.color	= !didWeLose ? Color.green : Color.red;
				
				item._percentage.color = !didWeLose ? Color.green : Color.red;
			}
		}
		_battlesGrid.GetComponent<UIScrollView>().ResetPosition();
		// The rudder is turned off both after the rows are filled and when the list is empty.
		_rudderScript.SetActive(false);
	}
	
	private string GetObjStr( JSONObject a_json, string a_key )
	{
		// A missing key returns an empty string instead of throwing.
		return a_json[a_key]!=null ? a_json[a_key].str : string.Empty;	
	}
	
	private int GetInt( JSONObject a_json, string a_key )
	{
		// A missing key returns 0; fractional numbers are truncated toward zero by the int cast.
		return a_json[a_key]!=null ? (int)a_json[a_key].n : 0;	
	}
}

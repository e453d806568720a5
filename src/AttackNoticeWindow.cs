/*
 * Builds the list of attacks made on the player's base from a list of JSON notices, with one
 * Attack_Item row per notice under the grid. Each row shows loot, attacker level and name,
 * percentage, stars, a won/lost line and a signed notoriety change. A running notoriety sum drives
 * the total row and the sad face. Rows whose notice has an "_id" start a replay-id request. The
 * request id is kept in _replayButtons so the response callback can show that row's replay button.
 * The close button posts an empty JSON object to the player's attack endpoint.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class AttackNoticeWindow : MonoBehaviour 
{
	/// <summary>
	/// Maps the id returned by BeginNetworkRequest to the hidden replay button of the row that made
	/// the request; cleared at the start of each Display call.
	/// </summary>
	private Dictionary<int, GameObject> _replayButtons = new Dictionary<int, GameObject>();
	private GameObject _closeButton;
	
	public UIGrid grid;
	
	//==================================[MonoBehaviour Inherited Methods]======================================== 

	private void Start () 
	{
		Transform t = 	transform.FindChild("CloseButton");	
		_closeButton = (t!=null)?t.gameObject:null;
		
		if(_closeButton)
		{
			// The click only sends the request; nothing here hides or destroys the window.
			UIEventListener.Get(_closeButton).onClick += (GameObject go) =>
            {
				var data = new JSONObject(JSONObject.Type.OBJECT);
				NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/attack/"+GameManager.Instance.GetPlayerId(), new System.Collections.Hashtable() { { "data", data.Print() }}));
			};
		}
	}
	
	//==================================[Public Methods]======================================== 
	
	internal void Display(List<JSONObject> attackNotice)
	{
		int totalCount = attackNotice.Count;
		// The total row is shown only when there are two or more notices, so a single attack never
		// shows a sum.
		bool multipleAttacks = attackNotice.Count>1;
		int totalNotorierty = 0;
		
		Transform t;
		_replayButtons.Clear();
		for(int i = 0; i < totalCount; i++)
		{
			JSONObject attackData = attackNotice[i];
			GameObject aGo = (GameObject)GameObject.Instantiate(Resources.Load("GUI/Buttons/Attack_Item"));
			if(aGo != null)
			{
				t = aGo.transform.FindChild("ReplayButton");
				GameObject rGo = (t!=null)?t.gameObject:null;
				
				if(rGo != null)
				{
					if( attackData.HasField("_id"))
					{
						// Get replay data and cache it for this widget
						int connId = NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/replayid/"+attackData["_id"].str, null, (string id) => {
							// Unity's overloaded equality makes this true once the window has been
							// destroyed, so a late response does nothing.
							if (this == null)
							{
								return;	
							}
							JSONObject replayIdData = new JSONObject(id);
							if(replayIdData != null)
							{
								if(replayIdData.HasField("replayId") && !string.IsNullOrEmpty(replayIdData["replayId"].str))
								{
									// The button is looked up under the manager's lastRequestId,
									// not under connId.
									int nextConnectionId = NetworkManager.Instance.lastRequestId;
									GameObject go = _replayButtons.ContainsKey(nextConnectionId)?_replayButtons[nextConnectionId]:null;
									if(go != null)
									{
										LoadReplay lrs = go.GetComponent<LoadReplay>();
										if(lrs != null)
										{
											NGUITools.SetActive(go, true);
											// Turning the parent's collider off and on again after
											// the button is activated.
											go.transform.parent.GetComponent<Collider>().enabled = false;
											go.transform.parent.GetComponent<Collider>().enabled = true;
											
											lrs.ReplayId = replayIdData["replayId"].str;
										}
									}
								}
							}
						}));
						
						// Registered after BeginNetworkRequest returns, so the button is in the
						// map only once the id is known.
						_replayButtons.Add(connId, rGo);
					}
					
					// Hide it until we have an ID
					NGUITools.SetActive(rGo, false);
				}
				aGo.transform.parent = grid.transform;
				aGo.transform.localPosition = Vector3.zero;
				aGo.transform.localScale = Vector3.one;
				
				SetText(aGo.transform, "Loot/GoldAmount", GetIntFromJson(attackData, "gold"));
				SetText(aGo.transform, "Loot/RumAmount", GetIntFromJson(attackData, "rum"));
				SetText(aGo.transform, "Level", Language.Get("UI_LVL","Text").Replace("{X}",GetIntFromJson(attackData, "attackerlevel").ToString()));
				SetText(aGo.transform, "Name", GetStrFromJson(attackData, "attackername"));
				
				// Missing fields read as 0, so a notice with no "percent" shows "0%".
				int ammount = GetIntFromJson(attackData, "percent");
				SetText(aGo.transform, "Result/Percentage", ammount + "%");
				
				// The server value is negated for display, e.g. notoriety 15 shows as -15 in red,
				// and -15 shows as 15 in green.
				int ammount1 = -1 * GetIntFromJson(attackData, "notoriety");
				totalNotorierty += ammount1;
				
				int stars = GetIntFromJson(attackData, "stars");
				// One or more stars marks the row as lost; zero stars shows a win and adds one
				// ATTACKS_DEFENDED mission stat.
				bool userLost = stars >= 1;
				
				t = aGo.transform.FindChild("Result/Notoriety");
				 
				if(t)
				{
					UILabel label = t.GetComponent<UILabel>();
					if( label )
					{
						label.text = ammount1.ToString();
						label.color = ammount1 < 0 ? Color.red : Color.green;
					}
				}
				
				if(userLost)
				{
					SetText(aGo.transform, "ResultText", Language.Get("UI_YOU_LOST","Text"));
				}
				else
				{
					SetText(aGo.transform, "ResultText", Language.Get("UI_YOU_WON","Text"));
				}
				
				t = aGo.transform.FindChild("Result/Stars/One");
				if(t.gameObject)
				{
					NGUITools.SetActive(t.gameObject, stars >= 1);
				}
				t = aGo.transform.FindChild("Result/Stars/Two");
				if(t.gameObject)
				{
					NGUITools.SetActive(t.gameObject, stars >= 2);
				}
				t = aGo.transform.FindChild("Result/Stars/Three");
				if(t.gameObject)
				{
					NGUITools.SetActive(t.gameObject, stars >= 3);
				}
				
				if(!userLost)
				{
					MissionManager.Instance.IncStat(MissionManager.StatsTypes.ATTACKS_DEFENDED, 1);
				}
			}
		}
		
		if(multipleAttacks)
		{
			t = transform.FindChild("Total/Value");
			if(t)
			{
				UILabel label = t.GetComponent<UILabel>();
				if( label )
				{
					label.text = totalNotorierty.ToString();
					label.color = totalNotorierty < 0 ? Color.red : Color.green;
				}
			}
		}
		t = transform.FindChild("Total");
		if(t)
		{	
			NGUITools.SetActive(t.gameObject, multipleAttacks);
		}
		
		t = transform.FindChild("TutorialGuy/SadFace");
		if(t)
		{	
			// The sad face follows the summed notoriety even when the total row itself is hidden.
			NGUITools.SetActive(t.gameObject, totalNotorierty < 0);
		}
	}

	//==================================[Private Methods]======================================== 

	private string GetStrFromJson(JSONObject data, string key)
	{
		// Returns an empty string when the key is absent.
		return data[key] != null ? data[key].str : string.Empty;
	}
	
	private int GetIntFromJson(JSONObject data, string key)
	{
		// The JSON number is cast to int, which truncates toward zero, e.g. 12.7 becomes 12 and
		// -3.9 becomes -3.
		return data[key] != null ? (int)data[key].n : 0;
	}
	
	private void SetText(Transform parent, string find, int text)
	{
		SetText(parent, find, text.ToString());
	}
	
	private void SetText(Transform parent, string find, string text)
	{
		// Does nothing when the child path or its UILabel is missing.
		Transform t = parent.FindChild(find);
		UILabel label = (t != null)?t.GetComponent<UILabel>():null;
		
		if(label)
		{
			label.text = text;	
		}
	}
}

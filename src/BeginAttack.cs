/*
 * Attack button for the enemy base currently being viewed. OnEnable re-arms the button and copies
 * the target id and name from the current level. OnClick runs local checks, blocks further clicks
 * and sends a begin-attack request. A result of 1 starts a coroutine that plays the raid intro,
 * switches the level to an enemy stronghold, and starts the battle HUD and replay recording; any
 * other reply shows an error and re-enables the button after one second.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BeginAttack : MonoBehaviour
{
	public string target	= string.Empty;
	public string playerName= string.Empty;
	/// <summary>
	/// Cleared when a request is sent so a double tap can't send two; only ReEnableAttackButton
	/// sets it back.
	/// </summary>
	public bool ClickEnabled = true;
	
	void OnEnable()
	{
		ReEnableAttackButton();
		if ( GameManager.Instance != null )
		{
			if ( GameManager.Instance.CurrentLevel != null )
			{
				target = GameManager.Instance.CurrentLevel.PlayerId;
				playerName = GameManager.Instance.CurrentLevel.PlayerName;
			}
		}
	}

	void OnClick()
	{
		if(!ClickEnabled)
		{
			return;
		}
		
		if (BuildingManager.Instance.IsBuildingBeingMoved())
		{
			return;
		}
				
		string errorMessage	= string.Empty;
		if ( !NetworkManager.AttacksEnabled )
		{
			errorMessage = Language.Get("ERROR_DISABLED","Errors");
			GUIManager.Instance.ShowImportantMessage(errorMessage);
			return;
		}
		
		bool lighthouseLevel2IsFound = false;
		// Any building instance that is a lighthouse at level 2 or above passes this check; if
		// none is found, the ERROR_ENEMY_NEEDS_LIGHTHOUSE message is shown.
		for (var i=0;i<Building.AllInstances.Count;++i)
		{
			if (Building.AllInstances[i] != null && Building.AllInstances[i].Data != null && Building.AllInstances[i].buildingType == eBuildingType.LIGHTHOUSE && Building.AllInstances[i].Data.Level >= 2)
			{
				lighthouseLevel2IsFound = true;
				break;
			}
		}
		
		if (!lighthouseLevel2IsFound)
		{		
			errorMessage = Language.Get("ERROR_ENEMY_NEEDS_LIGHTHOUSE","Errors");
			GUIManager.Instance.ShowImportantMessage(errorMessage);
			return;
		}
		
		//Check you got a lighthouse level 2 or higher
		if (BuildingManager.Instance.GetBuildingLevel(eBuildingType.LIGHTHOUSE) <= 1)
		{
			errorMessage = Language.Get("ERROR_NEEDS_LIGHTHOUSE","Errors");
			GUIManager.Instance.ShowImportantMessage(errorMessage);
			return;
		}
		
		if ( CardManager.BattleDeck.Count <= 0 )
		{
			errorMessage = Language.Get("ERROR_NEED_UNITS","Errors");
			// The message shows only if the lookup returned text; the click is rejected either
			// way.
			if ( errorMessage.Length > 0 )
			{
				GUIManager.Instance.ShowImportantMessage(errorMessage);
			}
			return;
		}
		
		if ( !NetworkManager.IsAValidPlayerId( target ) )
		{
			Debug.LogError(name + ": Target '" + target + "' is not valid object id!");
			return;
		}
		
		// Set only after every check passes, so a failed check leaves the button usable.
		ClickEnabled = false;
		
		JSONObject json		= new JSONObject(JSONObject.Type.OBJECT);
		json.AddField("target",target);
		// The key is a SHA of the player id, "vs" and the target id, sent together with the three
		// deck hashes from UnitManager.
		json.AddField("key",SecurityManager.SHA(GameManager.Instance.GetPlayerId()+"vs"+target));
		json.AddField("udh",UnitManager.deckHash);
		json.AddField("cdh",UnitManager.cardDeckHash);
		json.AddField("uudh",UnitManager.unlockedDeckHash);
		
		GameManager.Instance.dataLoadedSuccess = false;
		NetworkManager.Instance.BeginNetworkRequest( new NetworkRequest( "/beginattack/" + GameManager.Instance.GetPlayerId(),new Hashtable {{"data",json.Print(false)}},
			this.OnBeginAttackSuccess) );
	}
	
	private void OnBeginAttackSuccess(string response)
	{
		// Unity's overloaded == reports a destroyed component as null, so a reply that arrives
		// after this object is gone is dropped.
		if(this == null)
		{
			return;
		}
		if(string.IsNullOrEmpty(response))
		{
			// An empty reply re-enables clicks after one second without showing an error.
			Invoke ("ReEnableAttackButton",1f);
			return;
		}
		
		JSONObject json			= new JSONObject(response);
		// A missing result field counts as 0, which falls through to the immunity message.
		int result				= json.HasField("result") ? (int)json["result"].n : 0;
		if ( result == 1 )
		{			
			ListenForTroopsReplaced();
		}
		else
		{
			string errorMessage		= string.Empty;
			switch(result)
			{
				case -1:
					errorMessage = Language.Get("ERROR_NEEDS_LIGHTHOUSE","Errors");
					break;
				case -2:
					errorMessage = Language.Get("ERROR_ENEMY_NEEDS_LIGHTHOUSE","Errors");
					break;
				case -4:
					errorMessage = Language.Get("ONLINE_ERROR","Errors");
					break;
				// Codes -5, 0, -3 and any other unlisted code all show the immunity message.
				case -5://player is immune
				case 0:
				default:
					errorMessage = Language.Get("IMMUNITY_ERROR","Errors");
					break;
			}
			GUIManager.Instance.ShowImportantMessage(errorMessage);
			Invoke ("ReEnableAttackButton",1f);
		}
	}
	
	private void ReEnableAttackButton()
	{
		ClickEnabled = true;
	}
	
	private void ListenForTroopsReplaced()
	{
		StartCoroutine(BeginAttackCoroutine());
	}

	IEnumerator BeginAttackCoroutine()
	{
		HUDPanel hud = HUDPanel.instance;
		if (hud)
		{
			hud.HidePrebattle();
		}

		// Show the begin raid animation
		var ls = GUIManager.Instance.ShowInGamePanel(PanelContainer.ContainerID.BEGIN_RAID,true);

		AudioManager.sharedInstance.PlaySound("SFX/begin_battle", false);

		float duration = 2f;
		// The raid intro plays for two seconds before the scene switch.
		yield return new WaitForSeconds(duration);

		// Destroy begin raid animation
		if (ls && ls.cachedGameObject)
		{
			Destroy(ls.cachedGameObject);
		}

		// Destroy player's stuff and instantiate all enemy's stuff and loot
		if (GameManager.onChangedFromVisitToAttack != null) GameManager.onChangedFromVisitToAttack();
		if (GameManager.Instance != null && GameManager.Instance.CurrentLevel != null)
			GameManager.Instance.CurrentLevel.LevelType = LevelType.ENEMY_STRONGHOLD;

		// Show battle hud only AFTER destroying player's stuff
		GUIManager.Instance.ShowBattleHud ();

		// Actions that require a different sequence of destroying player's stuff and instantiate enemy's stuff
		RaidManager.Instance.EnableGrid ();
		ReplayManager.Instance.StartRecording ();

		if (GameManager.onChangedFromVisitToAttack != null)
			GameManager.onChangedFromVisitToAttack();
	}
}

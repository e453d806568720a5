/*
 * Shows the menu where the player picks a random opponent, either for a regular PvP battle or for
 * a brawl match, and fills in that opponent's details. Start sets up the labels and, if the player
 * has a lighthouse, wires the next button and asks the server for a target. RequestTargetSuccess
 * then starts two requests side by side, one for player and tribe data and one for available loot.
 * Each callback sets its own flag and calls ShowRequestResult, which reveals the opponent panel
 * only after both have arrived. Pressing next charges rum in a coroutine before asking again, and
 * every request handle is kept so OnDestroy can cancel it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// MonoBehaviour whose public fields are assigned from the scene; the opponent panel stays hidden
/// until both data requests for the current target have finished.
/// </summary>
public class RandomBattleMenu : MonoBehaviour
{
    public GameObject _attackButton;
    public GameObject _attackButtonDisabled;
    public GameObject _nextButton;
    public GameObject _nextButtonDisabled;
    public GameObject _loadingWheel;
    public GameObject _playersInfo;
    public GameObject _myInfo;
    public GameObject _opponentInfo;
    public GameObject _notAvailableInfo;
    public UILabel _notAvailableTitle;
    public UILabel _notAvailableText;
	public GameObject _troops;
    public GameObject _troopDisplayPrefab;
	public GameObject _consumableDisplayPrefab;
	public GameObject _leader;
	
	public GameObject _brawlPointContainer;
	
	//Resource pricing
	public int priceForNext = 0;	//Base sea battle price for 'next' button
	
    public UILabel _title;
    public UILabel _playerName;
    public UILabel _playerLevel;
    public UILabel _playerNotoriety;
    public UILabel _playerBrawlPoints;

    public UILabel _opponentNameLabel;
    public UILabel _opponentLevelLabel;
    public GameObject _opponentTribe;
    public UILabel _opponentTribeName;
    public UISprite _opponentTribeBGRight;
    public UISprite _opponentTribeBGCenter;
    public UISprite _opponentTribeIcon;
    public UISprite _opponentTribeEdge;
    public UISprite _opponentTribeSymbol;

    public UILabel _opponentNotorietyLabel;

    public UILabel _opponentLootGoldLabel;
    public UILabel _opponentLootRumLabel;
    public UILabel _opponentLootNotorietyLabel;
	
	public UILabel _opponentLoot3StarLabel;
	public UILabel _opponentLoot2StarLabel;
	public UILabel _opponentLoot1StarLabel;

	public GameObject _opponentLootGold;
    public GameObject _opponentLootRum;
	public GameObject _opponentLootNotoriety;
	
	public GameObject _opponentLootBrawlPoints1Star;
	public GameObject _opponentLootBrawlPoints2Star;
	public GameObject _opponentLootBrawlPoints3Star;

    /// <summary>
    /// Set by RequestTribeSuccess and RequestLootSuccess respectively. ShowRequestResult needs both
    /// to be true before it shows the opponent panel, then clears both so the next target starts
    /// from false.
    /// </summary>
    private bool _targetInfoLoaded = false;
    private bool _lootInfoLoaded = false;
    /// <summary>
    /// Handles of network requests in flight, -1 when none has been stored. Each success callback
    /// resets its own handle, and OnDestroy passes all four to CancelNetworkRequest.
    /// </summary>
    private int _nextRequest = -1;
    private int _lootRequest = -1;
    private int _tribeRequest = -1;
    private int _statsRequest = -1;
    
    private string _currentTargetId = string.Empty;
    /// <summary>
    /// Holds the previous opponent id, so that RequestTargetSuccess can ask again when the server
    /// returns the same id twice in a row.
    /// </summary>
    private string _lastTargetId = string.Empty;

    /// <summary>
    /// Charges priceForNext rum before a new opponent is fetched. If the player is short, the
    /// not-enough-resources dialog is shown with the shortfall, e.g. a price of 50 with 30 rum on
    /// hand gives 20. The coroutine then waits one frame at a time until that dialog closes.
    /// </summary>
    IEnumerator DeductResourcesForNextOpponent()
    {
		int availableRum = GameManager.Instance.LocalPlayerRumAmount();
		if(availableRum < priceForNext)
		{
			UIPanel panel = GUIManager.Instance.ShowNotEnoughResourcesDialog(0, (priceForNext - availableRum));
			
			while(GUIManager.Instance.NotEnoughDialogOpen)
			{yield return null;}
			
			// The dialog's panel may be null; when it exists it is destroyed once the dialog
			// reports closed.
			if(panel)
			{
				Destroy(panel.gameObject);
			}
		}
		
		// The balance is read again after the dialog, because the player may have gained rum while
		// it was open. If it is still short, an error message is shown and nothing is deducted or
		// requested.
		availableRum = GameManager.Instance.LocalPlayerRumAmount();
		if(availableRum < priceForNext)
		{
			string s = Language.Get("ERROR_OUT_OF_RUM", "Errors");
			GUIManager.Instance.ShowImportantMessage(s);
			
			yield break; //Stop. Can't afford it.
		}

		// Rum is removed before RequestTarget starts, and nothing in this class adds it back if no
		// target arrives.
		GameManager.Instance.RemoveRum(priceForNext);	//Deduct resources

		//Reset panels to loading
		RequestTarget();
		UpdateNextButton();
    }
    
    /// <summary>
    /// Click handler added in Start; the clicked object it receives is not used.
    /// </summary>
    private void OnNext(GameObject go)
    {
		StartCoroutine(DeductResourcesForNextOpponent()); //Lifetime of a random battle choosing object is limited, needs to be started by game object, not static instance
    }
    
    /// <summary>
    /// Refreshes the next button's UIButton colour. It is called at the end of Start and after each
    /// paid next.
    /// </summary>
    private void UpdateNextButton()
    {
        if (_nextButton != null)
        {
            _nextButton.GetComponent<UIButton>().UpdateColor(false);
        }
    }

    /// <summary>
    /// Switches to the working state (real buttons hidden, disabled copies and loading wheel shown)
    /// and hides the opponent panel, then requests a target according to the attack type. Any other
    /// attack type starts no request and leaves the loading state in place.
    /// </summary>
    private void RequestTarget()
    {
        SetWorking(true);
		
        _opponentInfo.SetActive(false);
        NGUITools.SetActive(_loadingWheel, true);
		
		// Regular PvP uses a single request to /target/ with the local player id, and the result
		// goes to RequestTargetSuccess.
		if(RaidManager.Instance._attackType == RaidManager.AttackType.REGULAR_PVP_BATTLE)	//Random battle
        	_nextRequest = NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/target/" + GameManager.Instance.GetPlayerId(), null, new System.Action<string>(RequestTargetSuccess), false, 0));
		else if(RaidManager.Instance._attackType == RaidManager.AttackType.BRAWL_MATCH)	//Brawl match. MUST BE ENABLED, once disabled fetch new target forever.
		{
			// Brawl first reads the server parameter BRAWL_COMBAT_ENABLED. A league target is
			// requested only when its value boolean is true.
			NetworkManager.Instance.BeginNetworkRequest(new GameParameterRequest("BRAWL_COMBAT_ENABLED", (string result) => {
				JSONObject response = new JSONObject(result);
				
				if(response["value"].b)	//Brawl is enabled.
				{
					_nextRequest = NetworkManager.Instance.BeginNetworkRequest(new RandomLeagueTargetRequest(RequestTargetSuccess, null, false));
				}else	//Brawl is disabled.
				{
					// When brawl is disabled, the real buttons are hidden, the disabled copies are
					// shown and the wheel is stopped. The opponent panel stays hidden, so neither
					// next nor attack can be pressed.
					_nextButton.SetActive(false);
					_attackButton.SetActive(false);
					
					_nextButtonDisabled.SetActive(true);
					_attackButtonDisabled.SetActive(true);
										
					NGUITools.SetActive(_loadingWheel, false);
				}
			}, false));
		}
    }
    
    /// <summary>
    /// The check uses Unity's overloaded equality, which is true once this component is destroyed,
    /// so a reply that arrives after the menu has closed does nothing. A null result is ignored as
    /// well, and _nextRequest keeps its handle.
    /// </summary>
    private void RequestTargetSuccess(string result)
    {
        if (this == null)
        {
            return;
        }
        
        if (result == null)
        {
            return;
        }
        _nextRequest = -1;
        
        JSONObject jsonData = new JSONObject(result);
        
        // A reply without a target field ends here and leaves the menu in its loading state.
        if (!jsonData.HasField("target"))
        {
            return;
        }
        
        _currentTargetId = jsonData["target"].str;

        // When the same opponent comes back, a new request is made at once, and this repeats until
        // the id differs. For example, with "A" as the last id, a reply of "A" asks again and a
        // reply of "B" proceeds.
        if (_currentTargetId == _lastTargetId)
        {
            RequestTarget();
        }
        else
        {
            _lastTargetId = _currentTargetId;
            // The player data request and the loot request run side by side and may finish in
            // either order; ShowRequestResult waits for both.
            _tribeRequest = NetworkManager.Instance.BeginNetworkRequest(new PlayerDataRequest(_currentTargetId, true, new System.Action<string>(RequestTribeSuccess)));
            string endpoint = string.Format("/availableloot?attacker={0}&defender={1}", GameManager.Instance.GetPlayerId(), _currentTargetId);
            _lootRequest = NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest(endpoint, null, new System.Action<string>(RequestLootSuccess), false, 0));
            
            // An id that fails this check is logged, and the name label and attack button are left
            // unset for it.
            if (!NetworkManager.IsAValidPlayerId(_currentTargetId))
            {
                Debug.LogError(name + ": Target '" + _currentTargetId + "' is not valid object id!");
                return;
            }
            
            // If the reply has no name field, the name label is set to an empty string.
            string targetName = jsonData.HasField("name") ? jsonData["name"].str : string.Empty;
            SetLabel(_opponentNameLabel, targetName);
            
			// The attack button receives the target id and name, a flag that is true only for
			// brawl matches, and the "Stronghold_Var_01" argument, and is marked as coming from a
			// random battle.
			if (_attackButton != null)
            {
                LoadFriendStronghold attackButton = _attackButton.GetComponent<LoadFriendStronghold>();
                if (attackButton)
				{
                    attackButton.SetData(_currentTargetId, targetName, ((RaidManager.Instance._attackType == RaidManager.AttackType.BRAWL_MATCH)), "Stronghold_Var_01");
                    attackButton.SetSource(PirateEventCreator.VisitSource.RandomBattle);
				}
            }
        }
    }
    
    /// <summary>
    /// In PvP, gold and rum from the reply are shown, with missing fields giving 0 and the int cast
    /// truncating, so 12.7 shows as 12. In a brawl, gold and rum are hidden and the per-star brawl
    /// point rewards come from RaidManager instead of the reply. Notoriety is shown in both cases.
    /// </summary>
    private void RequestLootSuccess(string result)
    {
        if (this == null)
        {
            return;
        }
        
        if (result == null)
        {
            return;
        }
        _lootRequest = -1;
        
        JSONObject jsonData = new JSONObject(result);
        int gold = 0;
        int rum = 0;
		
		if(RaidManager.Instance._attackType == RaidManager.AttackType.REGULAR_PVP_BATTLE)	//Random battle
		{
	        _opponentLootGold.SetActive(true);
		    _opponentLootRum.SetActive(true);
			
	        gold = jsonData.HasField("gold") ? (int)jsonData["gold"].n : 0;
	        rum = jsonData.HasField("rum") ? (int)jsonData["rum"].n : 0;
	        
			SetLabel(_opponentLootGoldLabel, gold.ToString());
        	SetLabel(_opponentLootRumLabel, rum.ToString());
		
        	_opponentLootBrawlPoints3Star.SetActive(false);
			_opponentLootBrawlPoints2Star.SetActive(false);
			_opponentLootBrawlPoints1Star.SetActive(false);
		}else if(RaidManager.Instance._attackType == RaidManager.AttackType.BRAWL_MATCH)	//Brawl vistory calculator
		{
			//Show brawl points
        	_opponentLootBrawlPoints3Star.SetActive(true);
			_opponentLootBrawlPoints2Star.SetActive(true);
			_opponentLootBrawlPoints1Star.SetActive(true);
		
			//Update score displays
			SetLabel(_opponentLoot3StarLabel, RaidManager.Instance.GetRewardBrawlPointsFor3Stars().ToString());
			SetLabel(_opponentLoot2StarLabel, RaidManager.Instance.GetRewardBrawlPointsFor2Stars().ToString());
			SetLabel(_opponentLoot1StarLabel, RaidManager.Instance.GetRewardBrawlPointsFor1Star().ToString());

	        _opponentLootGold.SetActive(false);
		    _opponentLootRum.SetActive(false);
		}

        // The int cast truncates toward zero, while RequestTribeSuccess uses FloorToInt. The two
        // differ for negative values: -2.5 gives -2 here and -3 there.
        int notoriety = jsonData.HasField("notoriety") ? (int)jsonData["notoriety"].n : 0;
		
		SetLabel(_opponentLootNotorietyLabel, notoriety.ToString());
		
        // Marks loot as done; the panel appears only once the tribe half has also set its flag.
        _lootInfoLoaded = true;
        ShowRequestResult();
    }

    /// <summary>
    /// Shows the opponent's notoriety, rounded down, and then the tribe emblem. With a tribe id, a
    /// nested TribeRequest fills in the emblem. Without one, the "NO_GANG" text and white emblem
    /// parts are used and the symbol is hidden. _targetInfoLoaded is set right after the nested
    /// request starts, so the panel may appear before the tribe details arrive.
    /// </summary>
    private void RequestTribeSuccess(string result)
    {
        if (this == null)
        {
            return;
        }
        
        if (result == null)
        {
            return;
        }
        _tribeRequest = -1;
        
        JSONObject jsonData = new JSONObject(result);
        int notoriety = jsonData.HasField("notoriety") ? Mathf.FloorToInt(jsonData["notoriety"].n) : 0;

        SetLabel(_opponentNotorietyLabel, notoriety.ToString());

        string tribeID = GetString(jsonData, "tribe");
        if (tribeID != string.Empty)
        {
            // The nested tribe request's handle is kept in _statsRequest so OnDestroy can cancel
            // it too.
            _statsRequest = NetworkManager.Instance.BeginNetworkRequest(new TribeRequest(tribeID, true, delegate(string result2) {
                if (this == null)
                {
                    return;
                }
                if (result2 == null)
                {
                    return;
                }
                _statsRequest = -1;

                JSONObject jsonData2 = new JSONObject(result2);
                // An empty or null tribe reply falls back to the same no-gang display used when no
                // tribe id is present.
                if (result2 == string.Empty || jsonData2.IsNull)
                {
                    if (_opponentTribeName)
                    {
                        _opponentTribeName.text = Language.Get("NO_GANG", "Text");
                    }
                    if (_opponentTribeBGRight && _opponentTribeBGCenter && _opponentTribeIcon)
                    {
                        Color color = Color.white;
                        _opponentTribeIcon.color = color;
                        _opponentTribeBGCenter.color = color;
                        _opponentTribeBGRight.color = color;
                    }
                    if (_opponentTribeEdge && _opponentTribeSymbol)
                    {
                        Color color = Color.white;
                        _opponentTribeSymbol.color = color;
                        _opponentTribeEdge.color = color;
                    }
                    if (_opponentTribeSymbol)
                    {
                        NGUITools.SetActive(_opponentTribeSymbol.gameObject, false);
                    }
                }
                else if (_opponentTribe)
                {
                    // Missing fields keep the defaults DarkBlue, LightGreen and symbol 1. Colour
                    // names are parsed case-insensitively, so "darkblue" matches DarkBlue.
                    NGUITools.SetActive(_opponentTribe, true);
                    BaseTribePanel.EmblemColor primaryColor = BaseTribePanel.EmblemColor.DarkBlue;
                    BaseTribePanel.EmblemColor secondaryColor = BaseTribePanel.EmblemColor.LightGreen;
                    int symbol = 1;
                    if (jsonData2.HasField("primary_color"))
                    {
                        primaryColor = (BaseTribePanel.EmblemColor)System.Enum.Parse(typeof(BaseTribePanel.EmblemColor), jsonData2["primary_color"].str, true);
                    }
                    if (jsonData2.HasField("secondary_color"))
                    {
                        secondaryColor = (BaseTribePanel.EmblemColor)System.Enum.Parse(typeof(BaseTribePanel.EmblemColor), jsonData2["secondary_color"].str, true);
                    }
                    if (jsonData2.HasField("symbol"))
                    {
                        symbol = (int)jsonData2["symbol"].n;
                    }

                    // The tribe name is un-escaped before it is displayed; a missing name gives an
                    // empty string through GetString.
                    _opponentTribeName.text = NetworkManager.UnEscapeUrl(GetString(jsonData2, "name"));
                    // The primary colour tints the icon and both background sprites, and the
                    // secondary colour tints the symbol and its edge.
                    Color color = BaseTribePanel.EnumToColor(primaryColor);
                    _opponentTribeIcon.color = color;
                    _opponentTribeBGCenter.color = color;
                    _opponentTribeBGRight.color = color;
                    color = BaseTribePanel.EnumToColor(secondaryColor);
                    _opponentTribeSymbol.color = color;
                    _opponentTribeEdge.color = color;
                    NGUITools.SetActive(_opponentTribeSymbol.gameObject, true);
                    // The sprite name is built from the symbol number, so 3 gives
                    // "Emblem_symbol_3".
                    _opponentTribeSymbol.spriteName = "Emblem_symbol_" + symbol;
                }
            }));
        }
        else
        {
            // No tribe id: same no-gang display as the empty tribe reply. Each emblem part is
            // touched only if it is assigned.
            if (_opponentTribeName)
            {
                _opponentTribeName.text = Language.Get("NO_GANG", "Text");
            }
            if (_opponentTribeBGRight && _opponentTribeBGCenter && _opponentTribeIcon)
            {
                Color color = Color.white;
                _opponentTribeIcon.color = color;
                _opponentTribeBGCenter.color = color;
                _opponentTribeBGRight.color = color;
            }
            if (_opponentTribeEdge && _opponentTribeSymbol)
            {
                Color color = Color.white;
                _opponentTribeSymbol.color = color;
                _opponentTribeEdge.color = color;
            }
            if (_opponentTribeSymbol)
            {
                NGUITools.SetActive(_opponentTribeSymbol.gameObject, false);
            }
        }
        _targetInfoLoaded = true;
        ShowRequestResult();
    }

    /// <summary>
    /// Completes the handshake between the two request callbacks. Nothing is shown until both flags
    /// are true, and resetting them readies the menu for the next target.
    /// </summary>
    private void ShowRequestResult()
    {
        if (_targetInfoLoaded && _lootInfoLoaded)
        {
            SetWorking(false);
            _opponentInfo.SetActive(true);
            _targetInfoLoaded = false;
            _lootInfoLoaded = false;
        }
    }

    /// <summary>
    /// Creates an icon with a count for every troop type and consumable the player owns, in a fixed
    /// order, under _troops. Each group fills a column of five going down from y -50 in steps of
    /// -150, then moves right by 150. Troops start at x 100 and consumables at x 450.
    /// </summary>
    private void UpdateTroopBar()
    {
        int numPositioned = 0;
		float posX1 = -50f;
		float posX2 = 100f;
		float posUp = -150f;
		float posLeft = 150f;
		
        var scallywags = UnitManager.Instance.GetUnitCountByType(UnitTypes.SCALLYWAG);
        var clubbers = UnitManager.Instance.GetUnitCountByType(UnitTypes.CLUBBER);
        var zeppelins = UnitManager.Instance.GetUnitCountByType(UnitTypes.ZEPPELIN);
        var scoundrels = UnitManager.Instance.GetUnitCountByType(UnitTypes.SCOUNDRELL);
        var cannoneers = UnitManager.Instance.GetUnitCountByType(UnitTypes.CRAZY_CANNONEER);
		var cannons = UnitManager.Instance.GetUnitCountByType(UnitTypes.CANNON_UNIT);
        var saps = UnitManager.Instance.GetUnitCountByType(UnitTypes.SAPPER);
        var firstMaids = UnitManager.Instance.GetUnitCountByType(UnitTypes.FIRST_MAID);
        var calicoKing = UnitManager.Instance.GetUnitCountByType(UnitTypes.CALICO_KONG);
		
		numPositioned = 0;
		UnitTypes lea = LeaderManager.Instance.Leader;
		
		// The leader object is active only when isOutOfFreeTimeout returns true; it is not
		// repositioned here.
		_leader.SetActive(GameManager.Instance.isOutOfFreeTimeout());
		
		CombatTroopDisplay col = _leader.GetComponent<CombatTroopDisplay>();
		if(col)
		{
			// A leader takes up the first slot, so the first troop is drawn at index 1: x 100, y
			// -50 + (-150) = -200.
			if(lea != UnitTypes.NONE)
			{
				col._icon.spriteName = UnitManager.Instance.UnitIconTexture(lea);
				numPositioned++;
			}
		}
		
		if (scallywags > 0)
        {
			// Integer division by 5 picks the column and the remainder picks the row. For example,
			// index 5 gives x 100 + 150 = 250 and y -50, the top of the second column.
			SetOneTroopDisplay(posX2 + (posLeft * (numPositioned/5)), (posX1 + posUp * (numPositioned % 5)), scallywags, "round_scallywag");
						numPositioned++;
        }
        
		if (scoundrels > 0)
        {
			SetOneTroopDisplay(posX2 + (posLeft * (numPositioned/5)), (posX1 + posUp * (numPositioned % 5)), scoundrels, "round_scoundrel");
						numPositioned++;
        }
        
		if (clubbers > 0)
        {
			SetOneTroopDisplay(posX2 + (posLeft * (numPositioned/5)), (posX1 + posUp * (numPositioned % 5)), clubbers, "round_clubber");
						numPositioned++;
        }
        
		if (cannoneers > 0)
        {
			SetOneTroopDisplay(posX2 + (posLeft * (numPositioned/5)), (posX1 + posUp * (numPositioned % 5)), cannoneers, "round_cannoneer");
						numPositioned++;
        }

		if (cannons > 0)
        {
			SetOneTroopDisplay(posX2 + (posLeft * (numPositioned/5)), (posX1 + posUp * (numPositioned % 5)), cannons, "round_cannon");
						numPositioned++;
        }
		
		if (zeppelins > 0)
        {
			SetOneTroopDisplay(posX2 + (posLeft * (numPositioned/5)), (posX1 + posUp * (numPositioned % 5)), zeppelins, "round_zeppelin");
						numPositioned++;
        }
        
        if (saps > 0)
        {
			SetOneTroopDisplay(posX2 + (posLeft * (numPositioned/5)), (posX1 + posUp * (numPositioned % 5)), saps, "round_sapper");
						numPositioned++;
        }
		
        if (firstMaids > 0)
        {
			SetOneTroopDisplay(posX2 + (posLeft * (numPositioned/5)), (posX1 + posUp * (numPositioned % 5)), firstMaids, "round_maid");
						numPositioned++;
        }
        
        if (calicoKing > 0)
        {
			SetOneTroopDisplay(posX2 + (posLeft * (numPositioned/5)), (posX1 + posUp * (numPositioned % 5)), calicoKing, "round_kong");
						numPositioned++;
        }
		
		//CONSUMABLES
		var bombCount = UnitManager.Instance.GetConsumableAmount(PowerupType.GrenadeBomb);
        var grogCount = UnitManager.Instance.GetConsumableAmount(PowerupType.BottleOfGrog);
        var flareCount = UnitManager.Instance.GetConsumableAmount(PowerupType.ShipSupport);
        var foofCount = UnitManager.Instance.GetConsumableAmount(PowerupType.FoofPowder);
        var controlCount = UnitManager.Instance.GetConsumableAmount(PowerupType.ControlBomb);
        var enrageCount = UnitManager.Instance.GetConsumableAmount(PowerupType.EnragePotion);
        var gangGrogCount = UnitManager.Instance.GetConsumableAmount(PowerupType.GangBottleOfGrog);
        var gangFlareCount = UnitManager.Instance.GetConsumableAmount(PowerupType.GangBombardment);
        var gangCargoCount = UnitManager.Instance.GetConsumableAmount(PowerupType.GangClusterBomb);
		
		// The counter restarts for consumables so their grid starts at its own top-left corner, x
		// 450 and y -50, whatever the troop count.
		numPositioned = 0;
		posX1 = -50f;
		posX2 = 450f;
		posUp = -150f;
		posLeft = 150f;
		
        if (bombCount > 0)
		{
			SetOneConsumableDisplay(posX2 + (posLeft * (numPositioned/5)), (posX1 + posUp * (numPositioned % 5)), bombCount, "consumable_bomb");
			numPositioned++;
		}
        
        if (grogCount > 0)
		{
			SetOneConsumableDisplay(posX2 + (posLeft * (numPositioned/5)), (posX1 + posUp * (numPositioned % 5)), grogCount,  "consumable_grog");
			numPositioned++;
		}
  
	    if (flareCount > 0)
		{
		    SetOneConsumableDisplay(posX2 + (posLeft * (numPositioned/5)), (posX1 + posUp * (numPositioned % 5)), flareCount, "consumable_ship_support_flare");
		    numPositioned++;
		}
  
		if (foofCount > 0)
		{
		    SetOneConsumableDisplay(posX2 + (posLeft * (numPositioned/5)), (posX1 + posUp * (numPositioned % 5)), foofCount, "consumable_foof_powder");
		    numPositioned++;
		}
  
		if (controlCount > 0)
		{
		    SetOneConsumableDisplay(posX2 + (posLeft * (numPositioned/5)), (posX1 + posUp * (numPositioned % 5)), controlCount, "consumable_control_doll");
		    numPositioned++;
		}
  
		if (enrageCount > 0)
		{
		    SetOneConsumableDisplay(posX2 + (posLeft * (numPositioned/5)), (posX1 + posUp * (numPositioned % 5)), enrageCount, "consumable_enrage_potion");
		    numPositioned++;
		}
  
		if (gangGrogCount > 0)
		{
		    SetOneConsumableDisplay(posX2 + (posLeft * (numPositioned/5)), (posX1 + posUp * (numPositioned % 5)), gangGrogCount, "Gang_Consumables_Brew_No_BG");
		    numPositioned++;
		}
  
		if (gangFlareCount > 0)
		{
		    SetOneConsumableDisplay(posX2 + (posLeft * (numPositioned/5)), (posX1 + posUp * (numPositioned % 5)), gangFlareCount, "Gang_Consumables_Wrath_Bottle_No_BG");
		    numPositioned++;
		}
  
		if (gangCargoCount > 0)
		{
		    SetOneConsumableDisplay(posX2 + (posLeft * (numPositioned/5)), (posX1 + posUp * (numPositioned % 5)), gangCargoCount, "Gang_Consumables_JollyRoger_No_BG");
		    numPositioned++;
		}
    }
    
    /// <summary>
    /// Instantiates the troop prefab under _troops. The scale is set back to one after reparenting,
    /// and then the local position is placed in the grid. The label and icon are set only if the
    /// prefab has a CombatTroopDisplay.
    /// </summary>
    private void SetOneTroopDisplay(float x, float y, int count, string icon)
    {	
        GameObject newDisplayItem = Instantiate(_troopDisplayPrefab, Vector3.zero, Quaternion.identity) as GameObject;
        newDisplayItem.transform.parent = _troops.transform;
        newDisplayItem.transform.localScale = Vector3.one;
		newDisplayItem.transform.localPosition = new Vector3(x, y, 0);
		
		CombatTroopDisplay ctd = newDisplayItem.GetComponent<CombatTroopDisplay>();
		if(ctd)
		{
			ctd._label.text = count.ToString();
			ctd._icon.spriteName = icon;
		}
    }
	
	/// <summary>
	/// Same as SetOneTroopDisplay but uses the consumable prefab. The consumable also goes under
	/// _troops and is filled through CombatTroopDisplay.
	/// </summary>
	private void SetOneConsumableDisplay(float x, float y, int count, string icon)
    {	
        GameObject newDisplayItem = Instantiate(_consumableDisplayPrefab, Vector3.zero, Quaternion.identity) as GameObject;
        newDisplayItem.transform.parent = _troops.transform;
        newDisplayItem.transform.localScale = Vector3.one;
		newDisplayItem.transform.localPosition = new Vector3(x, y, 0);
		
		CombatTroopDisplay ctd = newDisplayItem.GetComponent<CombatTroopDisplay>();
		if(ctd)
		{
			ctd._label.text = count.ToString();
			ctd._icon.spriteName = icon;
		}
    }

    /// <summary>
    /// Returns an empty string when the key is missing, which RequestTribeSuccess treats as "no
    /// tribe".
    /// </summary>
    private string GetString(JSONObject jsonData, string key)
    {
        return jsonData[key] != null ? jsonData[key].str : string.Empty;
    }

    /// <summary>
    /// True shows the disabled buttons and the loading wheel and hides the real buttons; false does
    /// the reverse.
    /// </summary>
    private void SetWorking(bool working)
    {
        NGUITools.SetActive(_nextButton, !working);
        NGUITools.SetActive(_attackButton, !working);

        NGUITools.SetActive(_nextButtonDisabled, working);
        NGUITools.SetActive(_attackButtonDisabled, working);

        NGUITools.SetActive(_loadingWheel, working);
    }

    /// <summary>
    /// Skips unassigned labels, so optional labels can be left empty in the scene.
    /// </summary>
    protected void SetLabel(UILabel label, string text)
    {
        if (label)
        {
            label.text = text;
        }
    }

    /// <summary>
    /// A missing key gives 0; a present number is truncated by the int cast.
    /// </summary>
    protected int GetInt(JSONObject jsonData, string key)
    {
        return jsonData[key] != null ? (int)jsonData[key].n : 0;
    }
    
    // Use this for initialization
    void Start()
    {
		// The title depends on the attack type, and the brawl title is upper-cased.
		if(RaidManager.Instance._attackType == RaidManager.AttackType.BRAWL_MATCH)
        	SetLabel(_title, Language.Get("BATTLE_RANKED", "Text").ToUpper());
        else SetLabel(_title, Language.Get("RANDOM_BATTLE_TITLE", "Text"));
        
        SetLabel(_notAvailableTitle, Language.Get("LIGHTHOUSE_NEEDED_TITLE", "Sheet1"));
        SetLabel(_notAvailableText, Language.Get("LIGHTHOUSE_NEEDED_RANDOMBATTLE", "Sheet1"));

        SetLabel(_playerName, GameManager.Instance.GetPlayerName());
        SetLabel(_playerNotoriety, GameManager.Instance.GetTroopLevel().ToString());

        // Without a lighthouse, no target is requested and the next button gets no handlers; the
        // not-available panel is shown instead of the player info.
        bool hasLighthouse = BuildingManager.Instance.HasLighthouse();
		
		if (hasLighthouse)
        {
            if (_notAvailableInfo)
            {
                NGUITools.SetActive(_notAvailableInfo, false);
            }
            if (_opponentInfo)
            {
                NGUITools.SetActive(_opponentInfo, false);
            }
            if (_nextButton)
            {
                // Two handlers run on each click: OnNext charges and requests, and the second
                // records an analytics event.
                UIEventListener.Get(_nextButton).onClick += OnNext;
            	UIEventListener.Get(_nextButton).onClick += PirateEventCreator.NextOpponent;	//Add analytics event to button
            }
            this.RequestTarget();
        }
        else
        {
            if (_notAvailableInfo)
            {
                NGUITools.SetActive(_notAvailableInfo, true);
            }
            if (_playersInfo)
            {
                NGUITools.SetActive(_playersInfo, false);
            }
        }

        // The troop bar and next button are updated in both branches, whether or not a lighthouse
        // exists.
        UpdateTroopBar();
        UpdateNextButton();
		
		// The HUD buttons are hidden while this menu exists, and OnDestroy shows them again.
		HUDElement.HideAllHudButtons();
		
		priceForNext = 0; //Or else players can redo it for free.
    }
    
    /// <summary>
    /// Cancels the handles of all four kinds of request, then removes the OnNext click handler and
    /// restores the HUD buttons hidden in Start.
    /// </summary>
    private void OnDestroy()
    {
        if (NetworkManager.Instance)
        {
            NetworkManager.Instance.CancelNetworkRequest(_lootRequest);
            NetworkManager.Instance.CancelNetworkRequest(_tribeRequest);
            NetworkManager.Instance.CancelNetworkRequest(_nextRequest);
            NetworkManager.Instance.CancelNetworkRequest(_statsRequest);
        }
        if (_nextButton != null)
        {
            UIEventListener.Get(_nextButton).onClick -= OnNext;
        }
        
        HUDElement.ShowAllHudButtons();
    }
}

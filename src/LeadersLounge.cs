/*
 * Drives the leader lounge screen, where the player picks a leader and spends skill points on
 * hitpoints, damage and movement. Start finds the child widgets, copies the committed point counts
 * from LeaderManager into initialSkillLevel and zeroes the pending localSkillLevel array. Upgrade
 * clicks raise pending levels, ApplyPoints moves them into LeaderManager and PenaliseUser throws
 * them away. Both arrays use index 0 for hitpoints, 1 for damage and 2 for movement, matching the
 * first LeaderSkills values and the bar slots. Almost every change ends in InitializeUI, which
 * redraws labels, bars and button visibility from this state and from LeaderManager.
 */
using UnityEngine;

public class LeadersLounge : MonoBehaviour
{
	#region public vars
	public UILabel resetButtonText;
	public UILabel skillPointsText;
	public UILabel leaderDescription;
	public UILabel skillDescription;
	public UILabel skillTitle;
	public UILabel resetPriceText;
	public UILabel LeaderName;
	
	public GameObject leaderSwitchContainer;
	public GameObject leaderSwitchButton;
	
	public GameObject leaderSelectionScreen;
	
	public GameObject switchLeaderButton;
	public GameObject confirmLeaderSelection;	
	public GameObject resetPointsButton;
	
	public EnableBuildingCamera Leader3DImage;

	public ChooseLeaderButton[] LeaderSelectionButtons = new ChooseLeaderButton[2];
	#endregion
	
	#region private vars
	/// <summary>
	/// Slot i is filled from the child "Stats_i" in Start; a slot stays null when that child is
	/// missing, and DrawBars skips it.
	/// </summary>
	private LevelBar[] levelBars = new LevelBar[3];
	private GameObject[] statHolder = new GameObject[3];
	/// <summary>
	/// Sprite selection in InitializeUI treats index 0 as passive and every other index as active.
	/// </summary>
	private GameObject[] specialSkillHolder = new GameObject[2];    // passive, Active
	
	/// <summary>
	/// Renders the 3D leader model; OnEnable either finds one in the scene or instantiates one, and
	/// OnDestroy destroys its object either way.
	/// </summary>
	private GameObjectImageGenerator drawer = null;
	
	/// <summary>
	/// The leader being shown, which can differ from LeaderManager.Instance.Leader until it is
	/// confirmed or paid for.
	/// </summary>
	private UnitTypes currentLeader = UnitTypes.NONE;
	/// <summary>
	/// Points clicked but not yet applied; the bars draw this plus initialSkillLevel, and the
	/// remaining-points count subtracts it.
	/// </summary>
	private int[] localSkillLevel;
	/// <summary>
	/// The committed counts at the last snapshot, taken in Start and ApplyPoints and zeroed by the
	/// switch and reset callbacks.
	/// </summary>
	private int[] initialSkillLevel;
	#endregion
	
	#region enums
	/// <summary>
	/// UpgradeButtonCallback uses the value as an index into the three-element skill arrays, so
	/// only 0 to 2 fit there; ShowInformationForState uses the name text to build localization
	/// keys.
	/// </summary>
	public enum LeaderSkills
	{
		SKILL_HEALTH = 0,
		SKILL_DAMAGE = 1,
		SKILL_SPEED = 2,
		SKILL_SPECIAL = 3,
		SKILL_SPECIAL_PASSIVE = 4
	}
	#endregion
	
	#region overrides
	/// <summary>
	/// Removes the handlers that Start attached, so the listeners no longer point at this destroyed
	/// component.
	/// </summary>
	private void OnDestroy()
	{
		if (this.switchLeaderButton)
		{
			UIEventListener.Get(this.switchLeaderButton).onClick -= this.LeaderSwitchCallback;
		}
		
		if (this.confirmLeaderSelection)
		{
			UIEventListener.Get(this.confirmLeaderSelection).onClick -= this.ConfirmLeaderCallback;
		}
		
		if (this.leaderSwitchButton)
		{
			UIEventListener.Get(this.leaderSwitchButton).onClick -= this.SwitchLeadeSwitchCallback;
		}
		
		if (resetPointsButton)
		{
			UIEventListener.Get(this.resetPointsButton).onClick -= this.ResetLocalPointsCallback;
		}
		
		if (this.drawer)
		{
			Destroy(this.drawer.gameObject);
		}
	}
	
	private void Start()
	{
		Transform foundChild = null;
		
		// Fetch stat holder game objects
		Transform stats = this.transform.FindChild("Stats");
		// Bars and stat holders are matched by position, so bar i and holder i describe the same
		// stat.
		for (int i = 0; i < this.levelBars.Length; ++i)
		{
			if (stats != null)
			{
				foundChild = stats.FindChild("Stats_" + i);
				if (foundChild)
				{
					if (foundChild.gameObject)
					{
						this.statHolder[i] = foundChild.gameObject;
						this.levelBars[i] = foundChild.GetComponentInChildren<LevelBar>();
					}
				}
			}
		}
		
		// A camera component assigned in the inspector takes precedence; the child lookup runs
		// only when none is set.
		if (this.Leader3DImage == null)
		{
			foundChild = this.transform.FindChild("Leader3DImage");
			this.Leader3DImage = (foundChild != null) ? foundChild.GetComponent<EnableBuildingCamera>() : null;
		}
		
		//Snag the special skill game objects active/passive
		foundChild = this.transform.FindChild("SpecialSkills/Passive");
		this.specialSkillHolder[0] = (foundChild != null) ? foundChild.gameObject : null;
		
		foundChild = this.transform.FindChild("SpecialSkills/Active");
		this.specialSkillHolder[1] = (foundChild != null) ? foundChild.gameObject : null;
		
		foundChild = this.transform.FindChild("SelectLeader/JackBarrel/Description");
		if(foundChild != null)
		{
			UILabel localizedText = foundChild.GetComponent<UILabel>();
			if(localizedText != null)
			{
                localizedText.text = Language.Get("JACK_BARREL_SELECT_DESCRIPTION", "Text");
			}
		}
		
		foundChild = this.transform.FindChild("SelectLeader/WalkerDePlanc/Description");
		if(foundChild != null)
		{
			UILabel localizedText = foundChild.GetComponent<UILabel>();
			if(localizedText != null)
			{
                localizedText.text = Language.Get("WALKER_DE_PLANK_SELECT_DESCRIPTION", "Text");
			}
		}
		
		// Both arrays must exist before SwitchLeamder or InitializeUI run below, because DrawBars
		// and GetRemainingSkilllPointsFor read them.
		this.initialSkillLevel = new int[]
		{
			LeaderManager.Instance.Leader_Points_Hitpoints,
			LeaderManager.Instance.Leader_Points_Damage,
			LeaderManager.Instance.Leader_Points_Movement,
		};

		//Set the other counters initially to zero
		this.localSkillLevel = new int[] { 0, 0, 0 };
		
		// With no leader chosen yet, the selection screen opens instead; LeaderSwitchCallback
		// ignores its argument, so null is fine.
		if (LeaderManager.Instance.Leader != UnitTypes.NONE)
		{
			this.SwitchLeamder(LeaderManager.Instance.Leader);
		}
		else
		{
			this.LeaderSwitchCallback(null);
		}
		
		if (this.switchLeaderButton)
		{
			UIEventListener.Get(this.switchLeaderButton).onClick += this.LeaderSwitchCallback;
		}
		
		if (this.confirmLeaderSelection)
		{
			UIEventListener.Get(this.confirmLeaderSelection).onClick += this.ConfirmLeaderCallback;
		}
		
		if (this.leaderSwitchButton)
		{
			UIEventListener.Get(this.leaderSwitchButton).onClick += this.SwitchLeadeSwitchCallback;
		}
		
		if (this.resetPointsButton)
		{
			UIEventListener.Get(this.resetPointsButton).onClick += this.ResetLocalPointsCallback;
		}
		
		// Runs even after SwitchLeamder has drawn, because the LeaderSwitchCallback path draws
		// nothing itself.
		this.InitializeUI();
	}
	
	/// <summary>
	/// Does nothing until a leader is shown; SwitchLeamder calls this directly to point the model
	/// renderer at the new leader. An existing generator is reused; otherwise the prefab is loaded
	/// from Resources and instantiated.
	/// </summary>
	private void OnEnable()
	{
		if (this.currentLeader == UnitTypes.NONE)
			return;
		
		this.drawer = FindObjectOfType(typeof(GameObjectImageGenerator)) as GameObjectImageGenerator;
		if (this.drawer)
		{
			// The background alpha is zero; the same colour is set in both branches.
			this.drawer.BackgroundColor = new Color(74 / 255.0f, 77 / 255.0f, 74 / 255.0f, 0f);
			this.drawer.SetLeaderLoungeUnit(this.currentLeader);
		}
		else
		{
			Object resource = Resources.Load("GUI/GameObjectImage");
			if (resource)
			{
				GameObject game = (GameObject)Instantiate(resource, new Vector3(10000f, 10000f, 10000f), Quaternion.identity);
				this.drawer = game.GetComponent<GameObjectImageGenerator>();
				if (this.drawer)
				{
					this.drawer.BackgroundColor = new Color(74 / 255.0f, 77 / 255.0f, 74 / 255.0f, 0f);
					this.drawer.SetLeaderLoungeUnit(this.currentLeader);
				}
			}
			else
			{
				// The drawer stays null here, so the camera hookup below is skipped.
				Debug.LogError("Missing GameObjectImage generator texture!", this);
			}
		}
		
		//Assign proper game camera to image spawn so it can render
		if (this.drawer && this.Leader3DImage)
		{
			this.Leader3DImage.buildingCamera = this.drawer.rtsCamera;
		}
	}
	#endregion
	
	#region callbacks
	/// <summary>
	/// Sets the shown leader, refreshes the model, then chooses the buttons. Confirm shows when no
	/// leader is chosen yet or when the current leader is viewed; otherwise the paid switch
	/// container shows.
	/// </summary>
	internal void SwitchLeamder(UnitTypes a_leaderType)
	{
		this.currentLeader = a_leaderType;
		this.OnEnable();
		
		//Update buttons
		if (LeaderManager.Instance.Leader == UnitTypes.NONE)
		{
			NGUITools.SetActive(this.confirmLeaderSelection, true);
			NGUITools.SetActive(this.leaderSwitchContainer, false);	
		}
		else
		{
			if (LeaderManager.Instance.Leader == a_leaderType)
			{
				NGUITools.SetActive(this.confirmLeaderSelection, true);
				NGUITools.SetActive(this.leaderSwitchContainer, false);	
			}
			else
			{
				NGUITools.SetActive(this.confirmLeaderSelection, false);
				NGUITools.SetActive(this.leaderSwitchContainer, true);	
			}
		}

		this.InitializeUI();
	}
	
	/// <summary>
	/// Rebuilds the whole screen from LeaderManager and both skill arrays on every call, so any
	/// state change needs a call afterwards to show up.
	/// </summary>
	private void InitializeUI()
	{
		//Level
		Transform foundObject = this.transform.FindChild("LeaderLevel");
		if (foundObject)
		{
			if (foundObject.gameObject)
			{
				UILabel test = foundObject.GetComponentInChildren<UILabel>();
				if (test)
				{
					test.text = LeaderManager.Instance.Leader_XPLevel.ToString();
				}
			}
		}
		
		//XP Bar
		foundObject = this.transform.FindChild("XpBar");
		if (foundObject)
		{
			if (foundObject.gameObject)
			{
				UILabel test = foundObject.GetComponentInChildren<UILabel>();
				if (test)
				{
					test.text = LeaderManager.Instance.Leader_XP.ToString();
				}
			}
		}
		
		//Update skill points indicator
		
		if (this.skillPointsText != null)
		{
			// For example, with 5 stored points and 2 pending it shows 3. Reset is enabled only
			// while some committed points exist that it could refund.
			this.skillPointsText.text = this.GetRemainingSkilllPointsFor().ToString();
			UIButton testButton = this.resetPointsButton.GetComponent<UIButton>();
			if (testButton != null)
			{
				if (LeaderManager.Instance.Leader_Points_Hitpoints > 0 || LeaderManager.Instance.Leader_Points_Damage > 0 || LeaderManager.Instance.Leader_Points_Movement > 0)
				{
					testButton.isEnabled = true;
				}
				else
				{
					testButton.isEnabled = false;
				}
			}
		}
		
		//Update leader description
		if (this.leaderDescription != null)
		{
			this.leaderDescription.text = this.GetDescription();
		}
		
		//Update leader name
		if (LeaderManager.Instance.Leader != UnitTypes.NONE)
		{
			// The name comes from LeaderManager's committed leader, not from currentLeader.
			if (LeaderManager.Instance.Leader == UnitTypes.LEADER_CAPTAIN_JACK_BARREL)
			{
                LeaderName.text = Language.Get("LEADER_CAPTAIN_JACK_BARREL", "Text");
			}
			else
			{
                LeaderName.text = Language.Get("LEADER_WALKER_LE_PLANC", "Text");
			}
		}

		//Check if local skill level was changed
		bool somethingChanged = false;
		for (int i = 0; i < this.localSkillLevel.Length; i++)
		{
			if (this.localSkillLevel[i] > 0)
			{
				somethingChanged = true;
			}
		}
		
		//Disable / enable undo and done button
		Transform child = this.transform.FindChild("Apply");
		if (child && child.gameObject)
		{
			NGUITools.SetActive(child.gameObject, somethingChanged);
		}
		
		child = this.transform.FindChild("Cancel");
		if (child && child.gameObject)
		{
			NGUITools.SetActive(child.gameObject, somethingChanged);
		}
		
		child = this.transform.FindChild("Reset");
		if (child && child.gameObject)
		{
			NGUITools.SetActive(child.gameObject, !somethingChanged);
		}
		
		//Disable/enable information display if no changed were being made
		if (this.skillDescription)
		{
			NGUITools.SetActive(this.skillDescription.gameObject, somethingChanged);
		}
		
		if (this.skillTitle)
		{
			NGUITools.SetActive(this.skillTitle.gameObject, somethingChanged);
		}
		
		//Update reset dialog price
		if (this.resetPriceText)
		{
			this.resetPriceText.text = LeaderManager.Instance.GetLeaderResetPrice.ToString();
		}
		
		//Draw stats and bars
		this.DrawBars();
		
		//Refresh images
		for (int i = 0; i < this.specialSkillHolder.Length; i++)
		{
			if (this.specialSkillHolder[i] == null)
				continue;
			
			Transform child2 = this.specialSkillHolder[i].transform.FindChild("Background");
			UISprite data = child2.GetComponent<UISprite>();
			if (data)
			{
				// Slot 0 gets the passive frame and slot 1 the active one.
				bool isActive = (i != 0);
				
				data.spriteName = this.GetImageFrameTexture(this.currentLeader, isActive);
			}
		}
	}
	
	/// <summary>
	/// Runs every frame: it hides confirm while no leader is shown and enables the switch button
	/// only for paying accounts.
	/// </summary>
	private void Update()
	{
		if (this.currentLeader == UnitTypes.NONE)
		{
			NGUITools.SetActive(this.confirmLeaderSelection, false);
		}
		
		UIButton btn = (switchLeaderButton != null) ? this.switchLeaderButton.GetComponent<UIButton>() : null;
		if (btn)
		{
			btn.isEnabled = GameManager.Instance.CheckAccountIsPayer();
		}
	}
	
	/// <summary>
	/// Opens the selection screen with confirm visible and the paid switch hidden.
	/// </summary>
	internal void LeaderSwitchCallback(GameObject go)
	{
		if (this.leaderSelectionScreen)
		{
			NGUITools.SetActive(this.leaderSelectionScreen, true);	
		}
		
		NGUITools.SetActive(this.confirmLeaderSelection, true);
		NGUITools.SetActive(this.leaderSwitchContainer, false);
	}

	/// <summary>
	/// Walker gets its own sprites; every other leader type falls to the default pair.
	/// </summary>
	private string GetImageFrameTexture(UnitTypes type, bool active)
	{
		switch(type)
		{
		case UnitTypes.LEADER_WALKER_LE_PLANC:
			return active ? "leader_upgrade_special_firebarrage" : "leader_upgrade_special_rangedplus";
		default:
			return active ? "leader_upgrade_special_groundsmash" : "leader_upgrade_special_meleeplus";
		}
	}
	
	/// <summary>
	/// For each stat, the bar level is committed plus pending, and the committed part is tinted as
	/// old. "Effect" shows the gain from pending points only: the upgrade amount at committed plus
	/// pending levels minus the amount at committed levels. For example, amounts 10 at level 2 and
	/// 15 at level 3 with one pending point show "+5". "Value" shows the level-0 unit stat plus the
	/// committed upgrade, so pending points do not move it. A missing UpgradeStat counts as 0.
	/// </summary>
	private void DrawBars()
	{
		for (int i = 0; i < this.levelBars.Length; ++i)
		{
			if (this.levelBars[i] != null)
			{
				this.levelBars[i].Level = (this.localSkillLevel[i] + this.initialSkillLevel[i]);
				this.levelBars[i].TintOld = true;
				this.levelBars[i].SetOldCount(this.initialSkillLevel[i]);
			}
			
			// The order must match the skill array indices and the base stat array below:
			// hitpoints, damage, speed.
			UpgradeType[] upgradeArray = new UpgradeType[] { UpgradeType.Hitpoints, UpgradeType.Damage, UpgradeType.MovementSpeed };
			
			if (this.statHolder[i] != null)
			{
				UnitLevelStat stat = UnitManager.Instance.GetUnitLevelStats(this.currentLeader, 0);
				float[] array = new float[] { stat.maxHitpoints, stat.damage, stat.walkSpeed };
				
				//General upgrade
				Transform foundLabel = this.statHolder[i].transform.FindChild("Effect");
				if (foundLabel)
				{
					UILabel label = foundLabel.GetComponentInChildren<UILabel>();
					if (label)
					{
						int beforeAmount = 0;
						int afterAmount = 0;
						
						UpgradeStat previousStat = UnitManager.Instance.GetUpgradeStat(this.currentLeader, upgradeArray[i], this.initialSkillLevel[i]);
						if (previousStat != null)
						{
							beforeAmount = previousStat.amount;
						}
						
						UpgradeStat afterStat = UnitManager.Instance.GetUpgradeStat(this.currentLeader, upgradeArray[i], this.initialSkillLevel[i] + this.localSkillLevel[i]);
						if (afterStat != null)
						{
							afterAmount = afterStat.amount;
						}
						
						label.text = "+" + (afterAmount - beforeAmount);
					}
				}
				
				foundLabel = this.statHolder[i].transform.FindChild("Value");
				if (foundLabel)
				{
					UILabel label = foundLabel.GetComponentInChildren<UILabel>();
					if (label)
					{
						float baseValue = 0f;
						baseValue += array[i];
						
						UpgradeStat currentUpgradeStat = UnitManager.Instance.GetUpgradeStat(this.currentLeader, upgradeArray[i], this.initialSkillLevel[i]);
						if (currentUpgradeStat != null)
						{
							baseValue += currentUpgradeStat.amount;
						}
						
						label.text = baseValue.ToString();
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Commits the shown leader at no cost, closes the selection screen and sets the name label
	/// directly.
	/// </summary>
	private void ConfirmLeaderCallback(GameObject go)
	{
		//Close the screen
		if (this.leaderSelectionScreen)
		{
			NGUITools.SetActive(this.leaderSelectionScreen, false);
		}
		
		GameManager.Instance.SetLeader(currentLeader);
		
		if (this.currentLeader == UnitTypes.LEADER_CAPTAIN_JACK_BARREL)
		{
			this.LeaderName.text = "Dalton John";
		}
		else
		{
			this.LeaderName.text = "Walker De Planc";
		}
	}
	
	/// <summary>
	/// Paid leader switch. The payer check repeats the button state set in Update. The selection
	/// screen closes before the price check, so it also closes when the player cannot pay.
	/// </summary>
	private void SwitchLeadeSwitchCallback(GameObject go)
	{
		if (!GameManager.Instance.CheckAccountIsPayer())
			return;
		
		if (this.leaderSelectionScreen)
		{
			NGUITools.SetActive(this.leaderSelectionScreen, false);
		}
		
		//Pay skulls and switch
		int price = 150;
		
		//Check if player has enough skulls
		if (GameManager.Instance.GetSkullAmount() < price)
		{
			// Passes the shortfall; for example, 100 skulls against the price of 150 asks for 50.
			GUIManager.Instance.ShowNotEnoughSkullsDialog(price - GameManager.Instance.GetSkullAmount());
			return;
		}
		
		GameManager.Instance.SetLeader(currentLeader);
		
		//Make api call
		EventManager.Instance.AddAPIEvent(
            PirateEventCreator.SkullSpecific(PirateEventCreator.SkullUseTarget.LeaderPurchase, price, false, currentLeader.ToString(), eBuildingType.NONE, -1, 
		                                    string.Empty));
		
		EventManager.Instance.AddEvent(	PirateEventCreator.CurrencyUse(InGameCurrency.SKULLS, price,
		                                                               "Switch leader to " + currentLeader.ToString()));
		GameManager.Instance.SetSkullAmount(GameManager.Instance.GetSkullAmount() - price);
		
		//Reset counters
		for (int i = 0; i < 3; i++)
		{
			this.initialSkillLevel[i] = 0;
			this.localSkillLevel[i] = 0;
		}
		
		// Refunds the committed points into the spendable pool; for example, hitpoints 3, damage
		// 2, movement 1 and 0 spendable become 6 spendable with every category at 0. Pending
		// points were never taken from the pool, so zeroing them above refunds nothing extra.
		LeaderManager.Instance.Leader_Skillpoints += LeaderManager.Instance.Leader_Points_Hitpoints;
		LeaderManager.Instance.Leader_Points_Hitpoints = 0;
		
		LeaderManager.Instance.Leader_Skillpoints += LeaderManager.Instance.Leader_Points_Damage;
		LeaderManager.Instance.Leader_Points_Damage = 0;
		
		LeaderManager.Instance.Leader_Skillpoints += LeaderManager.Instance.Leader_Points_Movement;
		LeaderManager.Instance.Leader_Points_Movement = 0;
		
		this.InitializeUI();
	}
	
	/// <summary>
	/// Same refund as the paid switch but keeps the leader; the price comes from LeaderManager, and
	/// the player's reset count goes up before the charge.
	/// </summary>
	private void ResetLocalPointsCallback(GameObject go)
	{
		int price = LeaderManager.Instance.GetLeaderResetPrice;
		
		//Check if player has enough skulls
		if (GameManager.Instance.GetSkullAmount() < price)
		{
			GUIManager.Instance.ShowNotEnoughSkullsDialog(price - GameManager.Instance.GetSkullAmount());
			return;
		}
		
		GameManager.Instance.LocalPlayerData.SetLeaderResetCount(GameManager.Instance.LocalPlayerData.GetLeaderResetCount() + 1);

		//Make api call
		EventManager.Instance.AddAPIEvent(PirateEventCreator.SkullSpecific(
			PirateEventCreator.SkullUseTarget.LeaderTalentReset, price, false, string.Empty, eBuildingType.NONE, -1, string.Empty));
		
		EventManager.Instance.AddEvent(	PirateEventCreator.CurrencyUse(InGameCurrency.SKULLS, price,
		                                                               "Reset leader points for " + currentLeader.ToString()));
		GameManager.Instance.SetSkullAmount(GameManager.Instance.GetSkullAmount() - price);
		
		//Reset counters
		for (int i = 0; i < 3; i++)
		{
			this.initialSkillLevel[i] = 0;
			this.localSkillLevel[i] = 0;
		}
		
		LeaderManager.Instance.Leader_Skillpoints += LeaderManager.Instance.Leader_Points_Hitpoints;
		LeaderManager.Instance.Leader_Points_Hitpoints = 0;
		
		LeaderManager.Instance.Leader_Skillpoints += LeaderManager.Instance.Leader_Points_Damage;
		LeaderManager.Instance.Leader_Points_Damage = 0;
		
		LeaderManager.Instance.Leader_Skillpoints += LeaderManager.Instance.Leader_Points_Movement;
		LeaderManager.Instance.Leader_Points_Movement = 0;
		
		this.InitializeUI();
	}
	
	/// <summary>
	/// Upgrades only while unpledged points remain. Committed plus pending is capped at 10: for
	/// example, 9 committed plus 0 pending becomes 1 pending, and the next click leaves it at 1.
	/// Info and redraw still run at the cap.
	/// </summary>
	internal void UpgradeButtonCallback(LeaderSkills a_button)
	{
		//Check if there are free points
		if (this.GetRemainingSkilllPointsFor() <= 0)
			return;
		
		int type = (int)a_button;
		
		//Raise the local skill level up to the cap
		if ((this.localSkillLevel[type] + this.initialSkillLevel[type]) < 10)
		{
			this.localSkillLevel[type]++;
		}
		
		this.ShowInformationForState(a_button);
		
		this.InitializeUI();
	}
	
	/// <summary>
	/// Only shows the skill text; pending counts stay the same.
	/// </summary>
	internal void DowngradeButtonCallback(LeaderSkills a_button)
	{
		this.ShowInformationForState(a_button);
	}
	
	/// <summary>
	/// Keys join a leader prefix with the enum name; for example, SKILL_DAMAGE for Jack Barrel
	/// gives "JACK_BARREL_SKILL_DAMAGE_DESC", and the title key is "LEADER_SKILL_DAMAGE",
	/// upper-cased.
	/// </summary>
	private void ShowInformationForState(LeaderSkills a_button)
	{
		string key = string.Empty;
		if (this.currentLeader == UnitTypes.LEADER_CAPTAIN_JACK_BARREL)
		{
			key = "JACK_BARREL_" + a_button.ToString() + "_DESC";
		}
		else
		{
			key = "WALKER_DE_PLANK_" + a_button.ToString() + "_DESC";
		}

		//Set description and information text
		if(this.skillDescription)
		{
            this.skillDescription.text = Language.Get(key, "Text");
			NGUITools.SetActive(this.skillDescription.gameObject, true);
		}
		
		key = "LEADER_" + a_button.ToString();
		
		if(this.skillTitle)
		{
            this.skillTitle.text = Language.Get(key, "Text").ToUpper();
			NGUITools.SetActive(this.skillTitle.gameObject, true);
		}
	}
	
	/// <summary>
	/// Leader_Skillpoints holds the unspent committed pool, since ApplyPoints subtracts from it, so
	/// only the pending points are taken off here.
	/// </summary>
	private int GetRemainingSkilllPointsFor()
	{
		int usedPoints = 0;
		
		for (int i = 0; i < 3; i++)
		{
			usedPoints += this.localSkillLevel[i];
		}
		
		return LeaderManager.Instance.Leader_Skillpoints - usedPoints;
	}
	
	/// <summary>
	/// Adds the pending points to LeaderManager's per-stat counts and takes them from the pool. For
	/// example, hitpoints 2 with 1 pending and a pool of 4 become hitpoints 3 and a pool of 3. It
	/// then re-snapshots initialSkillLevel so the bars show the new baseline.
	/// </summary>
	internal void ApplyPoints()
	{
		LeaderManager.Instance.Leader_Points_Hitpoints += this.localSkillLevel[0];
		LeaderManager.Instance.Leader_Points_Damage += this.localSkillLevel[1];
		LeaderManager.Instance.Leader_Points_Movement += this.localSkillLevel[2];
		
		//Reset skillpoints
		for (int i = 0; i < this.localSkillLevel.Length; i++)
		{
			LeaderManager.Instance.Leader_Skillpoints -= this.localSkillLevel[i];
			this.localSkillLevel[i] = 0;
		}
		
		this.initialSkillLevel[0] = LeaderManager.Instance.Leader_Points_Hitpoints;
		this.initialSkillLevel[1] = LeaderManager.Instance.Leader_Points_Damage;
		this.initialSkillLevel[2] = LeaderManager.Instance.Leader_Points_Movement;
		
		this.InitializeUI();
	}
	
	/// <summary>
	/// Gives an empty text for any other leader type.
	/// </summary>
	private string GetDescription()
	{
		switch (this.currentLeader)
		{
		case UnitTypes.LEADER_WALKER_LE_PLANC:
			return Language.Get("WALKER_DE_PLANK_DESCRIPTION", "Text");
			
		case UnitTypes.LEADER_CAPTAIN_JACK_BARREL:
			return Language.Get("JACK_BARREL_DESCRIPTION", "Text");
			
		default:
			break;
		}
		
		return string.Empty;
	}
	
	/// <summary>
	/// Drops the pending points without touching LeaderManager, so they count as available again.
	/// </summary>
	internal void PenaliseUser()
	{
		for (int i = 0; i < this.localSkillLevel.Length; ++i)
		{
			this.localSkillLevel[i] = 0;
		}
		
		this.InitializeUI();
	}
	#endregion
}

/*
 * Fills the popup shown for a map target (a colony, a rogue camp or a friend's stronghold) and
 * wires its attack or visit button. Start centers the enclosing Map on the target. The colony and
 * rogue paths share setupRadial and compute remaining loot locally from colony and level data. The
 * friend paths show the visit button and start network requests whose callbacks later fill rank,
 * tribe and loot; the Facebook variant also fetches a profile picture. OnDestroy cancels any
 * requests still pending.
 */
using System;
using Prime31;
using UnityEngine;

public class MapRadialMenu : MonoBehaviour
{
	/// <summary>
	/// Each of these holds the value BeginNetworkRequest returned while its request is pending and
	/// -1 otherwise: id for available loot, id_extra2 for player data, id_extra for the tribe;
	/// OnDestroy cancels all three.
	/// </summary>
	private int id = -1;

	private int id_extra = -1;

	private int id_extra2 = -1;

	public GameObject AttackButton;

	public LoadColony AttackColony;

	public GameObject VisitButton;

	public LoadFriendStronghold VisitStronghold;

	public UITexture PlayerImage;

	public GameObject NpcInfo;

	public UILabel NpcInfoLabel;

	public GameObject Rank;

	public GameObject Stars;

	public UISprite[] StarSprites;

	public UILabel StarPercentageLabel;

	public GameObject SocialIcon;

	public GameObject Loot;

	public UISprite LootSprite;

	public UILabel ExtraLabel;

	public UILabel GoldLabel;

	public UILabel RumLabel;

	public UILabel NameLabel;

	public UILabel LevelLabel;

	public GameObject Tribe;

	public UILabel TribeName;

	public UISprite TribeBGRight;

	public UISprite TribeBGCenter;

	public UISprite TribeIcon;

	public UISprite TribeEdge;

	public UISprite TribeSymbol;

	private Map m_map;

	private void Start()
	{
		// The transform three levels up is taken as the target's position, and the enclosing Map,
		// if any, centers on it.
		Vector3 localPosition = base.transform.parent.parent.parent.localPosition;
		this.m_map = base.transform.GetComponentInParent<Map>();
		if (this.m_map != null)
		{
			this.m_map.CenterColony(localPosition);
		}
	}

	private void OnDestroy()
	{
		if (NetworkManager.Instance)
		{
			NetworkManager.Instance.CancelNetworkRequest(this.id);
			NetworkManager.Instance.CancelNetworkRequest(this.id_extra2);
			NetworkManager.Instance.CancelNetworkRequest(this.id_extra);
		}
	}

	/// <summary>
	/// Sets up the popup for a colony: the loot shown is what remains, max(start − looted, 0) per
	/// resource. For example, 1000 gold with 300 looted shows 700, and with 1200 looted shows 0; a
	/// colony without level data shows 0 of both.
	/// </summary>
	internal void MapRadialInit(eColonyDifficulty difficulty, string ColonyUID, int colonySceneID, string colonySceneString, string targetName, MapVillageSpawn mvs)
	{
		this.setupRadial(difficulty, ColonyUID, colonySceneID, colonySceneString, targetName, mvs);
		int goldLooted = 0;
		int rumLooted = 0;
		ColonyData colonyData = GameManager.Instance.GetColonies().Find((ColonyData x) => x.ColonyId == ColonyUID);
		if (colonyData != null)
		{
			goldLooted = colonyData.GoldLooted;
			rumLooted = colonyData.RumLooted;
		}
		int startingResources = 0;
		int startingRum = 0;
		GameManager.PveLevelData pveLevelData = GameManager.Instance.GetLevelData(ColonyUID);
		if (pveLevelData != null)
		{
			startingResources = pveLevelData.goldAmount;
			startingRum = pveLevelData.rumAmount;
		}
		int availableGold = Mathf.Max(startingResources - goldLooted, 0);
		int availableRum = Mathf.Max(startingRum - rumLooted, 0);
		// extraText true shows ExtraLabel and selects the taller loot panel.
		this.DrawLootResources(availableGold, availableRum, 0, true);
		// The raid manager receives the full starting amounts, not the remaining ones.
		RaidManager.Instance.SetEvilPirateCampResources(startingResources, startingRum);
		if (this.NpcInfoLabel)
		{
			this.NpcInfoLabel.text = Language.Get("UI_COLONY", "Text");
		}
	}

	/// <summary>
	/// Works like MapRadialInit, except that ExtraLabel stays hidden with the short panel, the info
	/// text differs and the name label shows targetName.
	/// </summary>
	internal void MapRadialInitRogue(eColonyDifficulty difficulty, string ColonyUID, int colonySceneID, string colonySceneString, string targetName, MapVillageSpawn mvs)
	{
		this.setupRadial(difficulty, ColonyUID, colonySceneID, colonySceneString, targetName, mvs);
		int goldLooted = 0;
		int rumLooted = 0;
		ColonyData colonyData = GameManager.Instance.GetColonies().Find((ColonyData x) => x.ColonyId == ColonyUID);
		if (colonyData != null)
		{
			goldLooted = colonyData.GoldLooted;
			rumLooted = colonyData.RumLooted;
		}
		int startingResources = 0;
		int startingRum = 0;
		GameManager.PveLevelData pveLevelData = GameManager.Instance.GetLevelData(ColonyUID);
		if (pveLevelData != null)
		{
			startingResources = pveLevelData.goldAmount;
			startingRum = pveLevelData.rumAmount;
		}
		int availableGold = Mathf.Max(startingResources - goldLooted, 0);
		int availableRum = Mathf.Max(startingRum - rumLooted, 0);
		this.DrawLootResources(availableGold, availableRum, 0, false);
		RaidManager.Instance.SetEvilPirateCampResources(startingResources, startingRum);
		if (this.NpcInfoLabel)
		{
			this.NpcInfoLabel.text = Language.Get("UI_REEKING_ROGUES", "Text");
		}
		if (this.NameLabel != null)
		{
			this.NameLabel.text = targetName;
		}
	}

	/// <summary>
	/// Sets up the popup for a friend's stronghold: attack is hidden, and visit is wired to a
	/// LoadFriendStronghold (the assigned one, else the button's existing component, else a newly
	/// added one). Two requests start, and their callbacks fill rank, tribe and loot later.
	/// </summary>
	internal void FriendRadialInit(string levelID, string hisName, string hisFBID)
	{
		if (this.PlayerImage)
		{
			NGUITools.SetActive(this.PlayerImage.gameObject, false);
		}
		if (this.SocialIcon)
		{
			NGUITools.SetActive(this.SocialIcon, false);
		}
		if (this.Loot)
		{
			NGUITools.SetActive(this.Loot, true);
		}
		if (this.NpcInfo)
		{
			NGUITools.SetActive(this.NpcInfo, false);
		}
		if (this.Rank)
		{
			NGUITools.SetActive(this.Rank, false);
		}
		if (this.Stars)
		{
			NGUITools.SetActive(this.Stars, false);
		}
		if (this.Tribe)
		{
			NGUITools.SetActive(this.Tribe, false);
		}
		if (this.VisitButton)
		{
			NGUITools.SetActive(this.VisitButton, true);
			if (this.VisitStronghold == null)
			{
				this.VisitStronghold = this.VisitButton.GetComponent<LoadFriendStronghold>();
			}
			if (this.VisitStronghold == null)
			{
				this.VisitStronghold = this.VisitButton.AddComponent<LoadFriendStronghold>();
			}
			if (this.VisitStronghold)
			{
				this.VisitStronghold.SetData(levelID, hisName, false, "Stronghold_Var_01");
				this.VisitStronghold.SetSource(PirateEventCreator.VisitSource.Map);
			}
		}
		if (this.AttackButton != null)
		{
			NGUITools.SetActive(this.AttackButton, false);
		}
		if (this.NameLabel != null)
		{
			this.NameLabel.text = hisName;
		}
		this.id_extra2 = NetworkManager.Instance.BeginNetworkRequest(new PlayerDataRequest(levelID, true, new Action<string>(this.HandleRankRequestCallback)));
		string endpoint = string.Format("/availableloot?attacker={0}&defender={1}", GameManager.Instance.GetPlayerId(), levelID);
		this.id = NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest(endpoint, null, new Action<string>(this.HandleAvailableLootCallback), false, 0));
	}

	/// <summary>
	/// Works like FriendRadialInit, but the player picture starts visible. When a Facebook session
	/// is valid and the decoded ID is not empty, the picture is hidden behind the social icon until
	/// the profile image arrives.
	/// </summary>
	internal void FriendRadialInit_FB(string levelID, string hisName, string hisFBID)
	{
		if (this.PlayerImage)
		{
			NGUITools.SetActive(this.PlayerImage.gameObject, true);
		}
		if (this.SocialIcon)
		{
			NGUITools.SetActive(this.SocialIcon, false);
		}
		if (this.Loot)
		{
			NGUITools.SetActive(this.Loot, true);
		}
		if (this.NpcInfo)
		{
			NGUITools.SetActive(this.NpcInfo, false);
		}
		if (this.Rank)
		{
			NGUITools.SetActive(this.Rank, false);
		}
		if (this.Stars)
		{
			NGUITools.SetActive(this.Stars, false);
		}
		if (this.Tribe)
		{
			NGUITools.SetActive(this.Tribe, false);
		}
		if (this.AttackButton != null)
		{
			NGUITools.SetActive(this.AttackButton, false);
		}
		if (this.VisitButton != null)
		{
			NGUITools.SetActive(this.VisitButton, true);
			if (this.VisitStronghold == null)
			{
				this.VisitStronghold = this.VisitButton.GetComponent<LoadFriendStronghold>();
			}
			if (this.VisitStronghold == null)
			{
				this.VisitStronghold = this.VisitButton.AddComponent<LoadFriendStronghold>();
			}
			if (this.VisitStronghold)
			{
				this.VisitStronghold.SetData(levelID, hisName, false, "Stronghold_Var_01");
				this.VisitStronghold.SetSource(PirateEventCreator.VisitSource.Map);
			}
		}
		if (this.NameLabel != null)
		{
			this.NameLabel.text = hisName;
		}
		// The ID arrives Base64-encoded and is decoded before both the empty check and the profile
		// fetch.
		hisFBID = NetworkManager.DecodeFromBase64(hisFBID);
		this.id_extra2 = NetworkManager.Instance.BeginNetworkRequest(new PlayerDataRequest(levelID, true, new Action<string>(this.HandleRankRequestCallback)));
		string endpoint = string.Format("/availableloot?attacker={0}&defender={1}", GameManager.Instance.GetPlayerId(), levelID);
		this.id = NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest(endpoint, null, new Action<string>(this.HandleAvailableLootCallback), false, 0));
		bool flag = false;
		flag = FacebookCombo.isSessionValid();
		if (flag && hisFBID != string.Empty)
		{
			if (this.SocialIcon)
			{
				NGUITools.SetActive(this.SocialIcon, true);
			}
			if (this.PlayerImage)
			{
				NGUITools.SetActive(this.PlayerImage.cachedGameObject, false);
			}
			// A null picture leaves the image hidden, so only the social icon shows.
			Facebook.instance.fetchProfileImageForUserId(hisFBID, delegate(Texture2D uploadedPicture)
			{
				if (uploadedPicture != null && this.PlayerImage != null)
				{
					this.PlayerImage.mainTexture = uploadedPicture;
					NGUITools.SetActive(this.PlayerImage.cachedGameObject, true);
				}
			});
		}
	}

	/// <summary>
	/// Hides every star, then shows the first min(amount, 3). Indexes 0 to 2 are read only once
	/// amount reaches them, so the array needs that many entries. For example, amount 2 with 75
	/// shows two stars and "75%".
	/// </summary>
	private void SetupStars(int amount, int percentageAmount)
	{
		UISprite[] starSprites = this.StarSprites;
		for (int i = 0; i < starSprites.Length; i++)
		{
			UISprite uISprite = starSprites[i];
			if (uISprite)
			{
				NGUITools.SetActive(uISprite.gameObject, false);
			}
		}
		if (amount >= 1 && this.StarSprites[0] != null)
		{
			this.StarSprites[0].gameObject.SetActive(true);
		}
		if (amount >= 2 && this.StarSprites[1] != null)
		{
			this.StarSprites[1].gameObject.SetActive(true);
		}
		if (amount >= 3 && this.StarSprites[2] != null)
		{
			this.StarSprites[2].gameObject.SetActive(true);
		}
		if (this.StarPercentageLabel)
		{
			this.StarPercentageLabel.text = percentageAmount + "%";
		}
	}

	/// <summary>
	/// Writes the gold and rum counts; notorietyAmount only picks the panel height, 198 when it is
	/// above zero or extraText is set, else 134.
	/// </summary>
	private void DrawLootResources(int gold, int rum, int notorietyAmount, bool extraText)
	{
		if (this.ExtraLabel)
		{
			NGUITools.SetActive(this.ExtraLabel.gameObject, extraText);
		}
		if (this.GoldLabel)
		{
			this.GoldLabel.text = gold.ToString();
		}
		if (this.RumLabel)
		{
			this.RumLabel.text = rum.ToString();
		}
		if (this.LootSprite)
		{
			if (notorietyAmount > 0 || extraText)
			{
				this.LootSprite.height = 198;
			}
			else
			{
				this.LootSprite.height = 134;
			}
		}
	}

	/// <summary>
	/// Shared colony setup: shows loot, info and stars; hides picture, rank, tribe and visit; and
	/// copies the target's data into the attack button's LoadColony, found or added the same way as
	/// for visit. Stars come from the matching colony record, or zero when none exists.
	/// </summary>
	private void setupRadial(eColonyDifficulty difficulty, string ColonyUID, int colonySceneID, string colonySceneString, string targetName, MapVillageSpawn mvs)
	{
		if (this.PlayerImage)
		{
			NGUITools.SetActive(this.PlayerImage.gameObject, false);
		}
		if (this.SocialIcon)
		{
			NGUITools.SetActive(this.SocialIcon, false);
		}
		if (this.Loot)
		{
			NGUITools.SetActive(this.Loot, true);
		}
		if (this.NpcInfo)
		{
			NGUITools.SetActive(this.NpcInfo, true);
		}
		if (this.Rank)
		{
			NGUITools.SetActive(this.Rank, false);
		}
		if (this.Stars)
		{
			NGUITools.SetActive(this.Stars, true);
		}
		if (this.Tribe)
		{
			NGUITools.SetActive(this.Tribe, false);
		}
		if (this.VisitButton)
		{
			NGUITools.SetActive(this.VisitButton, false);
		}
		if (this.AttackButton)
		{
			if (this.AttackColony == null)
			{
				this.AttackColony = this.AttackButton.GetComponent<LoadColony>();
			}
			if (this.AttackColony == null)
			{
				this.AttackColony = this.AttackButton.AddComponent<LoadColony>();
			}
			if (this.AttackColony)
			{
				this.AttackColony.colonyID = ColonyUID;
				this.AttackColony.sceneDifficulty = difficulty;
				this.AttackColony.colonySceneID = colonySceneID;
				this.AttackColony.colonySceneString = colonySceneString;
				this.AttackColony.targetName = targetName;
				this.AttackColony.m_MVS = mvs;
			}
		}
		ColonyData tempColonyData = GameManager.Instance.GetColonies().Find((ColonyData x) => x.ColonyId == ColonyUID);
		if (tempColonyData != null)
		{
			this.SetupStars(tempColonyData.Stars, tempColonyData.Percentage);
		}
		else
		{
			this.SetupStars(0, 0);
		}
	}

	/// <summary>
	/// Returns the field's string value, or an empty string when the field is absent.
	/// </summary>
	private string UserInformationParse(JSONObject jsonObject, string param)
	{
		return (jsonObject.GetField(param) != null) ? jsonObject.GetField(param).str : string.Empty;
	}

	/// <summary>
	/// Clears id_extra2 first, since the request has finished and must not be cancelled again. A
	/// null JSON result hides the rank block. Otherwise rank shows, a numeric xplevel sets the
	/// level label, and a non-empty tribe value starts a tribe request.
	/// </summary>
	private void HandleRankRequestCallback(string response)
	{
		this.id_extra2 = -1;
		JSONObject jsonObject = new JSONObject(response, -2, false, false);
		if (jsonObject.IsNull)
		{
			if (this.Rank)
			{
				NGUITools.SetActive(this.Rank, false);
			}
			return;
		}
		if (this.Rank)
		{
			NGUITools.SetActive(this.Rank, true);
		}
		JSONObject field = jsonObject.GetField("xplevel");
		if (field != null && field.IsNumber)
		{
			this.LevelLabel.text = Language.Get("LEVEL_UP_LEVEL", "Sheet1") + " " + field.n;
		}
		JSONObject field2 = jsonObject.GetField("tribe");
		if (field2 != null && !string.IsNullOrEmpty(field2.str))
		{
			// The tribe callback clears id_extra the same way, then either hides the tribe block
			// on a null result or fills it. Colours default to DarkBlue and LightGreen and the
			// symbol to 1, each overridden by its field when present, with colour names matched
			// case-insensitively.
			this.id_extra = NetworkManager.Instance.BeginNetworkRequest(new TribeRequest(field2.str, true, delegate(string tribeResponse)
			{
				this.id_extra = -1;
				JSONObject jSONObject = new JSONObject(tribeResponse, -2, false, false);
				if (jSONObject.IsNull)
				{
					if (this.Tribe)
					{
						NGUITools.SetActive(this.Tribe, false);
					}
				}
				else if (this.Tribe)
				{
					NGUITools.SetActive(this.Tribe, true);
					BaseTribePanel.EmblemColor primarycolor = BaseTribePanel.EmblemColor.DarkBlue;
					BaseTribePanel.EmblemColor secondarycolor = BaseTribePanel.EmblemColor.LightGreen;
					int num = 1;
					if (jSONObject.HasField("primary_color"))
					{
						primarycolor = (BaseTribePanel.EmblemColor)Enum.Parse(typeof(BaseTribePanel.EmblemColor), jSONObject["primary_color"].str, true);
					}
					if (jSONObject.HasField("secondary_color"))
					{
						secondarycolor = (BaseTribePanel.EmblemColor)Enum.Parse(typeof(BaseTribePanel.EmblemColor), jSONObject["secondary_color"].str, true);
					}
					if (jSONObject.HasField("symbol"))
					{
						num = (int)jSONObject["symbol"].n;
					}
					// The name is URL-unescaped. The primary colour tints the right and centre
					// backgrounds and the icon, the secondary tints symbol and edge, and symbol 4
					// selects sprite Emblem_symbol_4.
					this.TribeName.text = NetworkManager.UnEscapeUrl(this.UserInformationParse(jSONObject, "name"));
					this.TribeBGRight.color = (this.TribeBGCenter.color = (this.TribeIcon.color = BaseTribePanel.EnumToColor(primarycolor)));
					this.TribeSymbol.color = (this.TribeEdge.color = BaseTribePanel.EnumToColor(secondarycolor));
					this.TribeSymbol.spriteName = "Emblem_symbol_" + num;
				}
			}));
		}
	}

	/// <summary>
	/// Clears id, then reads gold, rum and notoriety, using 0 for any missing field and truncating
	/// values to int. extraText is false here, so notoriety 5 gives the tall panel and 0 the short
	/// one.
	/// </summary>
	private void HandleAvailableLootCallback(string response)
	{
		this.id = -1;
		JSONObject jsonObject = new JSONObject(response, -2, false, false);
		int gold = (!jsonObject.HasField("gold")) ? 0 : ((int)jsonObject["gold"].n);
		int rum = (!jsonObject.HasField("rum")) ? 0 : ((int)jsonObject["rum"].n);
		int notoriety = (!jsonObject.HasField("notoriety")) ? 0 : ((int)jsonObject["notoriety"].n);
		this.DrawLootResources(gold, rum, notoriety, false);
	}
}

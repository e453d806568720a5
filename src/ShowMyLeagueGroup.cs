/*
 * Shows the local player's brawl league group: division name and icon, a ranked list of group
 * members with promotion and demotion arrows, a countdown to league expiry, and a skull rewards
 * dialog. Each enable shows a loading rudder, hides the rows and sends a league request. The
 * reply, handled in OnPlayerListReturn, fills m_LeagueSkullRewards and _myBrawlPlayersData and
 * grows the pool of row objects as needed. If the reply is empty or lacks league data and the
 * player has no brawl level, a single assign-and-join request runs, and its callback repeats the
 * league request. RewardsButtonClick later reads the stored reward list to fill the dialog.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShowMyLeagueGroup : MonoBehaviour
{
	public UILabel header;
	public GameObject _leaguePlayerDisplayPrefab;
	public GameObject _scrollPanel;
	public List<GameObject> _myBrawlPlayersDisplay;
	public List<BrawlPlayerData> _myBrawlPlayersData;
	public UISprite[] _leftBrawlIcon;
	public UILabel _brawlName;
	public UILabel _brawlTimer;
	public GameObject rewardsButton;
	public DisplayRudder _rudderDisplay;
	// Server brawl reward feature.
	private List<int> m_LeagueSkullRewards = new List<int>();
	/// <summary>
	/// Holds -1 while no assign-and-join request is pending, and otherwise the value
	/// BeginNetworkRequest returned. This keeps a second empty reply from starting another assign
	/// until league data arrives and resets it.
	/// </summary>
	private int m_RetryCountPlayerList = -1;

	void Start()
	{
		_myBrawlPlayersDisplay = new List<GameObject>();
		_myBrawlPlayersData = new List<BrawlPlayerData>();

		RaidManager.Instance._attackType = RaidManager.AttackType.BRAWL_MATCH;
		
		// Set the brawl data

		int li = GameManager.Instance.LocalPlayerData.GetBrawlLvl() + 1; // +1: Because of arrays starting at zero.
		// Example: a brawl level of -1 gives 0, which is clamped to 1, so a player with no league
		// sees the division 1 name.
		if (li < 1)
		{
			li = 1;
		}

		_brawlName.text = Language.Get("DIVISION_" + li + "_NAME");

		// Set the correct league icon.
		for (int i = 0; i < _leftBrawlIcon.Length; i++)
		{
			// Only the icon whose index equals the brawl level is shown, so with level -1 all
			// icons are hidden.
			NGUITools.SetActive(_leftBrawlIcon[i].gameObject, GameManager.Instance.LocalPlayerData.GetBrawlLvl() == i);
		}
	}

	// Use this for initialization
	void OnEnable()
	{
		//Set up header
		header.text = Language.Get("BRAWL_GROUP");

		// The reply arrives later in OnPlayerListReturn. Until then, InitRudder hides the rows and
		// shows the loader.
		NetworkManager.Instance.BeginNetworkRequest(new MyLeagueRequest(OnPlayerListReturn));

		InitRudder();

		// Start the timer updater.
		StartCoroutine(LeagueTimerUpdater());
	}

	/// <summary>
	/// Fills the rewards dialog from m_LeagueSkullRewards and does nothing before a reply has
	/// stored any rewards. Container i reads position i + 1, and a position past the end of the
	/// list wraps to 0. For example, 4 rewards and 4 containers read positions 1, 2, 3 and 0. The
	/// last container's rank shows a range up to the number of row objects, such as 4-10.
	/// </summary>
	public void RewardsButtonClick()
	{
		if (m_LeagueSkullRewards == null)
		{
			return;
		}
		if (m_LeagueSkullRewards.Count == 0)
		{
			return;
		}

		UIPanel overlay = GUIManager.Instance.ShowLeagueRewardsDialog();
		if (overlay != null)
		{
			LeagueSkullRewardsDialog myDialog = overlay.GetComponent<LeagueSkullRewardsDialog>();
			if (myDialog != null)
			{
				int validRewardCount = 0;
				for (int i = 0; i < myDialog.containers.Length; i++)
				{
					LeagueSkullRewardsDialog.Container container = myDialog.containers[i];
					int index = i + 1;
					// Make sure we stay within bounds.
					if (index >= m_LeagueSkullRewards.Count) index = 0;
					int reward = m_LeagueSkullRewards[index];
					// A zero reward hides its container and leaves it out of validRewardCount.
					if (reward == 0)
					{
						NGUITools.SetActive(container.gameObject, false);
						continue;
					}

					if ((bool)container.rank)
					{
						if (i < myDialog.containers.Length - 1)
						{
							container.rank.text = (i + 1).ToString();
						}
						else
						{
							container.rank.text = myDialog.containers.Length.ToString() + "-" + _myBrawlPlayersDisplay.Count.ToString();
						}
					}
					if ((bool)container.skulls)
					{
						container.skulls.text = "+" + reward;
					}
					validRewardCount++;
				}

				// The 480 units are split over the shown containers, so 4 shown gives cells 120
				// high. Setting repositionNow makes the grid lay them out again.
				float minCellHeight = 480f;
				if (validRewardCount > 0)
				{
					minCellHeight = minCellHeight / validRewardCount;
				}
				if ((bool)myDialog.grid)
				{
					myDialog.grid.cellHeight = minCellHeight;
					myDialog.grid.repositionNow = true;
				}
			}
		}
	}

	/// <summary>
	/// Handles the league reply: reads the promotion and demotion counts, rebuilds the reward and
	/// player data, then fills one row per player. A missing league_info, league_rewards or reward
	/// field logs an error, closes the in-game panel and clears the active building.
	/// </summary>
	public void OnPlayerListReturn(string response)
	{
		// A destroyed Unity object compares equal to null, so a reply that arrives after this
		// panel is gone is dropped.
		if (this == null)
		{
			return;
		}

		// An empty or literal "null" reply here, and a reply without league_data below, starts the
		// assign request only when the player has no brawl level and no assign is pending.
		if (string.IsNullOrEmpty(response) || response == "null")
		{
			// The player may not be in a league yet, request it.
			if (GameManager.Instance.LocalPlayerData.GetBrawlLvl() < 0 && m_RetryCountPlayerList == -1)
			{
				m_RetryCountPlayerList = NetworkManager.Instance.BeginNetworkRequest(new AssignAndJoinLeagueData(GameManager.Instance.GetPlayerId(), OnAssignLeagueSuccess));
			}
			return;
		}

		JSONObject leagueResponse = new JSONObject(response);
		if (leagueResponse == null || leagueResponse.IsNull || !leagueResponse.HasField("league_data"))
		{
			// The player may not be in a league yet, request it.
			if (GameManager.Instance.LocalPlayerData.GetBrawlLvl() < 0 && m_RetryCountPlayerList == -1)
			{
				m_RetryCountPlayerList = NetworkManager.Instance.BeginNetworkRequest(new AssignAndJoinLeagueData(GameManager.Instance.GetPlayerId(), OnAssignLeagueSuccess));
			}
			return;
		}

		// Valid data arrived, so a later empty reply may start a new assign request.
		m_RetryCountPlayerList = -1;

		// Hide the rudder as I now have loaded the Brawl data.
		if (_rudderDisplay != null)
		{
			_rudderDisplay.SetActive(false);
		}

		int brawlPromo = 0;
		int brawlDemot = 0;
		if (!leagueResponse.IsNull)
		{
			if (!leagueResponse.HasField("league_info"))
			{
				// Invalid data received. Do nothing!
				Debug.LogError("No league promotion/demotion information received!");
				GUIManager.Instance.HideCurrentInGamePanel();
				BuildingManager.Instance.activeBuilding = null;
				return;
			}
			else
			{
				JSONObject leagueInfo = leagueResponse.GetField("league_info");
				// Both counts stay 0 when their field is absent.
				leagueInfo.GetField(ref brawlPromo, "brawl_promo");
				leagueInfo.GetField(ref brawlDemot, "brawl_demot");
			}

			// A group without a players field lists no one.
			List<JSONObject> leaguePlayers = new List<JSONObject>();
			if (leagueResponse.HasField("league_data"))
			{
				JSONObject leagueData = leagueResponse.GetField("league_data");
				if (leagueData.HasField("players"))
				{
					leaguePlayers = leagueData["players"].list;
				}
			}
			else
			{
				// Invalid data received. Do nothing!
				Debug.LogError("No league players received!");
				GUIManager.Instance.HideCurrentInGamePanel();
				BuildingManager.Instance.activeBuilding = null;
				return;
			}

			List<JSONObject> leagueRewards = null;
			if (leagueResponse.HasField("league_rewards"))
			{
				leagueRewards = leagueResponse["league_rewards"].list;
			}
			else
			{
				// Invalid data received. Do nothing!
				Debug.LogError("No league rewards received!");
				GUIManager.Instance.HideCurrentInGamePanel();
				BuildingManager.Instance.activeBuilding = null;
				return;
			}

			// Initialise the reward skulls array.
			m_LeagueSkullRewards.Clear();
			// One zero slot per reward entry, so only positions 0 to Count - 1 are accepted below.
			for (int i = 0; i < leagueRewards.Count; i++)
			{
				m_LeagueSkullRewards.Add(0);
			}
			// We have rewards, enable the button.
			if (leagueRewards.Count > 0 && rewardsButton != null)
			{
				NGUITools.SetActive(rewardsButton, true);
			}
			else
			{
				NGUITools.SetActive(rewardsButton, false);
			}

			foreach (JSONObject reward in leagueRewards)
			{
				if (!reward.HasField("league_reward_position") || !reward.HasField("league_reward_skulls"))
				{
					// Invalid data received. Do nothing!
					Debug.LogError("No league rewards for this position found!");
					GUIManager.Instance.HideCurrentInGamePanel();
					BuildingManager.Instance.activeBuilding = null;
					return;
				}

				int rewardPosition = reward.GetInt("league_reward_position", -1);
				// Make sure the position is within bounds.
				if (rewardPosition < 0 || rewardPosition >= m_LeagueSkullRewards.Count)
				{
					continue;
				}
				int rewardSkulls = reward.GetInt("league_reward_skulls", 0);
				// A repeated position keeps the skulls of the last entry that names it.
				m_LeagueSkullRewards[rewardPosition] = rewardSkulls;
			}

			// We need to create more displays if we have less than the actual number of players.
			if (leaguePlayers.Count > _myBrawlPlayersDisplay.Count)
			{
				// Row objects are pooled across replies and only the shortfall is created, so the
				// pool never shrinks below the largest group seen.
				InstantiateLeaguePlayersFrom(leaguePlayers.Count);
			}
			if (_myBrawlPlayersData == null) _myBrawlPlayersData = new List<BrawlPlayerData>() ;
			_myBrawlPlayersData.Clear();
			for (int i = 0; i < leaguePlayers.Count; i++)
			{
				JSONObject leaguePlayer = leaguePlayers[i];
				// Null entries are skipped, so the data list can be shorter than leaguePlayers
				// while rows are still filled from index 0.
				if (!leaguePlayer || leaguePlayer.IsNull)
				{
					continue;
				}

				BrawlPlayerData brawlPlayerData = new BrawlPlayerData();
				brawlPlayerData.playerID = leaguePlayer.GetString("_id", string.Empty);
				brawlPlayerData.playerName = leaguePlayer.GetString("name", string.Empty);
				brawlPlayerData.brawlPoints = leaguePlayer.GetInt("brawl_pts", 0);
				_myBrawlPlayersData.Add(brawlPlayerData);
			}

			// Update player display
			for (int i = 0; i < _myBrawlPlayersData.Count; i++)
			{
				// A row exists for every index here, because the pool holds at least
				// leaguePlayers.Count objects.
				LeaguePlayerDisplay rowMyBrawl = _myBrawlPlayersDisplay[i].GetComponent<LeaguePlayerDisplay>();
				switch (i)
				{
					// cup display
					case 0:
						rowMyBrawl._firstPlace.gameObject.SetActive(true);
						break;
					case 1:
						rowMyBrawl._secondPlace.gameObject.SetActive(true);
						break;
					case 2:
						rowMyBrawl._thirdPlace.gameObject.SetActive(true);
						break;
				}
				rowMyBrawl.gameObject.SetActive(true);
				rowMyBrawl._playerName.text = _myBrawlPlayersData[i].playerName;
				rowMyBrawl._rankNumber.text = string.Empty + (i + 1);
				rowMyBrawl._brawlPoints.text = _myBrawlPlayersData[i].brawlPoints.ToString();

				// set if attacked or not
				NGUITools.SetActive(rowMyBrawl._fightPlayer.gameObject, false);

				if (GameManager.Instance.IsMe(_myBrawlPlayersData[i].playerID))
				{
					rowMyBrawl._background.spriteName = "lists_bg_stripe_me";
				}
				else
				{
					// A reused row that held the player before gets the row's own background back.
					rowMyBrawl._background.spriteName = _leaguePlayerDisplayPrefab.GetComponent<LeaguePlayerDisplay>()._background.spriteName;
				}

				// Example: with 10 players, brawlPromo 3 and brawlDemot 2, rows 0-2 get up arrows,
				// rows 8 and 9 get down arrows, and rows 3-7 get neither. The demotion cut counts
				// leaguePlayers, not the parsed players.
				if (i < brawlPromo) // above orange zone
				{
					NGUITools.SetActive(rowMyBrawl._upArrow.gameObject, true);
					NGUITools.SetActive(rowMyBrawl._downArrow.gameObject, false);
				}
				else if (i >= leaguePlayers.Count - brawlDemot)		// the last brawlDemot places
				{
					NGUITools.SetActive(rowMyBrawl._upArrow.gameObject, false);
					NGUITools.SetActive(rowMyBrawl._downArrow.gameObject, true);
				}
				else // safe
				{
					NGUITools.SetActive(rowMyBrawl._upArrow.gameObject, false);
					NGUITools.SetActive(rowMyBrawl._downArrow.gameObject, false);
				}

			}
		}
		else
		{
			Debug.LogError("OnPlayerListReturn() got nothing!");
			GUIManager.Instance.HideCurrentInGamePanel();
			BuildingManager.Instance.activeBuilding = null;
		}
	}

	/// <summary>
	/// Creates rows from the current pool size up to amount. Each row is parented to the scroll
	/// panel and stacked 115 units below the one before, starting at y 800, so row 0 sits at 800
	/// and row 3 at 455.
	/// </summary>
	void InstantiateLeaguePlayersFrom(int amount)
	{
		for (int i = _myBrawlPlayersDisplay.Count; i < amount; i++)
		{
			GameObject newPlayerDisplay = (GameObject)Instantiate(_leaguePlayerDisplayPrefab);
			newPlayerDisplay.transform.parent = _scrollPanel.transform;
			Vector3 tempVector = Vector3.zero;
			tempVector.y = 800 + i * -115;
			newPlayerDisplay.transform.localPosition = tempVector;
			newPlayerDisplay.transform.localScale = Vector3.one;
			_myBrawlPlayersDisplay.Add(newPlayerDisplay);
		}
	}

	/// <summary>
	/// Refreshes the countdown label once a second from the stored league expiry and the network's
	/// UTC time. When no time remains, the label is cleared and the loop ends.
	/// </summary>
	IEnumerator LeagueTimerUpdater()
	{
		TimeSpan timeDisplay;
		// Keep running until the league has expired.
		while (true)
		{
			DateTime expirationDate = GameManager.Instance.GetLeagueExpirationDate();
			timeDisplay = expirationDate.ToUniversalTime() - NetworkManager.GetCurrentUTCTime();

			if (timeDisplay > new TimeSpan(0))
			{
				_brawlTimer.text = (Language.Get("UI_DURATION")).Replace("{X}", ToolKit.GetTimeAsString(timeDisplay));
			}
			else
			{
				_brawlTimer.text = string.Empty;
				yield break;
			}

			yield return new WaitForSeconds(1.0f);
		}
	}

	/// <summary>
	/// Hides the rewards button and every pooled row and shows the loading rudder;
	/// OnPlayerListReturn hides the rudder again on valid data. Without a rudder nothing changes,
	/// so the button and rows keep their state.
	/// </summary>
	private void InitRudder()
	{
		if (_rudderDisplay == null)
		{
			return;
		}

		// Set the pre-loaded information
		// Hide the Rewards button while loading.
		if (rewardsButton != null)
		{
			NGUITools.SetActive(rewardsButton, false);
		}
		_rudderDisplay.Init(this.gameObject, new Vector3(900.0f, 450.0f, 0.0f), new Vector3(2.0f, 2.0f, 2.0f));
		for (int i = 0; i < _myBrawlPlayersDisplay.Count; i++)
		{
			NGUITools.SetActive(_myBrawlPlayersDisplay[i], false);
		}
		_rudderDisplay.SetActive(true);
	}

	/// <summary>
	/// Stores any brawl level and number the assign reply carries, saves the player data, then
	/// repeats the league request so that OnPlayerListReturn runs again with the new league.
	/// </summary>
	void OnAssignLeagueSuccess(string response)
	{
		JSONObject responseObject = new JSONObject(response);
		if (responseObject.HasField("brawl_lvl"))
		{
			GameManager.Instance.LocalPlayerData.SetBrawlLvl((int)responseObject["brawl_lvl"].n);
		}
		if (responseObject.HasField("brawl_nr"))
		{
			GameManager.Instance.LocalPlayerData.SetBrawlNr((int)responseObject["brawl_nr"].n);
		}
		GameManager.Instance.SavePlayerData(true);

		// Request the league player list again.
		NetworkManager.Instance.BeginNetworkRequest(new MyLeagueRequest(OnPlayerListReturn));
	}
}

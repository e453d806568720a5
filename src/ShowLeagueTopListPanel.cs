/*
 * Shows the top brawl players of a division. Enabling fills the local player's row, turns on the
 * rudder display and requests the list for the player's own division; a division button calls
 * ShowTopFromLeague for another one. OnTopListReturn turns the rudder off, sorts the reply by
 * points and writes it into a pool of row objects that FillListWith grows and that is reused
 * between divisions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ShowLeagueTopListPanel : MonoBehaviour
{
	public UILabel header;

	public MainPlayerDisplay _mainPlayer;

	public GameObject _leaguePlayerDisplayPrefab;

	public GameObject _noPlayersInList;

	public DisplayRudder _rudderDisplay;

	public List<GameObject> _topPlayersDisplay;

	private JSONObject[] broadcastPlayers;

	public ShowLeagueToplist _division1Button;

	public ShowLeagueToplist _division2Button;

	public ShowLeagueToplist _division3Button;

	public ShowLeagueToplist _division4Button;

	public ShowLeagueToplist _division5Button;

	public ShowLeagueToplist _division6Button;

	public UILabel _topPlayersLabel;

	private void Start()
	{
		if (!GUIManager.Instance)
		{
			return;
		}
		this._topPlayersDisplay = new List<GameObject>();
	}

	private void OnEnable()
	{
		this._mainPlayer._playerName.text = GameManager.Instance.GetPlayerName();
		this._mainPlayer._brawlPoints.text = GameManager.Instance.LocalPlayerData.GetBrawlPoolPoints().ToString();
		this._mainPlayer.ShowTrophy(GameManager.Instance.LocalPlayerData.GetBrawlLvl());
		this.header.text = Language.Get("BRAWL_DIVISIONS", "Text");
		// The rudder display is the waiting indicator: ResetTopListPos turns it on and each reply
		// that reaches a live panel turns it off.
		this._rudderDisplay.Init(base.gameObject, new Vector3(900f, 450f, 0f), new Vector3(2f, 2f, 2f));
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/league_top_list/" + GameManager.Instance.LocalPlayerData.GetBrawlLvl(), null, new Action<string>(this.OnTopListReturn), false));
		this.SelectButton(GameManager.Instance.LocalPlayerData.GetBrawlLvl());
		this.ShowTopFromLeague(GameManager.Instance.LocalPlayerData.GetBrawlLvl());
	}

	public void OnTopListReturn(string res)
	{
		// Unity's null check catches a reply that arrives after this component was destroyed.
		if (this == null || base.gameObject == null)
		{
			return;
		}
		this._rudderDisplay.SetActive(false);
		JSONObject jsonobject = new JSONObject(res, -2, false, false);
		// A missing or empty players array shows the empty-list note and hides every row.
		if (jsonobject["players"] == null || jsonobject["players"].Count == 0)
		{
			this._noPlayersInList.SetActive(true);
			for (int i = 0; i < this._topPlayersDisplay.Count; i++)
			{
				this._topPlayersDisplay[i].SetActive(false);
			}
			return;
		}
		this._noPlayersInList.SetActive(false);
		this.broadcastPlayers = jsonobject["players"].list.ToArray();
		// Rows are only added, never removed, so the pool matches the longest list seen so far.
		if (this.broadcastPlayers.Length > this._topPlayersDisplay.Count)
		{
			this.FillListWith(this.broadcastPlayers.Length);
		}
		List<BrawlPlayerData> list = new List<BrawlPlayerData>();
		for (int j = 0; j < this.broadcastPlayers.Length; j++)
		{
			BrawlPlayerData brawlPlayerData = new BrawlPlayerData();
			brawlPlayerData.playerID = this.broadcastPlayers[j]["_id"].str;
			brawlPlayerData.playerName = this.broadcastPlayers[j]["name"].str;
			brawlPlayerData.brawlPoints = (int)this.broadcastPlayers[j]["brawl_pts"].n;
			list.Add(brawlPlayerData);
		}
		// Sorts by points descending, e.g. 40, 90, 70 becomes 90, 70, 40 with ranks 1 to 3.
		list.Sort((BrawlPlayerData a, BrawlPlayerData b) => b.brawlPoints.CompareTo(a.brawlPoints));
		for (int k = 0; k < list.Count; k++)
		{
			LeaguePlayerDisplay component = this._topPlayersDisplay[k].GetComponent<LeaguePlayerDisplay>();
			// The first three rows switch on their place marker.
			switch (k)
			{
			case 0:
				component._firstPlace.gameObject.SetActive(true);
				break;
			case 1:
				component._secondPlace.gameObject.SetActive(true);
				break;
			case 2:
				component._thirdPlace.gameObject.SetActive(true);
				break;
			}
			component.gameObject.SetActive(true);
			component._playerName.text = list[k].playerName;
			component._rankNumber.text = string.Empty + (k + 1);
			component._brawlPoints.text = list[k].brawlPoints.ToString();
			// The fight button is hidden on every shown row.
			NGUITools.SetActive(component._fightPlayer.gameObject, false);
		}
	}

	/// <summary>
	/// Creates rows from the current count up to playersCount, stacked 120 units apart from y 630;
	/// the row at index 3 lands at 630 - 360 = 270.
	/// </summary>
	private void FillListWith(int playersCount)
	{
		for (int i = this._topPlayersDisplay.Count; i < playersCount; i++)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(this._leaguePlayerDisplayPrefab);
			gameObject.transform.parent = base.gameObject.transform;
			Vector3 localPosition = Vector3.zero;
			localPosition.y = (float)(630 + -120 * i);
			gameObject.transform.localPosition = localPosition;
			gameObject.transform.localScale = Vector3.one;
			this._topPlayersDisplay.Add(gameObject);
		}
	}

	public void ShowTopFromLeague(int tier)
	{
		this.ResetTopListPos();
		// The division name key is one-based, so tier 0 reads DIVISION_1_NAME, which replaces {X}
		// in the BRAWL_TOP text.
		this._topPlayersLabel.text = Language.Get("BRAWL_TOP", "Text").Replace("{X}", Language.Get("DIVISION_" + (tier + 1) + "_NAME", "Text"));
		NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/league_top_list/" + tier, null, new Action<string>(this.OnTopListReturn), false));
		this.SelectButton(tier);
	}

	/// <summary>
	/// Turns all six buttons off, then the one for tier 0 to 5 on; any other tier leaves all off.
	/// </summary>
	private void SelectButton(int tier)
	{
		this._division1Button.Activate(false);
		this._division2Button.Activate(false);
		this._division3Button.Activate(false);
		this._division4Button.Activate(false);
		this._division5Button.Activate(false);
		this._division6Button.Activate(false);
		switch (tier)
		{
		default:
			return;
		case 0:
			this._division1Button.Activate(true);
			return;
		case 1:
			this._division2Button.Activate(true);
			return;
		case 2:
			this._division3Button.Activate(true);
			return;
		case 3:
			this._division4Button.Activate(true);
			return;
		case 4:
			this._division5Button.Activate(true);
			return;
		case 5:
			this._division6Button.Activate(true);
			return;
		}
	}

	/// <summary>
	/// Hides the rows and the empty note and turns the rudder display on until the reply arrives.
	/// </summary>
	private void ResetTopListPos()
	{
		this._noPlayersInList.SetActive(false);
		for (int i = 0; i < this._topPlayersDisplay.Count; i++)
		{
			this._topPlayersDisplay[i].SetActive(false);
		}
		this._rudderDisplay.SetActive(true);
	}
}

/*
 * Fills the battle log panel with one row per attack made against the player. Start asks the
 * server for all attacks and hands the "attacks" array to PopulateAttacks. That method builds each
 * row from the BattleLogItem prefab: loot, attacker name and level, survivors, result stars,
 * percentage and notoriety, plus buttons to attack back or view the attacker's profile. Each row's
 * replay button stays hidden until a second request returns a replay id. Those requests are
 * tracked in replayButtonReferences, and OnDestroy cancels the open ones along with the
 * attack-list request. HUD buttons are hidden while the log exists and shown again when it is
 * destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BattleLog : MonoBehaviour
{
	private GameObject gridGameObject;

	private UIGrid uigrid;

	/// <summary>
	/// Maps a pending replay-id request id to the hidden replay button it will fill. Entries are
	/// removed when a response is matched, so what remains are the requests OnDestroy still
	/// cancels.
	/// </summary>
	private Dictionary<int, GameObject> replayButtonReferences = new Dictionary<int, GameObject>();

	/// <summary>
	/// Id of the attack-list request, or -1 when none is pending.
	/// </summary>
	private int attacksMessageID = -1;

	private void Start()
	{
		Transform transform = base.transform.FindChild("List/Grid");
		if (transform != null)
		{
			this.gridGameObject = transform.gameObject;
		}
		// Without the List/Grid child, no request is made and the HUD buttons stay visible.
		if (this.gridGameObject == null)
		{
			return;
		}
		this.uigrid = this.gridGameObject.GetComponentInChildren<UIGrid>();
		this.attacksMessageID = NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/attack/" + GameManager.Instance.GetPlayerId() + "/all", null, delegate(string s)
		{
			// Cleared first so a later OnDestroy does not cancel a request that has already
			// answered. A response without an "attacks" container adds no rows.
			this.attacksMessageID = -1;
			JSONObject jsonobject = new JSONObject(s, -2, false, false);
			JSONObject field = jsonobject.GetField("attacks");
			if (field == null || !field.isContainer)
			{
				return;
			}
			this.PopulateAttacks(ref field.list);
		}, true, 0));
		HUDElement.HideAllHudButtons();
	}

	private void OnDestroy()
	{
		if (NetworkManager.Instance == null)
		{
			return;
		}
		NetworkManager.Instance.CancelNetworkRequest(this.attacksMessageID);
		foreach (KeyValuePair<int, GameObject> keyValuePair in this.replayButtonReferences)
		{
			NetworkManager.Instance.CancelNetworkRequest(keyValuePair.Key);
		}
		HUDElement.ShowAllHudButtons();
	}

	internal void PopulateAttacks(ref List<JSONObject> list)
	{
		if (list == null)
		{
			return;
		}
		int count = list.Count;
		Transform transform = null;
		// New rows are appended to the grid; only the replay-button map is reset.
		this.replayButtonReferences.Clear();
		for (int i = 0; i < count; i++)
		{
			JSONObject jsonobject = list[i];
			GameObject gameObject = UnityEngine.Object.Instantiate(Resources.Load("GUI/Buttons/BattleLogItem")) as GameObject;
			if (gameObject != null)
			{
				transform = gameObject.transform.FindChild("ReplayButton");
				GameObject replayButton = (!(transform != null)) ? null : transform.gameObject;
				if (replayButton != null)
				{
					// Attacks without an _id never request a replay id, so their replay button
					// stays hidden.
					if (jsonobject.HasField("_id"))
					{
						int requestId = NetworkManager.Instance.BeginNetworkRequest(new NetworkRequest("/replayid/" + jsonobject["_id"].str, null, delegate(string response)
						{
							JSONObject responseJson = new JSONObject(response, -2, false, false);
							if (!responseJson.HasField("replayId") || string.IsNullOrEmpty(responseJson["replayId"].str))
							{
								return;
							}
							// lastRequestId is used to find the button for this request id; a response with
							// no match in the map is ignored.
							int lastRequestId = NetworkManager.Instance.lastRequestId;
							GameObject button = (!this.replayButtonReferences.ContainsKey(lastRequestId)) ? null : this.replayButtonReferences[lastRequestId];
							if (button != null)
							{
								this.replayButtonReferences.Remove(lastRequestId);
								LoadReplay loadReplay = button.GetComponent<LoadReplay>();
								if (loadReplay != null)
								{
									NGUITools.SetActive(button, true);
									button.transform.parent.GetComponent<Collider>().enabled = false;
									button.transform.parent.GetComponent<Collider>().enabled = true;
									loadReplay.ReplayId = responseJson["replayId"].str;
								}
							}
						}, false, 0));
						this.replayButtonReferences.Add(requestId, replayButton);
					}
					// The button is hidden right after its request starts; the response callback
					// activates it once a non-empty replay id arrives.
					NGUITools.SetActive(replayButton, false);
				}
				gameObject.transform.parent = this.gridGameObject.transform;
				gameObject.transform.localPosition = Vector3.zero;
				gameObject.transform.localScale = Vector3.one;
				this.SetLabel(gameObject.transform, "Loot/GoldAmount", this.GetInt(jsonobject, "gold"));
				this.SetLabel(gameObject.transform, "Loot/RumAmount", this.GetInt(jsonobject, "rum"));
				// The localized level text carries a {X} placeholder, which is replaced by the
				// attacker's level.
				this.SetLabel(gameObject.transform, "Level", Language.Get("UI_LVL", "Text").Replace("{X}", this.GetInt(jsonobject, "attackerlevel").ToString()));
				this.SetLabel(gameObject.transform, "Name", this.GetString(jsonobject, "attackername"));
				transform = gameObject.transform.FindChild("Survivors/Grid");
				UIGrid component = transform.GetComponent<UIGrid>();
				// With no "units" field the survivors are unknown, so a row of greyed placeholder
				// icons is shown instead.
				if (jsonobject.HasField("units"))
				{
					this.ShowSurvivors(component, ref jsonobject["units"].list);
				}
				else
				{
					this.ShowUnknownSurvivors(component);
				}
				transform = gameObject.transform.FindChild("AttackButton");
				if (transform.gameObject)
				{
					LoadFriendStronghold loadStronghold = transform.gameObject.GetComponent<LoadFriendStronghold>();
					if (loadStronghold != null)
					{
						string text = this.GetString(jsonobject, "attacker");
						loadStronghold.SetData(text, this.GetString(jsonobject, "attackername"), false, "Stronghold_Var_01");
						loadStronghold.SetSource(PirateEventCreator.VisitSource.BattleLog);
						// When NetworkManager rejects the attacker id, the error is logged and the
						// attack button is destroyed, so it cannot be pressed.
						if (!NetworkManager.IsAValidPlayerId(text))
						{
							Debug.LogError(base.name + ": playerId '" + text + "' is not valid object id!");
							UnityEngine.Object.Destroy(loadStronghold.gameObject);
						}
					}
				}
				transform = gameObject.transform.FindChild("ProfileButton");
				if (transform.gameObject)
				{
					ShowPlayerProfile showProfile = transform.gameObject.GetComponent<ShowPlayerProfile>();
					if (showProfile != null)
					{
						showProfile.playerId = this.GetString(jsonobject, "attacker");
						// Same check as for the attack button: an invalid attacker id removes the
						// profile button.
						if (!NetworkManager.IsAValidPlayerId(showProfile.playerId))
						{
							Debug.LogError(base.name + ": playerId '" + showProfile.playerId + "' is not valid object id!");
							UnityEngine.Object.Destroy(showProfile.gameObject);
						}
					}
				}
				int percent = this.GetInt(jsonobject, "percent");
				this.SetLabel(gameObject.transform, "Result/Percentage", percent + "%");
				// The server's notoriety value is shown negated. For example, 5 becomes -5 in red
				// and -3 becomes 3 in green; zero also shows green.
				int notoriety = -1 * this.GetInt(jsonobject, "notoriety");
				int stars = this.GetInt(jsonobject, "stars");
				// Any star earned by the attacker counts as a loss for the player, so only zero
				// stars shows the won text.
				bool lost = stars >= 1;
				transform = gameObject.transform.FindChild("Result/Notoriety");
				if (transform)
				{
					UILabel notorietyLabel = transform.GetComponent<UILabel>();
					if (notorietyLabel)
					{
						notorietyLabel.text = notoriety.ToString();
						notorietyLabel.color = ((notoriety >= 0) ? Color.green : Color.red);
					}
				}
				transform = gameObject.transform.FindChild("BG");
				if (transform && transform.gameObject)
				{
					// The background is active on even rows only (0, 2, 4 and so on), which gives
					// alternating row shading.
					NGUITools.SetActive(transform.gameObject, (i & 1) == 0);
				}
				this.SetLabel(gameObject.transform, "ResultText", (!lost) ? Language.Get("UI_YOU_WON", "Text") : Language.Get("UI_YOU_LOST", "Text"));
				transform = gameObject.transform.FindChild("Result/Stars/One");
				if (transform.gameObject)
				{
					// Star sprites are cumulative: 2 stars activate One and Two and hide Three.
					NGUITools.SetActive(transform.gameObject, stars >= 1);
				}
				transform = gameObject.transform.FindChild("Result/Stars/Two");
				if (transform.gameObject)
				{
					NGUITools.SetActive(transform.gameObject, stars >= 2);
				}
				transform = gameObject.transform.FindChild("Result/Stars/Three");
				if (transform.gameObject)
				{
					NGUITools.SetActive(transform.gameObject, stars >= 3);
				}
			}
		}
		// Asks the grid to lay out all the added rows on its next update.
		this.uigrid.repositionNow = true;
	}

	/// <summary>
	/// Used when the attack record lists no survivors. It shows the leader and nine fixed unit
	/// types, ten icons in all, each greyed with a "??" count.
	/// </summary>
	private void ShowUnknownSurvivors(UIGrid grid)
	{
		UnitTypes[] array = new UnitTypes[]
		{
			LeaderManager.Instance.Leader,
			UnitTypes.SCALLYWAG,
			UnitTypes.SCOUNDRELL,
			UnitTypes.CLUBBER,
			UnitTypes.CRAZY_CANNONEER,
			UnitTypes.CANNON_UNIT,
			UnitTypes.ZEPPELIN,
			UnitTypes.SAPPER,
			UnitTypes.FIRST_MAID,
			UnitTypes.CALICO_KONG
		};
		GameObject gameObject = null;
		UnityEngine.Object original = Resources.Load("GUI/Panels/RaidSurvivor");
		// The prefab is loaded once; if it or the grid is missing, no icons are added.
		if (original && grid)
		{
			UnitTypes[] array2 = array;
			for (int i = 0; i < array2.Length; i++)
			{
				UnitTypes unitTypes = array2[i];
				gameObject = (UnityEngine.Object.Instantiate(original, grid.transform.position, Quaternion.identity) as GameObject);
				gameObject.transform.parent = grid.transform;
				gameObject.transform.localPosition = Vector3.zero;
				gameObject.transform.localScale = Vector3.one;
				UILabel component = gameObject.transform.FindChild("Count").GetComponent<UILabel>();
				if (component != null)
				{
					component.text = "??";
				}
				UISprite component2 = gameObject.GetComponent<UISprite>();
				if (component2 != null)
				{
					component2.spriteName = UnitManager.Instance.UnitIconTexture(unitTypes);
					component2.color = Color.gray;
				}
			}
		}
	}

	private void ShowSurvivors(UIGrid grid, ref List<JSONObject> units)
	{
		// Adds one icon per entry that has both a type and a count. Entries missing either are
		// skipped, and the prefab is loaded again for every entry.
		foreach (JSONObject jsonobject in units)
		{
			if (jsonobject.HasField("type") && jsonobject.HasField("count"))
			{
				// Enum.Parse throws ArgumentException when the type string is not a UnitTypes
				// name, and the exception propagates to the caller.
				UnitTypes unitType = (UnitTypes)Enum.Parse(typeof(UnitTypes), jsonobject["type"].str);
				// The count is truncated to an int, so 3.0 shows as "x3".
				int count = (int)jsonobject["count"].n;
				GameObject gameObject = null;
				UnityEngine.Object original = Resources.Load("GUI/Panels/RaidSurvivor");
				if (original)
				{
					if (grid)
					{
						gameObject = (UnityEngine.Object.Instantiate(original, grid.transform.position, Quaternion.identity) as GameObject);
						gameObject.transform.parent = grid.transform;
						gameObject.transform.localPosition = Vector3.zero;
						gameObject.transform.localScale = Vector3.one;
						UILabel component = gameObject.transform.FindChild("Count").GetComponent<UILabel>();
						if (component != null)
						{
							component.text = "x" + count;
						}
						UISprite component2 = gameObject.GetComponent<UISprite>();
						if (component2 != null)
						{
							component2.spriteName = UnitManager.Instance.UnitIconTexture(unitType);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Handles a replay-id response in the same way as the callback built in PopulateAttacks: it
	/// matches the button through lastRequestId and removes it from the map before showing it.
	/// </summary>
	private void OnReplayIdReceived(string s)
	{
		JSONObject jsonobject = new JSONObject(s, -2, false, false);
		if (!jsonobject.HasField("replayId") || string.IsNullOrEmpty(jsonobject["replayId"].str))
		{
			return;
		}
		int lastRequestId = NetworkManager.Instance.lastRequestId;
		GameObject gameObject = (!this.replayButtonReferences.ContainsKey(lastRequestId)) ? null : this.replayButtonReferences[lastRequestId];
		if (gameObject != null)
		{
			this.replayButtonReferences.Remove(lastRequestId);
			LoadReplay component = gameObject.GetComponent<LoadReplay>();
			if (component != null)
			{
				NGUITools.SetActive(gameObject, true);
				gameObject.transform.parent.GetComponent<Collider>().enabled = false;
				gameObject.transform.parent.GetComponent<Collider>().enabled = true;
				component.ReplayId = jsonobject["replayId"].str;
			}
		}
	}

	private string GetString(JSONObject jsonObject, string key)
	{
		// A missing key yields an empty string. GetInt below yields 0 for a missing key and
		// truncates the number, so 2.9 becomes 2.
		return (jsonObject[key] == null) ? string.Empty : jsonObject[key].str;
	}

	private int GetInt(JSONObject jsonObject, string key)
	{
		return (jsonObject[key] == null) ? 0 : ((int)jsonObject[key].n);
	}

	private void SetLabel(Transform parent, string key, int value)
	{
		this.SetLabel(parent, key, value.ToString());
	}

	private void SetLabel(Transform parent, string key, string value)
	{
		// A missing child, or a child without a UILabel, is skipped silently, so rows still build
		// when a label is absent from the prefab.
		Transform transform = parent.FindChild(key);
		UILabel component = (!(transform != null)) ? null : transform.GetComponent<UILabel>();
		if (component)
		{
			component.text = value;
		}
	}
}

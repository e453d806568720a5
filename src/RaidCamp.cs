/*
 * Builds the raid camp's mission list as rows under a grid and keeps each row in step with the
 * raid state of the building whose panel is open. Start takes that building from the current
 * window's BuildingPanel and then creates one row per mission. _setupRaidMissionItem sets each
 * row's labels and picks one of three states: this mission running, another mission running, or
 * none running. Queueing, cancelling and the end of a running raid all call _refreshAvailability,
 * which re-runs that setup over every mission's row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class RaidCamp : MonoBehaviour
{
	public GameObject RaidMissionItemObj;

	private Building _parentBuilding;

	public GameObject grid;

	public UIGrid uiGrid;

	public Building ParentBuilding
	{
		get
		{
			return this._parentBuilding;
		}
		set
		{
			if (this._parentBuilding != value)
			{
				this._parentBuilding = value;
			}
		}
	}

	/// <summary>
	/// Returns early, building no rows, when there is no GUIManager or no current window. If the
	/// window has no BuildingPanel, the rows are still built, but with no parent building.
	/// </summary>
	private void Start()
	{
		if (!GUIManager.Instance)
		{
			return;
		}
		UIPanel currentInGameWindow = GUIManager.Instance.GetCurrentInGameWindow();
		if (currentInGameWindow == null)
		{
			return;
		}
		BuildingPanel component = currentInGameWindow.GetComponent<BuildingPanel>();
		if (component)
		{
			this.ParentBuilding = component.ParentBuilding;
		}
		this._addRaidMissionItemsOnTableItem();
	}

	private void _addRaidMissionItemsOnTableItem()
	{
		if (this.RaidMissionItemObj == null)
		{
			return;
		}
		RaidCampMissionItem raidCampMissionItem;
		List<MissionManager.RaidCampMission> raidCampMissions = MissionManager.Instance.RaidCampMissions;
		if (raidCampMissions != null)
		{
			// Sorts the shared mission list in place by ascending level requirement. The rows
			// appear in that order, and the list keeps that order for anything that reads it
			// later.
			raidCampMissions.Sort((MissionManager.RaidCampMission a, MissionManager.RaidCampMission b) => a.LevelRequirement.CompareTo(b.LevelRequirement));
			int num = 0;
			using (List<MissionManager.RaidCampMission>.Enumerator enumerator = raidCampMissions.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					MissionManager.RaidCampMission v = enumerator.Current;
					GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.RaidMissionItemObj);
					if (gameObject != null)
					{
						raidCampMissionItem = gameObject.GetComponent<RaidCampMissionItem>();
						if (raidCampMissionItem != null)
						{
							raidCampMissionItem.missionId = v.Id;
							raidCampMissionItem.parentPanel = this;
							raidCampMissionItem.buttonScript = gameObject.GetComponentInChildren<StartRaidCampMission>();
							this._setupRaidMissionItem(v, raidCampMissionItem);
							// Setting the parent keeps the world transform, so the local position
							// and scale are reset afterwards. This puts the row at the grid's
							// origin at unit size before the grid lays it out.
							raidCampMissionItem.gameObject.transform.parent = this.grid.transform;
							raidCampMissionItem.gameObject.transform.localPosition = Vector3.zero;
							raidCampMissionItem.gameObject.transform.localScale = Vector3.one;
							num++;
						}
					}
					this.uiGrid.repositionNow = true;
				}
			}
		}
	}

	private void _setupRaidMissionItem(MissionManager.RaidCampMission mission, RaidCampMissionItem item)
	{
		int num = (this._parentBuilding == null) ? 1 : this._parentBuilding.Level;
		if (item.nameLabel != null)
		{
			item.nameLabel.text = Language.Get(mission.Name.ToString(), "Missions").ToUpper();
		}
		// Without a building or its data, the availability state is left alone, and only the name,
		// reward and skull fields below are set.
		if (this._parentBuilding != null && this._parentBuilding.Data != null)
		{
			if (this._parentBuilding.Data.ActiveRaidMission != null)
			{
				// This row's mission is the one running. The duration label gives way to a live
				// progress bar, and the button is switched to its in-progress mode.
				if (this._parentBuilding.Data.ActiveRaidMission.id == mission.Id)
				{
					if (item.durationLabel)
					{
						NGUITools.SetActive(item.durationLabel.gameObject, false);
					}
					if (item.queueBar)
					{
						NGUITools.SetActive(item.queueBar, true);
						ConstructionBarFinish componentInChildren = item.queueBar.GetComponentInChildren<ConstructionBarFinish>();
						if (componentInChildren)
						{
							componentInChildren._building = this._parentBuilding;
						}
						base.StartCoroutine(this._updateProgressBar(item.queueBar, mission));
					}
					if (item.buttonScript)
					{
						item.buttonScript.InProgress = true;
					}
				}
				else
				{
					// Another mission is running, so this row is greyed out and shows a red
					// in-progress note instead of a duration.
					item.SetEnabled(false);
					if (item.durationLabel)
					{
						NGUITools.SetActive(item.durationLabel.gameObject, true);
					}
					if (item.durationLabel)
					{
						item.durationLabel.text = Language.Get("UI_RAID_IN_PROGRESS", "Text");
						item.durationLabel.color = Color.red;
					}
					if (item.queueBar)
					{
						NGUITools.SetActive(item.queueBar, false);
					}
					if (item.buttonScript)
					{
						item.buttonScript.InProgress = false;
					}
				}
			}
			else
			{
				if (item.durationLabel)
				{
					NGUITools.SetActive(item.durationLabel.gameObject, true);
				}
				if (item.queueBar)
				{
					NGUITools.SetActive(item.queueBar, false);
				}
				if (item.buttonScript)
				{
					item.buttonScript.InProgress = false;
				}
				// For example, a mission that requires level 5 at a level 3 building is disabled
				// and shows the requirement in red. At level 5 or above it is enabled and shows
				// its duration with the hour unit text appended.
				if (mission.LevelRequirement > num)
				{
					item.SetEnabled(false);
					if (item.durationLabel)
					{
						item.durationLabel.text = Language.Get("UI_RAIDCAMP_LVL_REQUIRED", "Text").Replace("{X}", mission.LevelRequirement.ToString());
						item.durationLabel.color = Color.red;
					}
				}
				else
				{
					item.SetEnabled(true);
					if (item.durationLabel)
					{
						item.durationLabel.text = Language.Get("UI_DURATION", "Text").Replace("{X}", mission.Duration + Language.Get("DURATION_HOUR", "Buildings"));
						item.durationLabel.color = Color.white;
					}
				}
			}
		}
		if (item.awardSprite != null)
		{
			item.awardSprite.spriteName = "mission_lv1";
		}
		if (item.rumLabel != null)
		{
			item.rumLabel.text = mission.Price.ToString();
		}
		if (item.goldLabel != null)
		{
			item.goldLabel.text = mission.Gold.ToString();
		}
		// The skull label and icon are shown only when Skullmax is above zero. When Skullchance is
		// below 1, the range starts at 0 instead of Skullmin, for example '0-3' rather than '1-3'.
		bool flag = mission.Skullmax > 0;
		if (item.skullLabel)
		{
			NGUITools.SetActive(item.skullLabel.gameObject, flag);
			if (mission.Skullchance >= 1f)
			{
				item.skullLabel.text = mission.Skullmin + "-" + mission.Skullmax;
			}
			else
			{
				item.skullLabel.text = "0-" + mission.Skullmax;
			}
		}
		if (item.skullIcon)
		{
			NGUITools.SetActive(item.skullIcon.gameObject, flag);
		}
	}

	private IEnumerator _updateProgressBar(GameObject inQueueBar, MissionManager.RaidCampMission mission)
	{
		// Loops once a second only while the building's active raid is still this mission. Once
		// that raid ends or changes, every row is refreshed.
		while (this._parentBuilding.Data.ActiveRaidMission != null && this._parentBuilding.Data.ActiveRaidMission.id == mission.Id)
		{
			TimeSpan timeLeft = this._parentBuilding.Data.GetRaidTimeLeft();
			TimeSpan timeTotal = this._parentBuilding.Data.GetRaidTimeTotal(mission.Duration);
			UISlider slider = inQueueBar.GetComponent<UISlider>();
			if (slider)
			{
				float secondsLeft = (float)timeLeft.TotalSeconds;
				float secondsTotal = (float)timeTotal.TotalSeconds;
				// The bar shows the fraction of time elapsed. With 3600 s in total and 900 s left,
				// it reads 0.75. A negative time left counts as 0, which gives a full bar.
				slider.value = Mathf.Clamp01(1f - Mathf.Max(secondsLeft, 0f) / secondsTotal);
			}
			UILabel timeLabel = inQueueBar.GetComponentInChildren<UILabel>();
			if (timeLabel)
			{
				timeLabel.text = Language.Get("UI_TIME", "Text").Replace("{X}", ToolKit.GetTimeAsString(timeLeft));
			}
			yield return new WaitForSeconds(1f);
		}
		this._refreshAvailability();
	}

	internal void queueMission(string missionId, RaidCampMissionItem item)
	{
		base.StartCoroutine(this._asyncQueueMission(missionId, item));
	}

	/// <summary>
	/// Looks up the mission by id, lets the player cover a rum shortfall through the resources
	/// dialog, and starts the raid on the building only if there is then enough rum.
	/// </summary>
	private IEnumerator _asyncQueueMission(string missionId, RaidCampMissionItem item)
	{
		if (this._parentBuilding == null || this._parentBuilding.Data == null)
		{
			yield break;
		}
		MissionManager.RaidCampMission mission = null;
		MissionManager missionManager = MissionManager.Instance;
		for (int i = 0; i < missionManager.RaidCampMissions.Count; i++)
		{
			MissionManager.RaidCampMission candidate = missionManager.RaidCampMissions[i];
			if (candidate == null)
			{
				continue;
			}
			if (candidate.Id == missionId)
			{
				mission = candidate;
				break;
			}
		}
		if (mission == null)
		{
			yield break;
		}
		int price = mission.Price;
		int rum = GameManager.Instance.LocalPlayerRumAmount();
		if (rum < price)
		{
			// The dialog is asked for the shortfall: a price of 500 with 300 rum on hand asks for
			// 200. The coroutine waits until the dialog closes and then destroys it.
			UIPanel dialog = GUIManager.Instance.ShowNotEnoughResourcesDialog(0, price - rum);
			while (GUIManager.Instance.NotEnoughDialogOpen)
			{
				yield return null;
			}
			if (dialog)
			{
				UnityEngine.Object.Destroy(dialog.gameObject);
			}
		}
		// Rum is read again, so that any change made while the dialog was open decides whether the
		// raid starts.
		rum = GameManager.Instance.LocalPlayerRumAmount();
		if (rum < price)
		{
			string message = Language.Get("ERROR_OUT_OF_RUM", "Errors");
			GUIManager.Instance.ShowImportantMessage(message);
		}
		else
		{
			this._parentBuilding.Data.StartRaidMission(mission);
			this._refreshAvailability();
		}
	}

	/// <summary>
	/// Cancels whatever raid the building has active without checking missionId or item, then
	/// refreshes every row.
	/// </summary>
	internal void cancelMission(string missionId, RaidCampMissionItem item)
	{
		if (this._parentBuilding != null && this._parentBuilding.Data != null)
		{
			this._parentBuilding.Data.CancelRaidMission();
			this._refreshAvailability();
		}
	}

	/// <summary>
	/// The row for the mission among the rows under the grid, or null when it has none.
	/// </summary>
	private RaidCampMissionItem _getRaidItem(string missionId)
	{
		if (this.grid == null)
		{
			return null;
		}
		foreach (RaidCampMissionItem item in this.grid.GetComponentsInChildren<RaidCampMissionItem>())
		{
			if (item != null && item.missionId == missionId)
			{
				return item;
			}
		}
		return null;
	}

	private void _refreshAvailability()
	{
		MissionManager.RaidCampMission mission = null;
		List<MissionManager.RaidCampMission> raidCampMissions = MissionManager.Instance.RaidCampMissions;
		if (raidCampMissions != null)
		{
			foreach (MissionManager.RaidCampMission current in raidCampMissions)
			{
				mission = current;
				this._setupRaidMissionItem(mission, this._getRaidItem(mission.Id));
			}
		}
	}
}

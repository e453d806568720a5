using System.Collections.Generic;

/// <summary>
/// A mission of the achievements list: it climbs through levels (three stars), each asking a higher
/// value of what the subclass counts (GetCurrentValue) and paying skulls and XP when collected.
/// LoadJson reads the definition from the "missions" table together with the player's saved state
/// (current level, fully completed); SaveJson writes that state back.
/// </summary>
public abstract class BaseAchievement
{
	/// <summary>
	/// One level of an achievement: the target amount and the reward.
	/// </summary>
	public class BaseAchievementData
	{
		public int amount;

		public int skulls;

		public int xp;

		/// <summary>
		/// Reads "amount", "skulls" and "xp" of a level.
		/// </summary>
		public BaseAchievementData(JSONObject json)
		{
			amount = json.GetInt("amount", amount);
			skulls = json.GetInt("skulls", skulls);
			xp = json.GetInt("xp", xp);
		}
	}

	public MissionManager.AchievementTypes missionType;

	public string Id = string.Empty;

	/// <summary>
	/// Localization key of the name; the description key adds "_DESC".
	/// </summary>
	public string Name = string.Empty;

	/// <summary>
	/// The level being worked on, from 1.
	/// </summary>
	public int CurrentLevel = 1;

	/// <summary>
	/// Every level has been collected.
	/// </summary>
	public bool FullyCompleted;

	private int m_priority;

	private List<BaseAchievementData> m_levels = new List<BaseAchievementData>();

	protected BaseAchievement()
	{
	}

	/// <summary>
	/// The current level's target is reached and its reward can be collected.
	/// </summary>
	public bool Completed
	{
		get
		{
			int target = GetTargetValue();
			return target > 0 && GetCurrentValue() >= target;
		}
	}

	public abstract int GetCurrentValue();

	public virtual int GetTargetValue()
	{
		BaseAchievementData data = GetCurrentMissionData();
		return data == null ? 0 : data.amount;
	}

	public BaseAchievementData GetCurrentMissionData()
	{
		if (m_levels.Count == 0)
		{
			return null;
		}
		int index = UnityEngine.Mathf.Clamp(CurrentLevel - 1, 0, m_levels.Count - 1);
		return m_levels[index];
	}

	public int GetSkullAmount()
	{
		BaseAchievementData data = GetCurrentMissionData();
		return data == null || FullyCompleted ? 0 : data.skulls;
	}

	public int GetXpAmount()
	{
		BaseAchievementData data = GetCurrentMissionData();
		return data == null || FullyCompleted ? 0 : data.xp;
	}

	/// <summary>
	/// Sort key of the list.
	/// </summary>
	public int GetPriority()
	{
		return m_priority;
	}

	/// <summary>
	/// Moves on to the next level once the current one is collected; after the last level the
	/// achievement is fully completed.
	/// </summary>
	public void AdvanceLevel()
	{
		if (CurrentLevel >= m_levels.Count)
		{
			FullyCompleted = true;
			return;
		}
		CurrentLevel++;
	}

	public abstract JSONObject SaveJson();

	/// <summary>
	/// Reads "id" (or "_id"), "name", "priority" and the "levels" list of the definition, and the
	/// saved "currentlevel" and "fullycompleted" when present. False when the definition is unusable.
	/// </summary>
	public virtual bool LoadJson(JSONObject json)
	{
		if (json == null)
		{
			return false;
		}
		Id = json.HasField("id") ? json.GetString("id") : json.GetString("_id", Id);
		Name = json.GetString("name", Name);
		m_priority = json.GetInt("priority", m_priority);
		JSONObject levels = json.GetField("levels");
		if (levels != null && levels.list != null)
		{
			m_levels.Clear();
			for (int i = 0; i < levels.list.Count; i++)
			{
				if (levels.list[i] != null)
				{
					m_levels.Add(CreateData(levels.list[i]));
				}
			}
		}
		CurrentLevel = UnityEngine.Mathf.Max(1, json.GetInt("currentlevel", CurrentLevel));
		FullyCompleted = json.GetBool("fullycompleted", FullyCompleted);
		return !string.IsNullOrEmpty(Id) && m_levels.Count > 0;
	}

	protected virtual BaseAchievementData CreateData(JSONObject data)
	{
		return new BaseAchievementData(data);
	}
}

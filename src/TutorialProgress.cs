using System.Collections;
using UnityEngine;

/// <summary>
/// The HUD track of the first-time tutorial: one marker per chapter reward (0 Narrative,
/// 1 Storages, 2 FirstAttack, 3 Tavern, 4 the final chest, 5 the end). A finished chapter records
/// its marker through Set; the markers are kept in TutorialsManager.collectedProgressReward and on
/// the server (/tutorialprogress, field "reward"). A chapter finished while no track existed is
/// recorded when the track appears. Once every marker is in, the track hides.
/// </summary>
public class TutorialProgress : MonoBehaviour
{
	public static TutorialProgress instance;

	/// <summary>
	/// Marker objects by reward index, lit once the reward is in.
	/// </summary>
	public GameObject[] rewardMarkers;

	private const int RewardCount = 6;

	private static readonly TutorialsManager.Tutorial[] s_rewardTutorials =
	{
		TutorialsManager.Tutorial.FTUE_Narrative,
		TutorialsManager.Tutorial.FTUE_Storages,
		TutorialsManager.Tutorial.FTUE_FirstAttack,
		TutorialsManager.Tutorial.FTUE_Tavern,
		TutorialsManager.Tutorial.FTUE_End,
		TutorialsManager.Tutorial.FTUE_End
	};

	private void Awake()
	{
		instance = this;
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	private void Start()
	{
		if (TutorialsManager.Instance != null && TutorialsManager.Instance.m_ProgressLoaded)
		{
			for (int i = 0; i < RewardCount; i++)
			{
				if (IsUncollected(i))
				{
					Set(i);
				}
			}
		}
		Refresh();
	}

	public static bool isRewardCollected(int index)
	{
		return TutorialsManager.Instance != null && TutorialsManager.Instance.collectedProgressReward != null && TutorialsManager.Instance.collectedProgressReward.Contains(index);
	}

	/// <summary>
	/// True while a finished chapter's reward is not recorded yet.
	/// </summary>
	public static bool AnyUncollectedRewards()
	{
		for (int i = 0; i < RewardCount; i++)
		{
			if (IsUncollected(i))
			{
				return true;
			}
		}
		return false;
	}

	private static bool IsUncollected(int index)
	{
		return TutorialsManager.Instance != null && TutorialsManager.Instance.IsTutorialCompelete(s_rewardTutorials[index]) && !isRewardCollected(index);
	}

	/// <summary>
	/// Records reward index as in, here and on the server.
	/// </summary>
	public void Set(int index)
	{
		if (TutorialsManager.Instance == null || isRewardCollected(index))
		{
			return;
		}
		if (TutorialsManager.Instance.collectedProgressReward == null)
		{
			TutorialsManager.Instance.collectedProgressReward = new System.Collections.Generic.List<int>();
		}
		TutorialsManager.Instance.collectedProgressReward.Add(index);
		if (GameManager.Instance != null && NetworkManager.Instance != null)
		{
			Hashtable parameters = new Hashtable();
			parameters.Add("reward", index.ToString());
			NetworkManager.Instance.BeginNetworkRequest(new RestData(GameManager.Instance.GetPlayerId(), parameters, null, false));
		}
		Refresh();
	}

	private void Refresh()
	{
		bool allIn = true;
		for (int i = 0; i < RewardCount; i++)
		{
			bool collected = isRewardCollected(i);
			allIn &= collected;
			if (rewardMarkers != null && i < rewardMarkers.Length && rewardMarkers[i] != null)
			{
				NGUITools.SetActive(rewardMarkers[i], collected);
			}
		}
		if (allIn)
		{
			NGUITools.SetActive(gameObject, false);
		}
	}
}

using UnityEngine;

/// <summary>
/// Holds the raid widgets of the HUD layer "Panel - HUD - EnemyStronghold"; HUDPanel copies them
/// out when it loads the layer, and squads put their buttons into squadButtons. The leader's skill
/// button shows while the leader has landed.
/// </summary>
public class EnemyStronghold : MonoBehaviour
{
	public static EnemyStronghold instance;

	public UIGrid squadButtons;

	public UILabel raidProgressLabel;
	public UISprite raidProgressBarFilled;
	public UISprite raidProgressBarEmpty;
	public UILabel raidTime;
	public GameObject progressAward;
	public GameObject[] raidStars;

	public UILabel attackTargetLabel;
	public UISprite leaderHealthbar;

	public UILabel lootGoldLabel;
	public UISprite lootGoldBar;
	public GameObject lootGold;
	public UILabel lootRumLabel;
	public UISprite lootRumBar;
	public UILabel lootBrawlLabel;
	public UISprite lootBrawlBar;

	public GameObject leaderSkill;

	private void Awake()
	{
		instance = this;
		SquadManager.onLeaderSpawned += ShowLeaderSkill;
		SquadManager.onLeaderDied += HideLeaderSkill;
	}

	private void ShowLeaderSkill()
	{
		NGUITools.SetActive(leaderSkill, true);
	}

	private void HideLeaderSkill()
	{
		NGUITools.SetActive(leaderSkill, false);
	}

	private void OnDestroy()
	{
		SquadManager.onLeaderSpawned -= ShowLeaderSkill;
		SquadManager.onLeaderDied -= HideLeaderSkill;
		if (instance == this)
		{
			instance = null;
		}
	}
}

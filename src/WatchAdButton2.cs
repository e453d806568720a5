/*
 * Button that deactivates itself when instant-finish ads are off and, on click, hands the radial
 * menu's selected building to Adverts before showing the speed-up video.
 */
using UnityEngine;

public class WatchAdButton2 : MonoBehaviour
{
	public AdController.RewardType _reward;

	public DailyMissionItem _dailyMission;
	public UISprite background;

	private bool _isActive = true;

	void Start()
	{
		if (!AdController._showInstantFinishAd)
		{
			NGUITools.SetActive(gameObject, false);
			return;
		}
	}
	
	void OnClick()
	{
        Adverts.SetPendingUpgrade(RadialMenu.current.SelectedBuilding);
        Adverts.ShowRewardVideo("BuildUpgradeSpeedUp");
	}
}

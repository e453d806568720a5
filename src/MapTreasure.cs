/*
 * Clicking a treasure plays a pickup sound, adds 500 gold, shows it floating at the chest, counts
 * it toward missions and destroys the chest.
 */
using System;
using UnityEngine;

public class MapTreasure : MonoBehaviour
{
	private void OnClick()
	{
		AudioManager.sharedInstance.PlaySound("SFX/pick_up_money", true);
		int num = 500;
		GameManager.Instance.AddGold(num, false);
		GUIManager.Instance.ShowCollectMessage3D(num, "gold_icon", base.transform.position, Color.white, string.Empty, true);
		MissionManager.Instance.IncStat(MissionManager.StatsTypes.GOLD_COLLECTED, num);
		UnityEngine.Object.Destroy(base.gameObject);
	}
}

/*
 * Sets up the grog, bombardment and cluster bomb donation entries with their gang consumable types
 * and the same two ids, skipping any entry left unassigned.
 */
using UnityEngine;

public class DonateConsumable : MonoBehaviour {
	public DonationItem GrogItem;
	public DonationItem BombardmentItem;
	public DonationItem ClusterBombItem;

	public void Init(string uniqueUserId, string gangId)
	{
		if(GrogItem)
			GrogItem.Init(PowerupType.GangBottleOfGrog, uniqueUserId, gangId);
		if(BombardmentItem)
			BombardmentItem.Init(PowerupType.GangBombardment, uniqueUserId, gangId);
		if(ClusterBombItem)
			ClusterBombItem.Init(PowerupType.GangClusterBomb, uniqueUserId, gangId);
	}
}

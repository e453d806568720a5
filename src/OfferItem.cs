using UnityEngine;

/// <summary>
/// One reward of an offer in the offer window: its icon and its name.
/// </summary>
public class OfferItem : MonoBehaviour
{
	/// <summary>
	/// Shown only when the offer has no picture of its own.
	/// </summary>
	public UISprite Background;

	public UISprite icon;

	public UILabel nameLabel;

	public void Init(OffersManager.Reward reward)
	{
		if (nameLabel)
		{
			nameLabel.text = reward.GetName();
		}
		if (icon)
		{
			icon.spriteName = GetSprite(reward);
		}
	}

	private static string GetSprite(OffersManager.Reward reward)
	{
		switch (reward.Type)
		{
		case OffersManager.RewardType.SKULLS:
			return "market_skulls_4";
		case OffersManager.RewardType.FILL_UP:
			return "market_gold_3";
		case OffersManager.RewardType.BUILDING_UPGRADE:
		case OffersManager.RewardType.DECORATIVE_BUILDING:
			return reward.GetBuilding().ToString().ToLower() + "_icon";
		case OffersManager.RewardType.CARPENTER_UPGRADE:
			return eBuildingType.CARPENTER.ToString().ToLower() + "_icon";
		case OffersManager.RewardType.UNLOCK_LEADER:
			return reward.GetLeader().ToString().ToLower() + "_icon";
		case OffersManager.RewardType.RESOURCE_BOOST:
			return reward.GetBoostCurrency() == InGameCurrency.RUM ? "rum_icon" : "gold_coin_large";
		case OffersManager.RewardType.IMMUNITY:
			return "Immunity_Shield_01";
		case OffersManager.RewardType.CHEST:
		case OffersManager.RewardType.CARD:
			return "Icon_Chest";
		}
		return string.Empty;
	}
}

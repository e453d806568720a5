using UnityEngine;

/// <summary>
/// The gift box a visitor puts down in a friend's stronghold. It keeps the item it came from; a
/// box removed before it was placed gives the item back.
/// </summary>
public class BuildingSpecialGift : Building
{
	[HideInInspector]
	public SpecialGiftItem gift;

	public override void OnDestroy()
	{
		base.OnDestroy();
		if (!Placed && gift != null)
		{
			gift.ResetAmount();
		}
	}
}

using System;
using UnityEngine;

/// <summary>
/// The barracks screen where damaged cards are healed: a card dropped on the heal area, or held
/// on, is queued in the barracks' training queue, which charges its healing price and heals it
/// when its time is up. While the screen is open, instance points at it.
/// </summary>
public class ProductionScreen : MonoBehaviour
{
	public static ProductionScreen instance;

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

	/// <summary>
	/// The barracks the screen was opened for, else the main barracks.
	/// </summary>
	internal Building GetHealingBuilding()
	{
		if (BuildingManager.Instance != null && BuildingManager.Instance.activeBuilding != null)
		{
			Building active = BuildingManager.Instance.activeBuilding.GetComponent<Building>();
			if (active && active.HasData && active.CanHealCards() && active.Data.HasTrainingQueue())
			{
				return active;
			}
		}
		return BuildingManager.mainBarracks;
	}

	/// <summary>
	/// Queues one damaged card for healing. Refused, with false, when the card is not damaged or
	/// already queued, or when the player can't pay its healing price, which then shows what is
	/// missing.
	/// </summary>
	public bool EnqueueProduct(eCardName cardName)
	{
		Building building = GetHealingBuilding();
		if (!building || !building.HasData || !building.Data.HasTrainingQueue())
		{
			return false;
		}

		PlayerCard card = CardManager.GetPlayerCardWithName(cardName);
		if (card == null || !card.IsDamaged() || building.Data.IsTraining(cardName))
		{
			return false;
		}

		PriceData price = CardManager.GetHealingCost(card);
		if (!GameManager.Instance.CanAfford(price))
		{
			GUIManager.Instance.ShowNotEnoughDialog(price);
			return false;
		}

		// The queue takes the healing price when the card joins it; the barracks is saved with it.
		if (!building.Data.QueueUnit(cardName))
		{
			return false;
		}
		building.UpdateData(true, false);
		return true;
	}

	/// <summary>
	/// Queues the card and tells the caller whether it was queued.
	/// </summary>
	public void EnqueueProductClicked(eCardName cardName, Action<bool> callback)
	{
		bool queued = EnqueueProduct(cardName);
		if (callback != null)
		{
			callback(queued);
		}
	}
}

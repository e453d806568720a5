using UnityEngine;

/// <summary>
/// A consumable card: each card level names a powerup, the powerup level it is used at and how
/// many uses it gives in a battle, e.g. {"type": "BottleOfGrog", "amount": 1, "level": 2}. Its
/// damage, healing and cooldown are those of the powerup at that level; it fields no units.
/// </summary>
public class PowerupCardData : CardData
{
	/// <summary>
	/// A card level of a consumable card; its first item is the powerup.
	/// </summary>
	private class PowerupCardLevelData : CardLevelData
	{
		public PowerupCardLevelData(JSONObject levelObj) : base(levelObj)
		{
		}

		public override void LoadItems(JSONObject levelObj)
		{
			JSONObject itemsObj = levelObj.GetField("items");
			if (!itemsObj)
			{
				Debug.LogError("Items not found");
				return;
			}

			for (int i = 0; i < itemsObj.Count; i++)
			{
				_items.Add(new PowerupCardItem(itemsObj[i]));
			}
		}

		/// <summary>
		/// The first item, or null for a level without items.
		/// </summary>
		public PowerupCardItem GetItem()
		{
			for (int i = 0; i < _items.Count; i++)
			{
				PowerupCardItem item = (PowerupCardItem)_items[i];
				if (item != null)
				{
					return item;
				}
			}
			return null;
		}
	}

	private class PowerupCardItem : CardItem
	{
		public readonly PowerupType Type;
		public readonly int Amount;
		public readonly int Level;

		public PowerupCardItem(JSONObject itemObj)
		{
			Type = itemObj.GetEnum<PowerupType>("type", PowerupType.LAST_ITEM);
			Amount = itemObj.GetInt("amount", 0);
			Level = itemObj.GetInt("level", 1);
		}
	}

	public override void LoadLevels(JSONObject levelsObj)
	{
		JSONObject levelsList = levelsObj.GetField("levels");
		if (!levelsList)
		{
			return;
		}

		for (int i = 0; i < levelsList.Count; i++)
		{
			JSONObject levelObj = levelsList[i];
			PowerupCardLevelData level = new PowerupCardLevelData(levelObj);
			level.LoadItems(levelObj);
			_levels.Add(level);
		}
	}

	private PowerupCardItem GetItem(int cardLevel)
	{
		PowerupCardLevelData data = (PowerupCardLevelData)GetLevelData(cardLevel);
		return data == null ? null : data.GetItem();
	}

	/// <summary>
	/// LAST_ITEM when the card has no such level.
	/// </summary>
	public PowerupType GetPowerup(int cardLevel)
	{
		PowerupCardItem item = GetItem(cardLevel);
		return item == null ? PowerupType.LAST_ITEM : item.Type;
	}

	/// <summary>
	/// The powerup level the card uses at this card level; 0 when the card has no such level.
	/// </summary>
	public int GetPowerupLevel(int cardLevel)
	{
		PowerupCardItem item = GetItem(cardLevel);
		return item == null ? 0 : item.Level;
	}

	/// <summary>
	/// How many times the powerup can be used in a battle.
	/// </summary>
	public int GetAmount(int cardLevel)
	{
		PowerupCardItem item = GetItem(cardLevel);
		return item == null ? 0 : item.Amount;
	}

	private PowerUpStat GetStats(int cardLevel)
	{
		PowerupCardItem item = GetItem(cardLevel);
		if (item == null || item.Type == PowerupType.LAST_ITEM || UnitManager.Instance == null)
		{
			return null;
		}
		return UnitManager.Instance.GetConsumableStats(item.Type, item.Level);
	}

	/// <summary>
	/// A positive effect is damage; a negative one heals and counts under GetHealing.
	/// </summary>
	public override int GetDamage(int level)
	{
		PowerUpStat stats = GetStats(level);
		if (stats == null || stats.effect <= 0) return 0;
		return stats.effect;
	}

	public override int GetHealing(int level)
	{
		PowerUpStat stats = GetStats(level);
		if (stats == null || stats.effect >= 0) return 0;
		return Mathf.Abs(stats.effect);
	}

	public override int GetHitPoints(int level)
	{
		return 0;
	}

	public override int GetCooldown(int level)
	{
		PowerUpStat stats = GetStats(level);
		return stats == null ? 0 : stats.cooldown;
	}

	public override int GetUnitLevel(UnitTypes summon, int level)
	{
		return 0;
	}

	public override int GetUnitAmount(UnitTypes summon, int level)
	{
		return 0;
	}
}

/*
 * Holds one card a player owns (name, level, copy count) plus a list of damage entries, each
 * counting damaged units of one unit type or one powerup. Damage is read from a JSON "damage"
 * array at construction, added or cleared at runtime, and after each change written to PlayerPrefs
 * under "damagedCard_" plus the card name. Healing price and time sum a per-entry cost times its
 * amount, then scale it by a discount that grows with total basic-barracks level. Static comparers
 * order cards by level, arena, rarity and name, or by damage entry count first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;



public class PlayerCard
{

	readonly eCardName cardName;

	int level;

	int amount;


	/// <summary>
	/// An entry is keyed either by Unit (with Powerup set to LAST_ITEM) or by Powerup (with Unit
	/// set to NONE); the rest of the class tells the two kinds apart by these markers.
	/// </summary>
	public struct Damage
	{
		public UnitTypes Unit;
		public PowerupType Powerup;
		public int Amount;

		public Damage(UnitTypes unit, int amount)
		{
			this.Unit = unit;
			this.Powerup = PowerupType.LAST_ITEM;
			this.Amount = amount;
		}
		public Damage(PowerupType powerup, int amount)
		{
			this.Unit = UnitTypes.NONE;
			this.Powerup = powerup;
			this.Amount = amount;
		}
		public Damage(Damage d)
		{
			this.Unit = d.Unit;
			this.Powerup = d.Powerup;
			this.Amount = d.Amount;
		}
	}

	/// <summary>
	/// At most one entry per unit type or powerup, because AddDamage merges into an existing match.
	/// </summary>
	readonly List<Damage> damaged = new List<Damage>();

	[System.NonSerialized]
	public bool IsNew;

	public PlayerCard(eCardName cardName, int amount, int level)
	{
		this.cardName = cardName;
		this.amount = amount;
		this.level = level;
	}

	public PlayerCard(JSONObject jSON)
	{
		this.damaged = new List<Damage>();
		this.damaged = new List<Damage>();
	
		// Missing fields fall back to NONE, level 0 and amount 0.
		jSON.GetFieldEnum<eCardName>(ref this.cardName, "card", eCardName.NONE);
		jSON.GetField(ref this.level, "level", 0);
		jSON.GetField(ref this.amount, "amount", 0);
		JSONObject field = jSON.GetField("damage");
		this.ParseDamage(field);
	}

	// Properties
	public eCardName Name { get { return this.cardName; } }
	public int Level { get { return this.level; } }
	public int Amount
	{
		get { return this.amount; }
		set { this.amount = value; }
	}

	/// <summary>
	/// Counts entries, not damaged units: one entry of amount 5 yields 1.
	/// </summary>
	public int GetDamagedAmount()
	{
		return this.damaged == null ? 0 : this.damaged.Count;
	}

	/// <summary>
	/// Is the card damaged
	/// </summary>
	public bool IsDamaged()
	{
		for (int i = 0, n = this.damaged.Count; i < n; i++)
		{
			if (this.damaged[i].Amount > 0)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// True when the main barracks' data reports this card in training; false if there is no main
	/// barracks.
	/// </summary>
	public bool IsHealing()
	{
		if (BuildingManager.mainBarracks == null)
			return false;
		BuildingData data = BuildingManager.mainBarracks.Data;
		return data.IsTraining(this.cardName);
	}

	/// <summary>
	/// Builds the JSON array that ParseDamage reads back, writing "powerup" when set and otherwise
	/// "unit", plus "amount".
	/// </summary>
	public JSONObject GetDamagedCards()
	{
		JSONObject damagedCards = new JSONObject(JSONObject.Type.ARRAY);
		for (int i = 0; i < this.damaged.Count; i++)
		{
			Damage damage = this.damaged[i];

			JSONObject damageCard = new JSONObject();
			if (damage.Powerup != PowerupType.LAST_ITEM)
				damageCard.AddField("powerup", damage.Powerup.ToString());
			else
				damageCard.AddField("unit", damage.Unit.ToString());
			damageCard.AddField("amount", damage.Amount);
			damagedCards.Add(damageCard);
		}
		return damagedCards;
	}
	public void AddDamage(PowerupType type, int amount, bool upload = true)
	{
		bool added = false;
		for (int i = 0, n = this.damaged.Count; i < n; i++)
		{
			// Damage is a struct, so d is a copy and must be written back into the list for the
			// sum to stick.
			Damage d = this.damaged[i];
			if (d.Powerup == type)
			{
				d.Amount += amount;
				this.damaged[i] = d;
				added = true;
				break;
			}
		}
		if (added == false)
			this.damaged.Add(new Damage(type, amount));
		// With upload false (as in ParseDamage) nothing is written to PlayerPrefs.
		if (upload)
		{
			PlayerPrefs.SetString("damagedCard_" + Name.ToString(), GetDamagedCards().Print(false));
			PlayerPrefs.Save();
		}
	}
	/// <summary>
	/// Same merge-or-append and save as the powerup overload, matched on Unit instead.
	/// </summary>
	public void AddDamage(UnitTypes type, int amount, bool upload = true)
	{
		bool added = false;
		for (int i = 0, n = this.damaged.Count; i < n; i++)
		{
			Damage d = this.damaged[i];
			if (d.Unit == type)
			{
				d.Amount += amount;
				this.damaged[i] = d;
				added = true;
				break;
			}
		}
		if (added == false)
			this.damaged.Add(new Damage(type, amount));
		if (upload)
		{
			PlayerPrefs.SetString("damagedCard_" + Name.ToString(), GetDamagedCards().Print(false));
			PlayerPrefs.Save();
		}
	}
	public void ClearDamages()
	{
		damaged.Clear();
		string saveData = "damagedCard_" + Name.ToString();
		if(PlayerPrefs.HasKey(saveData))
		{			
			PlayerPrefs.DeleteKey(saveData);
			PlayerPrefs.Save();
		}
	}
	/// <summary>
	/// Returns false and changes nothing when the names differ. The amount is always added; damage
	/// is replaced with copies of newCard's entries only when newCard has a higher level.
	/// </summary>
	internal bool UpdateFrom(PlayerCard newCard)
	{
		if (newCard.Name == this.cardName)
		{
			// if the level has changed, discard the damage we have and take the new card's damage.
			if (newCard.Level > this.level)
			{
				this.level = newCard.Level;
				this.damaged.Clear();
				foreach (Damage d in newCard.damaged)
					this.damaged.Add(new Damage(d));
				this.amount += newCard.amount;
			}
			else
			{
				// if the level is still the same, then we only need to change the amount.
				this.amount += newCard.amount;
			}
			return true;
		}
		return false;
	}

	

	/// <summary>
	/// Entries with amount 0 are skipped. A set powerup takes precedence over a unit, and an entry
	/// with neither is dropped.
	/// </summary>
	void ParseDamage(JSONObject damage)
	{
		if (
			damage == null)
			return;

		for (int i = 0; i < damage.Count; i++)
		{
			JSONObject d = damage[i];

			int amount = d.GetInt("amount", 0);
			if (amount == 0)
				continue;

			PowerupType p = d.GetEnum<PowerupType>("powerup", PowerupType.LAST_ITEM);
			UnitTypes u = d.GetEnum<UnitTypes>("unit", UnitTypes.NONE);
			if (p != PowerupType.LAST_ITEM)
				this.AddDamage(p, amount, false);
			else if (u != 0)
				this.AddDamage(u, amount, false);
		}
	}

	/// <summary>
	/// Per unit entry: the RUM price at the unit's level, raised to at least 100, times the amount.
	/// For example, price 40 and amount 3 give 100 × 3 = 300, and a multiplier of 0.95 then gives
	/// ceil(285) = 285.
	/// </summary>
	public PriceData GetHealingPrice()
	{
		int gold = 0;
		for (int i = 0; i < this.damaged.Count; i++)
		{
			int healPrice = 0;
			Damage damage = this.damaged[i];
			if (damage.Unit != 0)
			{
				// Level 1 is used when the card has no CardData.
				int level = 1;
				CardData cardData = CardManager.GetCardDataWithName(this.Name);
				if (cardData != null)
					level = cardData.GetUnitLevel(damage.Unit, this.Level);
				PriceData price = UnitManager.Instance.GetUnitPrice(damage.Unit, level);
				if (price != null)
					price.TryGetPrice(InGameCurrency.RUM, out healPrice);
				healPrice = Mathf.Max(100, healPrice);                                                                
				healPrice *= damage.Amount;
			}
			else if (damage.Powerup != PowerupType.LAST_ITEM)
			{
				healPrice = UnitManager.Instance.GetUnitConsumablePrice(damage.Powerup);
				healPrice *= damage.Amount;
			}
			gold += healPrice;
		}
		gold = Mathf.CeilToInt(gold * GetHealingMultiplier());
		var priceData = new PriceData();
		priceData.Set(InGameCurrency.RUM, gold);
		return priceData;
	}
	/// <summary>
	/// Seconds: training time per damaged unit or brew time per powerup, times amount, summed and
	/// scaled. Unit entries add nothing when the card has no CardData.
	/// </summary>
	public float GetHealingTime()
	{
		if (UnitManager.Instance == null)
			return 0;
		float result1 = 0;
		for(int i = 0; i < damaged.Count; i++)
		{
			Damage damage = this.damaged[i];
			float result2 = 0;
			if (damage.Unit != 0)
			{
				CardData cardData = CardManager.GetCardDataWithName(this.Name);
				if (cardData != null)
				{
					int level = cardData.GetUnitLevel(damage.Unit, Level);
					result2 = UnitManager.Instance.GetTrainingTime(damage.Unit, level);
					result2 *= damage.Amount;
				}
			}
			else if (damage.Powerup != PowerupType.LAST_ITEM)
			{
				result2 = (float)UnitManager.Instance.GetBrewTime(damage.Powerup).TotalSeconds;
				result2 *= damage.Amount;
			}
			result1 += result2;

		}		
		return result1 * GetHealingMultiplier();
	}
	/// <summary>
	/// Sums the levels of all basic barracks and takes 0.5% off per level: a total of 10 gives 1 −
	/// 10 × 0.005 = 0.95.
	/// </summary>
	private float GetHealingMultiplier()
	{
		int level = 0;
		for (int i = 0, n = Building.AllInstances.Count; i < n; i++)
		{
			Building building = Building.AllInstances[i];
			// Skips entries that evaluate to false.
			if (!building)
				continue;
			if (building.buildingType != eBuildingType.BASIC_BARRACKS)
				continue;
			level += building.Level;
		}
		return 1 - level * (0.5f/100);

	}

	public bool Upgrade()
	{
		this.level++;
		return true;
	}

	/// <summary>
	/// Higher level comes first, then lower arena, then lower rarity, then the card name enum
	/// order. Arena and rarity are compared only when both cards have CardData.
	/// </summary>
	public static int Sort(PlayerCard a, PlayerCard b)
	{
		if (a.level != b.level)
			return b.level.CompareTo(a.level);
		CardData aCardData = CardManager.GetCardDataWithName(a.cardName);
		CardData bCardData = CardManager.GetCardDataWithName(b.cardName);
		if (aCardData != null && bCardData != null)
		{
			if (aCardData.Arena != bCardData.Arena)
				return aCardData.Arena.CompareTo(bCardData.Arena);
			if (aCardData.Rarity != bCardData.Rarity)
				return aCardData.Rarity.CompareTo(bCardData.Rarity);
		}
		return a.cardName.CompareTo(b.cardName);

	}

	/// <summary>
	/// Cards with fewer damage entries come first, and ties fall back to Sort.
	/// </summary>
	public static int SortByDamage(PlayerCard a, PlayerCard b)
	{
		int aDamaged;
		int bDamaged;

		aDamaged = a.GetDamagedAmount();
		bDamaged = b.GetDamagedAmount();
		
		// if the cards are damaged sort them by the number of damage entries
		if (aDamaged != bDamaged)
			return aDamaged.CompareTo(bDamaged);

		// if the cards are the same, sort them by level and name
		return Sort(a, b);
	}

	/// <summary>
	/// Lets callers write if (card) as a null test.
	/// </summary>
	public static implicit operator bool(PlayerCard card)
	{
		return card != null;
	}
}

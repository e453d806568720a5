/*
 * Abstract description of a card kind loaded from JSON. CreateFromJson picks the subclass from
 * "type" and then fills in the name from "_id", the rarity, the priority and the arena. Subclasses
 * fill _levels through LoadLevels, and the per-level lookups search those entries. Sort orders
 * card data by priority, then rarity, then type, then name.
 */
using System.Collections.Generic;

public abstract class CardData
{
    #region Variables
    private eCardRarity _rarity;
    private eCardType _type;
    private eCardName _name;
    private int _priority;
    private int _arena;
    protected System.Collections.Generic.List<CardLevelData> _levels;
    #endregion
    #region Constructors
    /// <summary>
    /// The list starts empty, so level lookups made before LoadLevels runs return null or false
    /// instead of failing.
    /// </summary>
    public CardData() {
        _levels = new System.Collections.Generic.List<CardLevelData>();
    }
    #endregion

    #region Properties
    public eCardRarity Rarity {
		get { return _rarity; }
        set { _rarity = value; }
	}
	internal eCardType GetCardType() { return _type; }
	internal void SetCardType(eCardType a) { _type=a; }

	internal eCardName GetCardName() { return _name; }
	internal void SetCardName(eCardName a) { _name=a; }

	internal int GetPriority() { return _priority; }
	internal void SetPriority(int a) { _priority=a; }

	/// <summary>
	/// The arena where the card is first found; player cards of one level sort by it.
	/// </summary>
	public int Arena {
		get { return _arena; }
	}
	#endregion
	
	public static CardData CreateFromJson(JSONObject json)
	{
		eCardType type = json.GetEnum<eCardType>("type", eCardType.NONE);
		
		CardData	data;
		switch (type)
		{
			case eCardType.UNIT: data = new UnitCardData(); break;
			case eCardType.LEADER: data = new LeaderCardData(); break;
			case eCardType.POWERUP: data = new PowerupCardData(); break;
			// NONE or any other unlisted type still builds a UnitCardData, but SetCardType below
			// stores the type as read, so GetCardType need not return UNIT.
			default: data = new UnitCardData(); break;
		}
		
		data.SetCardType(type);
		data.SetCardName(json.GetEnum<eCardName>("_id", eCardName.NONE));
		data.Rarity = json.GetEnum<eCardRarity>("rarity", eCardRarity.NONE);
		data.SetPriority(json.GetInt("priority", 0));
		// Arena has no setter, so the field is assigned directly here.
		data._arena = json.GetInt("arena", 0);
		
		return data;
	}

	public abstract void LoadLevels(JSONObject json);
	
	/// <summary>
	/// Returns the first non-null entry for the level, or null if there is none; HasLevel applies
	/// the same test but returns a bool.
	/// </summary>
	protected CardLevelData GetLevelData(int level)
	{
		for (int index = 0; index < _levels.Count; index++)
		{
			CardLevelData data = _levels[index];
			if (data == null)
			{
				continue;
			}
			
			if (data.Level == level)
			{
				return data;
			}
		}
		return null;
	}

	public bool HasLevel(int level)
	{
		for (int index = 0, max = _levels.Count; index < max; index++)
		{
			CardLevelData data = _levels[index];
			if (data == null)
			{
				continue;
			}
			
			if (data.Level == level)
			{
				return true;
			}
		}
		return false;
	}

	public abstract int GetDamage(int level);
	public abstract int GetHealing(int level);
	public abstract int GetHitPoints(int level);
	public abstract int GetUnitLevel(UnitTypes summon, int level);
	public abstract int GetUnitAmount(UnitTypes summon, int level);

	public virtual int GetCooldown(int level) { return 0; }
	public virtual float GetAuraEffect(int level) { return 0; }

	/// <summary>
	/// The base card takes its name, type and rarity from this data, with level 1 and amount 0.
	/// </summary>
	public virtual CardBase CreateCard()
	{
		CardBase card = new CardBase(this);
		return card;
	}

    /// <summary>
    /// Each key is compared only when all earlier keys tie, and enums compare by their underlying
    /// values; two cards with priority 2 and the same rarity fall through to type, then name.
    /// </summary>
    public static int Sort(CardData a, CardData b)
    {
        if (a._priority != b._priority)
        {
            return a._priority.CompareTo(b._priority);
        }
        if (a._rarity != b._rarity)
        {
            return ((System.Enum)a._rarity).CompareTo(b._rarity);
        }
        if (a._type != b._type)
        {
            return ((System.Enum)a._type).CompareTo(b._type);
        }
        return ((System.Enum)a._name).CompareTo(b._name);
    }
}

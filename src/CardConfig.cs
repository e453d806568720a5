/*
 * Parses one rarity's upgrade requirements from JSON. Each entry of the "requirements" array
 * becomes a CardConfigLevel that holds its level, the number of cards it needs and a price per
 * currency. GetLevel then finds the entry for a given card level.
 */
using System.Collections.Generic;

public class CardConfig
{
    private eCardRarity _rarity;
    private System.Collections.Generic.List<CardConfigLevel> _levels;
	public 	CardConfig (JSONObject json)
	{
		json.GetFieldEnum<eCardRarity>(ref _rarity, "rarity", eCardRarity.NONE);
		
        _levels = (new System.Collections.Generic.List<CardConfigLevel>());
		JSONObject req = json.GetField("requirements");
		// Entries keep the order they have in the JSON array.
		for (int index = 0; index < req.list.Count; index++)
		{
            _levels.Add((new CardConfigLevel(req[index])));
		}
	}
	
	public eCardRarity Rarity { get { return _rarity; } }
	
	/// <summary>
	/// Return the card config level based on the card level
	/// </summary>
	/// <returns>
	/// The level.
	/// </returns>
	/// <param name='level'>
	/// The card level.
	/// </param>
	public CardConfigLevel GetLevel(int level)
	{
        CardConfigLevel config = null;
		// Linear search that skips null entries; it returns the first entry whose level matches,
		// or null when none does, for example for a level beyond the last requirement.
		for (int index = 0; index < _levels.Count; index++)
		{
            config = _levels[index];
			if (config == null)
			{
				continue;
			}
			
			if (config.Level == level)
			{
				return config;
			}
		}
		return null;
	}
}


/// <summary>
/// Card config level.
/// </summary>
public class CardConfigLevel
{
    private int _level;
    private int _cardsRequired;
    private PriceData _price;
    public CardConfigLevel(JSONObject json)
	{
		// A missing level or card count is read as 0.
		json.GetField(ref _level, "level", 0);
		json.GetField(ref _cardsRequired, "cards", 0);
		
        _price = (new PriceData());
		JSONObject price = json.GetField("price");
		if (price)
		{
			if (price.IsObject)
			{
				// The keys list and the value list run in parallel, so keys[index] pairs with
				// list[index]; empty keys, keys that are not an InGameCurrency name, and
				// non-number values are skipped.
				for (int index = 0; index < price.keys.Count; index++)
				{
					string key = price.keys[index];
					if (string.IsNullOrEmpty(key))
					{
						continue;
					}

					InGameCurrency type = InGameCurrency.NONE;
					if (ToolKit.TryParseEnum<InGameCurrency>(ref type, key))
					{
						JSONObject data = price.list[index];
						if (!data.IsNumber)
						{
							continue;
						}
						
                        // The value is truncated to an int, so 12.7 becomes 12.
                        _price.Set(type, ((int)data.n));
					}
				}
			}
		}
	}
	
	public int Level { get { return _level; } }
	public int CardsRequired { get { return _cardsRequired; } }
    public PriceData Price { get { return _price; } }

}

/*
 * Holds one owned card (name, type, rarity, level, slot and copy count), built from card data,
 * from explicit values or from another card.
 */
using UnityEngine;

[System.Serializable]
public class CardBase
{
	/// <summary>
	/// Orders cards by ascending slot as a Comparison for List.Sort; slots 3 and 1 sort as 1, then
	/// 3.
	/// </summary>
	public static int SortBySlot(CardBase a, CardBase b) { return a.Slot.CompareTo(b.Slot); }
	#region Variables
	protected int _amount;
	protected eCardType _type;
	protected eCardName _name;
	protected int _slot;
	protected int _level = 1;
    protected eCardRarity _rarity = eCardRarity.COMMON;
    #endregion
	
	#region Constructors
	public CardBase() { }
	/// <summary>
	/// Level keeps its default of 1, while amount and slot stay 0.
	/// </summary>
	public CardBase(CardData a) {
        _name = a.GetCardName();
        _type = a.GetCardType();
        _rarity = a.Rarity;
	}
	/// <summary>
	/// Amount is set to 1, so a card made this way counts as a single copy.
	/// </summary>
	public CardBase(eCardName a, int b, eCardRarity d, eCardType e, int g) {
		_name=a;
		_level=b;
        _rarity = d;
		_type = e;
		_amount=1;
		_slot=g;
	}
	public CardBase(CardBase a) {
		_name=a._name;
		_level=a._level;
		_rarity=a._rarity;
		_type=a._type;
		_amount=a._amount;
		_slot=a._slot;
	}
	#endregion
	
	#region Properties
	public int Level {
		get { return _level; }
		set { _level=value; }
	}
    public int Amount {
		get { return _amount; }
		set { _amount=value; }
	}
    public eCardRarity Rarity {
		get { return _rarity; }
	}
	public eCardName Name {
		get { return _name; }
	}
	public eCardType EntityType {
		get { return _type; }
	}
	public int Slot {
		get { return _slot; }
		set { _slot=value; }
	}
	#endregion
	
	#region Methods
	/// <summary>
	/// The base copies every field through the copy constructor; subclasses override it to copy
	/// their own state.
	/// </summary>
	internal virtual CardBase Clone() { return new CardBase(this); }

	internal virtual void Use() { }

    public bool Upgrade(int cardsUpgraded = 1)
	{
		return true;
	}

	#endregion
}

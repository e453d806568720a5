using System;
using UnityEngine;

/// <summary>
/// Names one thing a tutorial can highlight or wait for a click on: the kind of element plus the
/// building, shop category, card, unit, consumable or chest it belongs to. Two descriptors are equal
/// when they name the same thing, so a copy held by TutorialsManager matches the descriptor of the
/// clicked TutorialElement. A game object reference or a level is only compared when both sides
/// have one.
/// </summary>
[Serializable]
public class TutorialElementDescriptor
{
	public eHLElement element = eHLElement.NONE;
	public eBuildingType buildingType = eBuildingType.NONE;
	public eBuildingShopCategory buildingShopCategory = eBuildingShopCategory.NONE;
	public eCardName cardName = eCardName.NONE;
	public eCardType cardType;
	public UnitTypes unitType = UnitTypes.NONE;
	public PowerupType powerupType = PowerupType.LAST_ITEM;
	public PowerupCategory powerupCategory = PowerupCategory.NONE;
	public Chest.eChestType chestType;
	/// <summary>
	/// -1 when any level matches.
	/// </summary>
	public int level = -1;
	[NonSerialized]
	public GameObject objectRef;
	public eHighlightBehaviour hlBehaviour = eHighlightBehaviour.DEFAULT;
	/// <summary>
	/// The highlight arrow destroys itself when its target is disabled.
	/// </summary>
	public bool DestroyOnDisable = true;
	/// <summary>
	/// Clicks made on the element so far, and clicks the tutorial asks for.
	/// </summary>
	public int clickAmount;
	public int requiredAmount;

	public TutorialElementDescriptor()
	{
	}

	public TutorialElementDescriptor(eHLElement element, eBuildingType buildingType, eHighlightBehaviour hlBehaviour)
	{
		this.element = element;
		this.buildingType = buildingType;
		this.hlBehaviour = hlBehaviour;
	}

	public TutorialElementDescriptor(TutorialElementDescriptor other)
	{
		element = other.element;
		buildingType = other.buildingType;
		buildingShopCategory = other.buildingShopCategory;
		cardName = other.cardName;
		cardType = other.cardType;
		unitType = other.unitType;
		powerupType = other.powerupType;
		powerupCategory = other.powerupCategory;
		chestType = other.chestType;
		level = other.level;
		objectRef = other.objectRef;
		hlBehaviour = other.hlBehaviour;
		DestroyOnDisable = other.DestroyOnDisable;
		clickAmount = other.clickAmount;
		requiredAmount = other.requiredAmount;
	}

	/// <summary>
	/// Back to a descriptor that names nothing, ready to be filled for the next step.
	/// </summary>
	public void Clear()
	{
		element = eHLElement.NONE;
		buildingType = eBuildingType.NONE;
		buildingShopCategory = eBuildingShopCategory.NONE;
		cardName = eCardName.NONE;
		cardType = default(eCardType);
		unitType = UnitTypes.NONE;
		powerupType = PowerupType.LAST_ITEM;
		powerupCategory = PowerupCategory.NONE;
		chestType = default(Chest.eChestType);
		level = -1;
		objectRef = null;
		hlBehaviour = eHighlightBehaviour.DEFAULT;
		DestroyOnDisable = true;
		clickAmount = 0;
		requiredAmount = 0;
	}

	public static bool operator ==(TutorialElementDescriptor a, TutorialElementDescriptor b)
	{
		if (ReferenceEquals(a, b))
		{
			return true;
		}
		if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
		{
			return false;
		}
		if (a.element != b.element || a.buildingType != b.buildingType || a.buildingShopCategory != b.buildingShopCategory)
		{
			return false;
		}
		if (a.cardName != b.cardName || a.cardType != b.cardType || a.unitType != b.unitType)
		{
			return false;
		}
		if (a.powerupType != b.powerupType || a.powerupCategory != b.powerupCategory || a.chestType != b.chestType)
		{
			return false;
		}
		if (a.level != -1 && b.level != -1 && a.level != b.level)
		{
			return false;
		}
		if (a.objectRef != null && b.objectRef != null && a.objectRef != b.objectRef)
		{
			return false;
		}
		return true;
	}

	public static bool operator !=(TutorialElementDescriptor a, TutorialElementDescriptor b)
	{
		return !(a == b);
	}

	public override bool Equals(object obj)
	{
		return this == (obj as TutorialElementDescriptor);
	}

	public override int GetHashCode()
	{
		return ((int)element * 397) ^ (int)buildingType;
	}
}

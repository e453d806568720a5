/*
 * Data for a leader accessory: its slot type, rarity tier and fields for flat and percentage stat
 * bonuses, added to LeaderItem's price and unlock fields.
 */
using UnityEngine;

public class LeaderAccessoryItem : LeaderItem
{
    public enum RarityColor
    {
        WHITE = 0,
        GREEN,
        BLUE,
        PURPLE
    }

	public LeaderItemType itemType = LeaderItemType.ARMOR;
    public RarityColor rarity;

    //Item Stats
    ///////////////////////////////////////////////////////////////
    public int damageIncrease;
    public int healthIncrease;
    public int speedIncrease;

    public float healingIncreasePerc;
    public TalentTypes talentImprovementType;

    public int SPincrease;
    public float cooldownReductionPerc;
    public float movementSpeedIncrease;
}

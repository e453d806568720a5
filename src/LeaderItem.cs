/*
 * Base data for a leader item: its requirements, name, price, currency and lock status. Reading
 * itemStatus while it is LOCKED checks the mission requirement and changes the status to UNLOCKED
 * once that mission is completed.
 */
using UnityEngine;

public class LeaderItem
{
    public enum CurrencyType
    { 
        GOLD = 0,
        RUM,
        SKULLS
    }

    public int ID;
    public UnitTypes leaderTypeRequirement;

    //lock opening system
    private BuyStates _itemStatus;

    public string ItemName;

    //Action requirement
	public BaseAchievement missionRequirement;

    public CurrencyType currency = CurrencyType.GOLD;
    public int price = 0;

    //lock opening system
    public BuyStates itemStatus
    {
        get
        {
            if (_itemStatus == BuyStates.LOCKED)
            {
                IsLocked(ID);
            }

            return _itemStatus;
        }
        set
        {
            _itemStatus = value;
            SetUnlocked();
        }
    }

    private void IsLocked(int id)
    {
		// missionRequirement must be set whenever the status is LOCKED and itemStatus is read.
		if (missionRequirement.Completed)
        {
            _itemStatus = BuyStates.UNLOCKED;
        }
    }

    private void SetUnlocked()
    {

    }
}
